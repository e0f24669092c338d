/*
 * Converts messages to and from a TLV encoding. Serialize turns the message into a Tlv through
 * Asn1SerializerHelper and writes it at position, and Deserialize parses one Tlv and has the
 * helper build the message from it.
 */
using Aldatro.DeviceInterface.Message;
using System;

namespace Aldatro.DeviceInterface.Serialization.Asn1
{
    class Asn1Serializer : ISerializer
    {
        public void Serialize(IMessage message, byte[] buffer, ref int position)
        {
            Tlv tlv = Asn1SerializerHelper.MessageToTlv(message);
            tlv.Serialize(buffer, ref position);
        }

        public IMessage Deserialize(byte[] buffer, ref int position, int bufferLength)
        {
            // The unread bytes are copied first because Tlv.Deserialize advances position, and the
            // helper needs them as well as the parsed Tlv.
            byte[] dataBuffer = new byte[bufferLength - position];
            Buffer.BlockCopy(buffer, position, dataBuffer, 0, bufferLength - position);
            Tlv tlv = Tlv.Deserialize(buffer, ref position, bufferLength);

            if (tlv == null)
                return null;

            return Asn1SerializerHelper.TlvToMessage(tlv, dataBuffer);
        }

        public IPrettyFormattable ToStructuredIntermediateRepresentation(byte[] data)
        {
            // Parses from the start of data; the final position is not needed.
            int dummy = 0;
            return Tlv.Deserialize(data, ref dummy, data.Length);
        }

        public IMessage StaticResponse(IMessage message)
        {
            // Not supported.
            return null;
        }
    }
}
