/*
 * Option sets for robot measurements: the run mode, the kinds of data file, the floating-run
 * algorithm and which touch events act as triggers.
 */
using System;

namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    public enum RobotMeasurementMode
    {
        Full,
        Diagonals,
        Floating,
        Manual
    }

    public enum RobotMeasurementDataFileType
    {
        Signals,
        Detection,
        Gestures,
        RobotPositions,
    }

    public enum RobotMeasurementFloatingAlgorithm
    {
        Normal,
        IncreasingZ,
        Reverse,
        OffsetFromLastZ
    }

    /// <summary>
    /// Each value is a distinct bit, so triggers can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum RobotMeasurementTouchTriggerEvent
    {
        Down = 1,
        Move = 2,
        Up = 4,
        Invalid = 8,
        Any = 16,
        NotInvalid = 32
    }
}
