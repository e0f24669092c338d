/*
 * Dialog view model with three popup switches that read and write straight through to the Settings
 * object, each naming its own property in a change notification. Settings has to be assigned
 * before the dialog is bound, as the notification panel does, or every getter throws
 * NullReferenceException.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Notifications;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NotificationSettingsDialogViewModel : DialogViewModelBase
    {
        #region Constructors

        public NotificationSettingsDialogViewModel() : base("Notification Settings")
        {
        }

        #endregion


        #region Observable Properties

        /// <summary>
        /// Edits go into this same object, so the caller that assigned it sees them directly.
        /// </summary>
        public NotificationSettings Settings { get; set; }

        /// <summary>
        /// All three switches share order 0 and skip validation.
        /// </summary>
        [PresentableProperty("Enable Info Popups", 0, "", IsValidatable = false)]
        public bool IsInfoPopupsEnabled
        {
            get { return Settings.IsInfoPopupsEnabled; }
            set
            {
                Settings.IsInfoPopupsEnabled = value;
                NotifyPropertyChanged("IsInfoPopupsEnabled");
            }
        }

        [PresentableProperty("Enable Warning Popups", 0, "", IsValidatable = false)]
        public bool IsWarningPopupsEnabled
        {
            get { return Settings.IsWarningPopupsEnabled; }
            set
            {
                Settings.IsWarningPopupsEnabled = value;
                NotifyPropertyChanged("IsWarningPopupsEnabled");
            }
        }

        [PresentableProperty("Enable Error Popups", 0, "", IsValidatable = false)]
        public bool IsErrorPopupsEnabled
        {
            get { return Settings.IsErrorPopupsEnabled; }
            set
            {
                Settings.IsErrorPopupsEnabled = value;
                NotifyPropertyChanged("IsErrorPopupsEnabled");
            }
        }

        #endregion
    }
}
