/*
 * Lists the recorder's saved recordings as RecordingViewModels and turns their delete and load
 * requests into calls on the RecorderProjectItem. Every model event it subscribes to (added,
 * removed, saved-state changed, selection changed) rebuilds the whole list from Model.Recordings,
 * keeping only saved items. Before each rebuild, and on dispose, the handlers on the old view
 * models are detached. Loading sets the model's selection, which the control panel section also
 * watches.
 */
namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel.Composition;

	using Aldatro.Common.PresentationModel.ViewModels;

	using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

	using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class RecordingsSectionViewModel : GadgetManagerSectionViewModelBase<RecorderProjectItem>, IPresentableBrowseCallback
	{
		private readonly ObservableCollection<RecordingViewModel> recordingViewModels = new ObservableCollection<RecordingViewModel>();

		public RecordingsSectionViewModel()
			: base(null, null, "Recordings")
		{
		}

		public IEnumerable<RecordingViewModel> RecordingViewModels
		{
			get { return this.recordingViewModels; }
		}

		protected override void OnInitialized()
		{
			// Builds the list once before the base initialisation runs.
			UpdateRecordingViewModels();

			base.OnInitialized();
		}

		protected override void DisposeManaged()
		{
			this.ClearRecordingViewModels();

			base.DisposeManaged();
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			this.Model.RecordingAdded += OnRecordingAdded;
			this.Model.RecordingRemoved += OnRecordingRemoved;
			this.Model.RecordingSavedStateChanged += this.OnRecordingSavedStateChanged;
			this.Model.SelectedRecordingChanged += this.OnSelectedRecordingChanged;
		}

		private void OnSelectedRecordingChanged(object sender, EventArgs e)
		{
			this.UpdateRecordingViewModels();
		}

		private void OnRecordingSavedStateChanged(object sender, EventArgs e)
		{
			this.UpdateRecordingViewModels();
		}

		protected override void OnUnsubscribeFromModel()
		{
			this.Model.RecordingAdded -= OnRecordingAdded;
			this.Model.RecordingRemoved -= OnRecordingRemoved;
			this.Model.RecordingSavedStateChanged -= this.OnRecordingSavedStateChanged;
			this.Model.SelectedRecordingChanged -= this.OnSelectedRecordingChanged;

			base.OnUnsubscribeFromModel();
		}

		protected virtual void OnBrowse(object parameter)
		{
		}

		private void ClearRecordingViewModels()
		{
			// Detaching before clearing means the discarded view models no longer hold handlers
			// into this section and cannot trigger removal or loading.
			foreach (var viewModel in this.recordingViewModels)
			{
				viewModel.DeletionRequested -= this.OnRecordingDeletionRequested;
				viewModel.LoadRequested -= this.OnRecordingLoadRequested;
			}

			this.recordingViewModels.Clear();
		}

		private void OnRecordingDeletionRequested(object sender, EventArgs e)
		{
			var viewModel = (RecordingViewModel)sender;

			// Removes by Id; the list itself changes only through the model events that rebuild
			// it.
			this.Model.RemoveRecording(viewModel.Model.Id);
		}

		private void UpdateRecordingViewModels()
		{
			this.ClearRecordingViewModels();

			foreach (var recording in this.Model.Recordings)
			{
				// Unsaved recordings, such as the one being recorded in the control panel, are
				// left out of the list.
				if (recording.IsSaved)
				{
					var viewModel = this.ViewModelFactory.CreateViewModel<RecordingViewModel>(vm => vm.Initialize(recording));

					viewModel.DeletionRequested += this.OnRecordingDeletionRequested;
					viewModel.LoadRequested += this.OnRecordingLoadRequested;

					this.recordingViewModels.Add(viewModel);
				}
			}
		}

		private void OnRecordingLoadRequested(object sender, RecordingViewModel.RecordingLoadRequestedEventArgs e)
		{
			// Changing the selection is the whole load step; sections subscribed to
			// SelectedRecordingChanged react to it.
			this.Model.SelectedRecording = e.Recording;
		}

		private void OnRecordingAdded(object sender, RecordingAddedEventArgs e)
		{
			this.UpdateRecordingViewModels();
		}

		private void OnRecordingRemoved(object sender, RecordingRemovedEventArgs e)
		{
			this.UpdateRecordingViewModels();
		}

		/// <summary>
		/// Explicit interface implementation that forwards to the virtual OnBrowse, which does
		/// nothing in this class.
		/// </summary>
		void IPresentableBrowseCallback.NotifyBrowse(object parameter)
		{
			this.OnBrowse(parameter);
		}
	}
}
