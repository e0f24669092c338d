using System.Collections.Generic;
using System.Linq;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.ZForce.Communication.Channels.Data;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A zForce core digitizer: tracking, gestures, and its signals by axis: the PD signals in the PdSignals mode, the LED
    /// levels in the LedLevels mode.
    /// </summary>
    public class ZForceCoreDigitizer : ZForceDigitizer
    {
        private readonly ZForceChannel<ZForceGestureData> gesturesChannel;
        private readonly ZForceChannel<ZForceAxesSignalsData> signalsChannel;

        public ZForceCoreDigitizer(ZForceGadget gadget, ICoreDevice coreDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, coreDevice, deviceCommErrorNotifier)
        {
            // Gestures have a fixed format, unlike signals.
            gesturesChannel = AddChannel<ZForceGestureData>(ChannelDataType.Gesture, "Gestures", new ChannelDataFormatDescriptor(ChannelDataFormatType.Gestures));
            // The format starts out Empty and is replaced by the first signals payload.
            signalsChannel = AddChannel<ZForceAxesSignalsData>(ChannelDataType.Signals, "Signals", AxesSignalsFormatDescriptor.Empty);
        }

        protected override IEnumerable<DigitizerMode> SupportedModes =>
            new[] { DigitizerMode.Detection, DigitizerMode.Gestures, DigitizerMode.PdSignals, DigitizerMode.LedLevels };

        protected override void OnNotificationPayload(object payload)
        {
            base.OnNotificationPayload(payload);

            var gesturesData = payload as GesturesData;
            if (gesturesData != null)
            {
                // Gestures are published whatever the mode is.
                gesturesChannel.Publish(new ZForceGestureData(gesturesData));
            }

            // the device streams both in its signals operation mode
            var axes = Mode == DigitizerMode.LedLevels ? (payload as LedLevelsData)?.RawData : (payload as CoreSignalsData)?.RawData;
            if (axes != null)
            {
                PublishSignals(axes);
            }
        }

        // the channel's format follows the axes the device sends
        private void PublishSignals(RawData axes)
        {
            // One descriptor per axis, holding its sample count and its resolution bits as a
            // SamplePrecision.
            var formatDescriptor = new AxesSignalsFormatDescriptor(axes.Axes.Select(a => new SignalsAxisDescriptor(a.Data.Length, (SamplePrecision)a.ResolutionBits)));
            // The descriptor is replaced only when it does not Equal the current one, so its
            // subscribers see a new format only when the axes change.
            if (!formatDescriptor.Equals(signalsChannel.DataFormatDescriptor))
            {
                signalsChannel.DataFormatDescriptor = formatDescriptor;
            }

            // After the step above, the channel's descriptor matches these axes.
            signalsChannel.Publish(new ZForceAxesSignalsData(axes.Axes.Select(a => a.Data), (AxesSignalsFormatDescriptor)signalsChannel.DataFormatDescriptor));
        }
    }
}
