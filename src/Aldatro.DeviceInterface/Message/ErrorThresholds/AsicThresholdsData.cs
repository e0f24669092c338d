/*
 * Holds the open and short threshold ranges for one ASIC's IrLeds and IrPds. The setters are
 * public so callers can build this object.
 */
namespace Aldatro.DeviceInterface.Message.ErrorThresholds
{
    public class AsicThresholdsData
    {
        public int AsicIdentifier { get; set; }

        public ThresholdsData IrLedOpenThresholds { get; set; }

        public ThresholdsData IrLedShortThresholds { get; set; }

        public ThresholdsData IrPdOpenThresholds { get; set; }

        public ThresholdsData IrPdShortThresholds { get; set; }
    }
}
