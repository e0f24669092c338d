namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    internal class SystemErrorInformation
    {
        internal static SystemErrorInformationData Deserialize(Tlv childTlv)
        {
            return new SystemErrorInformationData
            {
                Identifier = (SystemErrorInformationError)childTlv.Identifier.Tag,
                ErrorFlags = ErrorFlags.Deserialize(childTlv)
            };
        }
    }
}
