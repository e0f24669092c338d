/*
 * Keeps the list of transient popups for new notifications. After composition it listens to the
 * notification services, and a published notification gets a popup only if the popup setting for
 * its category is on. A dismissal from the services does not remove the popup directly but marks
 * it unavailable; the popup then raises Expired, and that handler takes it out of the list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Notifications;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotificationPopupListViewModel : HierarchicalViewModelBase<object>
    {
        #region Constructors

        public NotificationPopupListViewModel() : base(null, null)
        {
        }

        #endregion


        #region Observable Properties

        public System.Collections.Generic.IEnumerable<NotificationPopupViewModel> NotificationViewModels
        {
            get { return notificationViewModels; }
        }

        #endregion


        #region Member Variables

        private readonly ObservableCollection<NotificationPopupViewModel> notificationViewModels =
            new ObservableCollection<NotificationPopupViewModel>();

        [Import] private INotificationServices notificationServices;

        #endregion


        #region Event Handling

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            notificationServices.NotificationPublished += OnNotificationPublished;
            notificationServices.NotificationDismissed += OnNotificationDismissed;
        }

        protected override void DisposeManaged()
        {
            notificationServices.NotificationPublished -= OnNotificationPublished;
            notificationServices.NotificationDismissed -= OnNotificationDismissed;
            base.DisposeManaged();
        }

        /// <summary>
        /// Settings are read on every call, so a change takes effect from the next notification;
        /// any category other than these three gets no popup.
        /// </summary>
        private bool IsNotificationCategoryEnabled(NotificationCategory category)
        {
            NotificationSettings notificationSettings = notificationServices.GetSettings();
            switch (category)
            {
                case NotificationCategory.Info:
                    return notificationSettings.IsInfoPopupsEnabled;

                case NotificationCategory.Warning:
                    return notificationSettings.IsWarningPopupsEnabled;

                case NotificationCategory.Error:
                    return notificationSettings.IsErrorPopupsEnabled;

                default:
                    return false;
            }
        }

        private void OnNotificationPublished(object sender, NotificationEventArgs e)
        {
            // Checked before any view model is created, so suppressed notifications never enter
            // the list.
            if (!IsNotificationCategoryEnabled(e.Notification.Category))
            {
                return;
            }

            NotificationPopupViewModel notificationViewModel = ViewModelFactory.CreateViewModel<NotificationPopupViewModel>(vm => vm.Setup(e.Notification));
            notificationViewModel.RequestDismiss += OnNotificationDismissRequested;
            notificationViewModel.Expired += OnNotificationExpired;

            // Only the collection change is moved to the UI thread.
            InvokeOnUIThread(() => notificationViewModels.Add(notificationViewModel));
        }

        private void OnNotificationDismissed(object sender, NotificationEventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                // No match, for example a suppressed or already expired popup, means nothing to
                // do.
                NotificationPopupViewModel notificationViewModel = System.Linq.Enumerable.FirstOrDefault(notificationViewModels, vm => vm.Model == e.Notification);
                if (notificationViewModel == null)
                {
                    return;
                }

                // Marking it unavailable starts the popup's delayed Expired, and
                // OnNotificationExpired does the actual removal.
                notificationViewModel.IsAvailable = false;
            });
        }

        #endregion


        #region Event Handling

        /// <summary>
        /// Goes through the services: their NotificationDismissed event sets IsAvailable false,
        /// which leads to Expired and then removal.
        /// </summary>
        private void OnNotificationDismissRequested(object sender, System.EventArgs e)
        {
            NotificationPopupViewModel notificationViewModel = (NotificationPopupViewModel) sender;
            notificationServices.DismissNotification(notificationViewModel.Model);
        }

        /// <summary>
        /// Expired is raised from a Task.Run task, so the removal is moved onto the UI thread.
        /// </summary>
        private void OnNotificationExpired(object sender, System.EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotificationPopupViewModel notificationViewModel = (NotificationPopupViewModel) sender;
                notificationViewModels.Remove(notificationViewModel);
            });
        }

        #endregion
    }
}
