namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class SystemErrorInformationData
    {
        internal SystemErrorInformationData()
        {
        }
        
        public SystemErrorInformationError Identifier { get; internal set; }

        public ErrorFlagsData ErrorFlags { get; internal set; }
    }
}
