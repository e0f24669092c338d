/*
 * Event data carrying one AirSensorProductionTestResult; the constructor stores it as given, with
 * no null check, behind a property only it assigns.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    public class NewProductionTestResultEventArgs : EventArgs
    {
        public NewProductionTestResultEventArgs(AirSensorProductionTestResult testResult)
        {
            TestResult = testResult;
        }

        public AirSensorProductionTestResult TestResult { get; private set; }
    }
}
