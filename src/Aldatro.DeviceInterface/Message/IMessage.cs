/*
 * A message with its kind, payload type, payload, device address and raw bytes; IMessage<T>
 * narrows the payload's type.
 */
namespace Aldatro.DeviceInterface.Message
{
    using Aldatro.DeviceInterface.Api.Device;

    public interface IMessage
    {
        MessageType MessageType { get; }

        PayloadType PayloadType { get; }

        object Payload { get; }

        DeviceAddress DeviceAddress { get; }

        byte[] RawData { get; }
    }

    public interface IMessage<out T> : IMessage
    {
        new T Payload { get; }
    }
}
