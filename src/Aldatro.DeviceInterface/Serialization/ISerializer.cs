using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Serialization
{
    public interface ISerializer
    {
        void Serialize(IMessage message, byte[] buffer, ref int position);

        /// <summary>
        /// Reads one message from the buffer; null when the buffer holds no whole message.
        /// </summary>
        IMessage Deserialize(byte[] buffer, ref int position, int bufferLength);

        /// <summary>
        /// Builds a readable tree of the raw bytes for display; may return null.
        /// </summary>
        IPrettyFormattable ToStructuredIntermediateRepresentation(byte[] data);

        /// <summary>
        /// The response the serializer gives itself to a request that the device is not asked; null when the device is asked.
        /// </summary>
        IMessage StaticResponse(IMessage message);
    }
}
