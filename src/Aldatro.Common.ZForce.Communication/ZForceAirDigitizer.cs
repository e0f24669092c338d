namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Interface used to notify host application about device communication errors.
    /// </summary>
    public interface IDeviceCommErrorNotifier
    {
        /// <summary>
        /// Notify the host application about a device communication error.
        /// </summary>
        void ReportDeviceCommunicationError();
    }
}

namespace Aldatro.Common.ZForce.Communication
{
    using System.Collections.Generic;

    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;
    using Aldatro.DeviceInterface.Api.Device;
    using Aldatro.DeviceInterface.Api.Payloads;

    /// <summary>
    /// A zForce air digitizer: tracking, and its signals by hotspot.
    /// </summary>
    public class ZForceAirDigitizer : ZForceDigitizer
    {
        private readonly ZForceChannel<ZForceHotspotsSignalsData> signalsChannel;

        public ZForceAirDigitizer(ZForceGadget gadget, IAirDevice airDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, airDevice, deviceCommErrorNotifier)
        {
            // The channel starts with the empty format. LoadSignalsLayout replaces it once the
            // device answers, so signals that arrive earlier are published with the empty format.
            signalsChannel = AddChannel<ZForceHotspotsSignalsData>(ChannelDataType.Signals, "Signals", HotspotsSignalsFormatDescriptor.Empty);
            // This call is not awaited, so the constructor returns before the layout is read.
            LoadSignalsLayout(airDevice);
        }

        protected override IEnumerable<DigitizerMode> SupportedModes => new[] { DigitizerMode.Detection, DigitizerMode.PdSignals };

        protected override void OnNotificationPayload(object payload)
        {
            base.OnNotificationPayload(payload);

            var signals = payload as Vector;
            if (signals != null)
            {
                // Each payload carries whatever format the channel holds at the moment it arrives.
                signalsChannel.Publish(new ZForceHotspotsSignalsData(signals.Data, (HotspotsSignalsFormatDescriptor)signalsChannel.DataFormatDescriptor));
            }
        }

        // the signals channel's format: the hotspots of the device's signals layout
        private async void LoadSignalsLayout(IAirDevice airDevice)
        {
            var signalsLayout = await DeviceOperationHelper.HandledDeviceOperationAsync(
                airDevice.GetSignalsLayoutAsync,
                DeviceCommErrorNotifier,
                performSafeAsync: true);
            // A null layout, or one without hotspots, keeps the current format.
            if (signalsLayout?.Hotspots != null)
            {
                signalsChannel.DataFormatDescriptor = new HotspotsSignalsFormatDescriptor(signalsLayout);
            }
        }
    }
}
