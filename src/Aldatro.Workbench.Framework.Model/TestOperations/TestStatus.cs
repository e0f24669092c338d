namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    /// <summary>
    /// Enum with test states.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// Completed and Aborted share values with Passed and Stopped, so a comparison using either
        /// name matches both.
        /// </summary>
        Waiting,
        Running,
        Passed,
        Failed,
        Skipped,
        Paused,
        Stopped,
        // The robot measurement's names (Aldatro.Workbench.RobotTools.PresentationModel) for the states the operations end in and stop on
        Completed = Passed,
        Aborted = Stopped
    }
}
