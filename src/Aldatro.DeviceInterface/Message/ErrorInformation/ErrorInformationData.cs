/*
 * Holds the top level of an error report. ErrorInformation.Deserialize fills each array from
 * context tags 0, 1 and 2.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class ErrorInformationData
    {
        internal ErrorInformationData()
        {
        }

        public SystemErrorInformationData[] SystemTests { get; internal set; }

        public AsicInformationData[] Asics { get; internal set; }

        public VisibleLedDriverInformationData[] VisibleLedDrivers { get; internal set; }
    }
}
