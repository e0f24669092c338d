/*
 * Holds the open and short test results for one diode, copied from the device data. The values are
 * nullable and copied unchanged, so a value the device leaves null stays null instead of becoming
 * false. The parameterless constructor leaves Index at zero and all four values null.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class DiodeComponentInformation
    {
        public int Index { get; set; }

        public bool? Open { get; set; }

        public bool? OpenApplicable { get; set; }

        public bool? Short { get; set; }

        public bool? ShortApplicable { get; set; }

        public DiodeComponentInformation()
        {
        }

        public DiodeComponentInformation(DiodeComponentInformationData diodeComponentInformation)
        {
            this.Index = diodeComponentInformation.Index;
            this.Open = diodeComponentInformation.Open;
            this.OpenApplicable = diodeComponentInformation.OpenApplicable;
            this.Short = diodeComponentInformation.Short;
            this.ShortApplicable = diodeComponentInformation.ShortApplicable;
        }
    }
}
