/*
 * Converts one ASIC entry of a device error notification into the model. The three optional
 * indexes are copied unchanged, and at most one error is chosen from the nullable error fields.
 * The fields are checked in a fixed priority order, and the first one with a value becomes the
 * AsicError together with its boolean value.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    using Aldatro.DeviceInterface.Message.ErrorNotifications;

    public class AsicErrorEntry
    {
        /// <summary>
        /// Nullable, so an entry can leave any index unset; a null from the source stays null.
        /// </summary>
        public int? Index { get; set; }
        public int? IrLedIndex { get; set; }
        public int? IrPdIndex { get; set; }
        
        public AsicError AsicError { get; set; }

        public AsicErrorEntry(AsicErrorEntryData zForceAsicErrorEntry)
        {
            this.Index = zForceAsicErrorEntry.Index;
            this.IrLedIndex = zForceAsicErrorEntry.IrLedIndex;
            this.IrPdIndex = zForceAsicErrorEntry.IrPdIndex;

            // Only the first field with a value is kept, in the order Open, Short, Offline,
            // Timeout, OverTemperatureExternalSensor, PorFault, AnalogOrVbgFault, MemoryOverflow,
            // InternalThermalShutdown, ProxResultOverflow. For example, Short = true with Timeout
            // = false gives AsicError(Short, true) and Timeout is dropped. If no field has a
            // value, AsicError stays null.
            if (zForceAsicErrorEntry.Open.HasValue)
            {
                this.AsicError = new AsicError(AsicErrors.Open, zForceAsicErrorEntry.Open.Value);
            }
            else if (zForceAsicErrorEntry.Short.HasValue)
            {
                this.AsicError = new AsicError(AsicErrors.Short, zForceAsicErrorEntry.Short.Value);
            }
            else if (zForceAsicErrorEntry.Offline.HasValue)
            {
                this.AsicError = new AsicError(AsicErrors.Offline, zForceAsicErrorEntry.Offline.Value);
            }
            else if (zForceAsicErrorEntry.Timeout.HasValue)
            {
                this.AsicError = new AsicError(AsicErrors.Timeout, zForceAsicErrorEntry.Timeout.Value);
            }
            else if (zForceAsicErrorEntry.OverTemperatureExternalSensor.HasValue)
            {
                this.AsicError = new AsicError(
                    AsicErrors.OverTemperatureExternalSensor,
                    zForceAsicErrorEntry.OverTemperatureExternalSensor.Value);
            }
            else if (zForceAsicErrorEntry.PorFault.HasValue)
            {
                this.AsicError = new AsicError(AsicErrors.PorFault, zForceAsicErrorEntry.PorFault.Value);
            }
            else if (zForceAsicErrorEntry.AnalogOrVbgFault.HasValue)
            {
                this.AsicError = new AsicError(
                    AsicErrors.AnalogOrVbgFault,
                    zForceAsicErrorEntry.AnalogOrVbgFault.Value);
            }
            else if (zForceAsicErrorEntry.MemoryOverflow.HasValue)
            {
                this.AsicError = new AsicError(
                    AsicErrors.MemoryOverflow,
                    zForceAsicErrorEntry.MemoryOverflow.Value);
            }
            else if (zForceAsicErrorEntry.InternalThermalShutdown.HasValue)
            {
                this.AsicError = new AsicError(
                    AsicErrors.InternalThermalShutdown,
                    zForceAsicErrorEntry.InternalThermalShutdown.Value);
            }
            else if (zForceAsicErrorEntry.ProxResultOverflow.HasValue)
            {
                this.AsicError = new AsicError(
                    AsicErrors.ProxResultOverflow,
                    zForceAsicErrorEntry.ProxResultOverflow.Value);
            }
        }
    }
}
