/*
 * Describes one ASIC error entry. It holds the ASIC index and nullable fault values, so the entry
 * records only the values that are set.
 */
namespace Aldatro.DeviceInterface.Message.ErrorNotifications
{
    public class AsicErrorEntryData
    {
        internal AsicErrorEntryData()
        {
        }

        public int Index { get; internal set; }

        /// <summary>
        /// The diode indexes are nullable, so an entry can name no diode when the fault concerns
        /// the ASIC as a whole.
        /// </summary>
        public int? IrLedIndex { get; internal set; }

        public int? IrPdIndex { get; internal set; }

        public bool? Open { get; internal set; }

        public bool? Short { get; internal set; }

        public bool? Offline { get; internal set; }

        public bool? Timeout { get; internal set; }

        public bool? OverTemperatureExternalSensor { get; internal set; }

        public bool? PorFault { get; internal set; }

        public bool? AnalogOrVbgFault { get; internal set; }

        public bool? MemoryOverflow { get; internal set; }

        public bool? InternalThermalShutdown { get; internal set; }

        public bool? ProxResultOverflow { get; internal set; }
    }
}
