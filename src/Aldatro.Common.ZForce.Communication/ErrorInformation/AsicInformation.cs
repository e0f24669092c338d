/*
 * Builds a model snapshot of one ASIC's diagnostic state from device error information. The index
 * is copied, and each IrLeds and IrPds entry is converted through DiodeComponentInformation. Each
 * error field the device reports becomes an AsicInformationError carrying its ErrorFlags. The
 * diode lists stay null when the source omits them, while the error list always exists and holds
 * one entry per reported error.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using System.Collections.Generic;

    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class AsicInformation
    {
        public int Index { get; set; }

        public List<DiodeComponentInformation> IrLeds { get; set; }

        public List<DiodeComponentInformation> IrPds { get; set; }

        public List<AsicInformationError> AsicInformationErrors { get; set; }

        /// <summary>
        /// Leaves every list null and Index at zero.
        /// </summary>
        public AsicInformation()
        {
        }

        public AsicInformation(AsicInformationData asicInformation)
        {
            this.Index = asicInformation.Index;

            // A null source list leaves the property null rather than empty, so callers need to
            // check for null as well as for an empty list.
            if (asicInformation.IrLeds != null)
            {
                this.IrLeds = new List<DiodeComponentInformation>();
                foreach (
                    DiodeComponentInformationData diodeComponentInformation in
                        asicInformation.IrLeds)
                {
                    this.IrLeds.Add(new DiodeComponentInformation(diodeComponentInformation));
                }
            }

            if (asicInformation.IrPds != null)
            {
                this.IrPds = new List<DiodeComponentInformation>();
                foreach (
                    DiodeComponentInformationData diodeComponentInformation in
                        asicInformation.IrPds)
                {
                    this.IrPds.Add(new DiodeComponentInformation(diodeComponentInformation));
                }
            }

            // Created unconditionally, so after this constructor the list is never null, even when
            // no error is reported.
            this.AsicInformationErrors = new List<AsicInformationError>();

            // Errors are added in a fixed order: Offline, Timeout, OverTemperatureExternalSensor,
            // PorFault, AnalogOrVbgFault, MemoryOverflow, InternalThermalShutdown,
            // ProxResultOverflow. For example, a source with only Timeout and MemoryOverflow set
            // gives two entries, Timeout then MemoryOverflow.
            if (asicInformation.Offline != null)
            {
                // The enum is named in full because inside this class the simple name
                // AsicInformationErrors refers to the list property of that name.
                this.AsicInformationErrors.Add(new AsicInformationError(
                    Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.Offline, new ErrorFlags(asicInformation.Offline)));
            }

            if (asicInformation.Timeout != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.Timeout, new ErrorFlags(asicInformation.Timeout)));
            }

            if (asicInformation.OverTemperatureExternalSensor != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(
                        Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.OverTemperatureExternalSensor, new ErrorFlags(asicInformation.OverTemperatureExternalSensor)));
            }

            if (asicInformation.PorFault != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.PorFault, new ErrorFlags(asicInformation.PorFault)));
            }

            if (asicInformation.AnalogOrVbgFault != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.AnalogOrVbgFault, new ErrorFlags(asicInformation.AnalogOrVbgFault)));
            }

            if (asicInformation.MemoryOverflow != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.MemoryOverflow, new ErrorFlags(asicInformation.MemoryOverflow)));
            }

            if (asicInformation.InternalThermalShutdown != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.InternalThermalShutdown, new ErrorFlags(asicInformation.InternalThermalShutdown)));
            }

            if (asicInformation.ProxResultOverflow != null)
            {
                this.AsicInformationErrors.Add(
                    new AsicInformationError(Aldatro.Common.ZForce.Communication.ErrorInformation.AsicInformationErrors.ProxResultOverflow, new ErrorFlags(asicInformation.ProxResultOverflow)));
            }
        }
    }
}
