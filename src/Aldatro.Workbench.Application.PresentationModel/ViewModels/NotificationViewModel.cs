/*
 * Presents one notification. Setup assigns the model, and the display properties read straight
 * through to it. Dismiss always raises RequestDismiss. Activate asks the model to activate and
 * raises RequestDismiss only when that succeeds. While the model is subscribed, its Activated
 * event is forwarded to a protected virtual hook that subclasses can override.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Notifications;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotificationViewModel
        : ComposableViewModelBase<INotification>
    {
        /// <summary>
        /// The base gets no model, so Setup must run before any model property is read.
        /// </summary>
        public NotificationViewModel()
            : base(null)
        {
            DismissCommand = CreateCommand(OnDismiss);
            ActivateCommand = CreateCommand(OnActivate);
        }

        public ICommand DismissCommand { get; }

        public ICommand ActivateCommand { get; }

        public Uri IconUri
        {
            get
            {
                // Categories other than Info, Warning and Error fall through to a null icon.
                switch (Category)
                {
                    case NotificationCategory.Info:
                        return StandardIcons.InfoUri;

                    case NotificationCategory.Warning:
                        return StandardIcons.WarningUri;

                    case NotificationCategory.Error:
                        return StandardIcons.ErrorUri;
                }
                return null;
            }
        }

        public void Setup(INotification notification)
        {
            Model = notification;
        }

        public event EventHandler RequestDismiss;

        #region model properties

        public NotificationCategory Category
        {
            get { return Model.Category; }
        }

        public string Title
        {
            get { return Model.Title; }
        }

        public string PublicationTimestamp
        {
            get
            {
                // The timestamp shows year-month-day and then hours, minutes and seconds on a
                // 24-hour clock.
                return Model.PublicationTimestamp.ToString("yyyy-MM-dd HH:mm:ss");
            }
            
        }

        public string Description
        {
            get { return Model.Description; }
        }

        public bool IsActivatable
        {
            get { return Model.IsActivatable; }
        }

        #endregion

        /// <summary>
        /// This hook is empty here and runs whenever the model raises Activated.
        /// </summary>
        protected virtual void OnNotificationActivated()
        {
            
        }

        /// <summary>
        /// The handler is attached after the base subscription, and it is detached before the base
        /// unsubscription, in mirror order.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
 	        base.OnSubscribeToModel();

            Model.Activated += OnNotificationActivated;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.Activated -= OnNotificationActivated;

 	        base.OnUnsubscribeFromModel();
        }

        private void OnNotificationActivated(object sender, EventArgs e)
        {
            OnNotificationActivated();
        }

        private void OnDismiss()
        {
            RaiseRequestDismiss();
        }

        private void OnActivate()
        {
            // If activation fails, the notification stays shown.
            if (!Model.Activate())
                return;

            RaiseRequestDismiss();
        }

        private void RaiseRequestDismiss()
        {
            RequestDismiss.Raise(this);
        }

    }
}
