/*
 * Describes one visible LED driver. It holds an index, per-LED results and an offline flag pair,
 * and any of these may stay unset.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class VisibleLedDriverInformationData
    {
        internal VisibleLedDriverInformationData()
        {
        }

        public int Index { get; internal set; }
        
        public DiodeComponentInformationData[] VisibleLeds { get; internal set; }

        public ErrorFlagsData Offline { get; internal set; }
    }
}
