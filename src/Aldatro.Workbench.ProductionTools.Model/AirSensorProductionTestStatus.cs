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

        /// <summary>
        ///   No test runs: a new test may be started (the same as <see cref="NewTest" />).
        /// </summary>
        Idle = NewTest,

        /// <summary>
        ///   The test has passed (the same as <see cref="Passed" />).
        /// </summary>
        Succeeded = Passed,

        /// <summary>
        ///   The test has failed, the operator may go on (the same as <see cref="Continue" />).
        /// </summary>
        Fail = Continue,

        /// <summary>
        ///   The current test should be redone (the same as <see cref="RedoTest" />).
        /// </summary>
        Redo = RedoTest,

        /// <summary>
        ///   Connecting to the selected device.
        /// </summary>
        Connecting,

        /// <summary>
        ///   Reading the device's information (active area, identifiers) before the test.
        /// </summary>
        Warming,

        /// <summary>
        ///   Updating the device before the test.
        /// </summary>
        Updating,

        /// <summary>
        ///   The unit has not been tested yet.
        /// </summary>
        NotTested,

        /// <summary>
        ///   The unit is being tested.
        /// </summary>
        Testing,

        /// <summary>
        ///   Writing the result file of the test.
        /// </summary>
        ExportingResult,
    }
}
