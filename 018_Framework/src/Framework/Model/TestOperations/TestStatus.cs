namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    /// <summary>
    /// Enum with test states.
    /// </summary>
    public enum TestStatus
    {
        Waiting,
        Running,
        Passed,
        Failed,
        Skipped,
        Paused,
        Stopped
    }
}
