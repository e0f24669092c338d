/*
 * Holds resolution values for X, Y and Z. Any of them may be left null.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class ResolutionData
    {
        internal ResolutionData()
        {
        }

        public int? X { get; internal set; }

        public int? Y { get; internal set; }

        public int? Z { get; internal set; }
    }
}
