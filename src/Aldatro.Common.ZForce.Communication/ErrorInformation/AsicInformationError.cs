/*
 * Pairs one ASIC error identifier with the ErrorFlags reported for it; AsicInformation creates one
 * for each error the device reports.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    public class AsicInformationError
    {
        public AsicInformationErrors Identifier { get; set; }

        public ErrorFlags ErrorFlags { get; set; }

        public AsicInformationError(AsicInformationErrors identifier, ErrorFlags errorFlags)
        {
            this.Identifier = identifier;
            this.ErrorFlags = errorFlags;
        }
    }
}
