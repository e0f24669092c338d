/*
 * Holds a low and high bound. Either bound may be left null.
 */
namespace Aldatro.DeviceInterface.Message.ErrorThresholds
{
    public class ThresholdsData
    {
        public int? Low { get; set; }

        public int? High { get; set; }
    }
}
