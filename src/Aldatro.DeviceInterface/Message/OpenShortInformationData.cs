/*
 * Holds open and short results for each ASIC, along with an overall error count.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class AsicOpenShortInformation
    {
        internal AsicOpenShortInformation()
        {
        }

        public int AsicIndex { get; internal set; }

        /// <summary>
        /// Each of these four arrays holds one flag for each LED or PD of the ASIC.
        /// </summary>
        public bool[] LedsOpen { get; internal set; }

        public bool[] LedsShort { get; internal set; }

        public bool[] PdsOpen { get; internal set; }

        public bool[] PdsShort { get; internal set; }
    }

    public class OpenShortInformationData
    {
        internal OpenShortInformationData()
        {
        }

        public AsicOpenShortInformation[] AsicOpenShortInformations { get; internal set; }

        /// <summary>
        /// The total is stored as its own value and is not computed from the arrays.
        /// </summary>
        public int TotalNumErrors { get; internal set; }
    }
}
