/*
 * Holds optional minimum and maximum size limits, each with its own enabled flag.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class SizeRestriction
    {
        public bool? MaxSizeEnabled { get; set; }

        public int? MaxSize { get; set; }

        public bool? MinSizeEnabled { get; set; }

        public int? MinSize { get; set; }
    }
}
