/*
 * Keeps a list of result view models in step with the project item's test results, and offers
 * commands to clear the results, export them to CSV and derive limits from the selected ones. The
 * list is filled from Model.TestResults when view services become available. It grows on
 * TestCompleted and shrinks on TestResultRemoved. Status and selection events update testRunning
 * and refresh the command states, and the section is closed whenever operator mode is on. Limit
 * editing also depends on a configuration flag that is read once composition completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LightGuideValidationTestResultsSectionViewModel : SectionViewModelBase<LightGuideValidationTestProjectItem>
	{
		private readonly ObservableCollection<LightGuideValidationTestResultViewModel> testResultViewModels =
			new ObservableCollection<LightGuideValidationTestResultViewModel>();

		/// <summary>
		/// Injected by composition and read only in OnCompositionCompleted.
		/// </summary>
		[Import]
		private IConfigurationServices configurationServices;

		private bool testRunning;
		/// <summary>
		/// False until OnCompositionCompleted copies the configured flag; it gates
		/// SetLimitsCommand.
		/// </summary>
		public bool CanEditLimits { get; private set; }

		public LightGuideValidationTestResultsSectionViewModel()
			: base(null, null, "Results")
		{
			ClearResultsCommand = CreateCommand(OnClearResults);
			ExportToCsv = CreateCommand(OnExportToCsv);
			// CanSetLimits is re-evaluated whenever UpdateCommands runs, which happens on status
			// and selection changes.
			SetLimitsCommand = CreateCommand(OnSetLimits, CanSetLimits);
		}

		public ICommand ClearResultsCommand { get; }
		public ICommand ExportToCsv { get; }

		public ICommand SetLimitsCommand { get; }

		public IEnumerable<LightGuideValidationTestResultViewModel> TestResultViewModels => testResultViewModels;

		public bool ReferenceComparisonEnabled => Model.ReferenceComparisonEnabled;

		public double DeviationThreshold
		{
			get { return Model.DeviationThreshold; }
			// Writes straight to the model without raising a change notification.
			set { Model.DeviationThreshold = value; }
		}

		protected override void OnViewServicesAvailable()
		{
			base.OnViewServicesAvailable();
			// Cleared first so that a repeated call rebuilds the list instead of appending
			// duplicates.
			testResultViewModels.Clear();
			foreach (var testResult in Model.TestResults)
			{
				CreateAndAddTestResultViewModel(testResult);
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();
			Model.TestCompleted += OnTestCompleted;
			Model.TestResultRemoved += OnTestResultRemoved;
			Model.StatusChanged += OnStatusChanged;
			Model.TestResultsSelectionChanged += OnTestResultsSelectionChanged;
			Model.ReferenceComparisonEnabledChanged += OnReferenceComparisonEnabledChanged;
			Model.OperatorModeEnabledChanged += OnOperatorModeEnabledChanged;
			// Sets the initial open state; OnOperatorModeEnabledChanged keeps it in step
			// afterwards.
			IsOpen = !Model.OperatorModeEnabled;
		}

		protected override void OnUnsubscribeFromModel()
		{
			Model.TestCompleted -= OnTestCompleted;
			Model.TestResultRemoved -= OnTestResultRemoved;
			Model.StatusChanged -= OnStatusChanged;
			Model.TestResultsSelectionChanged -= OnTestResultsSelectionChanged;
			Model.ReferenceComparisonEnabledChanged -= OnReferenceComparisonEnabledChanged;
			Model.OperatorModeEnabledChanged -= OnOperatorModeEnabledChanged;
			base.OnUnsubscribeFromModel();
		}

		protected override void OnCompositionCompleted()
		{
			base.OnCompositionCompleted();
			var cfg = configurationServices.GetModule<ProductionToolsConfiguration>();
			CanEditLimits = cfg.LightGuideValidation.CanEditLimits;
		}

		private void OnStatusChanged(object sender, EventArgs e)
		{
			testRunning = Model.Status == ProductionTestStatus.Running;
			UpdateCommands();
		}

		private void OnTestResultsSelectionChanged(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		private void OnReferenceComparisonEnabledChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(ReferenceComparisonEnabled));
		}

		private void OnOperatorModeEnabledChanged(object sender, EventArgs e)
		{
			IsOpen = !Model.OperatorModeEnabled;
		}

		private void OnClearResults()
		{
			Model.DeleteAllTestResults();
		}

		private async void OnExportToCsv()
		{
			// Exports every result, not only the selected ones; a null path means there is no file
			// to show.
			var file = await Model.ExportTestResultsAsCsv(Model.TestResults);
			if (file == null)
			{
				return;
			}
			Process.Start("explorer", file);
		}

		private bool CanSetLimits()
		{
			var selectedResults = Model.GetSelectedTestResults();
			// For example, with the flag on, two results selected and no test running, this
			// returns true; if any one condition fails, the command is disabled.
			return CanEditLimits && selectedResults.Any() && !testRunning;
		}

		private async void OnSetLimits()
		{
			using (var window = ViewModelFactory.CreateViewModel<SetLimitFactorDialogViewModel>())
			{
				// Nothing changes if the dialog returns false; the using block disposes the dialog
				// view model either way.
				var show = await DialogServices.ShowDialog(window, "Limit Value Factor", false, false, "OK");
				if (!show)
				{
					return;
				}

				try
				{
					// The dialog's factors are percentages, so 90 and 110 become 0.9 and 1.1.
					Model.SetLimitsFromResults(
						window.LowerLimitFactor/100.0,
						window.UpperLimitFactor/100.0);

					// Skipped when SetLimitsFromResults throws, so the threshold only changes
					// after the limits were set.
					DeviationThreshold = window.DeviationThreshold;
				}
				catch (Exception)
				{
					// Any exception from setting limits is shown as an incompatibility message
					// instead of being propagated.
					await DialogServices.ShowOkMessageBox(
						"Uncompatible results",
						"The results are not compatible with the current axes",
						MessageBoxImage.Exclamation);
				}
			}
		}

		private void OnTestCompleted(object sender, LightGuideValidationTestCompletedEventArgs args)
		{
			CreateAndAddTestResultViewModel(args.TestResult);
		}

		private void OnTestResultRemoved(object sender, LightGuideValidationTestRemovedEventArgs e)
		{
			// Finds the view model that wraps the removed result; an unknown result is ignored,
			// and only the first match is removed.
			var viewModelToDelete = testResultViewModels.FirstOrDefault(vm => vm.Model == e.TestResult);
			if (viewModelToDelete == null)
			{
				return;
			}
			testResultViewModels.Remove(viewModelToDelete);
		}

		private void CreateAndAddTestResultViewModel(LightGuideValidationTestResult testResult)
		{
			var testResultViewModel = ViewModelFactory.CreateViewModel<LightGuideValidationTestResultViewModel>(
				vm => vm.Setup(testResult));
			// Only the add and its notification run through InvokeOnUIThread; the view model
			// itself is created on the calling thread.
			InvokeOnUIThread(() =>
				{
					testResultViewModels.Add(testResultViewModel);
					NotifyPropertyChanged(nameof(TestResultViewModels));
				});
		}
	}
}
