/*
 * Holds threshold sets for the ASICs and for the visible LED drivers.
 */
namespace Aldatro.DeviceInterface.Message.ErrorThresholds
{
    public class ErrorThresholdsData
    {
        public AsicThresholdsData[] AsicsThresholds { get; set; }

        public VisibleLedDriverThresholdsData[] VisibleLedDriversThresholds { get; set; }
    }
}
