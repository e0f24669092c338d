/*
 * Describes a named recorder whose playing, paused and recording flags can be set. It reports
 * whether the active recording is saved, announces the start and stop of recording and playback,
 * and creates new recordings.
 */
namespace Aldatro.Workbench.Framework.Model.Recordings
{
    using System;

    /// <summary>
    /// Interface for a recorder.
    /// </summary>
    public interface IRecorder
    {
        string Name { get; }

        bool IsPlaying { get; set; }

        bool IsPaused { get; set; }

        bool IsRecording { get; set; }

        bool IsActiveRecordingSaved { get; }
        
        event EventHandler RecordingStarted;

        event EventHandler RecordingStopped;

        event EventHandler PlaybackStarted;

        event EventHandler PlaybackStopped;

        void CreateNewRecording();
    }
}
