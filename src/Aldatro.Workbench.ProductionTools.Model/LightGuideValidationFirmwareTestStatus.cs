namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   Status for the validation test of the firmware
    /// </summary>
    public enum LightGuideValidationFirmwareTestStatus
    {
        /// <summary>
        ///   Default state, waiting for action.
        /// </summary>
        Waiting,

        /// <summary>
        ///   The firmware test passed.
        /// </summary>
        Passed,

        /// <summary>
        ///   The firmware test failed.
        /// </summary>
        Failed,
    }
}
