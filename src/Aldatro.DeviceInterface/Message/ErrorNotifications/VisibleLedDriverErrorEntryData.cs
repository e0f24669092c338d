/*
 * Describes one visible LED driver error entry, with an optional channel index and nullable fault
 * values.
 */
namespace Aldatro.DeviceInterface.Message.ErrorNotifications
{
    public class VisibleLedDriverErrorEntryData
    {
        internal VisibleLedDriverErrorEntryData()
        {
        }

        public int Index { get; internal set; }
        
        public int? LedChannelIndex { get; internal set; }
        
        public bool? Open { get; internal set; }
        
        public bool? Short { get; internal set; }
        
        public bool? Offline { get; internal set; }
    }
}
