/*
 * Holds one robot position with the number of samples to take there, the robot-only flag, the
 * touch trigger event and the delays before and after.
 */
namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System.Windows.Media.Media3D;

    public class RobotMeasurementStep
    {
        /// <summary>
        /// The trigger defaults to Any and both delays to 0, which is what the full-grid generator
        /// gets.
        /// </summary>
        public RobotMeasurementStep(Vector3D robotPosition, int sampleCount, bool robotOnly, RobotMeasurementTouchTriggerEvent touchTriggerEvent = RobotMeasurementTouchTriggerEvent.Any, int delayBefore = 0, int delayAfter = 0)
        {
            RobotPosition = robotPosition;
            SampleCount = sampleCount;
            RobotOnly = robotOnly;
            DelayBefore = delayBefore;
            DelayAfter = delayAfter;
            TouchTriggerEvent = touchTriggerEvent;
        }

        public int DelayBefore { get; set; }

        public int DelayAfter { get; set; }

        public int SampleCount { get; set; }

        public bool RobotOnly { get; set; }

        public Vector3D RobotPosition { get; set; }

        public RobotMeasurementTouchTriggerEvent TouchTriggerEvent { get; set; }
    }
}
