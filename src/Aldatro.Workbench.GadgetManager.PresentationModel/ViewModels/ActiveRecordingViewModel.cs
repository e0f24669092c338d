/*
 * Presents one recording project item in the UI: a status icon, playback time, progress, start
 * time, duration and an export-to-CSV command. Initialize must supply the model before anything is
 * bound, because every property reads Model directly. The subscription hooks attach handlers to
 * the item's start-time and duration events and to its recorder's recording and playback events,
 * and each handler raises property-change notifications. Status and playback time only reflect the
 * recorder when this item is the recorder's selected recording. While playback runs, a
 * self-rescheduling loop refreshes time and progress about every 100 ms on the UI thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.PresentationModel;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ActiveRecordingViewModel :
        PresentableViewModelBase<RecordingProjectItem>
    {
        public ActiveRecordingViewModel()
            : base(null, null)
        {
            // CanExportToCsv gates the command; OnRecordingDurationChanged calls UpdateCommands so
            // the enabled state follows the duration.
            ExportCommand = CreateAsyncCommand(OnExportAsync, CanExportToCsv);
        }

        public ICommand ExportCommand { get; }

        /// <summary>
        /// The checks run in priority order: paused wins over playing and recording, so a paused
        /// recorder shows the pause icon whatever the other flags say. A recording that is not the
        /// selected one shows no icon.
        /// </summary>
        public Uri StatusIconUri
        {
            get
            {
                if (Model.Recorder.SelectedRecording != Model)
                {
                    return null;
                }

                if (Model.Recorder.IsPaused)
                {
                    return StandardIcons.PauseUri;
                }

                if (Model.Recorder.IsPlaying)
                {
                    return StandardIcons.PlayUri;
                }

                if (Model.Recorder.IsRecording)
                {
                    return StandardIcons.RecordUri;
                }

                if (!Model.Recorder.IsPaused &&
                    !Model.Recorder.IsPlaying &&
                    !Model.Recorder.IsRecording)
                {
                    return StandardIcons.StopUri;
                }

                return null;
            }
        }

        /// <summary>
        /// Non-selected recordings report zero, so their progress reads 0 rather than another
        /// recording's position.
        /// </summary>
        public TimeSpan CurrentPlaybackTime
        {
            get
            {
                if (Model.Recorder.SelectedRecording != Model)
                {
                    return TimeSpan.Zero;
                }

                return Model.Recorder.CurrentPlaybackTime;
            }
        }

        public string Name
        {
            get => Model.Name;
            set => Model.SetName(value);
        }

        /// <summary>
        /// Fraction of the recording played. For example, 2.5 s into a 10 s recording gives 2500 /
        /// 10000 = 0.25. With a zero Duration the double division does not throw; it yields NaN or
        /// infinity.
        /// </summary>
        public double Progress
        {
            get => CurrentPlaybackTime.TotalMilliseconds / Duration.TotalMilliseconds;
        }

        public DateTime StartTime
        {
            get => Model.StartTime;
        }

        /// <summary>
        /// default(DateTime) is DateTime.MinValue, which is treated here as the marker for a start
        /// time that was never set.
        /// </summary>
        public bool HasValidStartTime
        {
            get => Model.StartTime != default(DateTime);
        }

        public TimeSpan Duration
        {
            get => Model.Duration;
        }

        /// <summary>
        /// Only stores the model. Every property dereferences Model, so reading them before this
        /// call throws.
        /// </summary>
        public void Initialize(RecordingProjectItem model)
        {
            Model = model;
        }

        /// <summary>
        /// The base runs first, then the item and recorder handlers are attached.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.StartTimeChanged += OnRecordingStartTimeChanged;
            Model.DurationChanged += OnRecordingDurationChanged;

            Model.Recorder.RecordingStarted += OnRecordingStarted;
            Model.Recorder.RecordingPaused += OnRecordingPaused;
            Model.Recorder.RecordingResumed += OnRecordingResumed;
            Model.Recorder.RecordingStopped += OnRecordingStopped;

            Model.Recorder.PlaybackStarted += OnPlaybackStarted;
            Model.Recorder.PlaybackPaused += OnPlaybackPaused;
            Model.Recorder.PlaybackResumed += OnPlaybackResumed;
            Model.Recorder.PlaybackStopped += OnPlaybackStopped;
        }

        /// <summary>
        /// Handlers are detached in mirror order, and the base runs last while Model is still
        /// available.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.StartTimeChanged -= OnRecordingStartTimeChanged;
            Model.DurationChanged -= OnRecordingDurationChanged;

            Model.Recorder.RecordingStarted -= OnRecordingStarted;
            Model.Recorder.RecordingPaused -= OnRecordingPaused;
            Model.Recorder.RecordingResumed -= OnRecordingResumed;
            Model.Recorder.RecordingStopped -= OnRecordingStopped;

            Model.Recorder.PlaybackStarted -= OnPlaybackStarted;
            Model.Recorder.PlaybackPaused -= OnPlaybackPaused;
            Model.Recorder.PlaybackResumed -= OnPlaybackResumed;
            Model.Recorder.PlaybackStopped -= OnPlaybackStopped;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// A null path from the export means there is no file to show, so nothing is opened.
        /// </summary>
        private async Task OnExportAsync()
        {
            var csvFilePath =
                await Model.ExportToCsvAsync();

            if (csvFilePath == null)
            {
                return;
            }

            // The path is wrapped in quotes so that a path with spaces reaches explorer as a
            // single argument.
            Process.Start("explorer", "\"" + csvFilePath + "\"");
        }

        private bool CanExportToCsv()
        {
            return Duration != TimeSpan.Zero;
        }

        /// <summary>
        /// Commands are refreshed first, so the export button's state matches the new duration when
        /// the view re-reads Duration.
        /// </summary>
        private void OnRecordingDurationChanged(object sender, EventArgs e)
        {
            UpdateCommands();

            NotifyPropertyChanged(nameof(Duration));
        }

        private void OnRecordingStartTimeChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StartTime));
            NotifyPropertyChanged(nameof(HasValidStartTime));
        }

        private void OnRecordingStarted(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        private void OnRecordingPaused(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        private void OnRecordingResumed(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        private void OnRecordingStopped(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        /// <summary>
        /// Playback start begins the periodic time refresh.
        /// </summary>
        private void OnPlaybackStarted(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));

            UpdateCurrentPlaybackTime();
        }

        private void OnPlaybackPaused(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        private void OnPlaybackResumed(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
        }

        /// <summary>
        /// One final refresh, because the polling loop exits without a notification after IsPlaying
        /// turns false.
        /// </summary>
        private void OnPlaybackStopped(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(StatusIconUri));
            NotifyPropertyChanged(nameof(CurrentPlaybackTime));
            NotifyPropertyChanged(nameof(Progress));
        }

        /// <summary>
        /// Notifies first, so each pass publishes the current time. It then stops if playback has
        /// ended; otherwise it waits 100 ms and calls itself again through InvokeOnUIThread. That
        /// gives roughly ten updates per second until IsPlaying is false.
        /// </summary>
        private async void UpdateCurrentPlaybackTime()
        {
            NotifyPropertyChanged(nameof(CurrentPlaybackTime));
            NotifyPropertyChanged(nameof(Progress));

            if (!Model.Recorder.IsPlaying)
            {
                return;
            }

            await Task.Delay(100);

            InvokeOnUIThread(
                () =>
                {
                    UpdateCurrentPlaybackTime();
                });
        }
    }
}
