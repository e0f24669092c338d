/*
 * Converts one visible LED driver entry of a device error notification. Both indexes are copied as
 * nullable values, and at most one error is picked from the nullable Open, Short and Offline
 * fields.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    using Aldatro.DeviceInterface.Message.ErrorNotifications;

    public class VisibleLedDriverErrorEntry
    {
        public int? Index { get; set; }
        public int? LedChannelIndex { get; set; }

        public VisibleLedDriverError VisibleLedDriverError { get; set; }

        public VisibleLedDriverErrorEntry(VisibleLedDriverErrorEntryData zForceVisibleLedDriverErrorEntry)
        {
            this.Index = zForceVisibleLedDriverErrorEntry.Index;
            this.LedChannelIndex = zForceVisibleLedDriverErrorEntry.LedChannelIndex;

            // Open wins over Short, and Short wins over Offline. For example, Short = false with
            // Offline = true gives VisibleLedDriverError(Short, false). With none of the three
            // set, the error stays null.
            if (zForceVisibleLedDriverErrorEntry.Open.HasValue)
            {
                this.VisibleLedDriverError = new VisibleLedDriverError(VisibleLedDriverErrors.Open, zForceVisibleLedDriverErrorEntry.Open.Value);
            }
            else if (zForceVisibleLedDriverErrorEntry.Short.HasValue)
            {
                this.VisibleLedDriverError = new VisibleLedDriverError(VisibleLedDriverErrors.Short, zForceVisibleLedDriverErrorEntry.Short.Value);
            }
            else if (zForceVisibleLedDriverErrorEntry.Offline.HasValue)
            {
                this.VisibleLedDriverError = new VisibleLedDriverError(VisibleLedDriverErrors.Offline, zForceVisibleLedDriverErrorEntry.Offline.Value);
            }
        }
    }
}
