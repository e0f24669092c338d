using System.Collections.Generic;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.ZForce.Communication.Channels.Data;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A zForce core digitizer: tracking and gestures.
    /// </summary>
    public class ZForceCoreDigitizer : ZForceDigitizer
    {
        private readonly ZForceChannel<ZForceGestureData> gesturesChannel;

        public ZForceCoreDigitizer(ZForceGadget gadget, ICoreDevice coreDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, coreDevice, deviceCommErrorNotifier)
        {
            gesturesChannel = AddChannel<ZForceGestureData>(ChannelDataType.Gesture, "Gestures", new ChannelDataFormatDescriptor(ChannelDataFormatType.Gestures));
        }

        protected override IEnumerable<DigitizerMode> SupportedModes =>
            new[] { DigitizerMode.Detection, DigitizerMode.Gestures, DigitizerMode.PdSignals, DigitizerMode.LedLevels };

        protected override void OnNotificationPayload(object payload)
        {
            base.OnNotificationPayload(payload);

            var gesturesData = payload as GesturesData;
            if (gesturesData != null)
            {
                gesturesChannel.Publish(new ZForceGestureData(gesturesData));
            }
        }
    }
}
