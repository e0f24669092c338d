/*
 * Manages a recorder's recordings, which are its child project items, and drives recording and
 * playback of the selected one. Setting IsRecording, IsPlaying or IsPaused runs a change handler
 * that keeps recording and playback apart, flags the channels, starts or stops a stopwatch, raises
 * events and wakes a background loop. The recording loop copies the recording stopwatch's elapsed
 * time into the selected recording's Duration. The playback loop feeds the playback time to every
 * channel and ends playback once that time passes Duration. OnReady starts both loops, and
 * DisposeManaged clears the flags and wakes the loops before waiting on their tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.Recordings;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.Logging;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    /// <summary>
    /// NonShared creation makes MEF build a new instance for each import instead of sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecorderProjectItem
        : ProjectItemBase<VirtualZForceGadgetProjectItem, RecorderProjectItem.MetadataContractContent, RecorderProjectItem.UserStateContractContent>,
          IRecordedVirtualDevice, IVirtualDevice, IRecorderProvider, IRecorder, IRenamableModel, ILoggable
    {
        /// <summary>
        /// Passed to the SelectedRecording setter and taken by both background loops, so the
        /// selection is not swapped while a loop reads or writes its Duration.
        /// </summary>
        private object selectedRecordingAccessLock = new object();

        /// <summary>
        /// Elapsed time here is the playback position that PlaybackLoop hands to each channel.
        /// </summary>
        private readonly Stopwatch playbackStopwatch = new Stopwatch();
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne in PlaybackLoop and the event then closes
        /// again.
        /// </summary>
        private readonly AutoResetEvent playbackEvent = new AutoResetEvent(false);

        /// <summary>
        /// Elapsed time here becomes the selected recording's Duration while recording.
        /// </summary>
        private readonly Stopwatch recordingStopwatch = new Stopwatch();
        /// <summary>
        /// Wakes RecordingLoop from its WaitOne when recording starts or on disposal.
        /// </summary>
        private readonly AutoResetEvent recordingEvent = new AutoResetEvent(false);

        public const String CurrentVersion = "1.0";

        public const string ProjectItemTypeId = "recorder-item";

        public string Description => null;
        /// <summary>
        /// The gadget is the parent project item.
        /// </summary>
        public IVirtualGadget Gadget => ParentItem;

        /// <summary>
        /// Filled in by MEF composition; it is first used in OnCompositionCompleted.
        /// </summary>
        [Import]
        private IRecorderServices recorderServices;

        private RecordingProjectItem selectedRecording;
        public RecordingProjectItem SelectedRecording
        {
            get { return selectedRecording; }
            // OnSelectedRecordingChanged renumbers the channels for the new selection.
            set { SetPropertyBackingField(ref selectedRecording, value, OnSelectedRecordingChanged, nameof(SelectedRecording), selectedRecordingAccessLock); }
        }

        /// <summary>
        /// Each of these three properties copies the matching children into an array at call time,
        /// so callers iterate a snapshot.
        /// </summary>
        public IEnumerable<RecorderChannelProjectItem> ChannelsProjectItems => Children.OfType<RecorderChannelProjectItem>().ToArray();
        public IEnumerable<IRecordedVirtualChannel> Channels => Children.OfType<IRecordedVirtualChannel>().ToArray();
        public IEnumerable<RecordingProjectItem> Recordings => Children.OfType<RecordingProjectItem>().ToArray();

        private bool isRecording;
        public bool IsRecording
        {
            get { return isRecording; }
            // OnIsRecordingChanged may put the backing field back to false when there is no
            // unsaved recording selected.
            set { SetPropertyBackingField(ref isRecording, value, OnIsRecordingChanged, nameof(IsRecording), null); }
        }

        private bool isPlaying;
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { SetPropertyBackingField(ref isPlaying, value, OnIsPlayingChanged, nameof(IsPlaying), null); }
        }

        private bool isPaused;
        public bool IsPaused
        {
            get { return isPaused; }
            set { SetPropertyBackingField(ref isPaused, value, OnIsPausedChanged, nameof(IsPaused), null); }
        }

        public bool IsActiveRecordingSaved => SelectedRecording != null && SelectedRecording.IsSaved;

        /// <summary>
        /// Always reports DeviceType.None.
        /// </summary>
        public DeviceType? Type => DeviceType.None;

        public event EventHandler<RecordingAddedEventArgs> RecordingAdded;
        public event EventHandler<RecordingRemovedEventArgs> RecordingRemoved;
        public event EventHandler RecordingSavedStateChanged;
        public event EventHandler SelectedRecordingChanged;
        public event EventHandler RecordingStarted;
        public event EventHandler RecordingStopped;
        public event EventHandler RecordingPaused;
        public event EventHandler RecordingResumed;
        public event EventHandler PlaybackStarted;
        public event EventHandler PlaybackStopped;
        public event EventHandler PlaybackPaused;
        public event EventHandler PlaybackResumed;

        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Drops every unsaved recording before making the new one, so this path leaves at most one
        /// unsaved recording. The new item gets the next free "Recording N" name, and its
        /// save-state changes are forwarded as RecordingSavedStateChanged.
        /// </summary>
        public RecordingProjectItem CreateRecording()
        {
            RemoveUnsavedRecordings();

            var recording = (RecordingProjectItem) CreateProjectItem("recording-item", GetSuggestedRecordingName());
            RaiseRecordingAdded(recording);

            recording.SavedStateChanged += OnRecordingSaveStateChanged;
            return recording;
        }

        public TimeSpan CurrentRecordingTime => recordingStopwatch.Elapsed;
        public TimeSpan CurrentPlaybackTime => playbackStopwatch.Elapsed;

        /// <summary>
        /// An id whose node is not a RecordingProjectItem makes the cast throw. A null lookup
        /// result returns without any change.
        /// </summary>
        public void RemoveRecording(string recordingId)
        {
            var recording = (RecordingProjectItem) Project.GetNodeById(recordingId);
            if (recording == null)
                return;

            recording.SavedStateChanged -= OnRecordingSaveStateChanged;

            // Stopping playback and recording and then clearing the selection keeps the loops and
            // channels off a recording that is about to leave the project.
            if (recording == SelectedRecording)
            {
                IsPlaying = false;
                IsRecording = false;
                SelectedRecording = null;
            }

            Project.RemoveItem(recordingId);
            RaiseRecordingRemoved(recording);
        }

        /// <summary>
        /// This item is its own single recorder.
        /// </summary>
        public IEnumerable<IRecorder> GetRecorders()
        {
            return new List<IRecorder> { this };
        }

        /// <summary>
        /// Selecting the new recording triggers channel renumbering through
        /// OnSelectedRecordingChanged.
        /// </summary>
        public void CreateNewRecording()
        {
            var recording = CreateRecording();
            SelectedRecording = recording;
        }

        /// <summary>
        /// Takes the first run of digits in each name that contains "Recording " and suggests one
        /// more than the largest. For example, "Recording 0", "Recording 3" and "Take 7" give
        /// "Recording 4", and with no matches the result is "Recording 0". A digit run too long for
        /// int makes int.Parse throw.
        /// </summary>
        public string GetSuggestedRecordingName()
        {
            var usedNumbers = new List<int>();

            foreach (var recording in Recordings)
            {
                if (recording.Name.Contains("Recording "))
                {
                    var regex = new Regex(@"\d+");
                    var match = regex.Match(recording.Name);

                    if (match.Success)
                        usedNumbers.Add(int.Parse(match.Value));
                }
            }

            int suggestedNumber = usedNumbers.Any() ? usedNumbers.Max() + 1 : 0;

            return $"Recording {suggestedNumber}";
        }

        /// <summary>
        /// Both loops run as long-running tasks and block on their events until recording or
        /// playback starts.
        /// </summary>
        protected override void OnReady()
        {
            base.OnReady();
            playbackTask = Task.Factory.StartNew(PlaybackLoop, TaskCreationOptions.LongRunning);
            recordingTask = Task.Factory.StartNew(RecordingLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Registers with the recorder services once composition has supplied the import.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            recorderServices.AddRecorderProvider(this);
        }

        /// <summary>
        /// Needs OnReady to have run, because it waits on the tasks created there. The flags are
        /// cleared before each Set, so a woken loop finds its inner loop's condition false.
        /// </summary>
        protected override void DisposeManaged()
        {
            IsPlaying = false;
            IsRecording = false;
            IsPaused = false;

            playbackEvent.Set();
            playbackTask.Wait();

            recordingEvent.Set();
            recordingTask.Wait();

            recorderServices.RemoveRecorderProvider(this);

            base.DisposeManaged();
        }

        /// <summary>
        /// Collects the unsaved recordings first, so that Children is not changed while it is being
        /// enumerated.
        /// </summary>
        private void RemoveUnsavedRecordings()
        {
            var unsavedRecordings = new List<IProjectItem>();
            foreach (var child in Children)
            {
                if (child is RecordingProjectItem recording && !recording.IsSaved)
                {
                    unsavedRecordings.Add(child);
                }
            }

            foreach (var recording in unsavedRecordings)
            {
                RemoveRecording(recording.Id);
            }
        }

        /// <summary>
        /// Gives the channels indexes 0, 1, 2 and so on in child order when a recording is
        /// selected, and 0 to all of them when the selection is null.
        /// </summary>
        private void OnSelectedRecordingChanged()
        {
            int channelIndex = 0;

            foreach (var channelItem in ChannelsProjectItems)
            {
                channelItem.SetRecording(SelectedRecording, SelectedRecording != null ? channelIndex++ : 0);
            }

            RaiseSelectedRecordingChanged();
        }

        /// <summary>
        /// With no selection, or a saved one, the backing field is reset directly, so no start or
        /// stop logic or events run. Any accepted change clears the pause, and starting a recording
        /// ends playback.
        /// </summary>
        private void OnIsRecordingChanged()
        {
            if (SelectedRecording == null || SelectedRecording.IsSaved)
            {
                isRecording = false;
                return;
            }
            IsPaused = false;
            if (isRecording)
            {
                IsPlaying = false;
                OnRecordingStarted();
                return;
            }
            OnRecordingStopped();
        }

        /// <summary>
        /// Playback needs a selected recording with a nonzero Duration, or the flag is reset
        /// directly. Starting playback ends recording.
        /// </summary>
        private void OnIsPlayingChanged()
        {
            if (SelectedRecording == null || SelectedRecording.Duration == TimeSpan.Zero)
            {
                isPlaying = false;
                return;
            }
            IsPaused = false;
            if (isPlaying)
            {
                IsRecording = false;
                OnPlaybackStarted();
                return;
            }
            OnPlaybackStopped();
        }

        /// <summary>
        /// Pausing applies to recording first and then to playback. If neither is active, the flag
        /// changes but no handler runs.
        /// </summary>
        private void OnIsPausedChanged()
        {
            if (IsPaused)
            {
                if (IsRecording)
                {
                    OnRecordingPaused();
                    return;
                }

                if (IsPlaying)
                {
                    OnPlaybackPaused();
                    return;
                }
            }
            else
            {
                if (IsRecording)
                {
                    OnRecordingResumed();
                    return;
                }

                if (IsPlaying)
                {
                    OnPlaybackResumed();
                }
            }
        }

        protected virtual void OnRecordingStarted()
        {
            this.LogDebug("Recording started");

            // initialize recording project item
            SelectedRecording.StartTime = DateTime.Now;
            // The channels are handed to the recording before they are flagged as recording.
            SelectedRecording.SetupStreams(ChannelsProjectItems);

            // mark channels as recording
            foreach (var channel in ChannelsProjectItems)
            {
                channel.IsRecording = true;
            }

            // start the recording stopwatch
            recordingStopwatch.Restart();

            // The event is set last, so RecordingLoop sees isRecording already true when it wakes.
            RaiseRecodingStarted();

            // signal the recording event to start the recording task
            recordingEvent.Set();
        }

        /// <summary>
        /// The stopwatch is stopped but not reset, so CurrentRecordingTime keeps the final length
        /// until the next start restarts it.
        /// </summary>
        protected virtual void OnRecordingStopped()
        {
            this.LogDebug("Recording stopped");

            // mark channels as no longer recording
            foreach (var channel in ChannelsProjectItems)
            {
                channel.IsRecording = false;
            }

            // pause timing
            recordingStopwatch.Stop();

            RaiseRecordingStopped();
        }

        /// <summary>
        /// Stop keeps the elapsed time and Start in OnRecordingResumed continues from it, so paused
        /// time is left out of Duration.
        /// </summary>
        private void OnRecordingPaused()
        {
            this.LogDebug("Recording paused");

            // pause the stopwatch
            recordingStopwatch.Stop();

            RaiseRecordingPaused();
        }

        private void OnRecordingResumed()
        {
            this.LogDebug("Recording resumed");

            // resume the stopwatch
            recordingStopwatch.Start();

            RaiseRecordingResumed();
        }

        protected virtual void OnPlaybackStarted()
        {
            this.LogDebug("Playback started");

            // mark channels as playing
            foreach (var channel in ChannelsProjectItems)
            {
                channel.IsPlaying = true;
            }

            // start the playback stopwatch
            playbackStopwatch.Restart();

            RaisePlaybackStarted();

            // signal the playback event to start the playback task
            playbackEvent.Set();
        }

        /// <summary>
        /// Unlike recording, the playback stopwatch is reset, so CurrentPlaybackTime reads zero
        /// after a stop.
        /// </summary>
        protected virtual void OnPlaybackStopped()
        {
            this.LogDebug("Playback stopped");

            // mark channels as no longer playing
            foreach (var channel in ChannelsProjectItems)
            {
                channel.IsPlaying = false;
            }

            // stop and reset stopwatch
            playbackStopwatch.Stop();
            playbackStopwatch.Reset();

            RaisePlaybackStopped();
        }

        /// <summary>
        /// Stopping the stopwatch freezes the time that PlaybackLoop would hand to the channels.
        /// </summary>
        private void OnPlaybackPaused()
        {
            this.LogDebug("Playback paused");

            // pause the stopwatch
            playbackStopwatch.Stop();

            RaisePlaybackPaused();
        }

        private void OnPlaybackResumed()
        {
            this.LogDebug("Playback resumed");

            // resume the stopwatch
            playbackStopwatch.Start();

            RaisePlaybackResumed();
        }

        /// <summary>
        /// Subscribed in CreateRecording and removed in RemoveRecording, so only recordings created
        /// here are forwarded.
        /// </summary>
        private void OnRecordingSaveStateChanged(object sender, EventArgs args)
        {
            RaiseRecordingSaveStateChanged();
        }

        private void RaiseRecordingSaveStateChanged()
        {
            RecordingSavedStateChanged.Raise(this);
        }

        private void RaiseRecordingAdded(RecordingProjectItem recording)
        {
            RecordingAdded.Raise(this, new RecordingAddedEventArgs(recording));
        }

        private void RaiseRecordingRemoved(RecordingProjectItem recording)
        {
            RecordingRemoved.Raise(this, new RecordingRemovedEventArgs(recording));
        }

        private void RaiseSelectedRecordingChanged()
        {
            SelectedRecordingChanged.Raise(this);
        }

        private void RaiseRecodingStarted()
        {
            RecordingStarted.Raise(this);
        }

        private void RaiseRecordingStopped()
        {
            RecordingStopped.Raise(this);
        }

        private void RaisePlaybackStarted()
        {
            PlaybackStarted.Raise(this);
        }

        private void RaisePlaybackStopped()
        {
            PlaybackStopped.Raise(this);
        }

        private void RaiseRecordingPaused()
        {
            RecordingPaused.Raise(this);
        }

        private void RaiseRecordingResumed()
        {
            RecordingResumed.Raise(this);
        }

        private void RaisePlaybackPaused()
        {
            PlaybackPaused.Raise(this);
        }

        private void RaisePlaybackResumed()
        {
            PlaybackResumed.Raise(this);
        }

        /// <summary>
        /// The outer loop sleeps on recordingEvent, and the inner loop reads the isRecording field
        /// until recording stops.
        /// </summary>
        private async void RecordingLoop()
        {
            while (!IsDisposed)
            {
                // wait for the recording event
                recordingEvent.WaitOne();

                while (isRecording)
                {
                    // skip and exit if disposed during loop: don't know what state might have changed
                    if (IsDisposed)
                    {
                        return;
                    }

                    // interleave between handling this event and the event of a new import channel timestamp
                    await Task.Delay(1);

                    // While paused, continue skips both the Duration write and the longer delay,
                    // so the loop polls every millisecond or so.
                    if (IsPaused)
                    {
                        continue;
                    }

                    // Holding the lock keeps the selection from changing between the null check
                    // and the write.
                    lock (selectedRecordingAccessLock)
                    {
                        if (SelectedRecording != null)
                            SelectedRecording.Duration = recordingStopwatch.Elapsed;
                    }

                    // pause the task a little bit before looping again
                    await Task.Delay(10);
                }
            }
        }

        private Task playbackTask;
        private Task recordingTask;

        /// <summary>
        /// Reads the isPlaying and isPaused fields each pass, and returns to waiting on
        /// playbackEvent when playback ends.
        /// </summary>
        private async void PlaybackLoop()
        {
            while (!IsDisposed)
            {
                // wait for the playback event
                playbackEvent.WaitOne();

                while (isPlaying)
                {
                    // While paused, channels get no Play calls, and the stopped stopwatch holds
                    // the position.
                    if (isPaused)
                    {
                        // pause the task a little bit before looping again
                        await Task.Delay(10);
                        continue;
                    }
                    // skip and exit if disposed during loop: don't know what state might have changed
                    if (IsDisposed)
                    {
                        return;
                    }

                    // One time value per pass makes every channel play the same position.
                    var time = playbackStopwatch.Elapsed;

                    foreach (var channelProjectItem in ChannelsProjectItems)
                    {
                        channelProjectItem.Play(time);
                    }

                    // stop playing if out of recording data to play
                    lock (selectedRecordingAccessLock)
                    {
                        // For example, with a Duration of 5 s, the first pass that reads more than
                        // 5 s still plays that time and then ends playback. OnPlaybackStopped then
                        // runs on this loop's thread.
                        if (SelectedRecording != null && time > SelectedRecording.Duration)
                        {
                            IsPlaying = false;
                        }
                    }

                    // interleave between handling this event and the event of a new import channel timestamp
                    await Task.Delay(1);
                }
            }
        }

        /// <summary>
        /// The explicit interface exposes all IVirtualChannel children as outputs, as an array
        /// snapshot.
        /// </summary>
        IEnumerable<IVirtualChannel> IVirtualDevice.Outputs => Children.OfType<IVirtualChannel>().ToArray();

        /// <summary>
        /// Exported so MEF can create this item type under the type id and the version "1.0".
        /// </summary>
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<RecorderProjectItem>
        {
            public Factory()
                : base (RecorderProjectItem.ProjectItemTypeId, RecorderProjectItem.CurrentVersion)
            {
            }
        }

        /// <summary>
        /// Metadata content type for ProjectItemBase, holding a VirtualDeviceId string.
        /// </summary>
        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
        }

        /// <summary>
        /// User-state content type; it declares no properties.
        /// </summary>
        public class UserStateContractContent
        {
        }
    }
}
