namespace Aldatro.Workbench.Framework.Model.Notifications
{
    using System;

    /// <summary>
    /// Provides services for notifications.
    /// </summary>
    public interface INotificationServices
    {
        /// <summary>
        /// Occurs when a notification has been published.
        /// </summary>
        event EventHandler<NotificationEventArgs> NotificationPublished;

        /// <summary>
        /// Occurs when a notification has been dismissed.
        /// </summary>
        event EventHandler<NotificationEventArgs> NotificationDismissed;

        /// <summary>
        /// Occurs when a notification settings have changed.
        /// </summary>
        event EventHandler SettingsChanged;

        /// <summary>
        /// Creates a notification without publishing it.
        /// </summary>
        /// <param name="typeId">
        /// The type identifier (required).
        /// </param>
        /// <param name="category">
        /// The category.
        /// </param>
        /// <param name="title">
        /// The title (optional).
        /// </param>
        /// <param name="description">
        /// The description (optional).
        /// </param>
        /// <returns>
        /// The <see cref="INotification"/>.
        /// </returns>
        INotification CreateNotification(
            string typeId,
            NotificationCategory category,
            string title,
            string description);

        /// <summary>
        /// Publishes a notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        void PublishNotification(INotification notification);

        /// <summary>
        /// Dismisses a notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        void DismissNotification(INotification notification);

        /// <summary>
        /// Gets all notifications that have been published and not yet dismissed - so currently active ones.
        /// </summary>
        /// <returns>
        /// Array of <see cref="INotification"/>.
        /// </returns>
        INotification[] GetNotifications();

        /// <summary>
        /// Gets a copy of the currently active notification settings.
        /// </summary>
        /// <returns>
        /// The notification settings.
        /// </returns>
        NotificationSettings GetSettings();

        /// <summary>
        /// Sets a new notification settings.
        /// Changes do not take immediately but to avoid visual flickering until the next time it needs to be re-rendered.
        /// </summary>
        /// <param name="settings">
        /// The notification settings.
        /// </param>
        void SetSettings(NotificationSettings settings);
    }

    /// <summary>
    /// The category.
    /// </summary>
    public enum NotificationCategory
    {
        /// <summary>
        /// Information (default).
        /// </summary>
        Info,

        /// <summary>
        /// Warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// Normal.
        /// </summary>
        Normal,
    }
}
