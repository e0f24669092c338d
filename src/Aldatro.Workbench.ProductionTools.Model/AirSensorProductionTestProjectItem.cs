/*
 * Runs the air sensor production test as a state machine guarded by runLock.
 * StartNewProductionTest checks the inputs and creates a Run. PrepareDeviceAsync readies the
 * device and subscribes HandleData to its signal and tracking channels. HandleSignals sums
 * SignalFrameCount frames, HandleTouch collects one sweep, and Complete writes the result file,
 * advances the serial number and reports the outcome. Each step checks the current run and status,
 * so data arriving for a dropped or finished run is ignored. OnReady loads the configuration and
 * the running number; SaveConfiguration rebuilds the external signal handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using Aldatro.Common.IO.Json;
using Aldatro.Common.Logging;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Model.Channels.Data;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   The air sensor production test. A run starts when its inputs are complete (end cap serial number, lot numbers and
    ///   custom input data, as configured): it reads the selected zForce device's information, averages the hotspot signals
    ///   of <see cref="SignalFrameCount" /> frames against the signal threshold, then waits for a touch swept along the
    ///   sensor and checks that its positions stay within the touch thresholds of their mean line. The result is written to
    ///   a file in the export folder, the running serial number advances and the external pass/fail pulse is sent.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionTestProjectItem : VirtualChannelsComponentProjectItemBase<IProjectItem, AirSensorProductionTestProjectItem.MetadataContractContent, object, object>
    {
        /// <summary>
        /// The nested Factory registers the item type with this id and version.
        /// </summary>
        public const string ProjectItemTypeId = "air-sensor-production-item";
        public const string CurrentVersion = "1.0";

        /// <summary>
        /// GetCurrentSerialNumber formats the running number as five digits (D5), so 99999 is the
        /// largest that fits. Once the number passes 99999, the serial becomes empty and
        /// GetMissingInput blocks new runs.
        /// </summary>
        public const int MaxSerialNumberRunningNumber = 99999;
        /// <summary>
        /// SignalFrameCount is the number of frames summed before signals are averaged.
        /// MinTouchSampleCount is the least number of Down or Move positions a sweep needs before
        /// it is validated.
        /// </summary>
        public const int SignalFrameCount = 10;
        public const int MinTouchSampleCount = 10;

        /// <summary>
        /// These are indexes into ProductionTestStatusTexts. Index 0 is Passed, so a result with no
        /// failure index passes.
        /// </summary>
        public const int SignalBelowThresholdIndex = 1;
        public const int TouchOutsideMiddleAreaIndex = 2;
        public const int TouchOutsideEdgeAreaIndex = 3;
        public const int ResultNotExportedIndex = 4;

        /// <summary>
        /// Filled by MEF. OnCompositionCompleted and DisposeManaged use it without a null check.
        /// </summary>
        [Import]
        private ZForceManager zForceManager;

        /// <summary>
        /// The start, data, touch and disconnect paths all read and change run, the status and
        /// testResults under this lock.
        /// </summary>
        private readonly object runLock = new object();
        private readonly List<AirSensorProductionTestResult> testResults = new List<AirSensorProductionTestResult>();
        /// <summary>
        /// The current run, or null when there is none. Asynchronous and late steps compare it with
        /// the Run they belong to, so a newer run or a disconnect turns their work into a no-op.
        /// </summary>
        private Run run;
        /// <summary>
        /// Replaced by SetTestThreshold. Until then it holds the class defaults (5, 10, 10, 200),
        /// so a test can run before any threshold is chosen.
        /// </summary>
        private AirSensorProductionConfiguration.TestThreshold testThreshold = new AirSensorProductionConfiguration.TestThreshold { Title = AirSensorProductionConfiguration.DefaultThresholdTitle };
        private AirSensorProductionFirmwareFlasher firmwareFlasher;
        private AirSensorProductionTestExternalSignalHandler externalSignalHandler;
        /// <summary>
        /// Holds each run's averaged signals while lens adjustments are on. ToggleLensAdjustments
        /// turns them into a CSV file and clears them.
        /// </summary>
        private List<List<AirSensorProductionHotspotSignal>> lensAdjustmentSamples = new List<List<AirSensorProductionHotspotSignal>>();
        /// <summary>
        /// Starts at 1. OnReady restores it from lastSession.json only when that session was today.
        /// </summary>
        private int serialNumberRunningNumber = 1;

        public event EventHandler<ProductionTestStatusChangedEventArgs> ProductionTestStatusChanged;

        public event EventHandler<NewProductionTestResultEventArgs> NewProductionTestResult;

        public event EventHandler<OnDataEventArgs> OnData;

        public event EventHandler<UpdateStatusTextEventArgs> UpdateStatusText;

        public event EventHandler ZForceGadgetConnected;

        public event EventHandler ZForceGadgetDisconnected;

        public event EventHandler ConfigurationChanged;

        public AirSensorProductionConfiguration Configuration { get; set; } = AirSensorProductionConfiguration.CreateDefault();

        public AirSensorProductionTestStatus ProductionTestStatus { get; private set; }

        /// <summary>
        ///   Gets what the operator has to do before a test can start, or why it has to be redone.
        /// </summary>
        public string ProductionTestStatusText { get; private set; } = "";

        /// <summary>
        ///   Gets the texts of a result's checks, by <see cref="AirSensorProductionTestResult.TestResultIndexes" />.
        /// </summary>
        public List<string> ProductionTestStatusTexts { get; } = new List<string>
        {
            "Passed",
            "Signal below the signal threshold",
            "Touch outside the valid area in the middle",
            "Touch outside the valid area at the edges",
            "Result file not written",
        };

        /// <summary>
        /// Returns the latest result for each unit. Results are grouped by the first non-null of
        /// MCU id, end cap serial, product serial or start ticks, and the last one added is kept.
        /// For example, a unit with MCU id "AB12" tested twice yields only its second result. The
        /// list is built inside the lock, so callers get a snapshot.
        /// </summary>
        public IEnumerable<AirSensorProductionTestResult> LatestUniqueTestResults
        {
            get
            {
                lock (runLock)
                {
                    return testResults.GroupBy(r => r.McuId ?? r.EndCapSerialNumber ?? r.ProductSerialNumber ?? r.StartTime.Ticks.ToString()).Select(g => g.Last()).ToList();
                }
            }
        }

        public IEnumerable<AirSensorProductionHotspotSignal> LastTestAverageSignalDataSamples { get; private set; }

        public string LastTestSignalDataSamplesMcuId { get; private set; }

        /// <summary>
        ///   Gets the device's active area (its physical width and height), read when a run starts.
        /// </summary>
        public PointF ActiveArea { get; private set; }

        public int ActiveTouchId { get; private set; } = -1;

        public string EndCapSerialNumber { get; set; }

        public string FrontLightGuideLotNumber { get; set; }

        public string ChassiLotNumber { get; set; }

        public bool RestrictToMac { get; set; }

        public bool RestrictToStandard { get; set; }

        public AirSensorProductionArticleNumber SelectedArticleNumber { get; set; }

        public AirSensorProductionArticleNumberElement SelectedArticleNumberElement { get; set; }

        public bool LensAdjustmentsOn { get; private set; }

        /// <summary>
        /// Null when the configuration switches the flasher off. The flasher object itself is kept
        /// and comes back if the switch is turned on again.
        /// </summary>
        public AirSensorProductionFirmwareFlasher FirmwareFlasher => Configuration.GeneralConfiguration.FirmwareFlasherEnabled ? firmwareFlasher : null;

        public string BuildConfigTitle => Configuration.GeneralConfiguration.BuildConfigTitle;

        /// <summary>
        /// Builds a new list on every call.
        /// </summary>
        public List<string> TestThresholdTitles => Configuration.GeneralConfiguration.TestThresholds.Select(t => t.Title).ToList();

        /// <summary>
        /// This and the next three read the threshold selected by SetTestThreshold.
        /// </summary>
        public double TouchTestThreshold => testThreshold.TouchTestThreshold;

        public double TouchTestEdgeThreshold => testThreshold.TouchTestEdgeThreshold;

        public double TouchTestEdgeDistance => testThreshold.TouchTestEdgeDistance;

        public int SignalTestThreshold => testThreshold.SignalTestThreshold;

        /// <summary>
        ///   Gets or sets the running part (CCCCC) of the next product serial number.
        /// </summary>
        public int SerialNumberRunningNumber
        {
            get => serialNumberRunningNumber;
            set
            {
                // The setter accepts 0 to 99999. Complete increments the field directly, bypassing
                // this check, so the field can reach 100000, which later code treats as used up.
                if (value < 0 || value > MaxSerialNumberRunningNumber)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, $"The running serial number is at most {MaxSerialNumberRunningNumber}.");
                }

                serialNumberRunningNumber = value;
            }
        }

        public DateTime LastSessionTime { get; set; } = DateTime.Today;

        /// <summary>
        /// Folder for this item under the project directory, named by the item Id. It holds
        /// configuration.cfg and lastSession.json.
        /// </summary>
        private string ItemFolder => System.IO.Path.Combine(Project.FileInfo.DirectoryName, "Items", Id);

        /// <summary>
        ///   Gets the product serial number of the next test, "AAAAAA BB CCCCC": the session's date, the station and the running number.
        /// </summary>
        public string GetCurrentSerialNumber()
        {
            // Returns empty when product serials are off or the running number has passed 99999.
            if (!Configuration.SerialNumbersConfiguration.ProductSerialNumberEnabled || serialNumberRunningNumber > MaxSerialNumberRunningNumber)
            {
                return string.Empty;
            }

            // In the Jallavel format the parts are joined with no separator. For example, station
            // 3 and running number 42 give "yyMMdd 03 00042", or "yyMMdd0300042" in that format.
            // The date comes from LastSessionTime.
            var separator = Configuration.SerialNumbersConfiguration.ProductSerialNumberFormat == ProductSerialNumberFormat.Jallavel ? "" : " ";
            return string.Join(separator, LastSessionTime.ToString("yyMMdd", CultureInfo.InvariantCulture), Configuration.GeneralConfiguration.StationID.ToString("D2"), serialNumberRunningNumber.ToString("D5"));
        }

        public string GetProjectExportPath()
        {
            // Exports/<item name> under the project folder. Result files and lens adjustment files
            // are written here.
            return System.IO.Path.Combine(Project.FileInfo.DirectoryName, "Exports", Name);
        }

        public void SetTestThreshold(string title)
        {
            // An unknown title falls back to a new threshold with the class defaults. It does not
            // fall back to the configured "Default Fallback" entry, so that entry's edited values
            // do not apply in this case.
            testThreshold = Configuration.GeneralConfiguration.TestThresholds.FirstOrDefault(t => t.Title == title)
                ?? new AirSensorProductionConfiguration.TestThreshold { Title = AirSensorProductionConfiguration.DefaultThresholdTitle };
        }

        public void SaveConfiguration(AirSensorProductionConfiguration configuration)
        {
            // Order matters: the configuration is stored, then saved, then the handler is rebuilt,
            // then listeners are told. If saving throws, Configuration has already changed, but
            // the handler and listeners have not been updated.
            Configuration = configuration;
            JsonHelper.Save(configuration, System.IO.Path.Combine(ItemFolder, "configuration.cfg"));
            ApplyConfiguration();
            ConfigurationChanged.Raise(this);
        }

        public void ExportConfiguration(string path, AirSensorProductionConfiguration configuration)
        {
            // Writes only the given configuration to path. The item's own configuration and signal
            // handler stay as they are.
            JsonHelper.Save(configuration, path);
        }

        /// <summary>
        ///   Reads a configuration file into <paramref name="configuration" />; null when the file cannot be read.
        /// </summary>
        public AirSensorProductionConfiguration ImportConfiguration(string path, AirSensorProductionConfiguration configuration)
        {
            try
            {
                JsonHelper.LoadInto(path, configuration);
                return configuration;
            }
            catch (Exception e)
            {
                // Any failure is logged and gives null. OnReady then keeps its current
                // configuration.
                this.LogError(e, "Failed to import the production configuration {0}", path);
                return null;
            }
        }

        public void WriteLastSessionData()
        {
            // Saves the running number together with the session time. OnReady restores the number
            // only when that time falls on today.
            JsonHelper.Save(new LastSession { SerialNumberRunningNumber = serialNumberRunningNumber, LastSessionTime = LastSessionTime }, System.IO.Path.Combine(ItemFolder, "lastSession.json"));
        }

        /// <summary>
        ///   Switches collecting lens adjustments on or off; switched off, writes the adjustments of the runs since it was switched on.
        /// </summary>
        /// <returns>true with <paramref name="targetPath" /> set to the file written.</returns>
        public bool ToggleLensAdjustments(ref string targetPath)
        {
            // Switching on, or switching off with nothing collected, clears the samples and
            // returns false without writing a file.
            LensAdjustmentsOn = !LensAdjustmentsOn;
            if (LensAdjustmentsOn || !lensAdjustmentSamples.Any())
            {
                lensAdjustmentSamples.Clear();
                return false;
            }

            // Averages each (vcsel index, direction) pair over all collected runs, then relates
            // each mean to the mean of those means. For example, means 100 and 300 give an overall
            // 200 and ratios 0.500 and 1.500.
            var signals = lensAdjustmentSamples.SelectMany(s => s).GroupBy(s => (s.X, s.Direction)).Select(g => (g.Key.X, g.Key.Direction, Mean: g.Average(s => s.Value))).ToList();
            var mean = signals.Average(s => s.Mean);
            var lines = new List<string> { "Vcsel Index;Direction;Mean Signal;Ratio To Mean" };
            lines.AddRange(signals.Select(s => string.Format(CultureInfo.InvariantCulture, "{0};{1};{2:F1};{3:F3}", s.X, s.Direction, s.Mean, s.Mean / mean)));

            // The name carries a timestamp to the second, so toggles made in different seconds do
            // not overwrite each other.
            targetPath = System.IO.Path.Combine(GetProjectExportPath(), $"LensAdjustments_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            Directory.CreateDirectory(GetProjectExportPath());
            File.WriteAllLines(targetPath, lines);
            lensAdjustmentSamples.Clear();
            return true;
        }

        /// <summary>
        ///   Starts a new run when the inputs the configuration asks for are there; otherwise waits for them (<see cref="AirSensorProductionTestStatus.Idle" />).
        /// </summary>
        public void StartNewProductionTest()
        {
            Run newRun;
            lock (runLock)
            {
                // Any previous run is dropped first. Late data, or a pending PrepareDeviceAsync
                // for that run, then no longer matches run.
                run = null;
                // The first missing input is shown and the status stays Idle, so the operator must
                // complete it and start again.
                var missingInput = GetMissingInput();
                if (missingInput != null)
                {
                    ProductionTestStatusText = missingInput;
                    SetStatus(AirSensorProductionTestStatus.Idle);
                    return;
                }

                ProductionTestStatusText = "";
                // The serial number is fixed when the run starts. A later change to the running
                // number does not alter this run's serial.
                newRun = run = new Run { StartTime = DateTime.Now, ProductSerialNumber = GetCurrentSerialNumber() };
                SetStatus(AirSensorProductionTestStatus.Connecting);
            }

            // The start pulse and device preparation run outside the lock. The discarded task
            // checks on its own whether its run is still current.
            externalSignalHandler?.SendStartSignal();
            _ = PrepareDeviceAsync(newRun);
        }

        /// <summary>
        ///   Takes the data of the item's channels: hotspot signals for the signal test, touches for the touch test.
        /// </summary>
        public void HandleData(IChannelData data)
        {
            // Every data item goes to OnData before any filtering, so views see data even when no
            // run is active.
            OnData.Raise(this, new OnDataEventArgs(data));

            // Signals feed the signal test and tracking data feeds the touch test. Other data
            // types are only forwarded.
            if (data is HotspotsSignalsDataBase<ushort> signals)
            {
                HandleSignals(signals);
            }
            else if (data is ITrackingData tracking)
            {
                HandleTrackingData(tracking);
            }
        }

        /// <summary>
        ///   Takes one touch: a touch that goes down while the run waits is swept along the sensor; when it goes up, the sweep is validated.
        /// </summary>
        internal void HandleTouch(int id, TouchEvent touchEvent, double x, double y)
        {
            lock (runLock)
            {
                if (run == null)
                {
                    return;
                }

                // A Down while Waiting starts the sweep. Its id becomes the only tracked touch and
                // any earlier positions are dropped. That same Down then passes the next check and
                // is recorded as the first position.
                if (ProductionTestStatus == AirSensorProductionTestStatus.Waiting && touchEvent == TouchEvent.Down)
                {
                    ActiveTouchId = id;
                    run.Touches.Clear();
                    SetStatus(AirSensorProductionTestStatus.Running);
                }

                // Touches with another id, and any event outside Running, are ignored.
                if (ProductionTestStatus != AirSensorProductionTestStatus.Running || id != ActiveTouchId)
                {
                    return;
                }

                if (touchEvent == TouchEvent.Down || touchEvent == TouchEvent.Move)
                {
                    run.Touches.Add((x, y));
                }
                else if (touchEvent == TouchEvent.Up && run.Touches.Count >= MinTouchSampleCount)
                {
                    SetStatus(AirSensorProductionTestStatus.Validating);
                    // ValidateTouches ends in Complete, still inside the lock.
                    ValidateTouches(run);
                }
                else
                {
                    ProductionTestStatusText = "The touch did not sweep along the sensor.";
                    SetStatus(AirSensorProductionTestStatus.Redo);
                    // Redo is raised only so that listeners see it. The status then returns to
                    // Waiting at once, so the next Down restarts the sweep.
                    SetStatus(AirSensorProductionTestStatus.Waiting);
                }
            }
        }

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            // The metadata stores only the selected virtual source device's id.
            // InitializeFromTypedContractContent reselects that device when the item is loaded.
            return new MetadataContractContent { VirtualSourceDeviceId = VirtualChannelsComponent.VirtualSourceDeviceId };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            VirtualChannelsComponent.SelectVirtualSourceDevice(content.VirtualSourceDeviceId);
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            // zForceManager is used here, so it must already have been imported. The connection
            // handlers are removed again in DisposeManaged.
            firmwareFlasher = new AirSensorProductionFirmwareFlasher(zForceManager);
            zForceManager.GadgetConnected += OnGadgetConnected;
            zForceManager.GadgetDisconnected += OnGadgetDisconnected;
        }

        protected override void OnReady()
        {
            base.OnReady();

            var configurationFile = System.IO.Path.Combine(ItemFolder, "configuration.cfg");
            if (File.Exists(configurationFile))
            {
                // If the file fails to import, the current configuration is kept, which is the
                // CreateDefault one unless it was set before.
                Configuration = ImportConfiguration(configurationFile, new AirSensorProductionConfiguration()) ?? Configuration;
            }

            var lastSessionFile = System.IO.Path.Combine(ItemFolder, "lastSession.json");
            var lastSession = File.Exists(lastSessionFile) ? JsonHelper.Load<LastSession>(lastSessionFile) : null;
            // A missing file gives null, which never equals today. For a session on an earlier
            // day, the running number stays at 1, and the serial's date part changes with the day.
            if (lastSession?.LastSessionTime.Date == DateTime.Today)
            {
                serialNumberRunningNumber = lastSession.SerialNumberRunningNumber;
            }

            // Builds the external signal handler from whatever configuration was loaded.
            ApplyConfiguration();
        }

        protected override void DisposeManaged()
        {
            zForceManager.GadgetConnected -= OnGadgetConnected;
            zForceManager.GadgetDisconnected -= OnGadgetDisconnected;
            // Stops any pulse before the base class disposes the item.
            externalSignalHandler?.StopSendingSignal();
            base.DisposeManaged();
        }

        private void ApplyConfiguration()
        {
            // The old handler is stopped and dropped before a new one is built, so this item holds
            // at most one handler.
            externalSignalHandler?.StopSendingSignal();
            externalSignalHandler = null;

            var signaling = Configuration.ExternalSignalingConfiguration;
            if (signaling.Enabled)
            {
                externalSignalHandler = new AirSensorProductionTestExternalSignalHandler(signaling.ProductType, signaling.DeviceId, signaling.PassedSignalChannelId, signaling.FailedSignalChannelId, signaling.StartSignalChannelId, signaling.SendSignalDelay, signaling.SendSignalDuration);
            }
        }

        /// <summary>
        /// Checks inputs in a fixed order and returns the first problem's text, or null when a run
        /// may start. For example, with end cap and chassis numbers both required and both empty,
        /// only the end cap prompt appears.
        /// </summary>
        private string GetMissingInput()
        {
            var serialNumbers = Configuration.SerialNumbersConfiguration;

            if (serialNumbers.ProductSerialNumberEnabled && serialNumberRunningNumber > MaxSerialNumberRunningNumber)
            {
                return $"The running serial numbers are used up ({MaxSerialNumberRunningNumber}): set a new start number.";
            }

            if (serialNumbers.EndCapSerialNumberEnabled && string.IsNullOrEmpty(EndCapSerialNumber))
            {
                return "Scan the end cap serial number.";
            }

            if (serialNumbers.FrontLightGuideLotNumberEnabled && string.IsNullOrEmpty(FrontLightGuideLotNumber))
            {
                return "Enter the front light guide lot number.";
            }

            if (serialNumbers.ChassiLotNumberEnabled && string.IsNullOrEmpty(ChassiLotNumber))
            {
                return "Enter the chassi lot number.";
            }

            var customInputData = Configuration.CustomInputDataConfiguration;
            // An empty column that is not optional, in any row, blocks the run. Empty optional
            // columns do not.
            if (customInputData.Enabled && customInputData.Rows.SelectMany(r => r.Columns).Any(c => string.IsNullOrEmpty(c.Value) && !c.Optional))
            {
                return "Fill in the custom input data.";
            }

            return null;
        }

        // reads the selected device's area and identifiers and streams its signals and touches into the item
        private async Task PrepareDeviceAsync(Run startedRun)
        {
            // Stays true when the source is not a virtual zForce device. The run then goes
            // straight to GettingSignals with no device setup.
            var prepared = true;
            if (VirtualChannelsComponent.GetVirtualSourceDevice() is IVirtualZForceDevice device)
            {
                try
                {
                    // A digitizer of another type fails the cast. Like any failure here, it is
                    // caught below and reported as a device that did not answer.
                    var information = (await ((ZForceDigitizer)device.GetZForceDigitizer()).GetDeviceInformationAsyncSafe())?.DeviceInformation;
                    if (information != null)
                    {
                        // Without device information, ActiveArea keeps its previous value, which
                        // is zero width until a read succeeds.
                        ActiveArea = new PointF(information.PhysicalWidth, information.PhysicalHeight);
                    }

                    SetStatus(AirSensorProductionTestStatus.Warming);

                    var platform = device.GetZForceDevice().Gadget is ZForceGadget gadget ? (await gadget.GetPlatformInformationAsync())?.PlatformInformation : null;
                    // The MCU id is stored as hex without dashes, or null when no platform
                    // information is available.
                    startedRun.McuId = platform?.MCUUniqueIdentifier == null ? null : BitConverter.ToString(platform.MCUUniqueIdentifier).Replace("-", "");
                    startedRun.FirmwareVersion = platform?.FirmwareVersion?.ToString();

                    // A rejected firmware ends the attempt here: the run is cleared and the status
                    // set to Idle, and the final check below is skipped.
                    if (!IsFirmwareTypeAllowed(platform?.ProjectReference))
                    {
                        ReportDeviceStatus($"Firmware {platform?.ProjectReference} is not of the session's type", false);
                        lock (runLock)
                        {
                            run = null;
                            SetStatus(AirSensorProductionTestStatus.Idle);
                        }

                        return;
                    }

                    // Subscribes only the Signals and Tracking outputs. HandleData receives both
                    // kinds through one callback.
                    foreach (var channel in device.Outputs.Where(c => c.DataType == ChannelDataType.Signals || c.DataType == ChannelDataType.Tracking))
                    {
                        VirtualChannelsComponent.SubscribeToVirtualChannel(channel.Id);
                    }

                    VirtualChannelsComponent.SetCallbacksForAllVirtualChannels(HandleData, null);
                    SetDeviceModeToChannelModeExclusive();
                }
                catch (Exception e)
                {
                    // Any exception during preparation is logged and shown in red, and the run is
                    // marked as not prepared.
                    this.LogError(e, "Failed to prepare the device for the production test");
                    ReportDeviceStatus("The device did not answer", false);
                    prepared = false;
                }
            }

            lock (runLock)
            {
                // Only the run that started this preparation moves on. If StartNewProductionTest
                // or a disconnect has replaced or cleared it in the meantime, nothing changes.
                if (run == startedRun)
                {
                    if (prepared)
                    {
                        SetStatus(AirSensorProductionTestStatus.GettingSignals);
                    }
                    else
                    {
                        run = null;
                        SetStatus(AirSensorProductionTestStatus.Idle);
                    }
                }
            }
        }

        // a Mac firmware names itself so in its project reference
        private bool IsFirmwareTypeAllowed(string projectReference)
        {
            if (!Configuration.FirmwareConfiguration.RestrictFirmwareTypeEnabled)
            {
                return true;
            }

            // Looks for "mac" anywhere in the reference, ignoring case; a null reference counts as
            // not Mac. With both restrictions set, nothing passes; with neither, everything
            // passes. For example, "X-MAC-1" fails RestrictToStandard.
            var isMac = projectReference?.IndexOf("mac", StringComparison.OrdinalIgnoreCase) >= 0;
            return !(RestrictToMac && !isMac) && !(RestrictToStandard && isMac);
        }

        private void HandleSignals(HotspotsSignalsDataBase<ushort> signals)
        {
            lock (runLock)
            {
                // Frames are ignored outside GettingSignals, so frames after the tenth, or during
                // Waiting, add nothing.
                if (run == null || ProductionTestStatus != AirSensorProductionTestStatus.GettingSignals)
                {
                    return;
                }

                var descriptors = signals.FormatDescriptor.HotspotDescriptors;
                // Each hotspot may add a forward sample, a backward sample or both, keyed by
                // hotspot index and direction.
                for (var i = 0; i < descriptors.Length; i++)
                {
                    if (descriptors[i].PdDirection.HasFlag(HotspotPdDirection.Forward))
                    {
                        run.AddSignal(i, descriptors[i].X, HotspotPdDirection.Forward, signals.Samples[descriptors[i].SignalIndexForward]);
                    }

                    if (descriptors[i].PdDirection.HasFlag(HotspotPdDirection.Backward))
                    {
                        run.AddSignal(i, descriptors[i].X, HotspotPdDirection.Backward, signals.Samples[descriptors[i].SignalIndexBack]);
                    }
                }

                // The pre-increment counts this frame, so the tenth frame makes SignalFrames 10
                // and falls through to averaging.
                if (++run.SignalFrames < SignalFrameCount)
                {
                    return;
                }

                SetStatus(AirSensorProductionTestStatus.Validating);
                // Each average is the sum divided by the frame count, truncated to an integer. For
                // example, a sum of 2005 over 10 frames gives 200, which passes a threshold of
                // 200.
                run.AverageSignals = run.SignalSums.Values.Select(s => new AirSensorProductionHotspotSignal(s.X, s.Direction, (ushort)(s.Sum / run.SignalFrames))).ToList();
                LastTestAverageSignalDataSamples = run.AverageSignals;
                LastTestSignalDataSamplesMcuId = run.McuId;
                // Lens samples are collected even when the run then fails the signal test.
                if (LensAdjustmentsOn)
                {
                    lensAdjustmentSamples.Add(run.AverageSignals);
                }

                // A single average below the threshold fails the run at once, with no touch test.
                // Such a result has no touch statistics.
                if (run.AverageSignals.Any(s => s.Value < SignalTestThreshold))
                {
                    Complete(run, new List<int> { SignalBelowThresholdIndex }, null);
                    return;
                }

                SetStatus(AirSensorProductionTestStatus.Waiting);
            }
        }

        // Touch positions are WPF vectors (Media3D): unpacked here, apart from the test's logic.
        private void HandleTrackingData(ITrackingData tracking)
        {
            foreach (var touch in tracking.Touches)
            {
                // Each touch goes through HandleTouch separately, and each call takes the lock on
                // its own.
                HandleTouch(touch.Id, touch.Event, touch.Location.X, touch.Location.Y);
            }
        }

        private void ValidateTouches(Run validatedRun)
        {
            // Only Y is judged, against the mean of all positions, using the population standard
            // deviation. For example, Ys of 10, 12 and 14 give mean 12, deviation about 1.633 and
            // max deviation 2.
            var ys = validatedRun.Touches.Select(t => t.Y).ToList();
            var mean = ys.Average();
            var statistics = new AirSensorProductionTestResult.Statistics
            {
                Mean = mean,
                StandardDeviation = Math.Sqrt(ys.Average(y => (y - mean) * (y - mean))),
                MaxDeviation = ys.Max(y => Math.Abs(y - mean)),
            };

            // with the active area unknown, the whole sweep is held to the middle's threshold
            var width = ActiveArea.X;
            // A touch lies at an edge when it is within TouchTestEdgeDistance of x = 0 or of the
            // width. For example, with width 100 and distance 10, x = 5 and x = 95 are edge
            // touches and x = 50 is in the middle.
            var atEdge = validatedRun.Touches.ToLookup(t => width > 0 && (t.X < TouchTestEdgeDistance || t.X > width - TouchTestEdgeDistance));
            var failed = new List<int>();
            // Each group is compared with the mean of all Ys. An empty group adds nothing, and
            // failures in both groups add both indexes.
            if (atEdge[false].Any(t => Math.Abs(t.Y - mean) > TouchTestThreshold))
            {
                failed.Add(TouchOutsideMiddleAreaIndex);
            }

            if (atEdge[true].Any(t => Math.Abs(t.Y - mean) > TouchTestEdgeThreshold))
            {
                failed.Add(TouchOutsideEdgeAreaIndex);
            }

            // An empty failure list means the run passed.
            Complete(validatedRun, failed, statistics);
        }

        private void Complete(Run completedRun, List<int> failed, AirSensorProductionTestResult.Statistics touchStatistics)
        {
            // Reached under runLock from HandleSignals or HandleTouch. The end cap and lot numbers
            // come from the current properties, not from the run.
            var result = new AirSensorProductionTestResult
            {
                StartTime = completedRun.StartTime,
                McuId = completedRun.McuId,
                FirmwareVersion = completedRun.FirmwareVersion,
                ProductSerialNumber = completedRun.ProductSerialNumber,
                EndCapSerialNumber = EndCapSerialNumber,
                FrontLightGuideLotNumber = FrontLightGuideLotNumber,
                ChassiLotNumber = ChassiLotNumber,
                TouchStatistics = touchStatistics,
                TestResultIndexes = failed,
            };

            SetStatus(AirSensorProductionTestStatus.ExportingResult);
            try
            {
                // A write failure adds ResultNotExportedIndex, so a unit that passed its checks is
                // still reported as Failed. ExportFilePath then stays unset.
                result.ExportFilePath = ExportResult(result, failed.Any(), completedRun.AverageSignals);
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to write the production test result");
                failed.Add(ResultNotExportedIndex);
            }

            result.Status = failed.Any() ? AirSensorProductionTestStatus.Failed : AirSensorProductionTestStatus.Passed;
            testResults.Add(result);

            if (Configuration.SerialNumbersConfiguration.ProductSerialNumberEnabled)
            {
                // The number advances for failed runs too. It is saved immediately, so a restart
                // on the same day continues from it. Advancing past 99999 blocks the next start
                // until a new start number is set.
                serialNumberRunningNumber++;
                WriteLastSessionData();
            }

            if (Configuration.SerialNumbersConfiguration.EndCapSerialNumberEnabled)
            {
                // Clearing the end cap number means the next unit's serial must be scanned before
                // GetMissingInput lets a run start.
                EndCapSerialNumber = null;
            }

            // The run is cleared before the final status is set, so data that arrives later is
            // ignored.
            run = null;
            // The external handler receives true for a pass, meaning no failure indexes.
            externalSignalHandler?.ReportResult(!failed.Any());
            NewProductionTestResult.Raise(this, new NewProductionTestResultEventArgs(result));
            SetStatus(result.Status);
        }

        // the result's values in the order of the database insert command's parameters, then the custom input data and the signals
        private string ExportResult(AirSensorProductionTestResult result, bool failed, List<AirSensorProductionHotspotSignal> signals)
        {
            var lines = new List<string>
            {
                $"Test start time;{result.StartTime:yyyy-MM-dd HH:mm:ss}",
                $"Mcu ID;{result.McuId}",
                $"Front light guide lot number;{result.FrontLightGuideLotNumber}",
                $"End cap serial number;{result.EndCapSerialNumber}",
                $"Product serial number;{result.ProductSerialNumber}",
                $"Chassi lot number;{result.ChassiLotNumber}",
                $"Application version;{Assembly.GetExecutingAssembly().GetName().Version}",
                $"Configuration file version;{BuildConfigTitle}",
                $"Firmware version;{result.FirmwareVersion}",
                $"Test result;{(failed ? "FAIL" : "PASS")}",
                $"Test result index;{result.TestResultIndex}",
                string.Format(CultureInfo.InvariantCulture, "Touch Stdev;{0:F3}", result.TouchStatistics?.StandardDeviation),
                string.Format(CultureInfo.InvariantCulture, "Touch Maxdev;{0:F3}", result.TouchStatistics?.MaxDeviation),
                $"Threshold;{testThreshold.Title}",
                $"Article number;{SelectedArticleNumber?.Name};{SelectedArticleNumberElement?.Name}",
            };

            var customInputData = Configuration.CustomInputDataConfiguration;
            if (customInputData.Enabled)
            {
                // A header line is followed by one line per row, each with its column values
                // joined by semicolons.
                lines.Add(string.Join(";", customInputData.Headers));
                lines.AddRange(customInputData.Rows.Select(r => string.Join(";", r.Columns.Select(c => c.Value))));
            }

            lines.Add("Vcsel Index;Direction;Signal");
            lines.AddRange(signals.Select(s => string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", s.X, s.Direction == HotspotPdDirection.Forward ? "Forward" : "Backward", s.Value)));

            var name = result.ProductSerialNumber ?? result.EndCapSerialNumber ?? result.McuId;
            // The start time, to the millisecond, begins the name, and spaces are removed from the
            // serial part. File.WriteAllLines overwrites any file that already has this name.
            var path = System.IO.Path.Combine(GetProjectExportPath(), $"{result.StartTime:yyyyMMdd_HHmmss_fff}_{name?.Replace(" ", "")}_{(failed ? "FAIL" : "PASS")}.csv");
            Directory.CreateDirectory(GetProjectExportPath());
            File.WriteAllLines(path, lines);
            return path;
        }

        private void SetStatus(AirSensorProductionTestStatus status)
        {
            // Every call raises the event, even when the status is unchanged. Callers that hold
            // runLock raise it with the lock still held.
            ProductionTestStatus = status;
            ProductionTestStatusChanged.Raise(this, new ProductionTestStatusChangedEventArgs(status));
        }

        // the status line's colours are WPF's: kept apart, so that the test's logic runs without them
        private void ReportDeviceStatus(string text, bool ok)
        {
            UpdateStatusText.Raise(this, new UpdateStatusTextEventArgs(text, ok ? Colors.Green : Colors.Red));
        }

        private void OnGadgetConnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            ZForceGadgetConnected.Raise(this);
        }

        private void OnGadgetDisconnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            lock (runLock)
            {
                // A disconnect abandons any run and returns to Idle. The end cap number is cleared
                // even when no run was active, so the next unit needs a new scan.
                if (run != null)
                {
                    run = null;
                    SetStatus(AirSensorProductionTestStatus.Idle);
                }

                EndCapSerialNumber = null;
            }

            // Raised after the lock is released.
            ZForceGadgetDisconnected.Raise(this);
        }

        public class MetadataContractContent
        {
            public string VirtualSourceDeviceId { get; set; }
        }

        private class LastSession
        {
            /// <summary>
            /// Persisted in lastSession.json by WriteLastSessionData and read back in OnReady.
            /// </summary>
            public int SerialNumberRunningNumber { get; set; }

            public DateTime LastSessionTime { get; set; }
        }

        private class Run
        {
            public DateTime StartTime { get; set; }

            public string ProductSerialNumber { get; set; }

            public string McuId { get; set; }

            public string FirmwareVersion { get; set; }

            public int SignalFrames { get; set; }

            /// <summary>
            /// Keyed by (hotspot index, direction). Each value keeps X and direction alongside the
            /// running sum, so averaging needs no descriptors.
            /// </summary>
            public Dictionary<(int, HotspotPdDirection), (double X, HotspotPdDirection Direction, long Sum)> SignalSums { get; } = new Dictionary<(int, HotspotPdDirection), (double X, HotspotPdDirection Direction, long Sum)>();

            public List<AirSensorProductionHotspotSignal> AverageSignals { get; set; } = new List<AirSensorProductionHotspotSignal>();

            public List<(double X, double Y)> Touches { get; } = new List<(double X, double Y)>();

            public void AddSignal(int hotspot, double x, HotspotPdDirection direction, ushort value)
            {
                // A missing key yields a default tuple with Sum 0, so the first frame simply
                // stores its own value.
                SignalSums.TryGetValue((hotspot, direction), out var sum);
                SignalSums[(hotspot, direction)] = (x, direction, sum.Sum + value);
            }
        }

        /// <summary>
        /// MEF exports this factory so that the workspace can create items of this type id and
        /// version.
        /// </summary>
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<AirSensorProductionTestProjectItem>
        {
            public Factory()
                : base(AirSensorProductionTestProjectItem.ProjectItemTypeId, AirSensorProductionTestProjectItem.CurrentVersion)
            {
            }
        }
    }
}
