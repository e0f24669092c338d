/*
 * Control panel for a FixedLedSummaryProjectItem, where the user picks a min and max level in
 * 0–255, runs the model's task and may cancel it. The cancellation source field ties the commands
 * together: OnRun creates it, CanCancel tests it, OnCancel signals it, and OnRun disposes and
 * clears it when the task ends. Changing either level resets the completed count and re-notifies
 * all properties, and the model's count event drives the progress value.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.Validation;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class FixedLedSummaryControlPanelSectionViewModel : DiagnosticsControlPanelDeviceSectionViewModel<FixedLedSummaryProjectItem>
    {
        /// <summary>
        /// Set at the start of OnRun and cleared when it ends; CanCancel treats null as meaning
        /// there is no run to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        protected FixedLedSummaryControlPanelSectionViewModel()
            : base("Control Panel")
        {
            RunCommand = CreateAsyncCommand(OnRun, CanRun);
            CancelCommand = CreateCommand(OnCancel, CanCancel);
        }

        public ICommand RunCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Both levels share the 0–255 range and a validator that checks MinValue is not above
        /// MaxValue.
        /// </summary>
        [PresentablePropertyAttribute("Min Value", MinValue = 0, MaxValue = 255, Validator = typeof(MinLevelValidator))]
        public int MinValue
        {
            get { return Model.MinValue; }
            set
            {
                Model.MinValue = value;
                // A new range voids the progress from an earlier run, so the completed count is
                // reset.
                Model.CompletedSampleCount = 0;
                // All properties are notified because TotalSampleCount, and the validity of the
                // other level, depend on this value.
                NotifyAllPropertiesChanged();
                UpdateCommands();
            }
        }

        [PresentablePropertyAttribute("Max Value", MinValue = 0, MaxValue = 255, Validator = typeof(MaxLevelValidator))]
        public int MaxValue
        {
            get { return Model.MaxValue; }
            set
            {
                Model.MaxValue = value;
                Model.CompletedSampleCount = 0;
                NotifyAllPropertiesChanged();
                UpdateCommands();
            }
        }

        public int CompletedSampleCount
        {
            get { return Model.CompletedSampleCount; }
        }

        public int TotalSampleCount
        {
            // Samples per level times the number of levels in the inclusive range, floored at
            // zero: SampleCount 10, Min 100 and Max 109 give 100; Min 5 and Max 3 give −10, which
            // is shown as 0.
            get { return Math.Max(0, Model.SampleCount * (Model.MaxValue - Model.MinValue + 1)); }
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.CompletedSampleCountChanged += OnCompletedSampleCountChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.CompletedSampleCountChanged -= OnCompletedSampleCountChanged;
            base.OnUnsubscribeFromModel();
        }

        protected override void OnVirtualSourceDeviceChanged()
        {
            base.OnVirtualSourceDeviceChanged();
            // CanRun needs a virtual source device, so a device change refreshes the commands.
            UpdateCommands();
        }

        private void OnCompletedSampleCountChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("CompletedSampleCount");
        }

        [SuppressMessage("Usage", "CC0022:Should dispose object", Justification = "Ownership is transferred to the long-running task")]
        private async Task OnRun()
        {
            cancellationTokenSource = new CancellationTokenSource();
            var task = Model.RunAsync(cancellationTokenSource.Token);
            // Refreshed after the source exists and the task has started, so CanCancel becomes
            // true.
            UpdateCommands();
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
                // A cancelled run resets the count; any other failure keeps the count and shows a
                // warning.
                Model.CompletedSampleCount = 0;
            }
            catch
            {
                await DialogServices.ShowOkMessageBox("Error", "Unable to perform Fixed LED Summary due to unknown reason.", MessageBoxImage.Warning);
            }
            UpdateCommands();
            // Whatever the outcome, the source is disposed and cleared here, which makes CanCancel
            // false again.
            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        /// <summary>
        /// A run needs no validation errors, a virtual source device and no run in progress; the
        /// first check that fails decides the result.
        /// </summary>
        private bool CanRun()
        {
            if (this.Validate().Any())
            {
                return false;
            }
            if (Model.VirtualChannelComponent.GetVirtualSourceDevice() == null)
            {
                return false;
            }
            if (Model.IsRunning)
            {
                return false;
            }
            return true;
        }

        private void OnCancel()
        {
            // Signals the token passed to RunAsync; a cancellation that surfaces as
            // OperationCanceledException is handled in OnRun.
            cancellationTokenSource.Cancel();
        }

        private bool CanCancel()
        {
            return cancellationTokenSource != null;
        }

        /// <summary>
        /// Both validators apply the same Min &gt; Max test, so a bad range marks both fields, each
        /// with its own message.
        /// </summary>
        private class MinLevelValidator : PresentablePropertyValidatorBase<int, FixedLedSummaryControlPanelSectionViewModel>
        {
            protected override void Validate(FixedLedSummaryControlPanelSectionViewModel viewModel, System.Collections.Generic.IList<ValidationItem> items)
            {
                if (viewModel.MinValue > viewModel.MaxValue)
                {
                    items.Add(ValidationItem.Create(viewModel, ValidationStatus.Error, "Min Level must be smaller than or equal to Max Level"));
                }
            }
        }

        private class MaxLevelValidator : PresentablePropertyValidatorBase<int, FixedLedSummaryControlPanelSectionViewModel>
        {
            protected override void Validate(FixedLedSummaryControlPanelSectionViewModel viewModel, System.Collections.Generic.IList<ValidationItem> items)
            {
                if (viewModel.MinValue > viewModel.MaxValue)
                {
                    items.Add(ValidationItem.Create(viewModel, ValidationStatus.Error, "Max Level must be greater than or equal to Min Level"));
                }
            }
        }
    }
}
