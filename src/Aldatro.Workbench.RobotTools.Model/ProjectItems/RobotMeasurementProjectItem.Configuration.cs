namespace Aldatro.Workbench.RobotTools.Model.ProjectItems
{
    using System.Windows.Media.Media3D;
    using Aldatro.Workbench.RobotTools.Model.RobotMeasurement;

    public partial class RobotMeasurementProjectItem
    {
        /// <summary>
        /// Gives a new item a configuration: one sample at the origin, a step of 1 on each axis (the step count divides by it) and a timeout of 1000 ms.
        /// </summary>
        private void SetDefaultConfiguration()
        {
            // Assigned through the property, so TestConfigurationChanged is raised for the new
            // configuration.
            TestConfiguration = new RobotMeasurementConfiguration
            {
                StepSize = new Vector3D(1, 1, 1),
                SamplesPerCoordinate = 1,
                Timeout = 1000
            };
        }
    }
}
