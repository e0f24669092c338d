/*
 * Holds optional bounds, axis reversal, swap and offsets for the active touch area.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class SubTouchActiveArea
    {
        public int? LowBoundX { get; set; }

        public int? LowBoundY { get; set; }

        public int? HighBoundX { get; set; }

        public int? HighBoundY { get; set; }

        public bool? ReverseX { get; set; }

        public bool? ReverseY { get; set; }

        public bool? FlipXY { get; set; }

        public int? OffsetX { get; set; }

        public int? OffsetY { get; set; }
    }
}
