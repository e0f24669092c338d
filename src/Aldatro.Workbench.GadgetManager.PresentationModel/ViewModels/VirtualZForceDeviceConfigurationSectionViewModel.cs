/*
 * Shows and edits the settings of a connected digitizer for one VirtualZForceDeviceProjectItem
 * model. When the view model subscribes, or the model reports a connect, disconnect or device
 * change, UpdateDeviceConfiguration reads five blocks of settings (device configuration,
 * frequencies, touch mode, double-click prevention, snapping filter) into nullable backing fields
 * and then refreshes all bindings at once. The first read of each session goes through
 * CheckFirstSessionRead, which checks the protocol version, records the MCU id, keeps a copy of
 * the device's original settings and may replay the user's saved settings. The two commands write
 * either the edited fields or that original copy back in the same five steps and then re-read. A
 * one-shot 400 ms timer keeps both commands disabled until it fires after each write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.Utils;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.GadgetManager.Model;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// NonShared creation policy gives every importer its own instance, so each section keeps its
    /// own fields, timer and flags.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceDeviceConfigurationSectionViewModel : GadgetManagerSectionViewModelBase<VirtualZForceDeviceProjectItem>
    {
        #region Imports

        /// <summary>
        /// Filled by MEF composition; used once in OnCompositionCompleted to fetch the
        /// GadgetManagerConfiguration module.
        /// </summary>
        [Import]
        private IConfigurationServices configurationServices;

        #endregion

        #region Data members

        /// <summary>
        /// Its SizeRestrictionEnabled and DetectionModeEnabled flags decide whether
        /// UpdateDeviceConfiguration refreshes those settings from the device. It must be set
        /// before the first read completes.
        /// </summary>
        private GadgetManagerConfiguration gadgetManagerConfiguration;

        /// <summary>
        /// Starts empty, so the detection mode list shows nothing until CheckFirstSessionRead fills
        /// it from the enum and removes Sweep for protocol versions below 16.
        /// </summary>
        private List<DetectionMode> supportedModes = new List<DetectionMode>();
        /// <summary>
        /// The nullable fields hold the last values read from the device, or edits from the
        /// bindings. Null means the device did not report the value, and null values are passed on
        /// to the digitizer setters as they are.
        /// </summary>
        private int? numberOfTrackedTouches;
        private int? trackingMinDistanceMove;
        private int? lowerBoundX;
        private int? lowerBoundY;
        private int? upperBoundX;
        private int? upperBoundY;
        private bool? reverseX;
        private bool? reverseY;
        private bool? flipXY;
        private int? offsetX;
        private int? offsetY;
        private int? referenceSignalConfig;
        private bool? sizeRestrictionMaxSizeEnabled;
        private int? sizeRestrictionMaxSize;
        private bool? sizeRestrictionMinSizeEnabled;
        private int? sizeRestrictionMinSize;
        private DetectionMode? detectionMode;
        private int? numberOfReportedTouches;
        private int? hidDisplaySizeX;
        private int? hidDisplaySizeY;
        private bool? floatingProtectionEnabled;
        private int? floatingProtectionTime;
        private int? fingerFrequency;
        private int? stylusFrequency;
        private int? idleFrequency;
        private TouchMode? touchMode;
        private int? clickOnTouchTime;
        private int? clickOnTouchRadius;
        /// <summary>
        /// Gate for both commands. A send clears it, and the timer, a connect event or a device
        /// change sets it again.
        /// </summary>
        private bool sendNewDeviceConfigurationEnabled = true;
        /// <summary>
        /// True until CheckFirstSessionRead runs for the current session. Connect and device-change
        /// events set it again so the next read redoes the version and MCU checks.
        /// </summary>
        private bool firstSessionRead = true;
        /// <summary>
        /// Created in OnSubscribeToModel. It is restarted after every write so the commands come
        /// back 400 ms after the last send finishes.
        /// </summary>
        private Timer enableSendNewDeviceConfigurationTimer;
        private bool? doubleClickPreventionEnabled;
        private int? doubleClickPreventionTime;
        private int? doubleClickPreventionRadius;
        private bool? snappingFilterEnabled;
        private int? snappingFilterLeftInner;
        private int? snappingFilterLeftOuter;
        private int? snappingFilterRightInner;
        private int? snappingFilterRightOuter;
        private int? snappingFilterTopInner;
        private int? snappingFilterTopOuter;
        private int? snappingFilterBottomInner;
        private int? snappingFilterBottomOuter;

        #endregion

        #region Constructor

        /// <summary>
        /// The command delegates read sendNewDeviceConfigurationEnabled, so the commands can be
        /// created before any model or device is available.
        /// </summary>
        public VirtualZForceDeviceConfigurationSectionViewModel() : base(null, null, "Device Configuration")
        {
            SendDeviceConfigurationCommand = CreateCommand(SendNewDeviceConfiguration, CanSendNewDeviceConfiguration);
            SendOriginalDeviceConfigurationCommand = CreateCommand(SendOriginalDeviceConfiguration, CanSendOriginalDeviceConfiguration);
        }

        #endregion

        #region Public properties

        public Uri HelpImageUri => StandardIcons.QuestionUri;
        /// <summary>
        /// Private setter; changed only through ChangeDeviceConfigState, which notifies only on a
        /// real change.
        /// </summary>
        public bool DeviceConfigurationAvailable { get; private set; }

        /// <summary>
        /// Pass-through to the model with no change notification of its own. When true,
        /// CheckFirstSessionRead replays the saved DeviceConfiguration to a device whose MCU id
        /// matches the previous one.
        /// </summary>
        public bool SendDeviceConfigurationOnConnect
        {
            get => Model.SendDeviceConfigurationOnConnect;
            set => Model.SendDeviceConfigurationOnConnect = value;
        }

        public ICommand SendDeviceConfigurationCommand { get; }
        public ICommand SendOriginalDeviceConfigurationCommand { get; }

        public int? NumberOfTrackedTouches
        {
            get => numberOfTrackedTouches;
            set => SetPropertyBackingField(ref numberOfTrackedTouches, value);
        }

        public int? TrackingMinDistanceMove
        {
            get => trackingMinDistanceMove;
            set => SetPropertyBackingField(ref trackingMinDistanceMove, value);
        }

        public int? LowerBoundX
        {
            get => lowerBoundX;
            set => SetPropertyBackingField(ref lowerBoundX, value);
        }

        public int? LowerBoundY
        {
            get => lowerBoundY;
            set => SetPropertyBackingField(ref lowerBoundY, value);
        }

        public int? UpperBoundX
        {
            get => upperBoundX;
            set => SetPropertyBackingField(ref upperBoundX, value);
        }

        public int? UpperBoundY
        {
            get => upperBoundY;
            set => SetPropertyBackingField(ref upperBoundY, value);
        }

        public bool? ReverseX
        {
            get => reverseX;
            set => SetPropertyBackingField(ref reverseX, value);
        }

        public bool? ReverseY
        {
            get => reverseY;
            set => SetPropertyBackingField(ref reverseY, value);
        }

        public bool? FlipXY
        {
            get => flipXY;
            set => SetPropertyBackingField(ref flipXY, value);
        }

        public int? OffsetX
        {
            get => offsetX;
            set => SetPropertyBackingField(ref offsetX, value);
        }

        public int? OffsetY
        {
            get => offsetY;
            set => SetPropertyBackingField(ref offsetY, value);
        }

        public int? ReferenceSignalConfig
        {
            get => referenceSignalConfig;
            set => SetPropertyBackingField(ref referenceSignalConfig, value);
        }

        public bool? SizeRestrictionMaxSizeEnabled
        {
            get => sizeRestrictionMaxSizeEnabled;
            set => SetPropertyBackingField(ref sizeRestrictionMaxSizeEnabled, value);
        }

        public int? SizeRestrictionMaxSize
        {
            get => sizeRestrictionMaxSize;
            set => SetPropertyBackingField(ref sizeRestrictionMaxSize, value);
        }

        public bool? SizeRestrictionMinSizeEnabled
        {
            get => sizeRestrictionMinSizeEnabled;
            set => SetPropertyBackingField(ref sizeRestrictionMinSizeEnabled, value);
        }

        public int? SizeRestrictionMinSize
        {
            get => sizeRestrictionMinSize;
            set => SetPropertyBackingField(ref sizeRestrictionMinSize, value);
        }

        public DetectionMode? DetectionMode
        {
            get => detectionMode;
            set => SetPropertyBackingField(ref detectionMode, value);
        }

        /// <summary>
        /// Returns the current supportedModes list. CheckFirstSessionRead replaces the list, and
        /// the later NotifyAllPropertiesChanged makes bindings fetch the new one.
        /// </summary>
        public IEnumerable<DetectionMode> DetectionModes => supportedModes;

        public int? NumberOfReportedTouches
        {
            get => numberOfReportedTouches;
            set => SetPropertyBackingField(ref numberOfReportedTouches, value);
        }

        public int? HidDisplaySizeX
        {
            get => hidDisplaySizeX;
            set => SetPropertyBackingField(ref hidDisplaySizeX, value);
        }

        public int? HidDisplaySizeY
        {
            get => hidDisplaySizeY;
            set => SetPropertyBackingField(ref hidDisplaySizeY, value);
        }

        public bool? FloatingProtectionEnabled
        {
            get => floatingProtectionEnabled;
            set => SetPropertyBackingField(ref floatingProtectionEnabled, value);
        }

        public int? FloatingProtectionTime
        {
            get => floatingProtectionTime;
            set => SetPropertyBackingField(ref floatingProtectionTime, value);
        }

        /// <summary>
        /// The private setter means only this class assigns the frequency, but
        /// SendNewDeviceConfiguration still writes the read value back to the device and saves it.
        /// </summary>
        public int? FingerFrequency
        {
            get => fingerFrequency;
            private set => SetPropertyBackingField(ref fingerFrequency, value);
        }

        public int? StylusFrequency
        {
            get => stylusFrequency;
            private set => SetPropertyBackingField(ref stylusFrequency, value);
        }

        public int? IdleFrequency
        {
            get => idleFrequency;
            private set => SetPropertyBackingField(ref idleFrequency, value);
        }

        /// <summary>
        /// Private setter like the frequencies; the value read from the device is sent back
        /// unchanged with each send.
        /// </summary>
        public TouchMode? TouchMode
        {
            get => touchMode;
            private set => SetPropertyBackingField(ref touchMode, value);
        }

        /// <summary>
        /// Lists every TouchMode value, with no filtering by protocol version, unlike
        /// DetectionModes.
        /// </summary>
        public IEnumerable<TouchMode> TouchModes => Enum.GetValues(typeof(TouchMode)).Cast<TouchMode>();

        public int? ClickOnTouchTime
        {
            get => clickOnTouchTime;
            private set => SetPropertyBackingField(ref clickOnTouchTime, value);
        }

        public int? ClickOnTouchRadius
        {
            get => clickOnTouchRadius;
            private set => SetPropertyBackingField(ref clickOnTouchRadius, value);
        }

        public bool? DoubleClickPreventionEnabled
        {
            get => doubleClickPreventionEnabled;
            set => SetPropertyBackingField(ref doubleClickPreventionEnabled, value);
        }

        public int? DoubleClickPreventionTime
        {
            get => doubleClickPreventionTime;
            set => SetPropertyBackingField(ref doubleClickPreventionTime, value);
        }

        public int? DoubleClickPreventionRadius
        {
            get => doubleClickPreventionRadius;
            set => SetPropertyBackingField(ref doubleClickPreventionRadius, value);
        }

        public bool? SnappingFilterEnabled
        {
            get => snappingFilterEnabled;
            set => SetPropertyBackingField(ref snappingFilterEnabled, value);
        }

        public int? SnappingFilterLeftInner
        {
            get => snappingFilterLeftInner;
            set => SetPropertyBackingField(ref snappingFilterLeftInner, value);
        }

        public int? SnappingFilterLeftOuter
        {
            get => snappingFilterLeftOuter;
            set => SetPropertyBackingField(ref snappingFilterLeftOuter, value);
        }

        public int? SnappingFilterRightInner
        {
            get => snappingFilterRightInner;
            set => SetPropertyBackingField(ref snappingFilterRightInner, value);
        }

        public int? SnappingFilterRightOuter
        {
            get => snappingFilterRightOuter;
            set => SetPropertyBackingField(ref snappingFilterRightOuter, value);
        }

        public int? SnappingFilterTopInner
        {
            get => snappingFilterTopInner;
            set => SetPropertyBackingField(ref snappingFilterTopInner, value);
        }

        public int? SnappingFilterTopOuter
        {
            get => snappingFilterTopOuter;
            set => SetPropertyBackingField(ref snappingFilterTopOuter, value);
        }

        public int? SnappingFilterBottomInner
        {
            get => snappingFilterBottomInner;
            set => SetPropertyBackingField(ref snappingFilterBottomInner, value);
        }

        public int? SnappingFilterBottomOuter
        {
            get => snappingFilterBottomOuter;
            set => SetPropertyBackingField(ref snappingFilterBottomOuter, value);
        }

        #endregion
        #region Framework event overrides

        /// <summary>
        /// The configuration module is looked up only after composition, because
        /// configurationServices is injected by then and not earlier.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            gadgetManagerConfiguration = configurationServices.GetModule<GadgetManagerConfiguration>();
        }

        /// <summary>
        /// Attaches the model events, creates the one-shot timer (AutoReset false, so Elapsed fires
        /// once per Start), then starts the first read without waiting for it.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.ZForceDeviceConnected += OnZForceDeviceConnected;
            Model.ZForceDeviceDisconnected += OnZForceDeviceDisconnected;
            Model.ZForceDeviceChanged += OnZForceDeviceChanged;

            enableSendNewDeviceConfigurationTimer = new Timer(400) { AutoReset = false };
            enableSendNewDeviceConfigurationTimer.Elapsed += OnEnableSendNewDeviceConfigurationTimerElapsed;

            UpdateDeviceConfiguration();
        }

        /// <summary>
        /// Detaches the same three handlers that OnSubscribeToModel attached, before the base class
        /// releases the model.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.ZForceDeviceConnected -= OnZForceDeviceConnected;
            Model.ZForceDeviceDisconnected -= OnZForceDeviceDisconnected;
            Model.ZForceDeviceChanged -= OnZForceDeviceChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Each Get*Async helper returns null when the model has no ZForceDigitizer, and otherwise
        /// returns what the digitizer's Safe variant returns. UpdateDeviceConfiguration treats null
        /// as "not reported".
        /// </summary>
        private async Task<DoubleClickPreventionData> GetDoubleClickPreventionAsync()
        {
            if (Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
                return await digitizer.GetDoubleClickPreventionAsyncSafe();
            return null;

        }

        private async Task<SnappingFilterData> GetSnappingFilterAsync()
        {
            if (Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
                return await digitizer.GetSnappingFilterAsyncSafe();
            return null;

        }

        /// <summary>
        /// A null result from here makes UpdateDeviceConfiguration mark the section as unavailable.
        /// The other four blocks may be null without that effect.
        /// </summary>
        private async Task<DeviceConfigurationData> GetDeviceConfigurationAsync()
        {
            if (Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
                return await digitizer.GetDeviceConfigurationAsyncSafe();
            return null;
        }

        private bool CanSendNewDeviceConfiguration()
        {
            return sendNewDeviceConfigurationEnabled;
        }

        /// <summary>
        /// The restore command also needs a stored original, which exists only after a successful
        /// first session read.
        /// </summary>
        private bool CanSendOriginalDeviceConfiguration()
        {
            return sendNewDeviceConfigurationEnabled && Model?.OriginalDeviceConfiguration != null;
        }

        /// <summary>
        /// Re-enables both commands once the 400 ms after the last write have passed.
        /// </summary>
        private void OnEnableSendNewDeviceConfigurationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            sendNewDeviceConfigurationEnabled = true;
            UpdateCommands();
        }

        /// <summary>
        /// Async void so event handlers and commands can start it without awaiting it. The five
        /// reads run one after another, and nothing is assigned until all of them have finished.
        /// </summary>
        private async void UpdateDeviceConfiguration()
        {
            // Refreshes command state first, because callers such as the connect handler may have
            // just changed sendNewDeviceConfigurationEnabled.
            UpdateCommands();

            var deviceConfig = await GetDeviceConfigurationAsync();
            var frequency = await GetFrequencyAsync();
            var touchModeData = await GetTouchModeAsync();
            var doubleClickPreventionData = await GetDoubleClickPreventionAsync();
            var snappingFilterData = await GetSnappingFilterAsync();

            // Without the main configuration block nothing is shown. The other results are dropped
            // and the fields keep their previous values.
            if (deviceConfig == null)
            {
                ChangeDeviceConfigState(false);
                return;
            }

            // Returns true at once on every read after the first in a session. On the first read
            // it may also write saved settings to the device.
            var success = await CheckFirstSessionRead(deviceConfig, frequency, touchModeData, doubleClickPreventionData, snappingFilterData);
            if (!success)
            {
                ChangeDeviceConfigState(false);
                return;
            }

            // Backing fields are written directly so that no notification fires per value; the
            // NotifyAllPropertiesChanged call at the end refreshes every binding once.
            numberOfTrackedTouches = deviceConfig.NumberOfTrackedTouches;
            trackingMinDistanceMove = deviceConfig.TrackingMinDistanceMove;
            LowerBoundX = deviceConfig.SubTouchActiveArea?.LowBoundX;
            lowerBoundY = deviceConfig.SubTouchActiveArea?.LowBoundY;
            upperBoundX = deviceConfig.SubTouchActiveArea?.HighBoundX;
            upperBoundY = deviceConfig.SubTouchActiveArea?.HighBoundY;
            reverseX = deviceConfig.SubTouchActiveArea?.ReverseX;
            reverseY = deviceConfig.SubTouchActiveArea?.ReverseY;
            flipXY = deviceConfig.SubTouchActiveArea?.FlipXY;
            offsetX = deviceConfig.SubTouchActiveArea?.OffsetX;
            offsetY = deviceConfig.SubTouchActiveArea?.OffsetY;
            referenceSignalConfig = deviceConfig.ReferenceSignalConfig;
            // When the module flag is off, these fields keep their earlier values, and
            // SendNewDeviceConfiguration still sends them.
            if (gadgetManagerConfiguration.SizeRestrictionEnabled)
            {
                sizeRestrictionMaxSizeEnabled = deviceConfig.SizeRestriction?.MaxSizeEnabled;
                sizeRestrictionMaxSize = deviceConfig.SizeRestriction?.MaxSize;
                sizeRestrictionMinSizeEnabled = deviceConfig.SizeRestriction?.MinSizeEnabled;
                sizeRestrictionMinSize = deviceConfig.SizeRestriction?.MinSize;
            }

            // When the flag is off, detectionMode keeps its previous value, which starts as null.
            if (gadgetManagerConfiguration.DetectionModeEnabled)
            {
                detectionMode = deviceConfig.DetectionMode;
            }

            numberOfReportedTouches = deviceConfig.NumberOfReportedTouches;
            hidDisplaySizeX = deviceConfig.HidDisplaySize?.X;
            hidDisplaySizeY = deviceConfig.HidDisplaySize?.Y;
            floatingProtectionEnabled = deviceConfig.FloatingProtection?.Enabled;
            floatingProtectionTime = deviceConfig.FloatingProtection?.Time;
            // A missing frequency, touch mode or double-click block leaves the matching fields
            // null rather than keeping old values.
            fingerFrequency = frequency?.Finger;
            idleFrequency = frequency?.Idle;
            stylusFrequency = frequency?.Stylus;
            touchMode = touchModeData?.CurrentTouchMode;
            clickOnTouchTime = touchModeData?.ClickOnTouchTime;
            clickOnTouchRadius = touchModeData?.ClickOnTouchRadius;
            doubleClickPreventionEnabled = doubleClickPreventionData?.Enabled;
            doubleClickPreventionTime = doubleClickPreventionData?.Time;
            doubleClickPreventionRadius = doubleClickPreventionData?.Radius;
            snappingFilterEnabled = snappingFilterData?.Enabled;
            // Only the snapping filter object itself is null-checked here; each side (Left, Right,
            // Top, Bottom) is read through a plain member access.
            snappingFilterLeftInner = snappingFilterData?.Left.Inner;
            snappingFilterLeftOuter = snappingFilterData?.Left.Outer;
            snappingFilterRightInner = snappingFilterData?.Right.Inner;
            snappingFilterRightOuter = snappingFilterData?.Right.Outer;
            snappingFilterTopInner = snappingFilterData?.Top.Inner;
            snappingFilterTopOuter = snappingFilterData?.Top.Outer;
            snappingFilterBottomInner = snappingFilterData?.Bottom.Inner;
            snappingFilterBottomOuter = snappingFilterData?.Bottom.Outer;

            // The available state is set first and then every property is refreshed, so newly
            // enabled controls show the new values.
            ChangeDeviceConfigState(true);
            NotifyAllPropertiesChanged();
            UpdateCommands();
        }

        private async Task<FrequencyData> GetFrequencyAsync()
        {
            if (Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
            {
                return await digitizer.GetFrequencyAsyncSafe();
            }
            return null;
        }
        private async Task<TouchModeData> GetTouchModeAsync()
        {
            if (Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
            {
                return await digitizer.GetTouchModeAsyncSafe();
            }
            return null;
        }

        /// <summary>
        /// Runs the first-read checks and returns false when the device must not be shown. Any
        /// exception inside, including one from the replay writes, also yields false.
        /// </summary>
        private async Task<bool> CheckFirstSessionRead(DeviceConfigurationData deviceConfig, FrequencyData frequency, TouchModeData touchModeData, DoubleClickPreventionData doubleClickPreventionData, SnappingFilterData snappingFilterData)
        {
            try
            {
                if (!firstSessionRead)
                    return true;
                // Cleared before any await, so the nested UpdateDeviceConfiguration call below and
                // any overlapping reads return true at once. A failed check is not retried until a
                // connect or device-change event sets the flag again.
                firstSessionRead = false;

                if (!(Model.GetZForceDevice().Gadget is ZForceGadget gadget))
                    return false;

                // Rebuilds the list from every DetectionMode value on each first read, so a Sweep
                // entry removed for an older device comes back for a newer one.
                supportedModes = Enum.GetValues(typeof(DetectionMode)).Cast<DetectionMode>().ToList();

                var result = await gadget.GetPlatformInformationAsync();
                // Protocol version folded into one number: major 1, minor 5 gives 1*10+5 = 15.
                // Below 15 the device is rejected, and at 15 Sweep is removed from the modes. If
                // any part is missing the sum is null, neither comparison is true, and the check
                // below decides.
                var version = result?.PlatformInformation?.ProtocolVersion?.Major * 10 +
                              result?.PlatformInformation?.ProtocolVersion?.Minor;
                if (version < 15)
                    return false;
                if (version < 16)
                    supportedModes.Remove(Aldatro.DeviceInterface.Message.DetectionMode.Sweep);

                // An MCU id is required. It becomes CurrentMcuId and is compared with
                // PreviousMcuId to decide whether this is the same physical device.
                if (result?.PlatformInformation == null || result.PlatformInformation?.MCUUniqueIdentifier.Length < 1)
                    return false;
                var id = ByteConverter.ToHexString(result.PlatformInformation.MCUUniqueIdentifier);
                Model.CurrentMcuId = id;
                // A new original copy is taken when none exists yet, when no previous id is known,
                // or when the MCU id changed. Reconnecting the same device therefore keeps the
                // first copy rather than one that already holds replayed settings.
                if (Model.OriginalDeviceConfiguration == null || Model.PreviousMcuId == null || !Model.PreviousMcuId.Equals(id))
                {
                    // Store a copy of original device configuration
                    Model.OriginalDeviceConfiguration = new DeviceConfiguration(deviceConfig, frequency, touchModeData, doubleClickPreventionData, snappingFilterData);
                }

                // The saved settings are replayed only for the same device (matching MCU id) and
                // only when settings were saved earlier by SendNewDeviceConfiguration.
                if (SendDeviceConfigurationOnConnect &&
                    Model.PreviousMcuId != null &&
                    id != null &&
                    Model.DeviceConfiguration != null &&
                    Model.PreviousMcuId.Equals(id))
                {
                    if (!(Model.GetZForceDigitizer() is ZForceDigitizer digitizer))
                        return false;

                    // The write order is the same as in both send commands: device configuration,
                    // frequency, touch mode, double-click prevention, snapping filter.
                    await digitizer.SetDeviceConfigurationAsync(
                        Model.DeviceConfiguration.NumberOfTrackedTouches,
                        Model.DeviceConfiguration.TrackingMinDistanceMove,
                        Model.DeviceConfiguration.SubTouchActiveArea,
                        Model.DeviceConfiguration.ReferenceSignalConfig,
                        Model.DeviceConfiguration.SizeRestriction,
                        Model.DeviceConfiguration.DetectionMode,
                        Model.DeviceConfiguration.NumberOfReportedTouches,
                        Model.DeviceConfiguration.HidDisplaySize,
                        Model.DeviceConfiguration.FloatingProtection);
                    await digitizer.SetFrequencyAsync(Model.DeviceConfiguration.FingerFrequency, Model.DeviceConfiguration.StylusFrequency, Model.DeviceConfiguration.IdleFrequency);
                    await digitizer.SetTouchModeAsync(Model.DeviceConfiguration.TouchModeData.CurrentTouchMode, Model.DeviceConfiguration.TouchModeData.ClickOnTouchTime, Model.DeviceConfiguration.TouchModeData.ClickOnTouchRadius);
                    await digitizer.SetDoubleClickPreventionAsync(Model.DeviceConfiguration.DoubleClickPreventionData.Enabled, Model.DeviceConfiguration.DoubleClickPreventionData.Time, Model.DeviceConfiguration.DoubleClickPreventionData.Radius);
                    await digitizer.SetSnappingFilterAsync(Model.DeviceConfiguration.SnappingFilterData.Enabled, Model.DeviceConfiguration.SnappingFilterData.Left, Model.DeviceConfiguration.SnappingFilterData.Right, Model.DeviceConfiguration.SnappingFilterData.Top, Model.DeviceConfiguration.SnappingFilterData.Bottom);
                    // Reads the values back after the replay. The nested call skips the first-read
                    // check because firstSessionRead is already false, and the outer call then
                    // also assigns the values it read before the replay.
                    UpdateDeviceConfiguration();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Notifies only when the availability actually changes. The success path in
        /// UpdateDeviceConfiguration notifies again anyway.
        /// </summary>
        private void ChangeDeviceConfigState(bool deviceConfig)
        {
            if (deviceConfig == DeviceConfigurationAvailable)
                return;
            DeviceConfigurationAvailable = deviceConfig;
            NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// A new connection re-enables the commands and forces the version and MCU checks again on
        /// the next read.
        /// </summary>
        private void OnZForceDeviceConnected(object sender, EventArgs e)
        {
            sendNewDeviceConfigurationEnabled = true;
            firstSessionRead = true;
            UpdateDeviceConfiguration();
        }

        /// <summary>
        /// Only re-reads; the flags stay as they are, so the section reflects whatever the model
        /// now reports.
        /// </summary>
        private void OnZForceDeviceDisconnected(object sender, EventArgs e)
        {
            UpdateDeviceConfiguration();
        }

        /// <summary>
        /// Treated like a fresh connection, because the new device may have another MCU id or
        /// protocol version.
        /// </summary>
        private void OnZForceDeviceChanged(object sender, EventArgs e)
        {
            sendNewDeviceConfigurationEnabled = true;
            firstSessionRead = true;
            UpdateDeviceConfiguration();
        }

        /// <summary>
        /// Builds the request objects from the backing fields, disables the commands, writes the
        /// five blocks in order, and saves the sent values as Model.DeviceConfiguration. That saved
        /// value is what CheckFirstSessionRead replays on the next connect.
        /// </summary>
        private async void SendNewDeviceConfiguration()
        {
            if (!(Model.GetZForceDigitizer() is ZForceDigitizer digitizer))
                return;

            var activeArea = new SubTouchActiveArea
            {
                HighBoundX = upperBoundX,
                LowBoundX = LowerBoundX,
                HighBoundY = upperBoundY,
                LowBoundY = lowerBoundY,
                ReverseX = reverseX,
                ReverseY = reverseY,
                FlipXY = FlipXY,
                OffsetX = offsetX,
                OffsetY = offsetY
            };

            var sizeRestriction = new SizeRestriction
            {
                MaxSize = sizeRestrictionMaxSize,
                MaxSizeEnabled = sizeRestrictionMaxSizeEnabled,
                MinSize = sizeRestrictionMinSize,
                MinSizeEnabled = sizeRestrictionMinSizeEnabled
            };

            var hidDisplaySize = new HidDisplaySize
            {
                X = hidDisplaySizeX,
                Y = hidDisplaySizeY,
            };

            var floatingProtection = new FloatingProtection
            {
                Enabled = floatingProtectionEnabled,
                Time = floatingProtectionTime
            };


            var doubleClickPrevention = new DoubleClickPreventionData
            {
                Enabled = doubleClickPreventionEnabled,
                Time = doubleClickPreventionTime,
                Radius = doubleClickPreventionRadius
            };

            var snappingFilter = new SnappingFilterData
            {
                Enabled = snappingFilterEnabled,
                Left = new SnappingDistance
                {
                    Inner = snappingFilterLeftInner,
                    Outer = snappingFilterLeftOuter
                },
                Right = new SnappingDistance
                {
                    Inner = snappingFilterRightInner,
                    Outer = snappingFilterRightOuter
                },
                Top = new SnappingDistance
                {
                    Inner = snappingFilterTopInner,
                    Outer = snappingFilterTopOuter
                },
                Bottom = new SnappingDistance
                {
                    Inner = SnappingFilterBottomInner,
                    Outer = SnappingFilterBottomOuter
                }
            };

            var touchModeData = new TouchModeData()
            {
                CurrentTouchMode = touchMode,
                ClickOnTouchTime = clickOnTouchTime,
                ClickOnTouchRadius = clickOnTouchRadius
            };

            // Disabled only after the digitizer check passes, so an early return leaves the
            // commands enabled.
            sendNewDeviceConfigurationEnabled = false;
            UpdateCommands();

            // Each write is awaited before the next starts. If one throws, the later writes and
            // the save below do not run.
            await digitizer.SetDeviceConfigurationAsync(
                numberOfTrackedTouches, 
                trackingMinDistanceMove,
                activeArea,
                referenceSignalConfig,
                sizeRestriction,
                detectionMode,
                numberOfReportedTouches,
                hidDisplaySize,
                floatingProtection);
            await digitizer.SetFrequencyAsync(fingerFrequency, stylusFrequency, idleFrequency);
            await digitizer.SetTouchModeAsync(touchMode, clickOnTouchTime, clickOnTouchRadius);
            await digitizer.SetDoubleClickPreventionAsync(doubleClickPreventionEnabled, doubleClickPreventionTime, doubleClickPreventionRadius);
            await digitizer.SetSnappingFilterAsync(snappingFilterEnabled, snappingFilter.Left, snappingFilter.Right, snappingFilter.Top, snappingFilter.Bottom);

            // Saved only after all five writes return, so the stored settings match what was sent.
            Model.DeviceConfiguration = new DeviceConfiguration
            {
                NumberOfTrackedTouches = numberOfTrackedTouches,
                TrackingMinDistanceMove = trackingMinDistanceMove,
                SubTouchActiveArea = activeArea,
                ReferenceSignalConfig = referenceSignalConfig,
                SizeRestriction = sizeRestriction,
                DetectionMode = detectionMode,
                NumberOfReportedTouches = numberOfReportedTouches,
                HidDisplaySize = hidDisplaySize,
                FloatingProtection = floatingProtection,
                FingerFrequency = fingerFrequency,
                StylusFrequency = stylusFrequency,
                IdleFrequency = idleFrequency,
                TouchModeData = touchModeData,
                SnappingFilterData = snappingFilter,
                DoubleClickPreventionData = doubleClickPrevention
            };

            // The re-read runs without being awaited. The timer restart then holds the commands
            // disabled for 400 ms more, even though UpdateDeviceConfiguration calls UpdateCommands
            // again.
            UpdateDeviceConfiguration();
            enableSendNewDeviceConfigurationTimer.Stop();
            enableSendNewDeviceConfigurationTimer.Start();
        }

        /// <summary>
        /// Restores the copy taken on the first session read, using the same five writes.
        /// Model.DeviceConfiguration is left unchanged, so the next matching connect still replays
        /// the user's saved settings.
        /// </summary>
        private async void SendOriginalDeviceConfiguration()
        {
            if (!(Model.GetZForceDigitizer() is ZForceDigitizer digitizer))
                return;

            // The command's can-execute check already requires the copy; this guard also covers a
            // copy cleared after the check ran.
            if (Model.OriginalDeviceConfiguration == null)
                return;

            sendNewDeviceConfigurationEnabled = false;
            UpdateCommands();

            await digitizer.SetDeviceConfigurationAsync(
                Model.OriginalDeviceConfiguration.NumberOfTrackedTouches,
                Model.OriginalDeviceConfiguration.TrackingMinDistanceMove,
                Model.OriginalDeviceConfiguration.SubTouchActiveArea,
                Model.OriginalDeviceConfiguration.ReferenceSignalConfig,
                Model.OriginalDeviceConfiguration.SizeRestriction,
                Model.OriginalDeviceConfiguration.DetectionMode,
                Model.OriginalDeviceConfiguration.NumberOfReportedTouches,
                Model.OriginalDeviceConfiguration.HidDisplaySize,
                Model.OriginalDeviceConfiguration.FloatingProtection);

            await digitizer.SetFrequencyAsync(Model.OriginalDeviceConfiguration.FingerFrequency, Model.OriginalDeviceConfiguration.StylusFrequency, Model.OriginalDeviceConfiguration.IdleFrequency);

            // Unlike the Get helpers, these sub-blocks are read without null checks, so the copy
            // must have been built with touch mode, double-click and snapping data present.
            await digitizer.SetTouchModeAsync(Model.OriginalDeviceConfiguration.TouchModeData.CurrentTouchMode, Model.OriginalDeviceConfiguration.TouchModeData.ClickOnTouchTime, Model.OriginalDeviceConfiguration.TouchModeData.ClickOnTouchRadius);
            await digitizer.SetDoubleClickPreventionAsync(Model.OriginalDeviceConfiguration.DoubleClickPreventionData.Enabled, Model.OriginalDeviceConfiguration.DoubleClickPreventionData.Time, Model.OriginalDeviceConfiguration.DoubleClickPreventionData.Radius);
            await digitizer.SetSnappingFilterAsync(Model.OriginalDeviceConfiguration.SnappingFilterData.Enabled, Model.OriginalDeviceConfiguration.SnappingFilterData.Left,
                Model.OriginalDeviceConfiguration.SnappingFilterData.Right, Model.OriginalDeviceConfiguration.SnappingFilterData.Top, Model.OriginalDeviceConfiguration.SnappingFilterData.Bottom);

            // The values are read back so the fields show what the device now holds, and then the
            // commands are kept disabled for another 400 ms, as after a normal send.
            UpdateDeviceConfiguration();
            enableSendNewDeviceConfigurationTimer.Stop();
            enableSendNewDeviceConfigurationTimer.Start();

        }

        #endregion
    }
}
