/*
 * Popup for one notification. It turns unavailable once the notification's Duration has passed,
 * when it is activated, or when the list marks it. Each change to false raises Expired about 200
 * ms later, from a thread-pool task.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Aldatro.Common;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotificationPopupViewModel : NotificationViewModel
    {
        #region Member Variables

        private bool isAvailable = true;

        #endregion


        #region Events

        public event System.EventHandler Expired;

        #endregion


        #region Properties

        public bool IsAvailable
        {
            get { return isAvailable; }
            internal set { SetPropertyBackingField(ref isAvailable, value, OnIsAvailableChanged, "IsAvailable"); }
        }

        #endregion


        #region Event Handling

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // The timer starts when the model is subscribed and runs on the thread pool; only the
            // property change is moved onto the UI thread.
            Task.Run(async () =>
            {
                await Task.Delay(Model.Duration);
                InvokeOnUIThread(() => IsAvailable = false);
            });
        }

        protected override void OnNotificationActivated()
        {
            base.OnNotificationActivated();
            IsAvailable = false;
        }

        /// <summary>
        /// Only the change to false acts. Expired then comes from a background task, so listeners
        /// must marshal any UI work themselves.
        /// </summary>
        private void OnIsAvailableChanged()
        {
            if (IsAvailable)
            {
                return;
            }

            Task.Run(async () =>
            {
                await Task.Delay(200);
                RaiseExpired();
            });
        }

        #endregion


        #region Event Invocation

        private void RaiseExpired()
        {
            Expired.Raise(this);
        }

        #endregion
    }
}
