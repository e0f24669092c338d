/*
 * Drives the control panel section of an air sensor production test: it exposes read-only views of
 * the model's test status, statistics, serial and lot numbers and configuration flags, plus
 * commands that open dialogs. Model events arrive from any thread and are marshalled to the UI
 * thread, where they raise PropertyChanged for the affected bindings. Dialog results are written
 * back into the model, and most edits end with Model.StartNewProductionTest() so the next test
 * uses the new values. The session options dialog must complete once per view before
 * HasShownSessionOptionsDialog is set; until then each OnViewServicesAvailable shows it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    /// <summary>
    /// Exported through MEF with a NonShared policy, so each import gets its own instance with its
    /// own lock and dialog flags.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionTestControlPanelSectionViewModel : SectionViewModelBase<AirSensorProductionTestProjectItem>
    {
        /// <summary>
        /// Used only by the running serial number command, to publish the out-of-range error.
        /// </summary>
        [Import] private INotificationServices notificationServices;

        /// <summary>
        /// Set while the end cap scan dialog is open, so a device connect event and the command
        /// cannot stack a second dialog.
        /// </summary>
        private bool isShowingEndCapDialog;
        /// <summary>
        /// Becomes true only at the end of ShowSessionOptionsDialog, after the dialog closes,
        /// whether it was confirmed or cancelled.
        /// </summary>
        private bool HasShownSessionOptionsDialog;
        /// <summary>
        /// Lock state kept only in this view model and flipped by the lock commands; the model
        /// never reads it.
        /// </summary>
        public bool FrontLightGuideLotNumberEnabled { get; private set; } = true;
        public bool ChassiLotNumberEnabled { get; private set; } = true;

        /// <summary>
        /// Each lock icon follows its enabled flag: unlocked when enabled, locked when disabled.
        /// Both start unlocked to match the enabled defaults.
        /// </summary>
        public Uri FrontLightGuideLotNumberLockUri { get; private set; } = StandardIcons.UnlockUri;
        public Uri ChassiLotNumberLockUri { get; private set; } = StandardIcons.UnlockUri;
        public Uri ConfigurationUri { get; } = StandardIcons.SettingsUri;

        /// <summary>
        /// The base receives two nulls and the section title. Async commands wrap the
        /// Task-returning handlers, and plain commands wrap the void ones.
        /// </summary>
        public AirSensorProductionTestControlPanelSectionViewModel()
            : base(null, null, "Control Panel")
        {
            SelectZForceDeviceCommand = CreateAsyncCommand(OnSelectZForceDevice);
            ShowExportedFilesCommand = CreateCommand(OnShowExportedFiles);
            ShowEndCapDialogCommand = CreateAsyncCommand(OnShowEndCapDialog);

            ChassiLotNumberLockCommand = CreateCommand(OnChassiLotNumberLockPressed);
            FrontLightGuideLotNumberLockCommand = CreateCommand(OnFrontLightGuideLotNumberLockPressed);
            SetRunningSerialNumberCommand = CreateAsyncCommand(OnSetRunningSerialNumberPressed);
            ShowSignalGraphCommand = CreateAsyncCommand(OnShowSignalGraphPressed);
            EditConfigurationCommand = CreateAsyncCommand(OnEditConfigurationPressed);
            ShowCustomInputDataCommand = CreateAsyncCommand(OnShowCustomInputDataPressed);
            ToggleLensAdjustmentsCommand = CreateCommand(OnToggleLensAdjustmentsPressed);
            // Only this command has a can-execute predicate; OnConfigurationChanged calls
            // UpdateCommands so it is evaluated again.
            ShowFirmwareFlasherCommand = CreateAsyncCommand(OnShowFirmwareFlasherPresssed, CanShowFirmwareFlasher);
        }

        public ICommand SelectZForceDeviceCommand { get; }
        public ICommand ChassiLotNumberLockCommand { get; }
        public ICommand FrontLightGuideLotNumberLockCommand { get; }
        public ICommand ShowExportedFilesCommand { get; }
        public ICommand ShowEndCapDialogCommand { get; }
        public ICommand SetRunningSerialNumberCommand { get; }
        public ICommand ShowSignalGraphCommand { get; }
        public ICommand EditConfigurationCommand { get; }
        public ICommand ShowCustomInputDataCommand { get; }
        public ICommand ToggleLensAdjustmentsCommand { get; }
        public ICommand ShowFirmwareFlasherCommand { get; }

        /// <summary>
        /// Read live from the model. Change notification is filtered in
        /// OnProductionTestStatusChanged, so bindings refresh only on final states.
        /// </summary>
        public AirSensorProductionTestStatus Status => Model.ProductionTestStatus;
        /// <summary>
        /// LatestUniqueTestResults is enumerated again on every get, here and once more in each
        /// percentage below.
        /// </summary>
        public int NumberOfTestResults => Model.LatestUniqueTestResults.Count();
        /// <summary>
        /// Returns a percentage, not a count: 8 results with 6 passed gives 100.0 * 6 / 8 = 75.0.
        /// With zero results it returns 0.0 rather than dividing by zero.
        /// </summary>
        public double NumberOfPassedTests => NumberOfTestResults > 0 ? (100.0 * Model.LatestUniqueTestResults.Count(r => r.Status == AirSensorProductionTestStatus.Passed)) / NumberOfTestResults : 0.0;
        /// <summary>
        /// Same calculation for failures. Passed plus failed stays below 100 when some results
        /// carry another status.
        /// </summary>
        public double NumberOfFailedTests => NumberOfTestResults > 0 ? (100.0 * Model.LatestUniqueTestResults.Count(r => r.Status == AirSensorProductionTestStatus.Failed)) / NumberOfTestResults : 0.0;
        /// <summary>
        /// These Using flags and FirmwareFlasherEnabled read the live configuration;
        /// NotifyAllPropertiesChanged in OnConfigurationChanged refreshes them after a
        /// configuration change.
        /// </summary>
        public bool UsingEndCapSerialNumber => Model.Configuration.SerialNumbersConfiguration.EndCapSerialNumberEnabled;
        public bool UsingFrontLightGuideLotNumber => Model.Configuration.SerialNumbersConfiguration.FrontLightGuideLotNumberEnabled;
        public bool UsingChassiLotNumber => Model.Configuration.SerialNumbersConfiguration.ChassiLotNumberEnabled;
        public bool UsingPrinter => Model.Configuration.LabelPrinterConfiguration.Enabled;
        public bool UsingSerialNumber => Model.Configuration.SerialNumbersConfiguration.ProductSerialNumberEnabled;
        public bool UsingCustomInputData => Model.Configuration.CustomInputDataConfiguration.Enabled;
        public bool FirmwareFlasherEnabled => Model.Configuration.GeneralConfiguration.FirmwareFlasherEnabled;
        public bool CalculateLensAdjustments => Model.LensAdjustmentsOn;
        public bool UsingLensAdjustments => Model.Configuration.GeneralConfiguration.LensAdjustmentsEnabled;

        /// <summary>
        /// Computed by the model on every get. It is re-raised after a new result, a device connect
        /// or disconnect, and a running number change.
        /// </summary>
        public string SerialNumber => Model.GetCurrentSerialNumber();
        /// <summary>
        /// Setting a lot number stores it and then restarts the production test, so the next run is
        /// recorded with the new lot.
        /// </summary>
        public string ChassiLotNumber
        {
            get => Model.ChassiLotNumber;
            set
            {
                Model.ChassiLotNumber = value;
                Model.StartNewProductionTest();
            }
        }
        
        public string EndCapSerialNumber => Model.EndCapSerialNumber;
        /// <summary>
        /// Same store-then-restart order as ChassiLotNumber.
        /// </summary>
        public string FrontLightGuideLotNumber
        {
            get => Model.FrontLightGuideLotNumber;
            set
            {
                Model.FrontLightGuideLotNumber = value;
                Model.StartNewProductionTest();
            }
        }
        
        public string BuildConfigTitle => Model.BuildConfigTitle;
        public double TouchTestThreshold => Model.TouchTestThreshold;
        public int SignalTestThreshold => Model.SignalTestThreshold;
        public int StationID => Model.Configuration.GeneralConfiguration.StationID;
        /// <summary>
        /// Returns the device's display name when the selected device resolves. If an id is set but
        /// no device resolves, it returns a message with that id; with no id it returns a
        /// placeholder.
        /// </summary>
        public string VirtualDeviceDescriptor
        {
            get
            {
                var virtualDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice();

                if (virtualDevice != null)
                {
                    return virtualDevice.GetDisplayName();
                }

                return Model.VirtualChannelsComponent.VirtualSourceDeviceId != null
                    ? $"Selected device not available ({Model.VirtualChannelsComponent.VirtualSourceDeviceId})"
                    : "(No device selected)";
            }
        }

        /// <summary>
        /// Predicate of ShowFirmwareFlasherCommand; the command is disabled while the model has no
        /// firmware flasher.
        /// </summary>
        public bool CanShowFirmwareFlasher()
        {
            return Model.FirmwareFlasher != null;
        }

        /// <summary>
        /// Subscribes five model handlers. OnUnsubscribeFromModel removes the same five, so any
        /// handler added here must also be removed there.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.ProductionTestStatusChanged += OnProductionTestStatusChanged;
            Model.NewProductionTestResult += OnNewProductionTestResult;
            Model.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            Model.ZForceGadgetConnected += OnZForceGadgetConnected;
            Model.ConfigurationChanged += OnConfigurationChanged;
        }

        /// <summary>
        /// Detaches the handlers before calling the base, mirroring the subscribe order in reverse.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.ProductionTestStatusChanged -= OnProductionTestStatusChanged;
            Model.NewProductionTestResult -= OnNewProductionTestResult;
            Model.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
            Model.ZForceGadgetConnected -= OnZForceGadgetConnected;
            Model.ConfigurationChanged -= OnConfigurationChanged;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// When the selected virtual device wraps a ZForceDigitizer and no end cap serial is set
        /// yet, the connect handler is reused to prompt for the scan. The session options dialog is
        /// then queued on the UI thread until it has once completed.
        /// </summary>
        protected override void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();

            if (Model.VirtualChannelsComponent.GetVirtualSourceDevice() is IVirtualZForceDevice virtualZforceDevice
                && virtualZforceDevice.GetZForceDevice() is Common.ZForce.Communication.ZForceDigitizer
                && string.IsNullOrEmpty(Model.EndCapSerialNumber))
            {
                OnZForceGadgetConnected(this, EventArgs.Empty);
            }

            if (!HasShownSessionOptionsDialog)
            {
                InvokeOnUIThread(() =>
                {
                    ShowSessionOptionsDialog();
                });
            }
        }

        /// <summary>
        /// EndCapSerialNumber is always re-raised. Status is raised only for states other than
        /// NotTested, Testing and ExportingResult, so the bound status shows only the other states,
        /// such as a pass or fail.
        /// </summary>
        private void OnProductionTestStatusChanged(object sender, ProductionTestStatusChangedEventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(EndCapSerialNumber));
                
                if (e.Status == AirSensorProductionTestStatus.NotTested || e.Status == AirSensorProductionTestStatus.Testing || e.Status == AirSensorProductionTestStatus.ExportingResult)
                {
                    return;
                }

                NotifyPropertyChanged(nameof(Status));
            });
        }

        /// <summary>
        /// A new result changes the count, both percentages and possibly the serial number, so all
        /// four bindings are refreshed together.
        /// </summary>
        private void OnNewProductionTestResult(object sender, NewProductionTestResultEventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(NumberOfTestResults));
                NotifyPropertyChanged(nameof(NumberOfPassedTests));
                NotifyPropertyChanged(nameof(NumberOfFailedTests));
                NotifyPropertyChanged(nameof(SerialNumber));
            });
        }

        /// <summary>
        /// On disconnect the end cap and product serial bindings are refreshed; the handler changes
        /// no stored values.
        /// </summary>
        private void OnZForceGadgetDisconnected(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(EndCapSerialNumber));
                NotifyPropertyChanged(nameof(SerialNumber));
            });
        }

        /// <summary>
        /// Prompts for the end cap serial only when end cap serial numbers are enabled. Because the
        /// dialog is awaited, SerialNumber is raised on the UI thread right after the dialog is
        /// shown, before it closes.
        /// </summary>
        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            if (UsingEndCapSerialNumber)
            {
                InvokeOnUIThread(() =>
                {
                    OnShowEndCapDialog();
                    NotifyPropertyChanged(nameof(SerialNumber));
                });
            }
        }

        /// <summary>
        /// A configuration change can affect any derived property and the firmware flasher's
        /// can-execute, so every binding and command is refreshed.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            NotifyAllPropertiesChanged();
            UpdateCommands();
        }

        /// <summary>
        /// Returns at once if a scan dialog is already open. AutoClose is set to true on the
        /// dialog. On confirm the scanned value is stored and the test restarted; on cancel the
        /// previous value stays. The guard flag is cleared either way.
        /// </summary>
        private async Task OnShowEndCapDialog()
        {
            if (isShowingEndCapDialog)
            {
                return;
            }

            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SerialNumberDialogViewModel>())
            {
                dialogViewModel.AutoClose = true;
                dialogViewModel.Text = "Scan End Cap Serial Number:";

                isShowingEndCapDialog = true;
                if (await DialogServices.ShowDialog(dialogViewModel, null, true, false))
                {
                    Model.EndCapSerialNumber = dialogViewModel.SerialNumber;
                    Model.StartNewProductionTest();
                }

                isShowingEndCapDialog = false;
                NotifyPropertyChanged(nameof(EndCapSerialNumber));
            }
        }
        /// <summary>
        /// Fills the dialog from the model's threshold titles and the article number configuration.
        /// It then applies the choices, marks the dialog as shown and restarts the test with the
        /// new settings.
        /// </summary>
        private async Task ShowSessionOptionsDialog()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<AirSensorProductionSessionOptionsDialogViewModel>())
            {
                dialogViewModel.Thresholds = Model.TestThresholdTitles;
                // Preselects the first threshold title; a null list leaves the selection null.
                dialogViewModel.SelectedThreshold = dialogViewModel.Thresholds?.FirstOrDefault();
                dialogViewModel.UsingFirmwareRestriction = Model.Configuration.FirmwareConfiguration.RestrictFirmwareTypeEnabled;
                // Both flags need article numbers enabled and a non-null, non-empty list; a null
                // list makes the comparison false.
                dialogViewModel.UsingArticleNumbers = Model.Configuration.ArticleNumbersConfiguration.Enabled && Model.Configuration.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers?.Count > 0;
                dialogViewModel.UsingArticleNumberElements = Model.Configuration.ArticleNumbersConfiguration.Enabled && Model.Configuration.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers?.Count > 0;
                dialogViewModel.ConfigurationArticleNumbers = Model.Configuration.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers;
                dialogViewModel.ArticleNumbers = Model.Configuration.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers?.Select(a => a.Name).ToList();
                // Only a non-empty name list gets a default selection; otherwise
                // SelectedArticleNumber keeps whatever the dialog model starts with.
                if (dialogViewModel.ArticleNumbers?.Count > 0)
                {
                    dialogViewModel.SelectedArticleNumber = dialogViewModel.ArticleNumbers?.FirstOrDefault();
                }

                bool dialogResult = await DialogServices.ShowDialog(dialogViewModel, null, true, false);

                // A cancelled dialog or an empty selection both fall back to the threshold named
                // "Default Fallback".
                if (dialogResult && !string.IsNullOrEmpty(dialogViewModel.SelectedThreshold))
                {
                    Model.SetTestThreshold(dialogViewModel.SelectedThreshold);
                }
                else
                {
                    Model.SetTestThreshold("Default Fallback");
                }

                // These restrictions and the article number choice are copied from the dialog even
                // when it was cancelled.
                Model.RestrictToMac = dialogViewModel.UsingMac;
                Model.RestrictToStandard = dialogViewModel.UsingStandard;
                // Finds the configured article number by exact name; a null list or no match
                // yields null. The element is then looked up inside that entry the same way.
                Model.SelectedArticleNumber = Model.Configuration.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers?.FirstOrDefault(a => a.Name.Equals(dialogViewModel.SelectedArticleNumber));
                Model.SelectedArticleNumberElement = Model.SelectedArticleNumber?.Elements?.FirstOrDefault(a => a.Name.Equals(dialogViewModel.SelectedArticleNumberElement));

                HasShownSessionOptionsDialog = true;
                Model.StartNewProductionTest();
            }
        }

        /// <summary>
        /// Only devices implementing IVirtualZForceDevice can be picked. Cancelling leaves the
        /// current selection unchanged. A confirmed dialog with no selection passes a null id to
        /// SelectVirtualSourceDevice.
        /// </summary>
        private async Task OnSelectZForceDevice()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
            {
                dialogViewModel.SelectedVirtualDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice();
                dialogViewModel.SelectableDeviceFilter = device => device is IVirtualZForceDevice;

                if (!await DialogServices.ShowDialog(dialogViewModel))
                {
                    return;
                }

                Model.VirtualChannelsComponent.SelectVirtualSourceDevice(dialogViewModel.SelectedVirtualDevice?.Id);
                NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
            }
        }

        /// <summary>
        /// Opens the model's export folder through StartExplorer.
        /// </summary>
        private void OnShowExportedFiles()
        {
            StartExplorer(Model.GetProjectExportPath());
        }

        /// <summary>
        /// UseShellExecute lets the operating system's shell open the path with its default
        /// handler.
        /// </summary>
        private void StartExplorer(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>
        /// AutoClose is false here, so the dialog waits for explicit confirmation. The entered text
        /// is parsed as an int: 100000 is rejected with a ten-second error notification, while
        /// 99999 is stored along with today's date and written to disk.
        /// </summary>
        private async Task OnSetRunningSerialNumberPressed()
        {
            using (var dialog = ViewModelFactory.CreateViewModel<SerialNumberDialogViewModel>())
            {
                dialog.AutoClose = false;
                dialog.Text = "Enter Serial (CCCCC) Start Number:";

                if (await DialogServices.ShowDialog(dialog, null, true, false))
                {
                    // Convert.ToInt32 parses the dialog's SerialNumber text into the running
                    // number.
                    int serialRunningNumber = Convert.ToInt32(dialog.SerialNumber);
                    if (serialRunningNumber > 99999)
                    {
                        BasicNotification notification = (BasicNotification)notificationServices.CreateNotification("basic-notification", NotificationCategory.Error, "Number Format Error", "Running serial value cannot be greater than 99999. The running part of the serial number is (CCCCC) of (AAAAAA BB CCCCC)");
                        notification.Duration = TimeSpan.FromMilliseconds(10000);
                        notificationServices.PublishNotification(notification);
                        return;
                    }
                    // The running number, today's date and the write happen only after the range
                    // check passes.
                    Model.SerialNumberRunningNumber = serialRunningNumber;
                    Model.LastSessionTime = DateTime.Today;
                    Model.WriteLastSessionData();
                    NotifyPropertyChanged(nameof(SerialNumber));
                }
            }
        }

        /// <summary>
        /// The dialog edits a deep copy, so cancelling leaves the live configuration untouched. On
        /// confirm the edited copy replaces the configuration and is saved. The session options
        /// dialog is then queued again, since thresholds and article numbers may have changed.
        /// </summary>
        private async Task OnEditConfigurationPressed()
        {
            AirSensorProductionConfiguration tempConfig = Model.Configuration.DeepCopy();
            // Import and export are passed as delegates so the dialog can load or save files
            // through the model.
            using (var dialog = new AirSensorProductionConfigurationDialogViewModel(tempConfig, OnImportConfiguration, OnExportConfiguration, Model.BuildConfigTitle, Model.TouchTestThreshold, Model.SignalTestThreshold, Model.TestThresholdTitles))
            {
                if (await DialogServices.ShowDialog(dialog, null, true, false))
                {
                    Model.Configuration = dialog.Model;
                    Model.SaveConfiguration(Model.Configuration);
                    InvokeOnUIThread(() =>
                    {
                        ShowSessionOptionsDialog();
                    });
                }
            }
        }

        /// <summary>
        /// Edits only the custom input data section of a deep copy. On confirm that section is
        /// copied back, the whole configuration is saved and the test restarted.
        /// </summary>
        private async Task OnShowCustomInputDataPressed()
        {
            AirSensorProductionConfiguration tempConfig = Model.Configuration.DeepCopy();
            using (var dialog = new AirSensorProductionCustomInputDataUserInputDialogViewModel(tempConfig.CustomInputDataConfiguration))
            {
                if (await DialogServices.ShowDialog(dialog, null, true, false))
                {
                    Model.Configuration.CustomInputDataConfiguration = dialog.Model;
                    Model.SaveConfiguration(Model.Configuration);
                    Model.StartNewProductionTest();
                }
            }
        }

        /// <summary>
        /// The model toggles lens adjustments and returns true when it fills targetPath by ref, in
        /// which case that path is opened. The binding is refreshed in both cases.
        /// </summary>
        private void OnToggleLensAdjustmentsPressed()
        {
            string targetPath = "";
            if (Model.ToggleLensAdjustments(ref targetPath))
            {
                StartExplorer(targetPath);
            }

            NotifyPropertyChanged(nameof(CalculateLensAdjustments));
        }

        /// <summary>
        /// The flasher view model is activated before the dialog and deactivated once it closes;
        /// the result is ignored.
        /// </summary>
        private async Task OnShowFirmwareFlasherPresssed()
        {
            using (var dialogViewModel = new AirSensorProductionFirmwareFlasherDialogViewModel(Model.FirmwareFlasher))
            {
                dialogViewModel.Activate();
                await DialogServices.ShowDialog(dialogViewModel, null, false, false);
                dialogViewModel.Deactivate();
            }
        }

        /// <summary>
        /// Delegates handed to the configuration dialog; both work on the configuration instance
        /// the dialog passes in.
        /// </summary>
        private AirSensorProductionConfiguration OnImportConfiguration(string path, AirSensorProductionConfiguration config)
        {
            return Model.ImportConfiguration(path, config);
        }

        private void OnExportConfiguration(string path, AirSensorProductionConfiguration config)
        {
            Model.ExportConfiguration(path, config);
        }

        /// <summary>
        /// Does nothing when there are no averaged signal samples. The y axis must fit both the
        /// samples and the threshold: a sample maximum of 300 with a threshold of 250 gives
        /// maxSignal 300 and an axis maximum of 420, leaving 120 units of headroom.
        /// </summary>
        private async Task OnShowSignalGraphPressed()
        {
            var samples = Model.LastTestAverageSignalDataSamples?.ToList();
            if (samples == null || samples.Count == 0)
            {
                return;
            }

            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SignalGraphDialogViewModel>())
            {
                // The threshold is cast to ushort for Math.Max, matching the type of the sample
                // values.
                ushort maxSignal = Math.Max(samples.Max(s => s.Value), (ushort)Model.SignalTestThreshold);

                // The plot title shows the MCU id of the last test that produced these samples.
                var plotModel = new PlotModel { Title = "MCUID: " + Model.LastTestSignalDataSamplesMcuId };
                plotModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Bottom,
                    Title = "Vcsel Index",
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid
                });
                plotModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Title = "Signal Value",
                    Minimum = 0,
                    Maximum = maxSignal + 120,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid
                });

                // A fill with zero alpha makes the markers hollow, so overlapping backward and
                // forward points stay visible.
                var backwardSeries = new ScatterSeries()
                {
                    Title = "Backward Signals",
                    MarkerType = MarkerType.Square,
                    MarkerStrokeThickness = 2,
                    MarkerStroke = OxyColors.Teal,
                    MarkerFill = OxyColor.FromArgb(0, 0, 0, 0)
                };

                List<SignalGraphDataPoint> backwardDataPoints = new List<SignalGraphDataPoint>();
                // Each sample is wrapped with its X cast to int; the tracker's {VcselIndex} and
                // {Direction} placeholders are read from these wrappers.
                foreach (var sample in samples.Where(s=> s.Direction == HotspotPdDirection.Backward))
                {
                    backwardDataPoints.Add(new SignalGraphDataPoint((int)sample.X, sample));
                }

                backwardSeries.ItemsSource = backwardDataPoints;
                // In OxyPlot's tracker format, {0} is the series title and {3}/{4} are the y axis
                // title and value; the named placeholders come from item properties.
                backwardSeries.TrackerFormatString = "{0} " + Environment.NewLine +
                                                   "Vcsel Index: {VcselIndex} " + Environment.NewLine +
                                                   "{3}: {4} " + Environment.NewLine +
                                                   "Direction: {Direction} ";

                // Forward samples use triangles in a different colour so both directions can be
                // told apart on one plot.
                var forwardSeries = new ScatterSeries() 
                {
                    Title = "Forward Signals",
                    MarkerType = MarkerType.Triangle,
                    MarkerStrokeThickness = 2,
                    MarkerStroke = OxyColors.Blue,
                    MarkerFill = OxyColor.FromArgb(0, 0, 0, 0)
                };
                List<SignalGraphDataPoint> forwardDataPoints = new List<SignalGraphDataPoint>();
                foreach (var sample in samples.Where(s => s.Direction == HotspotPdDirection.Forward))
                {
                    forwardDataPoints.Add(new SignalGraphDataPoint((int)sample.X, sample));
                }

                forwardSeries.ItemsSource = forwardDataPoints;
                forwardSeries.TrackerFormatString = "{0} " + Environment.NewLine +
                                                    "Vcsel Index: {VcselIndex} " + Environment.NewLine +
                                                    "{3}: {4} " + Environment.NewLine +
                                                    "Direction: {Direction} ";

                // The red threshold line runs from x = 0 to the largest sample X at the model's
                // signal threshold.
                double maxVscRow = samples.Select(s => s.X).Max();
                var thresholdSeries = new LineSeries()
                {
                    Title = "Threshold",
                    MarkerType = MarkerType.None,
                    Color = OxyColors.Red,
                };
                thresholdSeries.Points.Add(new DataPoint(0, Model.SignalTestThreshold));
                thresholdSeries.Points.Add(new DataPoint(maxVscRow, Model.SignalTestThreshold));

                // Series are added backward, forward, then threshold.
                plotModel.Series.Add(backwardSeries);
                plotModel.Series.Add(forwardSeries);
                plotModel.Series.Add(thresholdSeries);

                dialogViewModel.PlotModel = plotModel;

                // The flag arguments differ from the firmware flasher call in the last position;
                // nothing is done with the dialog result.
                await DialogServices.ShowDialog(dialogViewModel, null, false, true);
            }
        }

        /// <summary>
        /// Flips the front light guide lot field's enabled state, swaps the icon to match and
        /// raises both bindings.
        /// </summary>
        private void OnFrontLightGuideLotNumberLockPressed()
        {
            FrontLightGuideLotNumberEnabled = !FrontLightGuideLotNumberEnabled;
            FrontLightGuideLotNumberLockUri = FrontLightGuideLotNumberEnabled ? StandardIcons.UnlockUri : StandardIcons.LockUri;

            NotifyPropertyChanged(nameof(FrontLightGuideLotNumberEnabled));
            NotifyPropertyChanged(nameof(FrontLightGuideLotNumberLockUri));
        }

        /// <summary>
        /// Same toggle for the chassis lot field, using its own flag and icon.
        /// </summary>
        private void OnChassiLotNumberLockPressed()
        {
            ChassiLotNumberEnabled = !ChassiLotNumberEnabled;
            ChassiLotNumberLockUri = ChassiLotNumberEnabled ? StandardIcons.UnlockUri : StandardIcons.LockUri;

            NotifyPropertyChanged(nameof(ChassiLotNumberEnabled));
            NotifyPropertyChanged(nameof(ChassiLotNumberLockUri));
        }
    }
}
