/*
 * Its identity fields are set through the explicit INotificationInternalOperations setters, and
 * each setter throws once NotifyPublished has marked the notification published. Activate does
 * nothing unless IsActivatable is set. Otherwise it selects the linked project item when a
 * workbench is present and raises Activated. The nested Factory creates instances with a workbench
 * service import that may be absent.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Framework.Model.Notifications
{
    /// <summary>
    /// A notification with a title and a description; activating it selects <see cref="ProjectItemId"/> in the workbench.
    /// </summary>
    public class BasicNotification : INotification, INotificationInternalOperations
    {
        public const string NotificationTypeId = "basic-notification";

        /// <summary>
        /// May be null or empty when no workbench exports the service, so Activate reaches it only
        /// through null-conditional access.
        /// </summary>
        private readonly Lazy<IWorkbenchServices> workbenchServices;

        private string title;

        public BasicNotification(Lazy<IWorkbenchServices> workbenchServices)
        {
            this.workbenchServices = workbenchServices;
        }

        public string TypeId { get; private set; }

        public string Id { get; private set; }

        public bool IsPublished { get; private set; }

        /// <summary>
        /// Persisted means published, so the internal setters throw from publication on.
        /// </summary>
        public bool IsPersisted => this.IsPublished;

        public NotificationCategory Category { get; private set; }

        /// <summary>
        /// Falls back to Id when no title was set or the title was set to null.
        /// </summary>
        public string Title => this.title ?? this.Id;

        public DateTime PublicationTimestamp { get; private set; }

        public string Description { get; private set; }

        public bool IsActivatable { get; set; }

        /// <summary>
        /// Not guarded by ThrowIfPersisted, so it can still change after publication.
        /// </summary>
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(5);

        public string ProjectItemId { get; set; }

        public event EventHandler Activated;

        public bool Activate()
        {
            if (!this.IsActivatable)
                return false;
            // Returns true even when there is no item to select.
            if (this.ProjectItemId != null)
                this.workbenchServices?.Value?.SelectWorkspaceNode(this.ProjectItemId);
            this.Activated.Raise(this);
            return true;
        }

        void INotificationInternalOperations.SetTypeId(string typeId)
        {
            this.ThrowIfPersisted();
            this.TypeId = typeId;
        }

        void INotificationInternalOperations.SetId(string id)
        {
            this.ThrowIfPersisted();
            this.Id = id;
        }

        void INotificationInternalOperations.SetCategory(NotificationCategory category)
        {
            this.ThrowIfPersisted();
            this.Category = category;
        }

        void INotificationInternalOperations.SetTitle(string title)
        {
            this.ThrowIfPersisted();
            this.title = title;
        }

        void INotificationInternalOperations.SetDescription(string description)
        {
            this.ThrowIfPersisted();
            this.Description = description;
        }

        /// <summary>
        /// Has no guard of its own; a second call overwrites the timestamp.
        /// </summary>
        void INotificationInternalOperations.NotifyPublished(DateTime timestamp)
        {
            this.PublicationTimestamp = timestamp;
            this.IsPublished = true;
        }

        private void ThrowIfPersisted()
        {
            if (this.IsPersisted)
                throw new InvalidOperationException("A published notification cannot be changed");
        }

        /// <summary>
        /// Creates the "basic-notification" notifications.
        /// </summary>
        [Export(typeof(INotificationFactory))]
        public class Factory : INotificationFactory
        {
            // The workbench window exports IWorkbenchServices; without a window there is no node to select.
            [Import(AllowDefault = true)]
            private Lazy<IWorkbenchServices> workbenchServices;

            public string NotificationTypeId => BasicNotification.NotificationTypeId;

            public INotification CreateNotification()
            {
                return new BasicNotification(this.workbenchServices);
            }
        }
    }
}
