namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   Status for a validation test.
    /// </summary>
    public enum LightGuideValidationTestResultStatus
    {
        /// <summary>
        ///   The test passed
        /// </summary>
        Passed,

        /// <summary>
        ///   The test failed.
        /// </summary>
        Failed,

        /// <summary>
        ///   The test was canceled.
        /// </summary>
        Cancelled,

        /// <summary>
        ///   The test passed (the same as <see cref="Passed" />).
        /// </summary>
        Pass = Passed,

        /// <summary>
        ///   The test failed (the same as <see cref="Failed" />).
        /// </summary>
        Fail = Failed,

        /// <summary>
        ///   The test was aborted (the same as <see cref="Cancelled" />).
        /// </summary>
        Aborted = Cancelled,
    }
}
