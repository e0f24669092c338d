namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    public class RobotMeasurementTest
    {
        public RobotMeasurementConfiguration Configuration { get; set; }

    }
}
