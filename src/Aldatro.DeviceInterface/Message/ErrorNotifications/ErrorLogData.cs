/*
 * Holds one error log record: the session, a timestamp, whether it is the final record, and an
 * optional entry and reset cause.
 */
namespace Aldatro.DeviceInterface.Message.ErrorNotifications
{
    using ResetCause = Aldatro.Common.ZForce.Communication.ErrorNotifications.ResetCauses;

    public class ErrorLogData
    {
        internal ErrorLogData()
        {
        }

        public int SessionIdentifier { get; internal set; }

        public long Timestamp { get; internal set; }

        public bool IsLastEntry { get; internal set; }

        public ErrorEntryData ErrorEntry { get; internal set; }

        public ResetCause? ResetCause { get; internal set; }
    }
}
