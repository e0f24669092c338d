/*
 * Describes one ASIC in an error information report: its index, per-diode results for its IrLeds
 * and IrPds, and a pair of error flags for each ASIC-level fault.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class AsicInformationData
    {
        internal AsicInformationData()
        {
        }

        public int Index { get; internal set; }

        /// <summary>
        /// This array and IrPds hold one entry for each diode reported. Each entry has its own
        /// Index.
        /// </summary>
        public DiodeComponentInformationData[] IrLeds { get; internal set; }

        public DiodeComponentInformationData[] IrPds { get; internal set; }

        /// <summary>
        /// Each of these fault properties is an Applicable and Qualified pair, read from a bit
        /// string.
        /// </summary>
        public ErrorFlagsData Offline { get; internal set; }

        public ErrorFlagsData Timeout { get; internal set; }

        public ErrorFlagsData OverTemperatureExternalSensor { get; internal set; }

        public ErrorFlagsData PorFault { get; internal set; }

        public ErrorFlagsData AnalogOrVbgFault { get; internal set; }

        public ErrorFlagsData MemoryOverflow { get; internal set; }

        public ErrorFlagsData InternalThermalShutdown { get; internal set; }

        public ErrorFlagsData ProxResultOverflow { get; internal set; }
    }
}
