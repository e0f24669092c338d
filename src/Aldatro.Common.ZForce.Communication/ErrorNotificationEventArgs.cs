/*
 * Event arguments carrying a single ErrorNotification, assigned in the constructor and exposed
 * only through a read-only property to handlers of error notification events.
 */
using System;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;

namespace Aldatro.Common.ZForce.Communication
{
    public class ErrorNotificationEventArgs : EventArgs
    {
        public ErrorNotificationEventArgs(ErrorNotification errorNotification)
        {
            ErrorNotification = errorNotification;
        }

        public ErrorNotification ErrorNotification { get; }
    }
}
