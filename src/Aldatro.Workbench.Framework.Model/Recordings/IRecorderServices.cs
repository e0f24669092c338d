namespace Aldatro.Workbench.Framework.Model.Recordings
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides services for recorders.
    /// </summary>
    public interface IRecorderServices
    {
        /// <summary>
        /// Raised when the set returned by GetRecorders changes, for example after a provider is
        /// added or removed.
        /// </summary>
        event EventHandler RecordersChanged;

        /// <summary>
        /// Gets the recorders.
        /// Default value: null.
        /// </summary>
        IEnumerable<IRecorder> GetRecorders();

        void AddRecorderProvider(IRecorderProvider recorderProvider);

        void RemoveRecorderProvider(IRecorderProvider recorderProvider);
    }
}
