/*
 * Presents one axis of a test: Setup stores the Axis model and builds one SignalViewModel per
 * model signal, passing each the limit-editing flag from the production tools configuration. Edit
 * and Delete commands are disabled while the axis's parent project item has the status Running.
 * Model events keep the view current: a signal change rebuilds the signal list on the UI thread,
 * handled data refreshes Title, and a status change refreshes command state and
 * IsAnySignalInvalid. Setup reads configurationServices, so it needs the import to be filled
 * first.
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
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AxisViewModel : ComposableViewModelBase<Axis>
	{
		[Import]
		private IConfigurationServices configurationServices;

		private bool isTestRunning;
		/// <summary>
		/// Filled only by CreateSignalViewModels, in the order of Model.Signals, and cleared before
		/// each rebuild.
		/// </summary>
		private readonly ObservableCollection<SignalViewModel> signalViewModels = new ObservableCollection<SignalViewModel>();

		public AxisViewModel()
			: base(null)
		{
			EditCommand = CreateCommand(OnEdit, CanEdit);
			DeleteCommand = CreateCommand(OnDelete, CanDelete);
		}

		public ICommand EditCommand { get; }
		public ICommand DeleteCommand { get; }

		/// <summary>
		/// For example, caption "Left", index 2, 5 handled samples and 10 required gives "Left -
		/// #[2] (5/10)".
		/// </summary>
		public string Title => $"{Caption} - \u0023[{Index}] ({Model.HandledSampleCount}/{Model.Settings.RequiredSampleCount})";

		public int Index => Model.Index;

		public string Caption => Model.Settings.Caption;

		public IEnumerable<SignalViewModel> SignalViewModels => signalViewModels;

		public Uri EditIconUri => StandardIcons.SettingsUri;

		public Uri DeleteIconUri => StandardIcons.RemoveUri;

		/// <summary>
		/// True if any signal is invalid or fails its average check; false when there are no
		/// signals.
		/// </summary>
		public bool IsAnySignalInvalid => signalViewModels.Any(s => !s.IsValid || !s.AverageOk);

		public void Setup(Axis axis)
		{
			Model = axis;
			CreateSignalViewModels();
		}

		public void CreateSignalViewModels()
		{
			// Clearing first keeps a rebuild from appending duplicates of signals already shown.
			signalViewModels.Clear();

			var canEditLimits = configurationServices.GetModule<ProductionToolsConfiguration>().LightGuideValidation.CanEditLimits;

			foreach (var signal in Model.Signals)
			{
				signalViewModels.Add(new SignalViewModel(signal, canEditLimits));
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();
			Model.SignalsChanged += OnSignalsChanged;
			Model.DataHandled += OnDataHandled;
			Model.ParentProjectItem.StatusChanged += OnTestStatusChanged;
		}

		protected override void OnUnsubscribeFromModel()
		{
			// Detaches the same three handlers OnSubscribeToModel attaches, before the base runs.
			Model.SignalsChanged -= OnSignalsChanged;
			Model.DataHandled -= OnDataHandled;
			Model.ParentProjectItem.StatusChanged -= OnTestStatusChanged;
			base.OnUnsubscribeFromModel();
		}

		private void OnTestStatusChanged(object sender, EventArgs e)
		{
			// CanEdit and CanDelete read this flag, so UpdateCommands follows the assignment.
			isTestRunning = Model.ParentProjectItem.Status == ProductionTestStatus.Running;
			UpdateCommands();
			NotifyPropertyChanged(nameof(IsAnySignalInvalid));
		}

		private async void OnEdit()
		{
			// The dialog works on Model.Settings itself rather than on a separate settings object.
			using (var dialogViewModel = new AxisSettingsDialogViewModel("Edit Axis", Model.Settings))
			{
				var ok = await DialogServices.ShowDialog(dialogViewModel);
				if (!ok)
				{
					return;
				}
				// Signal settings are updated from the edited axis settings before the signals are
				// recreated from them.
				Model.Settings.UpdateSignalSettings();
				Model.CreateSignals();

			}
			// Refreshes everything bound to this view model, including Caption and Title, which
			// read the edited settings.
			NotifyAllPropertiesChanged();
		}

		private void OnDelete()
		{
			Model.Delete();
		}

		private bool CanDelete()
		{
			return !isTestRunning;
		}

		private bool CanEdit()
		{
			return !isTestRunning;
		}

		private void OnSignalsChanged(object sender, EventArgs e)
		{
			// The rebuild goes through InvokeOnUIThread because signalViewModels is an
			// ObservableCollection exposed for binding.
			InvokeOnUIThread(() =>
			{
				CreateSignalViewModels();
				NotifyPropertyChanged(nameof(IsAnySignalInvalid));
			});
		}

		private void OnDataHandled(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(Title));
		}
	}
}
