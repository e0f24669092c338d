/*
 * Builds one system test record from a single TLV.
 */
namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;
    using SystemErrorInformationError = Aldatro.Common.ZForce.Communication.ErrorInformation.SystemErrorInformationErrors;

    internal class SystemErrorInformation
    {
        internal static SystemErrorInformationData Deserialize(Tlv childTlv)
        {
            // The identifier comes from the TLV's own tag number, and the flags come from the same
            // TLV's primitive bits. For example, tag 3 gives enum value 3.
            return new SystemErrorInformationData
            {
                Identifier = (SystemErrorInformationError)childTlv.Identifier.Tag,
                ErrorFlags = ErrorFlags.Deserialize(childTlv)
            };
        }
    }
}
