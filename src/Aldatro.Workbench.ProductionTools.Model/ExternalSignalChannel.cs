namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    /// Defines the external signal channels.
    /// </summary>
    public enum ExternalSignalChannel
    {
        /// <summary>
        /// Start.
        /// </summary>
        StartChannel = 0,

        /// <summary>
        /// Passed.
        /// </summary>
        PassedChannel = 1,

        /// <summary>
        /// Failed.
        /// </summary>
        FailedChannel = 2,
    }
}
