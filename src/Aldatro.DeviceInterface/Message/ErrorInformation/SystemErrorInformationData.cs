/*
 * Pairs a system test identifier with its error flags. SystemErrorInformation.Deserialize casts
 * the TLV tag number to the identifier.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    using SystemErrorInformationError = Aldatro.Common.ZForce.Communication.ErrorInformation.SystemErrorInformationErrors;

    public class SystemErrorInformationData
    {
        internal SystemErrorInformationData()
        {
        }
        
        public SystemErrorInformationError Identifier { get; internal set; }

        public ErrorFlagsData ErrorFlags { get; internal set; }
    }
}
