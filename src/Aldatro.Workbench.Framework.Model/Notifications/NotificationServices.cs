/*
 * Creates notifications through the factory with the matching type id and fills in a new unique
 * id, category, title and description. Published notifications are kept in a list until dismissed,
 * and the settings are kept alongside them. accessLock guards both the list and the settings, and
 * events are raised after the lock is released. Settings are cloned on the way in and out, so
 * callers never share the stored instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.Logging;
using Aldatro.Common.Utils;

namespace Aldatro.Workbench.Framework.Model.Notifications
{
    [Export(typeof(INotificationServices))]
    public class NotificationServices : INotificationServices, ILoggable
    {
        private readonly object accessLock = new object();
        private readonly List<INotification> notifications = new List<INotification>();
        private NotificationSettings settings = new NotificationSettings();

        [ImportMany]
        private IEnumerable<INotificationFactory> notificationFactories = new INotificationFactory[0];

        public event EventHandler<NotificationEventArgs> NotificationPublished;

        public event EventHandler<NotificationEventArgs> NotificationDismissed;

        public event EventHandler SettingsChanged;

        public INotification CreateNotification(string typeId, NotificationCategory category, string title, string description)
        {
            // Exact, case-sensitive match; if several factories share an id, the first one wins.
            var factory = this.notificationFactories.FirstOrDefault(f => string.Equals(f.NotificationTypeId, typeId));

            if (factory == null)
            {
                this.LogError("Unable to find notification factory for type id: \"{0}\"", typeId);
                return null;
            }

            var notification = factory.CreateNotification();

            // The setters exist only on this interface, so a notification without it cannot be
            // filled in. It is logged and null is returned.
            if (!(notification is INotificationInternalOperations notificationImpl))
            {
                this.LogError("Notification impl: {0} does not implement interface: {1} which is a requirement", notification?.GetType(), typeof(INotificationInternalOperations));
                return null;
            }

            // Must happen before publishing, because the setters throw once the notification is
            // published.
            notificationImpl.SetTypeId(typeId);
            notificationImpl.SetId(UniqueIdHelper.GenerateUniqueId());
            notificationImpl.SetCategory(category);
            notificationImpl.SetTitle(title);
            notificationImpl.SetDescription(description);

            return notification;
        }

        public void PublishNotification(INotification notification)
        {
            (notification as INotificationInternalOperations)?.NotifyPublished(DateTime.Now);

            // Notifications without the internal interface are still stored and announced, just
            // without a timestamp. Publishing the same notification twice stores it twice.
            lock (this.accessLock)
            {
                this.notifications.Add(notification);
            }

            this.NotificationPublished.Raise(this, new NotificationEventArgs(notification));
        }

        public void DismissNotification(INotification notification)
        {
            lock (this.accessLock)
            {
                // An unknown or already dismissed notification raises nothing. Each call removes
                // one stored occurrence.
                if (!this.notifications.Remove(notification))
                    return;
            }

            this.NotificationDismissed.Raise(this, new NotificationEventArgs(notification));
        }

        public INotification[] GetNotifications()
        {
            lock (this.accessLock)
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                return this.notifications.ToArray();
            }
        }

        public NotificationSettings GetSettings()
        {
            lock (this.accessLock)
            {
                return this.settings.Clone();
            }
        }

        public void SetSettings(NotificationSettings settings)
        {
            lock (this.accessLock)
            {
                this.settings = settings.Clone();
            }

            // Raised after the new settings are stored; handlers that call GetSettings receive a
            // copy of them.
            this.SettingsChanged.Raise(this);
        }
    }
}
