namespace Aldatro.Workbench.Framework.Model.Recordings
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface which acts as a factory for recorders.
    /// </summary>
    public interface IRecorderProvider
    {
        /// <summary>
        /// Providers are registered with IRecorderServices through AddRecorderProvider.
        /// </summary>
        IEnumerable<IRecorder> GetRecorders();
    }
}
