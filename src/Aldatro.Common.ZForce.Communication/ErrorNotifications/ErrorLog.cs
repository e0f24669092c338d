/*
 * Converts one device error log record. The session identifier, timestamp and last-entry marker
 * are copied as nullable values, the error entry is converted when present, and the reset cause is
 * copied across.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    using Aldatro.DeviceInterface.Message.ErrorNotifications;

    public class ErrorLog
    {
        public int? SessionIdentifier { get; set; }

        public long? Timestamp { get; set; }

        public bool? IsLastEntry { get; set; }

        public ErrorEntry ErrorEntry { get; set; }

        public ResetCauses? ResetCause { get; set; }

        public ErrorLog(ErrorLogData zForceErrorLog)
        {
            this.SessionIdentifier = zForceErrorLog.SessionIdentifier;
            this.Timestamp = zForceErrorLog.Timestamp;
            this.IsLastEntry = zForceErrorLog.IsLastEntry;

            // Left null when the record carries no error entry.
            if (zForceErrorLog.ErrorEntry != null)
            {
                this.ErrorEntry = new ErrorEntry(zForceErrorLog.ErrorEntry);
            }

            switch (zForceErrorLog.ResetCause)
            {
                case ResetCauses.Hard:
                    this.ResetCause = ResetCauses.Hard;
                    break;

                case ResetCauses.Soft:
                    this.ResetCause = ResetCauses.Soft;
                    break;

                case ResetCauses.InternalWatchdog:
                    this.ResetCause = ResetCauses.InternalWatchdog;
                    break;

                case ResetCauses.BrownOut:
                    this.ResetCause = ResetCauses.BrownOut;
                    break;
            }

            // This cast sets the final ResetCause, so it equals the source value, including values
            // without a case above.
            this.ResetCause = (ResetCauses?)zForceErrorLog.ResetCause;
        }
    }
}
