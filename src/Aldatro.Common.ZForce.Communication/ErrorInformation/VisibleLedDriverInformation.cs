/*
 * Builds a model snapshot of one visible LED driver. The index is copied and each reported visible
 * LED becomes a DiodeComponentInformation. An Offline report becomes the only possible entry in
 * the error list. The LED list stays null when the source has none, while the error list always
 * exists and holds zero or one entry.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using System.Collections.Generic;

    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class VisibleLedDriverInformation
    {
        public int Index { get; set; }

        public List<DiodeComponentInformation> VisibleLeds { get; set; }

        public List<VisibleLedDriverInformationError> VisibleLedDriverErrors { get; set; }

        public VisibleLedDriverInformation()
        {
        }

        public VisibleLedDriverInformation(VisibleLedDriverInformationData visibleLedDriverInformation)
        {
            this.Index = visibleLedDriverInformation.Index;

            if (visibleLedDriverInformation.VisibleLeds != null)
            {
                this.VisibleLeds = new List<DiodeComponentInformation>();
                foreach (
                    DiodeComponentInformationData diodeComponentInformation in
                        visibleLedDriverInformation.VisibleLeds)
                {
                    this.VisibleLeds.Add(new DiodeComponentInformation(diodeComponentInformation));
                }
            }
            
            // Created before the check so that it is empty rather than null when Offline is not
            // reported.
            this.VisibleLedDriverErrors = new List<VisibleLedDriverInformationError>();

            if (visibleLedDriverInformation.Offline != null)
            {
                this.VisibleLedDriverErrors.Add(new VisibleLedDriverInformationError(
                    VisibleLedDriverInformationErrors.Offline, new ErrorFlags(visibleLedDriverInformation.Offline)));
            }
        }
    }
}
