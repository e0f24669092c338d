/*
 * Holds finger, stylus and idle frequencies. Any of them may be left null.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class FrequencyData
    {
        public int? Finger { get; internal set; }

        public int? Stylus { get; internal set; }

        public int? Idle { get; internal set; }

        internal FrequencyData()
        {
        }
    }
}
