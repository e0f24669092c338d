using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.DeviceInterface.Message;
using NdiZForceDevice = Aldatro.DeviceInterface.Api.Device.IZForceDevice;
using TouchData = Aldatro.DeviceInterface.Api.Payloads.TouchData;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A zForce digitizer (core or air): its mode and data stream, its settings, and its outputs as channels.
    /// </summary>
    public abstract class ZForceDigitizer : ZForceDeviceBase, IZForceDigitizer
    {
        private readonly NdiZForceDevice ndiDevice;
        private readonly ZForceChannel<ZForceTrackingData> trackingChannel;

        private DigitizerMode mode;
        private bool isDataStreamEnabled;
        /// <summary>
        /// The value is kept even when the device rejects it, see SetFixedLedLevelAsync.
        /// </summary>
        private byte? fixedLedLevel;

        protected ZForceDigitizer(ZForceGadget gadget, NdiZForceDevice ndiDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, ndiDevice, deviceCommErrorNotifier)
        {
            this.ndiDevice = ndiDevice;
            trackingChannel = AddChannel<ZForceTrackingData>(ChannelDataType.Tracking, "Tracking", new ChannelDataFormatDescriptor(ChannelDataFormatType.Detection));
            // Unsubscribed in DisposeManaged. Notifications come in on whichever thread the device
            // raises them.
            ndiDevice.NotificationReceived += OnNotificationReceived;
        }

        public event EventHandler IsDataStreamEnabledChanged;
        public event EventHandler ModeChanged;

        public bool IsDataStreamEnabled
        {
            get { return isDataStreamEnabled; }
            // The setter returns at once. The getter keeps the old value until the device accepts
            // the change, and keeps it for good if the call throws.
            set { EnableSafe(value); }
        }

        public DigitizerMode Mode
        {
            get { return mode; }
            // As with IsDataStreamEnabled, Mode changes only after the device has accepted the new
            // operation modes.
            set { ApplyModeSafe(value); }
        }

        /// <summary>The fixed strength of the device's LEDs; null leaves the device's setting as it is.</summary>
        public byte? FixedLedLevel
        {
            get { return fixedLedLevel; }
            // Unlike Mode, the value is stored before the device answers.
            set { SetFixedLedLevelSafe(value); }
        }

        protected abstract IEnumerable<DigitizerMode> SupportedModes { get; }

        public Task<IEnumerable<DigitizerMode>> GetSupportedModesAsync()
        {
            // The list is fixed by the subclass, and the device is not asked.
            return Task.FromResult(SupportedModes);
        }

        /// <summary>Turns on the operation modes that give the data of the channel data types, and turns the others off.</summary>
        public Task ApplyModes(IEnumerable<ChannelDataType> channelDataTypes)
        {
            // Signals needs the Signals operation mode and every other data type needs Detection,
            // and duplicates collapse. Tracking and Gesture give {Detection}, while Tracking and
            // Signals give {Detection, Signals}.
            var operationModes = channelDataTypes.Select(OperationModeOf).Distinct().ToArray();
            // Detection wins over Signals in the reported Mode. An empty list gives None, with
            // every operation mode off. DetectionHid never comes from here.
            var newMode = operationModes.Contains(OperationMode.Detection) ? DigitizerMode.Detection
                : operationModes.Contains(OperationMode.Signals) ? DigitizerMode.PdSignals
                : DigitizerMode.None;
            return ApplyOperationModesAsync(newMode, operationModes);
        }

        public Task ApplyDetectionAndGesture()
        {
            return ApplyModes(new[] { ChannelDataType.Tracking, ChannelDataType.Gesture });
        }

        /// <summary>Switches the data stream on or off; switched on with <paramref name="numSamples"/> above 0, the device stops after that many samples.</summary>
        public async Task EnableNumSamplesAsync(bool enable, int numSamples)
        {
            // If this call throws, the step after it does not run and the property keeps its
            // value.
            await DeviceOperationHelper.HandledDeviceOperationAsync(
                () => ndiDevice.SetEnableAsync(enable ? EnableOptions.Enable : EnableOptions.Disable, numSamples),
                DeviceCommErrorNotifier);
            // The flag and its event follow the device only after the call above has returned.
            SetPropertyBackingField(ref isDataStreamEnabled, enable, () => IsDataStreamEnabledChanged.Raise(this), nameof(IsDataStreamEnabled));
        }

        /// <summary>Sets <see cref="FixedLedLevel"/>; done once the device applied it, failed when it does not.</summary>
        public Task SetFixedLedLevelAsync(byte? value)
        {
            // Stored before the device call, so a failed call still leaves the new value here. A
            // null value sends nothing, and the device keeps its own setting.
            fixedLedLevel = value;
            // Handled passes no performSafeAsync, unlike GetSafe, which the getters below use.
            return value.HasValue ? Handled(() => ndiDevice.SetDiagnosticsSettingsAsync(fixedStrength: value)) : Task.CompletedTask;
        }

        public Task<ResolutionData> GetDeviceResolutionAsyncSafe() => GetSafe(ndiDevice.GetResolutionAsync);

        public Task<DeviceInformationData> GetDeviceInformationAsyncSafe() => GetSafe(ndiDevice.GetDeviceInformationAsync);

        public Task<DeviceConfigurationData> GetDeviceConfigurationAsyncSafe() => GetSafe(ndiDevice.GetDeviceConfigurationAsync);

        public Task<FrequencyData> GetFrequencyAsyncSafe() => GetSafe(ndiDevice.GetFrequencyAsync);

        public Task<TouchModeData> GetTouchModeAsyncSafe() => GetSafe(ndiDevice.GetTouchModeAsync);

        public Task<SnappingFilterData> GetSnappingFilterAsyncSafe() => GetSafe(ndiDevice.GetSnappingFilterAsync);

        public Task<DoubleClickPreventionData> GetDoubleClickPreventionAsyncSafe() => GetSafe(ndiDevice.GetDoubleClickPreventionAsync);

        public Task SetDeviceConfigurationAsync(int? numberOfTrackedTouches = null,
                                                int? trackingMinDistanceMove = null,
                                                SubTouchActiveArea subTouchActiveArea = null,
                                                int? referenceSignalConfig = null,
                                                SizeRestriction sizeRestriction = null,
                                                DetectionMode? detectionMode = null,
                                                int? numberOfReportedTouches = null,
                                                HidDisplaySize hidDisplaySize = null,
                                                FloatingProtection floatingProtection = null)
        {
            return Handled(() => ndiDevice.SetDeviceConfigurationAsync(numberOfTrackedTouches, trackingMinDistanceMove, subTouchActiveArea,
                referenceSignalConfig, sizeRestriction, detectionMode, numberOfReportedTouches, hidDisplaySize, floatingProtection));
        }

        public Task SetFrequencyAsync(int? finger = null, int? stylus = null, int? idle = null)
        {
            return Handled(() => ndiDevice.SetFrequencyAsync(finger, stylus, idle));
        }

        public Task SetTouchModeAsync(TouchMode? touchMode = null, int? clickOnTouchTime = null, int? clickOnTouchRadius = null)
        {
            return Handled(() => ndiDevice.SetTouchModeAsync(touchMode, clickOnTouchTime, clickOnTouchRadius));
        }

        public Task SetDoubleClickPreventionAsync(bool? enabled = null, int? time = null, int? radius = null)
        {
            return Handled(() => ndiDevice.SetDoubleClickPreventionAsync(enabled, time, radius));
        }

        public Task SetSnappingFilterAsync(bool? enabled = null, SnappingDistance left = null, SnappingDistance right = null,
                                           SnappingDistance top = null, SnappingDistance bottom = null)
        {
            return Handled(() => ndiDevice.SetSnappingFilterAsync(enabled, left, right, top, bottom));
        }

        protected ZForceChannel<TData> AddChannel<TData>(ChannelDataType dataType, string name, ChannelDataFormatDescriptor dataFormatDescriptor)
            where TData : class, IChannelData
        {
            var channel = new ZForceChannel<TData>(this, dataType, name, dataFormatDescriptor);
            // Registering the channel as an output lets ApplyOperationModesAsync switch it on and
            // off.
            AddOutput(channel);
            return channel;
        }

        /// <summary>Hands a notification's payload to the channel that carries it.</summary>
        protected virtual void OnNotificationPayload(object payload)
        {
            // Tracking is handled here for both digitizers. Subclasses call this first and then
            // look for their own payloads.
            var touchData = payload as TouchData;
            if (touchData != null)
            {
                trackingChannel.Publish(ToTrackingData(touchData));
            }
        }

        protected override void DisposeManaged()
        {
            // Unsubscribing before base disposal keeps notifications from reaching the channels of
            // a disposed device.
            ndiDevice.NotificationReceived -= OnNotificationReceived;
            base.DisposeManaged();
        }

        private static OperationMode OperationModeOf(ChannelDataType channelDataType)
        {
            // Gestures count as Detection, so the gestures channel is active exactly when tracking
            // is.
            return channelDataType == ChannelDataType.Signals ? OperationMode.Signals : OperationMode.Detection;
        }

        private static IEnumerable<OperationMode> OperationModesOf(DigitizerMode digitizerMode)
        {
            switch (digitizerMode)
            {
                case DigitizerMode.None:
                    // None turns every operation mode off.
                    return new OperationMode[0];
                case DigitizerMode.PdSignals:
                case DigitizerMode.LedLevels:
                    return new[] { OperationMode.Signals };
                case DigitizerMode.DetectionHid:
                case DigitizerMode.HidPositionDetection:
                    return new[] { OperationMode.DetectionHid };
                default:
                    // Detection, Gestures and any other mode turn on Detection alone.
                    return new[] { OperationMode.Detection };
            }
        }

        // kept apart from OnNotificationPayload: the touches hold WPF's Vector3D
        private static ZForceTrackingData ToTrackingData(TouchData touchData)
        {
            // The position and the size each become a Vector3D, field for field.
            return new ZForceTrackingData(touchData.Touches.Select(t => new Touch(
                t.Id,
                t.Event,
                new System.Windows.Media.Media3D.Vector3D(t.X, t.Y, t.Z),
                new System.Windows.Media.Media3D.Vector3D(t.SizeX, t.SizeY, t.SizeZ))));
        }

        private async Task ApplyOperationModesAsync(DigitizerMode newMode, ICollection<OperationMode> operationModes)
        {
            // All three operation modes are set in a single call, either on or off. Any mode not
            // listed is therefore turned off.
            var operationModeData = new OperationModeData(OperationMode.Detection, operationModes.Contains(OperationMode.Detection));
            operationModeData.ToggleOperationMode(OperationMode.Signals, operationModes.Contains(OperationMode.Signals));
            operationModeData.ToggleOperationMode(OperationMode.DetectionHid, operationModes.Contains(OperationMode.DetectionHid));
            // If the device call throws, the channels and Mode stay as they were.
            await Handled(() => ndiDevice.SetOperationModeAsync(operationModeData));

            foreach (var output in Outputs)
            {
                ((IChannelInternalOperations)output).SetIsActive(operationModes.Contains(OperationModeOf(output.DataType)));
            }

            // Mode changes last, once the device and the channels agree with it.
            SetPropertyBackingField(ref mode, newMode, () => ModeChanged.Raise(this), nameof(Mode));
        }

        private async void ApplyModeSafe(DigitizerMode newMode)
        {
            // The property setter cannot await. Catching here keeps exceptions from leaving the
            // async void method, where they would be raised on the synchronization context.
            try
            {
                await ApplyOperationModesAsync(newMode, OperationModesOf(newMode).ToArray());
            }
            catch (Exception)
            {
                // reported to the device communication error notifier
            }
        }

        private async void SetFixedLedLevelSafe(byte? value)
        {
            try
            {
                await SetFixedLedLevelAsync(value);
            }
            catch (Exception)
            {
                // reported to the device communication error notifier
            }
        }

        private async void EnableSafe(bool enable)
        {
            try
            {
                // With 0 the stream is not limited to a number of samples.
                await EnableNumSamplesAsync(enable, 0);
            }
            catch (Exception)
            {
                // reported to the device communication error notifier
            }
        }

        private void OnNotificationReceived(object sender, MessageEventArgs e)
        {
            // Runs on the thread that raised the device's notification, and the channels publish
            // from that thread.
            OnNotificationPayload(e.Message.Payload);
        }

        private Task<T> GetSafe<T>(Func<Task<T>> operation)
        {
            return DeviceOperationHelper.HandledDeviceOperationAsync(operation, DeviceCommErrorNotifier, performSafeAsync: true);
        }

        private Task Handled(Func<Task> operation)
        {
            return DeviceOperationHelper.HandledDeviceOperationAsync(operation, DeviceCommErrorNotifier);
        }
    }
}
