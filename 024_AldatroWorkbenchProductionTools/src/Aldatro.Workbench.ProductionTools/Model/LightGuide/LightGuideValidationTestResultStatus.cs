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
    }
}
