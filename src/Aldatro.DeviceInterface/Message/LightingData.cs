/*
 * Holds lighting state as byte arrays, with an optional global intensity.
 */
namespace Aldatro.DeviceInterface.Message
{
    internal class LightingData
    {
        internal LightingData()
        {
        }

        public byte[] Bitmask { get; internal set; }

        public byte[] State { get; internal set; }

        public float? GlobalIntensity { get; internal set; }
    }
}
