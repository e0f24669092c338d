/*
 * Holds two flags that ErrorFlags.Deserialize reads from the first and second bits of a bit
 * string.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class ErrorFlagsData
    {
        internal ErrorFlagsData()
        {
        }
        
        public bool Applicable { get; internal set; }

        public bool Qualified { get; internal set; }
    }
}
