/*
 * Turns a primitive TLV bit string into an ErrorFlagsData object.
 */
namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    internal class ErrorFlags
    {
        internal static ErrorFlagsData Deserialize(Tlv childTlv)
        {
            var errorFlags = new ErrorFlagsData();
            // Bit 0 becomes Applicable and bit 1 becomes Qualified, so the bit string must decode
            // to at least two bits.
            var bits = Tlv.DeserializeBitString(childTlv.PrimitiveData);
            errorFlags.Applicable = bits[0];
            errorFlags.Qualified = bits[1];

            return errorFlags;
        }
    }
}
