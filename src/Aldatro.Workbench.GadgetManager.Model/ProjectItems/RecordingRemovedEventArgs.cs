/*
 * Carries the recording just removed to subscribers of a recorder's RecordingRemoved event.
 */
using System;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    public class RecordingRemovedEventArgs : EventArgs
    {
        public RecordingRemovedEventArgs(RecordingProjectItem recording)
        {
            Recording = recording;
        }

        public RecordingProjectItem Recording { get; }
    }
}
