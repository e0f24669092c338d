/*
 * Holds the open and short threshold ranges for one visible LED driver.
 */
namespace Aldatro.DeviceInterface.Message.ErrorThresholds
{
    public class VisibleLedDriverThresholdsData
    {
        public int VisibleLedDriverIdentifier { get; set; }

        public ThresholdsData VisibleLedOpenThresholds { get; set; }

        public ThresholdsData VisibleLedShortThresholds { get; set; }
    }
}
