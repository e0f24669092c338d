/*
 * Holds the ordered list of fields that make up each touch record.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class TouchFormatData
    {
        public TouchBitKey[] TouchDataFields { get; internal set; }
    }
}
