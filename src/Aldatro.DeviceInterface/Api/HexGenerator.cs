/*
 * Builds ready-to-send request messages for a device and returns them as encoded byte arrays. Each
 * method fills one payload object, wraps it in a Message with MessageType.Request, the matching
 * PayloadType, the address DeviceType.Air index 0 and no raw data, and passes it to
 * MessageLayer.GetHex. The only shared state is the serializer and message layer made in the
 * constructor, which every call reuses.
 */
namespace Aldatro.DeviceInterface.Api
{
    using Aldatro.DeviceInterface.Api.Device;
    using Aldatro.DeviceInterface.Api.Payloads;
    using Aldatro.DeviceInterface.Message;
    using Aldatro.DeviceInterface.MessageLayer;
    using Aldatro.DeviceInterface.Serialization.Asn1;
    using Aldatro.Common.Model.Enums;

    public class HexGenerator
    {
        /// <summary>
        /// Made once per generator and handed to the message layer, which uses it for encoding.
        /// </summary>
        private Asn1Serializer serializer;
        private MessageLayer messageLayer;

        /// <summary>
        /// Wires the message layer to this instance's serializer, so every Get method encodes
        /// through the same pair.
        /// </summary>
        public HexGenerator()
        {
            this.serializer = new Asn1Serializer();
            this.messageLayer = new MessageLayer(this.serializer);
        }

        /// <summary>
        /// Every parameter is optional, and any argument left out stays null on the payload.
        /// FloatingProtection has no parameter here, so it is always null in this message.
        /// </summary>
        public byte[] GetDeviceConfigurationMessage(int? numberOfTrackedTouches = null, int? trackingMinDistanceMove = null, SubTouchActiveArea subTouchActiveArea = null, int? referenceSignalConfig = null, SizeRestriction sizeRestriction = null, DetectionMode? detectionMode = null, int? numberOfReportedTouches = null, HidDisplaySize hidDisplaySize = null)
        {
            var deviceConfigurationData = new DeviceConfigurationData
            {
                NumberOfTrackedTouches = numberOfTrackedTouches,
                TrackingMinDistanceMove = trackingMinDistanceMove,
                SubTouchActiveArea = subTouchActiveArea,
                ReferenceSignalConfig = referenceSignalConfig,
                SizeRestriction = sizeRestriction,
                DetectionMode = detectionMode,
                NumberOfReportedTouches = numberOfReportedTouches,
                HidDisplaySize = hidDisplaySize
            };

            // Every request from this class goes to the Air device at index 0, and the null
            // argument means no raw bytes are attached.
            var message = new Message<DeviceConfigurationData>(MessageType.Request, PayloadType.DeviceConfiguration, deviceConfigurationData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }

        /// <summary>
        /// numSamples defaults to 0, not null, so leaving it out still sets a sample count on the
        /// payload.
        /// </summary>
        public byte[] GetEnableMessage(EnableOptions enableOption, int? numSamples = 0)
        {
            var enableData = new EnableData(enableOption, numSamples);

            var message = new Message<EnableData>(MessageType.Request, PayloadType.Enable, enableData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }

        /// <summary>
        /// The OperationModeData constructor sets the given mode to enable and every other mode
        /// from 0 to 4 to false, so the message carries all five modes.
        /// </summary>
        public byte[] GetOperationMode(OperationMode operationMode, bool enable)
        {
            var operationModeData = new OperationModeData(operationMode, enable);

            var message = new Message<OperationModeData>(MessageType.Request, PayloadType.OperationMode, operationModeData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }

        /// <summary>
        /// Any frequency left out stays null on the payload.
        /// </summary>
        public byte[] GetFrequencyMessage(int? finger = null, int? stylus = null, int? idle = null)
        {
            var frequencyData = new FrequencyData
            {
                Finger = finger,
                Stylus = stylus,
                Idle = idle
            };

            var message = new Message<FrequencyData>(MessageType.Request, PayloadType.Frequency, frequencyData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }

        /// <summary>
        /// Each axis left out stays null on the payload.
        /// </summary>
        public byte[] GetResolutionMessage(int? x = null, int? y = null, int? z = null)
        {
            var resolutionData = new ResolutionData
            {
                X = x,
                Y = y,
                Z = z
            };

            var message = new Message<ResolutionData>(MessageType.Request, PayloadType.Resolution, resolutionData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }

        /// <summary>
        /// The payload is created empty, so this request carries no information fields.
        /// </summary>
        public byte[] GetDeviceInformationMessage()
        {
            var deviceInformationData = new DeviceInformationData();

            var message = new Message<DeviceInformationData>(MessageType.Request, PayloadType.DeviceInformation, deviceInformationData, new DeviceAddress(DeviceType.Air, 0), null);

            return this.messageLayer.GetHex(message);
        }
    }
}
