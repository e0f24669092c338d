/*
 * Notification panel that mirrors published notifications into a bounded observable list. After
 * composition it subscribes to the notification services: each publish creates a
 * NotificationViewModel and appends it on the UI thread, and each dismissal removes the matching
 * item. Dismiss requests, from one item or from DismissAll, only go to the services, so the list
 * shrinks only when NotificationDismissed comes back. Settings are edited in a popup dialog and
 * written back only on a positive result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotificationManagerViewModel : UtilityViewModelBase
    {
        #region Constructors

        public NotificationManagerViewModel()
        {
            // The handlers use notificationServices, which is imported later, so the commands work
            // only after composition.
            DismissAllCommand = DelegateCommand.Create(OnDismissAll);
            OpenSettingsCommand = DelegateCommand.Create(OnOpenSettings);
        }

        #endregion


        #region Command Handlers

        public ICommand DismissAllCommand { get; }

        public ICommand OpenSettingsCommand { get; }

        #endregion


        #region Properties

        public override string UtilityId { get { return NotificationManagerUtilityId; } }

        public override string Caption { get { return "Notifications"; } }

        public override Uri SmallIconUri { get { return null; } }

        public IEnumerable<NotificationViewModel> NotificationViewModels { get { return notificationViewModels; } }

        #endregion


        #region Event Handling

        /// <summary>
        /// Subscribing here rather than in the constructor is needed because the imported field is
        /// null until composition completes.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            notificationServices.NotificationPublished += OnNotificationPublished;
            notificationServices.NotificationDismissed += OnNotificationDismissed;
        }

        /// <summary>
        /// Unsubscribing first stops the services from keeping this instance alive through its
        /// handlers or calling it after disposal.
        /// </summary>
        protected override void DisposeManaged()
        {
            notificationServices.NotificationPublished -= OnNotificationPublished;
            notificationServices.NotificationDismissed -= OnNotificationDismissed;
            base.DisposeManaged();
        }

        private void OnNotificationPublished(object sender, NotificationEventArgs e)
        {
            // The item is created and wired on the calling thread; only the collection change is
            // moved to the UI thread, where the bound collection has to change.
            NotificationViewModel notificationViewModel = ViewModelFactory.CreateViewModel<NotificationViewModel>(vm => vm.Setup(e.Notification));
            notificationViewModel.RequestDismiss += OnNotificationDismissRequested;
            
            InvokeOnUIThread(() =>
            {
                // Remove old notifications
                const int maxItems = 25;
                // Trimming runs before the add, so the list settles at 26 items: at 25 the loop
                // does nothing and the add makes 26; on the next publish 26 > 25 drops the oldest
                // at index 0, then the add restores 26.
                while (notificationViewModels.Count > maxItems)
                {
                    notificationViewModels.RemoveAt(0);
                }

                notificationViewModels.Add(notificationViewModel);
            });
        }

        private void OnNotificationDismissed(object sender, NotificationEventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                // An item already trimmed from the list is not found, and the dismissal is
                // ignored.
                NotificationViewModel notificationViewModel = System.Linq.Enumerable.FirstOrDefault(notificationViewModels, vm => vm.Model == e.Notification);
                if (notificationViewModel == null)
                {
                    return;
                }

                // Unhooked before removal, so a removed item no longer routes dismiss requests
                // here.
                notificationViewModel.RequestDismiss -= OnNotificationDismissRequested;
                notificationViewModels.Remove(notificationViewModel);
            });
        }

        #endregion


        #region Event Handling

        /// <summary>
        /// Only tells the services; the item leaves the list through OnNotificationDismissed.
        /// </summary>
        private void OnNotificationDismissRequested(object sender, System.EventArgs e)
        {
            NotificationViewModel notificationViewModel = (NotificationViewModel) sender;
            notificationServices.DismissNotification(notificationViewModel.Model);
        }

        #endregion


        #region Command Handling

        /// <summary>
        /// Async void because it is a command handler. The dialog is disposed by the using once the
        /// awaited dialog finishes, and only a true result writes Settings back through
        /// SetSettings.
        /// </summary>
        private async void OnOpenSettings()
        {
            using (NotificationSettingsDialogViewModel dialogViewModel = ViewModelFactory.CreateViewModel<NotificationSettingsDialogViewModel>(null))
            {
                dialogViewModel.Settings = notificationServices.GetSettings();

                bool result = await DialogServices.ShowDialog(dialogViewModel, "Popups");
                if (!result)
                {
                    return;
                }

                notificationServices.SetSettings(dialogViewModel.Settings);
            }
        }

        /// <summary>
        /// Asks the services to dismiss every listed notification; the list changes only through
        /// the resulting NotificationDismissed events.
        /// </summary>
        private void OnDismissAll()
        {
            foreach (NotificationViewModel notificationViewModel in notificationViewModels)
            {
                notificationServices.DismissNotification(notificationViewModel.Model);
            }
        }

        #endregion


        #region Observable Collections

        private readonly ObservableCollection<NotificationViewModel> notificationViewModels =
            new ObservableCollection<NotificationViewModel>();

        [Import] private INotificationServices notificationServices;

        #endregion


        #region Other Public Members

        /// <summary>
        /// UtilityId returns this value.
        /// </summary>
        public const string NotificationManagerUtilityId = "notification-manager";

        #endregion
    }
}
