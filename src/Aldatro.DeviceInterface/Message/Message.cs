/*
 * Wraps a typed payload with its message type, payload type, device address and optional raw
 * bytes. All of these are read-only once constructed.
 */
namespace Aldatro.DeviceInterface.Message
{
    using Aldatro.DeviceInterface.Api.Device;

    public class Message<T> : IMessage<T>
    {
        public Message(MessageType messageType, PayloadType payloadType, T payload, DeviceAddress deviceAddress, byte[] rawData = null)
        {
            this.MessageType = messageType;
            this.PayloadType = payloadType;
            this.DeviceAddress = deviceAddress;
            this.Payload = payload;
            // rawData defaults to null. HexGenerator passes null explicitly, so locally built
            // requests carry no raw bytes.
            this.RawData = rawData;
        }

        public MessageType MessageType { get; }

        public PayloadType PayloadType { get; }

        public T Payload { get; }

        /// <summary>
        /// Exposes the payload as an object through the non-generic IMessage, so code that does not
        /// know T can still reach it.
        /// </summary>
        object IMessage.Payload => this.Payload;

        public DeviceAddress DeviceAddress { get; }

        public byte[] RawData { get; }

        public override string ToString()
        {
            return $"Message {this.MessageType} : {this.PayloadType}, from {this.DeviceAddress}";
        }
    }
}
