/*
 * Pairs one visible LED driver error identifier with its ErrorFlags; VisibleLedDriverInformation
 * adds one when the device reports Offline.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    public class VisibleLedDriverInformationError
    {
        public VisibleLedDriverInformationErrors Identifier { get; set; }
        public ErrorFlags ErrorFlags { get; set; }

        public VisibleLedDriverInformationError(VisibleLedDriverInformationErrors identifier, ErrorFlags errorFlags)
        {
            this.Identifier = identifier;
            this.ErrorFlags = errorFlags;
        }
    }
}
