/*
 * Keeps a newest-first list of error rows for an ErrorSettingsProjectItem. Log entries from the
 * model carry their own session identifier, while live error notifications are stamped with the
 * model's current session number. Before each log entry becomes a row, the highest session number
 * among the rows already shown is written back to the model, and notification rows then use that
 * number. A device change clears the list and asks the model to start fetching the log again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class ErrorLogSectionViewModel : SectionViewModelBase<ErrorSettingsProjectItem>
    {
        protected ErrorLogSectionViewModel()
            : base(null, caption: "Error Log")
        {

        }

        /// <summary>
        /// Changed only inside InvokeOnUIThread callbacks, so the bound view is updated on the UI
        /// thread.
        /// </summary>
        private readonly ObservableCollection<ErrorLogViewModel> errorLogRows =
            new ObservableCollection<ErrorLogViewModel>();

        public IEnumerable<ErrorLogViewModel> ErrorLogRows
        {
            get { return errorLogRows; }
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.ErrorLogReceived += OnErrorLogChanged;
            Model.ErrorNotificationReceived += OnErrorNotificationReceived;
            Model.DeviceChanged += OnDeviceChanged;
        }

        protected override void DisposeManaged()
        {
            Model.ErrorLogReceived -= OnErrorLogChanged;
            Model.ErrorNotificationReceived -= OnErrorNotificationReceived;
            Model.DeviceChanged -= OnDeviceChanged;
            base.DisposeManaged();
        }

        /// <summary>
        /// Only the log handler is removed here; the notification and device handlers are removed
        /// in DisposeManaged.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.ErrorLogReceived -= OnErrorLogChanged;
            base.OnUnsubscribeFromModel();
        }

        private void OnDeviceChanged(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                errorLogRows.Clear();
            });
            Model.StartUpdatingErrorLog();
        }

        private void OnErrorLogChanged(object sender, ErrorLogEventArgs eventArgs)
        {
            // An entry flagged as the last one adds no row; a null flag counts as an ordinary
            // entry.
            if (eventArgs.ErrorLog.IsLastEntry.HasValue &&
                eventArgs.ErrorLog.IsLastEntry.Value)
                return;

            InvokeOnUIThread(() =>
            {
               // Inserting at index 0 keeps the newest row on top.
               errorLogRows.Insert(0, CreateErrorLogViewModelEntry(eventArgs.ErrorLog)); 
            });   
        }

        private void OnErrorNotificationReceived(object sender, ErrorNotificationEventArgs eventArgs)
        {
            InvokeOnUIThread(() =>
            {
                errorLogRows.Insert(0, CreateErrorLogViewModelEntry(eventArgs.ErrorNotification.ErrorEntry));
            });   
        }

        /// <summary>
        /// Takes the highest SessionNumber among the rows shown, parsed as an int, and stores it on
        /// the model; rows "3", "5" and "4" give 5. With no rows, the model value stays as it is.
        /// </summary>
        private void SetCurrentSessionNumber()
        {
            if (errorLogRows.Count == 0)
                return;
            
            int latestSessionNumber = errorLogRows.Max(el => int.Parse(el.SessionNumber));
            Model.CurrentSessionNumber = latestSessionNumber;
        }

        private ErrorLogViewModel CreateErrorLogViewModelEntry(ErrorLog errorLog)
        {
            // Runs before this entry is built, so the number comes from earlier rows only.
            SetCurrentSessionNumber();
            string sessionIdText = errorLog.SessionIdentifier.ToString();
            ErrorEntry errorEntry = errorLog.ErrorEntry;
            // A log without an ErrorEntry becomes a reset row, with the reset cause as its detail.
            if (errorEntry == null)
            {
                return new ErrorLogViewModel(sessionIdText, 
                    "Reset",
                    errorLog.ResetCause.ToString(),
                    "",
                    "");
            }

            ErrorSettingsProjectItem.ErrorEntryTextualRepresentation errorText =
                ErrorSettingsProjectItem.ParseErrorEntry(errorEntry);

            return new ErrorLogViewModel(sessionIdText,
                    errorText.Header,
                    errorText.Detail,
                    "",
                    errorText.Status);
        }

        private ErrorLogViewModel CreateErrorLogViewModelEntry(ErrorEntry errorEntry)
        {
            ErrorSettingsProjectItem.ErrorEntryTextualRepresentation errorText =
                ErrorSettingsProjectItem.ParseErrorEntry(errorEntry);

            // Notifications carry no session of their own, so they take the model's current
            // number, which was last set when a log entry became a row.
            return new ErrorLogViewModel(Model.CurrentSessionNumber.ToString(),
                    errorText.Header,
                    errorText.Detail,
                    "",
                    errorText.Status);
        }
    }
}
