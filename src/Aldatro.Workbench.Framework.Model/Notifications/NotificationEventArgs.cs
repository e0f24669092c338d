namespace Aldatro.Workbench.Framework.Model.Notifications
{
    using System;

    /// <summary>
    /// Event data naming the notification that was published or dismissed.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Null is not rejected, so handlers get whatever notification was passed in.
        /// </summary>
        public NotificationEventArgs(INotification notification)
        {
            this.Notification = notification;
        }

        public INotification Notification { get; private set; }
    }
}
