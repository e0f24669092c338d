/*
 * Collects fixed-LED summary results for display. Each SummaryCompleted event from the model
 * creates a FixedLedSummaryViewModel, sets it up with the event's summary and appends it on the UI
 * thread. Entries accumulate, and nothing here removes them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;

using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class FixedLedSummaryResultsSectionViewModel : SectionViewModelBase<FixedLedSummaryProjectItem>
    {
        /// <summary>
        /// Exposed read-only as SummaryViewModels. New results go to the end, so the list is in
        /// completion order.
        /// </summary>
        private ObservableCollection<FixedLedSummaryViewModel> summaryViewModels =
            new ObservableCollection<FixedLedSummaryViewModel>();


        protected FixedLedSummaryResultsSectionViewModel() : base(null, null, "Results")
        {
        }

        public IEnumerable<FixedLedSummaryViewModel> SummaryViewModels
        {
            get { return summaryViewModels; }
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.SummaryCompleted += OnSummaryCompleted;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.SummaryCompleted -= OnSummaryCompleted;
            base.OnUnsubscribeFromModel();
        }


        /// <summary>
        /// The view model is created through ViewModelFactory with Setup as its initializer, so its
        /// Model is set before it is added.
        /// </summary>
        private void OnSummaryCompleted(object sender, FixedLedSummaryCompletedEventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                var viewModel =
                    ViewModelFactory.CreateViewModel<FixedLedSummaryViewModel>(
                        vm => vm.Setup(e.Summary)
                    );

                summaryViewModels.Add(viewModel);
            });
        }
    }
}
