/*
 * Event arguments carrying a LightGuideValidationTestResult, stored once by the constructor and
 * exposed through a get-only property.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    public class LightGuideValidationTestRemovedEventArgs : EventArgs
    {
        public LightGuideValidationTestRemovedEventArgs(LightGuideValidationTestResult testResult)
        {
            this.TestResult = testResult;
        }

        public LightGuideValidationTestResult TestResult { get; }
    }
}
