namespace Aldatro.Workbench.Framework.Model.Notifications
{
    using System;

    /// <summary>
    /// Represents some kind of notification.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// Gets id of notification type (created by <see cref="INotificationServices.CreateNotification"/>).
        /// </summary>
        string TypeId { get; }

        /// <summary>
        /// Gets id of notification instance.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets a value indicating whether notification is published.
        /// </summary>
        bool IsPublished { get; }

        /// <summary>
        /// Gets the category (default is <see cref="NotificationCategory.Info"/>).
        /// </summary>
        NotificationCategory Category { get; }

        /// <summary>
        /// Gets the title.
        /// Only set this one time; preferably at creation time.
        /// Default is <see cref="Id"/>.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Publication timestamp.
        /// </summary>
        DateTime PublicationTimestamp { get; }

        /// <summary>
        /// Gets the description as text.
        /// Only set this one time; preferably at creation time.
        /// Default is null.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets a value indicating whether notification is activatable.
        /// <seealso cref="Activate"/>.
        /// </summary>
        bool IsActivatable { get; }

        /// <summary>
        /// Gets a value indicating duration - how long notification is to be published.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Occurs when <see cref="Activate"/> has been called and returned true.
        /// </summary>
        event EventHandler Activated;

        /// <summary>
        /// If the notification can be activated (<see cref="IsActivatable"/> returns true),
        /// this method can be used to activate the notification if fitting to its type.
        /// For example, if the user has dismissed a notification before clicking the notification,
        /// then clicking the notification will not be able to select an item in some viewer. 
        /// </summary>
        /// <returns>
        /// True if activated, otherwise false.
        /// </returns>
        bool Activate();
    }

    /// <summary>
    /// The notification factory
    /// </summary>
    public interface INotificationFactory
    {
        /// <summary>
        /// Gets the notification type identifier.
        /// </summary>
        string NotificationTypeId { get; }

        /// <summary>
        /// Creates a new notification of type <see cref="NotificationTypeId"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="INotification"/>.
        /// </returns>
        INotification CreateNotification();
    }

    /// <summary>
    /// Notification internal operations.
    /// </summary>
    public interface INotificationInternalOperations
    {
        /// <summary>
        /// Gets a value indicating whether is persisted.
        /// 
        /// Notification must ensure that properties cannot be set
        /// after IsPersisted has become true.
        /// </summary>
        bool IsPersisted { get; }

        /// <summary>
        /// Sets type id.
        /// </summary>
        /// <param name="typeId">
        /// The type identifier.
        /// </param>
        void SetTypeId(string typeId);

        /// <summary>
        /// Sets id.
        /// </summary>
        /// <param name="id">
        /// The identifier.
        /// </param>
        void SetId(string id);

        /// <summary>
        /// Sets category.
        /// </summary>
        /// <param name="category">
        /// The category.
        /// </param>
        void SetCategory(NotificationCategory category);

        /// <summary>
        /// Sets title.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        void SetTitle(string title);

        /// <summary>
        /// Sets description.
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        void SetDescription(string description);

        /// <summary>
        /// Notifies that notification has been published.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        void NotifyPublished(DateTime timestamp);
    }
}
