/*
 * Holds the HID display size as optional X and Y values.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class HidDisplaySize
    {
        public int? X { get; set; }

        public int? Y { get; set; }
    }
}
