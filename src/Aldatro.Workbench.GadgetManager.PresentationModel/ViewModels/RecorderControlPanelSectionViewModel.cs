/*
 * Drives the recorder control panel. The record, pause, play, stop, new and save commands change
 * flags on the RecorderProjectItem model. The model's start, stop, pause and resume events call
 * UpdateCommands, which re-evaluates which commands are available. The panel holds at most one
 * ActiveRecordingViewModel, for the selected recording, and rebuilds it whenever a new recording
 * is created or the selection changes. Subscribing to the model creates and selects a fresh
 * recording at once. Two flags, RecordPausedVisibility and PlayingPausedVisibility, are set by the
 * command handlers and cleared on stop.
 */
namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Collections.Generic;
	using System.Windows.Input;
	using System.Collections.ObjectModel;
	using System.ComponentModel.Composition;
	using System.Threading.Tasks;

	using Aldatro.Common.PresentationModel;
	using Aldatro.Common.PresentationModel.Assets;
	using Aldatro.Common.PresentationModel.ViewModels;

	using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class RecorderControlPanelSectionViewModel : GadgetManagerSectionViewModelBase<RecorderProjectItem>
	{
		/// <summary>
		/// Holds at most one entry, because CreateNewRecording and OnSelectedRecordingChanged both
		/// clear it before adding.
		/// </summary>
		private readonly ObservableCollection<ActiveRecordingViewModel> activeRecordingViewModels = new ObservableCollection<ActiveRecordingViewModel>();
		/// <summary>
		/// Set true when playback starts or resumes, and false on pause or stop.
		/// </summary>
		private bool playingPausedVisibility;
		/// <summary>
		/// Set true when recording starts or resumes, and false on pause or stop.
		/// </summary>
		private bool recordPausedVisibility;

		public RecorderControlPanelSectionViewModel()
			: base(null, null, "Control Panel")
		{
			this.PauseRecordingCommand = this.CreateCommand(this.OnPauseRecording, this.CanPauseRecording);
			this.PausePlayingCommand = this.CreateCommand(this.OnPausePlaying, this.CanPausePlaying);
			// Record, New and Save are async commands because their handlers may await a
			// confirmation or message dialog before acting.
			this.RecordCommand = this.CreateAsyncCommand(OnStartRecording, CanStartRecording);
			this.PlayCommand = this.CreateCommand(this.OnStartPlaying, this.CanStartPlaying);
			this.StopCommand = this.CreateCommand(this.OnStop, this.CanStop);
			this.NewCommand = this.CreateAsyncCommand(this.OnNewRecording, this.CanCreateNewRecording);
			this.SaveCommand = this.CreateAsyncCommand(this.OnSaveRecording, this.CanSaveRecording);
		}

		public ICommand PauseRecordingCommand { get; }
		public ICommand PausePlayingCommand { get; }
		public ICommand PlayCommand { get; }
		public ICommand StopCommand { get; }
		public ICommand RecordCommand { get; }
		public ICommand NewCommand { get; }
		public ICommand SaveCommand { get; }

		/// <summary>
		/// Raised each time the selected recording changes, before the active view model is
		/// rebuilt.
		/// </summary>
		public event EventHandler FadeAnimationHandler;

		public bool IsRecording
		{
			get { return this.Model.IsRecording; }
		}

		public bool IsPlaying
		{
			get { return this.Model.IsPlaying; }
		}

		/// <summary>
		/// The model has a single paused flag, shared by recording and playback, so its meaning
		/// depends on which of IsRecording or IsPlaying is set.
		/// </summary>
		public bool IsPaused
		{
			get { return this.Model.IsPaused; }
		}

		public bool PlayingPausedVisibility
		{
			get
			{
				return this.playingPausedVisibility;
			}

			private set
			{
				this.SetPropertyBackingField(ref this.playingPausedVisibility, value);
			}
		}

		public bool RecordPausedVisibility
		{
			get
			{
				return this.recordPausedVisibility;
			}

			private set
			{
				this.SetPropertyBackingField(ref this.recordPausedVisibility, value);
			}
		}

		public Uri PlayIconUri => StandardIcons.PlayUri;
		public Uri StopIconUri => StandardIcons.StopUri;
		public Uri RecordIconUri => StandardIcons.RecordUri;
		public Uri PauseIconUri => StandardIcons.PauseUri;

		public IEnumerable<ActiveRecordingViewModel> ActiveRecordingViewModels => this.activeRecordingViewModels;

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			// Each handler attached here has a matching detach in OnUnsubscribeFromModel; a
			// handler added to one list must be added to the other as well.
			this.Model.SelectedRecordingChanged += this.OnSelectedRecordingChanged;
			this.Model.RecordingRemoved += this.OnRecordingRemoved;
			this.Model.RecordingStarted += this.OnRecordingStarted;
			this.Model.RecordingStopped += this.OnRecordingStopped;
			this.Model.RecordingPaused += this.OnRecordingPaused;
			this.Model.RecordingResumed += this.OnRecordingResumed;
			this.Model.PlaybackStarted += this.OnPlaybackStarted;
			this.Model.PlaybackStopped += this.OnPlaybackStopped;
			this.Model.PlaybackPaused += this.OnPlaybackPaused;
			this.Model.PlaybackResumed += this.OnPlaybackResumed;

			// Runs after the handlers are attached, so the panel begins with a new, empty
			// recording selected.
			this.CreateNewRecording();
		}

		protected override void OnUnsubscribeFromModel()
		{
			this.Model.SelectedRecordingChanged -= this.OnSelectedRecordingChanged;
			this.Model.RecordingRemoved -= this.OnRecordingRemoved;
			this.Model.RecordingStarted -= this.OnRecordingStarted;
			this.Model.RecordingStopped -= this.OnRecordingStopped;
			this.Model.RecordingPaused -= this.OnRecordingPaused;
			this.Model.RecordingResumed -= this.OnRecordingResumed;
			this.Model.PlaybackStarted -= this.OnPlaybackStarted;
			this.Model.PlaybackStopped -= this.OnPlaybackStopped;
			this.Model.PlaybackPaused -= this.OnPlaybackPaused;
			this.Model.PlaybackResumed -= this.OnPlaybackResumed;

			base.OnUnsubscribeFromModel();
		}

		/// <summary>
		/// Asks the model for a new recording and makes it the selection. It then builds an
		/// ActiveRecordingViewModel, which the factory initialises through the callback. It copies
		/// the selected recording's name onto that view model and replaces the collection's content
		/// with it.
		/// </summary>
		private void CreateNewRecording()
		{
			var recording = this.Model.CreateRecording();
			this.Model.SelectedRecording = recording;

			var viewModel = this.ViewModelFactory.CreateViewModel<ActiveRecordingViewModel>(vm => vm.Initialize(recording));

			viewModel.Name = this.Model.SelectedRecording.Name;

			this.activeRecordingViewModels.Clear();
			this.activeRecordingViewModels.Add(viewModel);
		}

		private void OnSelectedRecordingChanged(object sender, EventArgs e)
		{
			// The fade event is raised before the content is swapped.
			FadeAnimation();

			var recording = this.Model.SelectedRecording;

			// Unlike CreateNewRecording, this path does not copy Name onto the new view model.
			var viewModel = this.ViewModelFactory.CreateViewModel<ActiveRecordingViewModel>(vm => vm.Initialize(recording));

			this.activeRecordingViewModels.Clear();
			this.activeRecordingViewModels.Add(viewModel);

			this.UpdateCommands();
		}

		private void FadeAnimation()
		{
			this.FadeAnimationHandler.Raise(this);
		}

		private void OnRecordingRemoved(object sender, RecordingRemovedEventArgs e)
		{
			// Only removal of the selected recording matters here; a fresh recording then replaces
			// it, so the panel never keeps a removed item.
			if (e.Recording == this.Model.SelectedRecording)
			{
				this.CreateNewRecording();
			}
		}

		private void OnRecordingStarted(object sender, EventArgs e)
		{
			// The start, pause and resume events only re-query command availability; the
			// visibility flags for these cases are set by the command handlers.
			this.UpdateCommands();
		}

		private void OnRecordingStopped(object sender, EventArgs e)
		{
			// Cleared here as well as in OnStop, so the flag is false after any stop the model
			// reports.
			this.RecordPausedVisibility = false;
			this.UpdateCommands();
		}

		private void OnPlaybackStarted(object sender, EventArgs e)
		{
			this.UpdateCommands();
		}

		private void OnPlaybackStopped(object sender, EventArgs e)
		{
			this.PlayingPausedVisibility = false;
			this.UpdateCommands();
		}

		private void OnRecordingPaused(object sender, EventArgs e)
		{
			this.UpdateCommands();
		}

		private void OnRecordingResumed(object sender, EventArgs e)
		{
			this.UpdateCommands();
		}

		private void OnPlaybackPaused(object sender, EventArgs e)
		{
			this.UpdateCommands();
		}

		private void OnPlaybackResumed(object sender, EventArgs e)
		{
			this.UpdateCommands();
		}

		private async Task OnStartRecording()
		{
			if (this.Model.IsRecording && this.Model.IsRecording)
			{
				OnResumeRecording();
			}
			else
			{
				// Starting fresh: a recording that already holds data (Duration above zero) is
				// overwritten only after the user confirms. Answering No returns and leaves all
				// state unchanged.
				var recording = this.Model.SelectedRecording;

				if (recording.Duration > TimeSpan.Zero)
				{
					if (!await this.DialogServices.ShowYesNoMessageBox(
						"Overwrite Recording",
						"Are you sure that you want to overwrite the content in recording: " + recording.Name + "?",
						MessageBoxImage.Exclamation))
					{
						return;
					}
				}

				this.Model.IsRecording = true;
				this.RecordPausedVisibility = true;
			}
		}

		private void OnPauseRecording()
		{
			// The Pause command, and Record or Play when they act as resume, toggle the shared
			// IsPaused flag and the matching visibility flag.
			this.Model.IsPaused = true;
			this.RecordPausedVisibility = false;
		}

		private void OnResumeRecording()
		{
			this.Model.IsPaused = false;
			this.RecordPausedVisibility = true;
		}

		/// <summary>
		/// Play also resumes playback. With IsPlaying true and IsPaused true it calls
		/// OnResumePlaying, which clears IsPaused; in every other case it sets IsPlaying and shows
		/// the flag.
		/// </summary>
		private void OnStartPlaying()
		{
			if (this.Model.IsPlaying && this.Model.IsPaused)
			{
				this.OnResumePlaying();
			}
			else
			{
				this.Model.IsPlaying = true;
				this.PlayingPausedVisibility = true;
			}
		}

		private void OnPausePlaying()
		{
			this.Model.IsPaused = true;
			this.PlayingPausedVisibility = false;
		}

		private void OnResumePlaying()
		{
			this.Model.IsPaused = false;
			this.PlayingPausedVisibility = true;
		}

		/// <summary>
		/// Each mode is stopped on its own, and IsPaused is cleared with it, so a paused state does
		/// not carry into the next session.
		/// </summary>
		private void OnStop()
		{
			if (this.Model.IsPlaying)
			{
				this.Model.IsPlaying = false;
				this.Model.IsPaused = false;
				this.PlayingPausedVisibility = false;
			}

			if (this.Model.IsRecording)
			{
				this.Model.IsRecording = false;
				this.Model.IsPaused = false;
				this.RecordPausedVisibility = false;
			}
		}

		private async Task OnNewRecording()
		{
			var recording = this.Model.SelectedRecording;

			// The user is prompted only for unsaved data. For example, Duration 5 s with IsSaved
			// false asks first, while a saved recording or one with zero duration is replaced at
			// once.
			if (recording.Duration > TimeSpan.Zero && !recording.IsSaved)
			{
				if (!await this.DialogServices.ShowYesNoMessageBox(
					"Overwrite Recording",
					"You have unsaved recorded data. Discard and create new recording?",
					MessageBoxImage.Exclamation))
				{
					return;
				}
			}

			this.CreateNewRecording();
		}

		private async Task OnSaveRecording()
		{
			// The recording to save comes from the single active view model, not directly from the
			// model's selection.
			var viewModel = this.activeRecordingViewModels.FirstOrDefault();

			if (viewModel != null && !viewModel.Model.IsSaved && this.Model.SelectedRecording.Duration > TimeSpan.Zero)
			{
				var recording = viewModel.Model;

				// The check compares against every other recording; r != recording keeps the
				// recording from matching its own name. On a clash nothing is saved.
				if (this.Model.Recordings.Any(r => r.Name.Equals(recording.Name) && r != recording))
				{
					await this.DialogServices.ShowOkMessageBox(
						"Name Already Exists",
						"A recording with name \"" + recording.Name + "\" already exists.",
						MessageBoxImage.Exclamation);
				}
				else
				{
					await this.SaveAndCreateNewRecording(recording);
				}
			}

			// Runs whether or not a save happened, so Save and the other commands reflect the new
			// IsSaved state.
			this.UpdateCommands();
		}

		/// <summary>
		/// After a successful save a fresh recording takes its place, so the saved one leaves the
		/// control panel. If saving throws a NullReferenceException, the user gets a no-data
		/// message and no new recording is made.
		/// </summary>
		private async Task SaveAndCreateNewRecording(RecordingProjectItem recording)
		{
			try
			{
				recording.SaveRecording();

				CreateNewRecording();
			}
			catch (NullReferenceException)
			{
				await this.DialogServices.ShowOkMessageBox(
					"Error",
					"No data to save! Make sure the device is streaming data.",
					MessageBoxImage.Exclamation);
			}
		}

		private bool CanCreateNewRecording()
		{
			return !this.Model.IsRecording && !this.Model.IsPlaying;
		}

		private bool CanSaveRecording()
		{
			// Save needs the panel fully idle (not recording, playing or paused) and a selected
			// recording that is unsaved and holds data.
			return !this.Model.IsRecording && !this.Model.IsPlaying && !this.Model.IsPaused && !this.Model.SelectedRecording.IsSaved && this.Model.SelectedRecording.Duration > TimeSpan.Zero;
		}

		/// <summary>
		/// Record is available in two cases: idle with an unsaved selection, or recording while
		/// paused, where it resumes. A saved recording never enables Record.
		/// </summary>
		private bool CanStartRecording()
		{
			return (!this.Model.IsRecording && !this.Model.IsPlaying && this.Model.SelectedRecording != null && !this.Model.SelectedRecording.IsSaved) ||
				(this.Model.IsPaused && this.Model.IsRecording && this.Model.SelectedRecording != null &&
				!this.Model.IsPlaying && !this.Model.SelectedRecording.IsSaved);
		}

		private bool CanStartPlaying()
		{
			// Play needs a selected recording with data, and the panel must not be recording. It
			// is available when idle, or when playback is paused, where it resumes.
			return (!this.Model.IsPlaying && !this.Model.IsRecording && this.Model.SelectedRecording != null && this.Model.SelectedRecording.Duration > TimeSpan.Zero) ||
				(this.Model.IsPlaying && !this.Model.IsRecording && this.Model.SelectedRecording != null && this.Model.SelectedRecording.Duration > TimeSpan.Zero && this.Model.IsPaused);
		}

		private bool CanPauseRecording()
		{
			return this.Model.IsRecording && !this.Model.IsPaused;
		}

		private bool CanPausePlaying()
		{
			return this.Model.IsPlaying && !this.Model.IsPaused;
		}

		private bool CanStop()
		{
			return this.Model.IsPlaying || this.Model.IsRecording;
		}
	}
}
