/*
 * Carries the recording just added to subscribers of a recorder's RecordingAdded event.
 */
using System;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    public class RecordingAddedEventArgs : EventArgs
    {
        public RecordingAddedEventArgs(RecordingProjectItem recording)
        {
            Recording = recording;
        }

        public RecordingProjectItem Recording { get; }
    }
}
