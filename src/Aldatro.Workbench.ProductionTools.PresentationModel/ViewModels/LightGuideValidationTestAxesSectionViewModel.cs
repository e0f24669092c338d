/*
 * Backs the "Axes" section of a light guide validation test: it keeps one AxisViewModel per axis
 * of the project item, in the same order as Model.Axes. On a model change it builds a view model
 * for every existing axis, and it then follows AxisAdded and AxisRemoved. Adding an axis and
 * clearing limits are each allowed only when the configuration permits it, no test is running and
 * a virtual source device is set. The configuration flags are read once composition completes, and
 * the section's open state follows operator mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LightGuideValidationTestAxesSectionViewModel : SectionViewModelBase<LightGuideValidationTestProjectItem>
	{
		[Import]
		private IConfigurationServices configurationServices;

		public LightGuideValidationTestAxesSectionViewModel()
			: base(null, null, "Axes")
		{
			AddAxisCommand = CreateCommand(OnAddAxis, CanAddAxis);
			ClearLimitsCommand = CreateCommand(OnClearLimits, CanClearLimits);
		}

		public ICommand AddAxisCommand { get; }
		public ICommand ClearLimitsCommand { get; }
		
		public Uri AddIconUri => StandardIcons.AddUri;
		public IEnumerable<AxisViewModel> AxisViewModels => axisViewModels;
		public bool ReferenceComparisonEnabled => Model.ReferenceComparisonEnabled;

		/// <summary>
		/// Both flags stay false until OnCompositionCompleted copies them from the configuration.
		/// </summary>
		public bool CanEditAxes { get; private set; }
		public bool CanEditLimits { get; private set; }

		private bool testRunning;
		private readonly ObservableCollection<AxisViewModel> axisViewModels = new ObservableCollection<AxisViewModel>();

		/// <summary>
		/// The getter and setter go straight to the model; the setter notifies at once rather than
		/// waiting for the model's change event.
		/// </summary>
		public double DeviationThreshold
		{
			get
			{
				return Model.DeviationThreshold;
			}
			set
			{
				Model.DeviationThreshold = value;
				NotifyPropertyChanged(nameof(DeviationThreshold));
			}
		}

		protected override void OnCompositionCompleted()
		{
			base.OnCompositionCompleted();

			var ltvConfig = configurationServices.GetModule<ProductionToolsConfiguration>().LightGuideValidation;
			CanEditAxes = ltvConfig.CanEditAxes;
			CanEditLimits = ltvConfig.CanEditLimits;
		}

		protected override void OnModelChanged(LightGuideValidationTestProjectItem oldModel)
		{
			base.OnModelChanged(oldModel);

			// With no model there are no axes to mirror, so no view models are built.
			if (Model == null)
			{
				return;
			}

			foreach (var axis in Model.Axes)
			{
				CreateAxisViewModel(axis);
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();
			Model.AxisAdded += OnAxisAdded;
			Model.AxisRemoved += OnAxisRemoved;
			Model.TestResultsSelectionChanged += OnTestResultsSelectionChanged;
			Model.StatusChanged += OnStatusChanged;
			Model.DeviationThresholdChanged += OnDeviationThresholdChanged;
			Model.ReferenceComparisonEnabledChanged += OnReferenceComparisonEnabledChanged;
			Model.VirtualChannelComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
			Model.OperatorModeEnabledChanged += OnOperatorModeEnabledChanged;
			// Operator mode collapses the section; turning it off opens it again, as
			// OnOperatorModeEnabledChanged repeats.
			IsOpen = !Model.OperatorModeEnabled;
		}

		protected override void OnUnsubscribeFromModel()
		{
			Model.AxisAdded -= OnAxisAdded;
			Model.AxisRemoved -= OnAxisRemoved;
			Model.TestResultsSelectionChanged -= OnTestResultsSelectionChanged;
			Model.StatusChanged -= OnStatusChanged;
			Model.DeviationThresholdChanged -= OnDeviationThresholdChanged;
			Model.ReferenceComparisonEnabledChanged -= OnReferenceComparisonEnabledChanged;
			Model.VirtualChannelComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;
			Model.OperatorModeEnabledChanged -= OnOperatorModeEnabledChanged;
			base.OnUnsubscribeFromModel();
		}

		private void OnStatusChanged(object sender, EventArgs e)
		{
			// CanAddAxis and CanClearLimits read testRunning, so UpdateCommands follows the
			// assignment.
			testRunning = Model.Status == ProductionTestStatus.Running;
			UpdateCommands();
		}

		private async void OnAddAxis()
		{
			// Create the default axis settings.
			var axisSettings = new AxisSettings();

			// Show Edit dialog. If the ok-button was pressed create the new axis.
			using (var dialogViewModel = new AxisSettingsDialogViewModel("Create Axis", axisSettings))
			{
				var ok = await DialogServices.ShowDialog(dialogViewModel);
				if (!ok)
				{
					return;
				}
				// Signal settings are generated from the confirmed axis settings before the axis
				// is created from them. This method adds no view model itself; the list changes
				// only through the AxisAdded handler.
				axisSettings.GenerateSignalSettings();
				Model.CreateAxis(Model, axisSettings);
			}
		}

		private bool CanAddAxis()
		{
			// A null VirtualSourceDeviceId blocks adding even when the configuration allows it and
			// no test runs.
			return CanEditAxes && !testRunning && Model.VirtualChannelComponent.VirtualSourceDeviceId != null;
		}

		private bool CanClearLimits()
		{
			return CanEditLimits && !testRunning && Model.VirtualChannelComponent.VirtualSourceDeviceId != null;
		}

		private void OnAxisAdded(object sender, LightGuideValidationTestAxisAddedEventArgs e)
		{
			var axis = e.Axis;
			CreateAxisViewModel(axis);
		}

		private void CreateAxisViewModel(Axis axis)
		{
			// Setup runs inside the factory callback, so the new view model holds its axis and
			// signals before insertion.
			var vm = ViewModelFactory.CreateViewModel<AxisViewModel>(vm2 => vm2.Setup(axis));
			// Inserting at the model's index keeps the two lists in the same order; for example,
			// an axis third in Model.Axes goes to position 2.
			var index = Model.Axes.IndexOf(a => a == axis);
			axisViewModels.Insert(index, vm);
		}

		private void OnAxisRemoved(object sender, LightGuideValidationTestAxisRemovedEventArgs e)
		{
			// Matches by model reference; an axis with no view model is ignored.
			var vm = axisViewModels.FirstOrDefault(vm2 => vm2.Model == e.Axis);
			if (vm == null)
			{
				return;
			}
			axisViewModels.Remove(vm);
		}

		private void OnClearLimits()
		{
			// Flattens the signals of all axes, so every signal gets lower and upper limits of 0
			// and loses its reference value.
			foreach (var signal in Model.Axes.SelectMany(axes => axes.Signals))
			{
				signal.LowerLimit = 0;
				signal.UpperLimit = 0;
				signal.ReferenceValue = null;
			}
		}

		private void OnDeviationThresholdChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(DeviationThreshold));
		}

		private void OnReferenceComparisonEnabledChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(ReferenceComparisonEnabled));
		}

		private void OnTestResultsSelectionChanged(object sender, EventArgs e)
		{
			// Only refreshes command state; neither can-method reads the test results selection.
			UpdateCommands();
		}

		private void OnVirtualSourceDeviceChanged(object sender, EventArgs eventArgs)
		{
			// The device id gates both commands, so their state is refreshed when the device
			// changes.
			UpdateCommands();
		}

		private void OnOperatorModeEnabledChanged(object sender, EventArgs e)
		{
			IsOpen = !Model.OperatorModeEnabled;
		}

	}
}
