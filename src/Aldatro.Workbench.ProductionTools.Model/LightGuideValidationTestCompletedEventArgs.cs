namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    /// <summary>
    /// Carries the result of a finished light guide validation test. It has the same shape as the
    /// removed-test arguments but is a separate type, so handlers can tell the two apart.
    /// </summary>
    public class LightGuideValidationTestCompletedEventArgs : EventArgs
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="LightGuideValidationTestCompletedEventArgs" /> class.
        /// </summary>
        /// <param name="testResult">The test result.</param>
        public LightGuideValidationTestCompletedEventArgs(LightGuideValidationTestResult testResult)
        {
            this.TestResult = testResult;
        }

        /// <summary>
        ///   Gets the test result.
        /// </summary>
        /// <value>The test result.</value>
        public LightGuideValidationTestResult TestResult { get; }
    }
}
