/*
 * Toolbar view model that drives play, stop and record across the recorders from the imported
 * recorder services. After composition, and on every RecordersChanged, it rebuilds its list: it
 * unhooks the old recorders' playback and recording events, wraps the current recorders in new
 * RecorderViewModels, hooks those and selects the first. Any of those events recomputes IsPlaying
 * and IsRecording across all recorders, with change notifications sent on the UI thread. Commands
 * act only on wrappers whose IsSelected is set, and every new wrapper starts selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Recordings;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class QuickAccessBarViewModel : HierarchicalViewModelBase<object>
    {
        #region Member Variables

        /// <summary>
        /// Replaced as a whole on each rebuild rather than edited, so views learn of new recorders
        /// only through the Recorders property notification.
        /// </summary>
        private ObservableCollection<RecorderViewModel> recorders = new ObservableCollection<RecorderViewModel>();

        [Import]
        private IRecorderServices recorderServices;

        #endregion


        #region Constructors

        public QuickAccessBarViewModel() : base(null, null)
        {
            PlayCommand = DelegateCommand.Create(OnPlay);
            StopCommand = DelegateCommand.Create(OnStop);
            RecordCommand = DelegateCommand.Create(OnRecord);
        }

        #endregion
		
		
		#region Command Handlers

		public ICommand PlayCommand { get; }

		public ICommand StopCommand { get; }

		public ICommand RecordCommand { get; }

		#endregion
		

		#region View Model Properties

		public IEnumerable<RecorderViewModel> Recorders { get { return recorders; }}

        /// <summary>
        /// Setting this raises no notification; UpdateRecorders raises it by name.
        /// </summary>
        public RecorderViewModel SelectedRecorder { get; set; }

        public Uri PlayIconUri { get { return StandardIcons.PlaySmallUri; } }

        public Uri StopIconUri { get { return StandardIcons.StopSmallUri; } }

        public Uri RecordIconUri { get { return StandardIcons.RecordSmallUri; } }

        /// <summary>
        /// Gets whether any recorder is playing.
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Gets whether any recorder is recording.
        /// </summary>
        public bool IsRecording { get; private set; }

        #endregion


        #region View Model Initialization

        public void Setup(IHierarchicalViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
        }

        #endregion


        #region Event Handling

        /// <summary>
        /// Subscribed before the first build, so a change arriving after this point triggers
        /// another rebuild.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            recorderServices.RecordersChanged += OnRecordersChanged;
            UpdateRecorders();
        }

        protected override void DisposeManaged()
        {
            recorderServices.RecordersChanged -= OnRecordersChanged;
            base.DisposeManaged();
        }

        private void OnRecordersChanged(object sender, System.EventArgs eventArgs)
        {
            UpdateRecorders();
        }

        private void UpdateRecorders()
        {
            // Detach from the previous recorders first, so one dropped by the services stops
            // calling back and one that is kept is not subscribed twice.
            if (recorders != null)
            {
                foreach (RecorderViewModel recorderViewModel in recorders)
                {
                    recorderViewModel.Model.PlaybackStarted -= OnPlaybackStarted;
                    recorderViewModel.Model.PlaybackStopped -= OnPlaybackStopped;
                    recorderViewModel.Model.RecordingStarted -= OnRecordingStarted;
                    recorderViewModel.Model.RecordingStopped -= OnRecordingStopped;
                }
            }

            // New wrappers each time, so a rebuild resets every recorder to selected.
            recorders = new ObservableCollection<RecorderViewModel>(recorderServices.GetRecorders().Select(r => new RecorderViewModel(r)));

            foreach (RecorderViewModel recorderViewModel in recorders)
            {
                recorderViewModel.Model.PlaybackStarted += OnPlaybackStarted;
                recorderViewModel.Model.PlaybackStopped += OnPlaybackStopped;
                recorderViewModel.Model.RecordingStarted += OnRecordingStarted;
                recorderViewModel.Model.RecordingStopped += OnRecordingStopped;
            }

            // An empty recorder list leaves SelectedRecorder null.
            SelectedRecorder = Recorders.FirstOrDefault();
            // The field swap runs on the calling thread; only the two notifications are moved onto
            // the UI thread.
            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged("SelectedRecorder");
                NotifyPropertyChanged("Recorders");
            });
        }

        private void OnRecordingStopped(object sender, System.EventArgs e)
        {
            UpdatePlayingRecordingState();
        }

        private void OnRecordingStarted(object sender, System.EventArgs e)
        {
            UpdatePlayingRecordingState();
        }

        private void OnPlaybackStopped(object sender, System.EventArgs e)
        {
            UpdatePlayingRecordingState();
        }

        private void OnPlaybackStarted(object sender, System.EventArgs eventArgs)
        {
            UpdatePlayingRecordingState();
        }

        /// <summary>
        /// Recomputed from scratch: with one recorder playing and one idle, IsPlaying is true and
        /// IsRecording false; when the first stops, the reset leaves both false.
        /// </summary>
        private void UpdatePlayingRecordingState()
        {
            IsPlaying = false;
            IsRecording = false;

            foreach (RecorderViewModel recorderViewModel in recorders)
            {
                if (recorderViewModel.Model.IsPlaying)
                {
                    IsPlaying = true;
                }

                if (recorderViewModel.Model.IsRecording)
                {
                    IsRecording = true;
                }
            }

            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged("IsPlaying");
                NotifyPropertyChanged("IsRecording");
            });
        }

        #endregion

        #region Command Handling

        /// <summary>
        /// With no selected recorders nothing happens.
        /// </summary>
        private void OnPlay()
        {
            foreach (RecorderViewModel recorderViewModel in Recorders.Where(r => r.IsSelected))
            {
                recorderViewModel.Model.IsPlaying = true;
            }
        }

        /// <summary>
        /// Playing recorders are skipped, so recording never starts on one that is playing; if the
        /// active recording is already saved, a new recording is created before recording starts.
        /// </summary>
        private void OnRecord()
        {
            foreach (RecorderViewModel recorderViewModel in Recorders.Where(r => r.IsSelected))
            {
                if (recorderViewModel.Model.IsPlaying)
                {
                    continue;
                }

                if (recorderViewModel.Model.IsActiveRecordingSaved)
                {
                    recorderViewModel.Model.CreateNewRecording();
                }

                recorderViewModel.Model.IsRecording = true;
            }
        }

        /// <summary>
        /// IsPaused is cleared together with whichever mode was active; a recorder that is neither
        /// playing nor recording keeps its pause flag.
        /// </summary>
        private void OnStop()
        {
            foreach (RecorderViewModel recorderViewModel in Recorders.Where(r => r.IsSelected))
            {
                if (recorderViewModel.Model.IsPlaying)
                {
                    recorderViewModel.Model.IsPlaying = false;
                    recorderViewModel.Model.IsPaused = false;
                }

                if (recorderViewModel.Model.IsRecording)
                {
                    recorderViewModel.Model.IsRecording = false;
                    recorderViewModel.Model.IsPaused = false;
                }
            }
        }

        #endregion
    }
}
