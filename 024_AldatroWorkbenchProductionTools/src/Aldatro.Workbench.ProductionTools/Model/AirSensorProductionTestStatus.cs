namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   How the user can interact with the production tests.
    /// </summary>
    public enum AirSensorProductionTestStatus
    {
        /// <summary>
        ///   Default state, possible to start new test.
        /// </summary>
        NewTest,

        /// <summary>
        ///   Starting test, nothing can be done, shows progressbar.
        /// </summary>
        Starting,

        /// <summary>
        ///   Retrieving current signals.
        /// </summary>
        GettingSignals,

        /// <summary>
        ///   Test started, awaiting signal disturbance. Possible to terminate.
        /// </summary>
        Waiting,

        /// <summary>
        ///   Test is running, shows progress. Possible to terminate.
        /// </summary>
        Running,

        /// <summary>
        ///   Validate the test to see if it has passed or failed.
        /// </summary>
        Validating,

        /// <summary>
        ///   Test finished, possible to go on to to next test or terminate.
        /// </summary>
        Continue,

        /// <summary>
        ///   The test has passed successfully.
        /// </summary>
        Passed,

        /// <summary>
        ///   The test has failed.
        /// </summary>
        Failed,

        /// <summary>
        ///   Signifies that the current test should be redone.
        /// </summary>
        RedoTest,
    }
}
