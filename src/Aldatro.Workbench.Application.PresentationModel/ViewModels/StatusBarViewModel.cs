/*
 * Shows the current notification count in the status bar and offers a command that opens the
 * notification manager on the enclosing workbench window. Once composition is complete, it
 * subscribes to the published and dismissed events of the imported notification services. Each
 * event only raises a change for NotificationCount, so bindings read the count again, and the
 * handlers are removed on dispose. Setup must give the view model a parent before the command can
 * find the window.
 */
namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model.Notifications;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StatusBarViewModel : HierarchicalViewModelBase<object>
    {
        [Import]
        private INotificationServices notificationServices;

        public StatusBarViewModel()
            : base(null, null)
        {
            this.OpenNotificationManagerCommand = DelegateCommand.Create(this.OnOpenNotificationManager);
        }

        /// <summary>
        /// The count is not cached; every read calls GetNotifications and takes the Length of the
        /// array.
        /// </summary>
        public int NotificationCount => this.notificationServices.GetNotifications().Length;

        public ICommand OpenNotificationManagerCommand { get; }

        public Uri NotificationFlagUri => this.CreatePackUri("Assets/Images/notification-flag.png");

        /// <summary>
        /// The command's ancestor lookup starts from the parent set here.
        /// </summary>
        public void Setup(IHierarchicalViewModel parentViewModel)
        {
            this.ParentViewModel = parentViewModel;
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            // Subscribing happens here, not in the constructor, because the imported field is only
            // set once composition is done.
            this.notificationServices.NotificationPublished += this.OnNotificationPublished;
            this.notificationServices.NotificationDismissed += this.OnNotificationDismissed;
        }

        protected override void DisposeManaged()
        {
            // Removing the handlers drops the services' event references to this view model.
            this.notificationServices.NotificationPublished -= this.OnNotificationPublished;
            this.notificationServices.NotificationDismissed -= this.OnNotificationDismissed;

            base.DisposeManaged();
        }

        private void OnNotificationPublished(object sender, NotificationEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.NotificationCount));
        }

        private void OnNotificationDismissed(object sender, NotificationEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.NotificationCount));
        }

        private void OnOpenNotificationManager()
        {
            // This depends on a WorkbenchWindowViewModel being among the ancestors reached through
            // the parent given to Setup.
            var workbenchWindow = this.FindAncestorOfType<WorkbenchWindowViewModel>(false);
            workbenchWindow.OpenNotificationManager(true);
        }
    }
}
