/*
 * Describes one diode's open and short results. Each result has a matching Applicable flag, and
 * every value is nullable so it can be left unset.
 */
namespace Aldatro.DeviceInterface.Message.ErrorInformation
{
    public class DiodeComponentInformationData
    {
        internal DiodeComponentInformationData()
        {
        }

        public int Index { get; internal set; }

        public bool? Open { get; internal set; }

        public bool? OpenApplicable { get; internal set; }

        public bool? Short { get; internal set; }

        public bool? ShortApplicable { get; internal set; }
    }
}
