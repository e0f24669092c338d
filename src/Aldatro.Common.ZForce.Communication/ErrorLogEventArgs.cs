/*
 * Event arguments that carry a single ErrorLog, set once in the constructor and read-only
 * afterwards.
 */
using System;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;

namespace Aldatro.Common.ZForce.Communication
{
    public class ErrorLogEventArgs : EventArgs
    {
        public ErrorLogEventArgs(ErrorLog errorLog)
        {
            ErrorLog = errorLog;
        }

        public ErrorLog ErrorLog { get; }
    }
}
