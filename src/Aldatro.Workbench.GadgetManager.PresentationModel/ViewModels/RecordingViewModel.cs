/*
 * Presents one RecordingProjectItem in the recordings list. It shows the name, start time and
 * duration, and refreshes them from the model's change events. Delete and Load do not change the
 * recorder themselves; they raise DeletionRequested and LoadRequested for the owning section to
 * handle. Initialize must supply the model, which the view model factory does through its
 * callback.
 */
namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
	using System;
	using System.Windows;
	using System.Diagnostics;
	using System.Windows.Input;
	using System.ComponentModel.Composition;
	using System.Threading.Tasks;

	using Aldatro.Common.PresentationModel.ViewModels;

	using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class RecordingViewModel : PresentableViewModelBase<RecordingProjectItem>
	{
		public class RecordingLoadRequestedEventArgs : EventArgs
		{
			public RecordingLoadRequestedEventArgs(RecordingProjectItem recording)
			{
				this.Recording = recording;
			}

			public RecordingProjectItem Recording { get; }
		}

		public RecordingViewModel()
		{
			this.DeleteCommand = this.CreateAsyncCommand(this.OnDeleteAsync);
			this.ExportCommand = this.CreateAsyncCommand(this.OnExportAsync, this.CanExportToCsv);
			this.LoadCommand = this.CreateCommand(this.OnLoad);
		}

		public event EventHandler DeletionRequested;
		public event EventHandler<RecordingLoadRequestedEventArgs> LoadRequested;

		public ICommand DeleteCommand { get; }
		public ICommand ExportCommand { get; }
		public ICommand LoadCommand { get; }

		public bool IsSelected
		{
			// Compares by reference against the recorder's current selection.
			get { return this.Model.Recorder.SelectedRecording == this.Model; }
		}

		public string Name
		{
			get
			{
				return this.Model.Name;
			}

			set
			{
				// Renaming goes through the model's SetName rather than a backing field.
				this.Model.SetName(value);
			}
		}

		public DateTime StartTime
		{
			get
			{
				return this.Model.StartTime;
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return this.Model.Duration;
			}
		}

		public void Initialize(RecordingProjectItem model)
		{
			this.Model = model;
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			this.Model.StartTimeChanged += this.OnRecordingStartTimeChanged;
			this.Model.DurationChanged += this.OnRecordingDurationChanged;
		}

		protected override void OnUnsubscribeFromModel()
		{
			this.Model.StartTimeChanged -= this.OnRecordingStartTimeChanged;
			this.Model.DurationChanged -= this.OnRecordingDurationChanged;

			base.OnUnsubscribeFromModel();
		}

		private async Task OnDeleteAsync()
		{
			// Only the confirmation happens here; removal is left to whoever handles
			// DeletionRequested.
			if (!await this.DialogServices.ShowYesNoMessageBox(
				"Delete Recording",
				"Are you sure that you want to delete the recording: " + this.Name + "?",
				MessageBoxImage.Exclamation))
			{
				return;
			}

			this.RaiseDeletionRequested();
		}

		private async Task OnExportAsync()
		{
			var fullPath = await this.Model.ExportToCsvAsync();

			// A null path is treated as nothing exported, and Explorer is not opened.
			if (fullPath == null)
			{
				return;
			}

			// Opens Windows Explorer with the exported file's path as its argument.
			Process.Start("explorer", fullPath);
		}

		private void OnLoad()
		{
			this.RaiseLoadRequested();
		}

		private bool CanExportToCsv()
		{
			// Export stays disabled until the recording holds data.
			return this.Duration != TimeSpan.Zero;
		}

		private void OnRecordingDurationChanged(object sender, EventArgs e)
		{
			// Re-evaluating the commands here enables Export as soon as the duration becomes
			// non-zero.
			this.UpdateCommands();

			this.NotifyPropertyChanged(nameof(this.Duration));
		}

		private void OnRecordingStartTimeChanged(object sender, EventArgs e)
		{
			this.NotifyPropertyChanged(nameof(this.StartTime));
		}

		private void RaiseDeletionRequested()
		{
			this.DeletionRequested.Raise(this);
		}

		private void RaiseLoadRequested()
		{
			this.LoadRequested.Raise(this, new RecordingLoadRequestedEventArgs(this.Model));
		}
	}
}
