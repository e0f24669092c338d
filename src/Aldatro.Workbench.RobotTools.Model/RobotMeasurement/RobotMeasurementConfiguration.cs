/*
 * Expands a measurement setup into a list of test operations for the robot.
 * GenerateRobotMeasurementOperations picks the step source by Mode. Full and Floating both walk a
 * grid computed between RobotOrigo and RobotEndPoint. Manual uses ManualMeasurementSteps as given,
 * and Diagonals throws. Building the grid first calls CalculateNumberOfSteps, which overwrites
 * NumberOfSteps and RobotDelta, so values set on those properties beforehand do not survive. Each
 * step becomes one operation that also holds this configuration instance.
 */
namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Workbench.Framework.Model.TestOperations;
    using Aldatro.Workbench.RobotTools.Model.RobotMeasurement.Operations;

    public class RobotMeasurementConfiguration
    {
        public RobotMeasurementMode Mode { get; set; }

        public int SamplesPerCoordinate { get; set; }

        public bool RobotOnly { get; set; }

        public int Timeout { get; set; }

        public RobotMeasurementFloatingAlgorithm FloatingAlgorithm { get; set; }

        public int MaxNumberOfErrors { get; set; } = 1;

        public bool StopOnFirstFloatingSample { get; set; } = true;

        public double ZOffset { get; set; }

        public int NumberOfDontCareSamples { get; set; }

        public IEnumerable<ChannelDataFormatType> DataTypes { get; set; }

        public Vector3D RobotOrigo { get; set; }

        public Vector3D RobotEndPoint { get; set; }

        public Vector3D RobotDelta { get; set; }

        public Vector3D NumberOfSteps { get; set; }

        public Vector3D StepSize { get; set; }

        public RobotMeasurementTouchTriggerEvent TouchTriggerEvent { get; set; } = RobotMeasurementTouchTriggerEvent.Any;

        public IEnumerable<RobotMeasurementStep> ManualMeasurementSteps { get; set; }

        public IEnumerable<ITestOperation> GenerateRobotMeasurementOperations()
        {
            switch (Mode)
            {
                case RobotMeasurementMode.Full:
                    return GenerateRobotMeasurementSampleOperations(GenerateRobotMeasurementStepsFull());
                case RobotMeasurementMode.Diagonals:
                    throw new NotSupportedException();
                case RobotMeasurementMode.Floating:
                    return GenerateRobotMeasurementFloatingSampleOperations(GenerateRobotMeasurementStepsFull());
                case RobotMeasurementMode.Manual:
                    return GenerateRobotMeasurementSampleOperations(ManualMeasurementSteps);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Fills NumberOfSteps with the point count per axis. Fills RobotDelta with the signed
        /// step, negative on any axis where the origin lies beyond the end point, so adding
        /// multiples of RobotDelta to RobotOrigo moves toward RobotEndPoint.
        /// </summary>
        public void CalculateNumberOfSteps()
        {
            var numberOfStepsX = CalculateNumberOfStepsForAxis(RobotOrigo.X, RobotEndPoint.X, StepSize.X);
            var numberOfStepsY = CalculateNumberOfStepsForAxis(RobotOrigo.Y, RobotEndPoint.Y, StepSize.Y);
            var numberOfStepsZ = CalculateNumberOfStepsForAxis(RobotOrigo.Z, RobotEndPoint.Z, StepSize.Z);

            NumberOfSteps = new Vector3D(numberOfStepsX, numberOfStepsY, numberOfStepsZ);

            var deltaX = RobotOrigo.X > RobotEndPoint.X ? -StepSize.X : StepSize.X;
            var deltaY = RobotOrigo.Y > RobotEndPoint.Y ? -StepSize.Y : StepSize.Y;
            var deltaZ = RobotOrigo.Z > RobotEndPoint.Z ? -StepSize.Z : StepSize.Z;

            RobotDelta = new Vector3D(
                deltaX,
                deltaY,
                deltaZ);
        }

        /// <summary>
        /// Counts grid points on one axis at a resolution of 0.1, truncating each value to whole
        /// tenths first. Example: start 0, stop 10 and size 3 give 0, 100 and 30, and integer
        /// division 100 / 30 = 3 gives 4 points (0, 3, 6, 9). Reversed ranges count the same
        /// through Math.Abs.
        /// </summary>
        private uint CalculateNumberOfStepsForAxis(double start, double stop, double size)
        {
            var decimalStart = (long)(start * 10);
            var decimalStop = (long)(stop * 10);
            var decimalStepSize = (long)(size * 10);
            // A step size under 0.1 truncates to zero, and the axis then gets a single point
            // instead of a division by zero.
            if (decimalStepSize == 0)
            {
                return 1;
            }

            return (uint)(Math.Abs((decimalStop - decimalStart) / decimalStepSize) + 1);
        }

        /// <summary>
        /// Builds a serpentine path over the X/Y grid, walking each Y row in X and switching
        /// direction on every row. With 3 X points and 2 rows, the X indices go 0,1,2 and then
        /// 2,1,0. The Z offset stays 0, so every step lies at RobotOrigo.Z regardless of
        /// NumberOfSteps.Z.
        /// </summary>
        private IEnumerable<RobotMeasurementStep> GenerateRobotMeasurementStepsFull()
        {
            var steps = new List<RobotMeasurementStep>();
            CalculateNumberOfSteps();

            var reverseDirectionX = false;
            // Vector3D is a struct, so RobotOrigo + offsetVector yields a separate value for each
            // step even though offsetVector is reused and mutated.
            var offsetVector = new Vector3D(0, 0, 0);
            for (var y = 0; y < NumberOfSteps.Y; y++)
            {
                if (reverseDirectionX)
                {
                    for (var x = NumberOfSteps.X - 1; x >= 0; x--)
                    {
                        offsetVector.X = x * RobotDelta.X;
                        steps.Add(new RobotMeasurementStep(RobotOrigo + offsetVector, SamplesPerCoordinate, RobotOnly, TouchTriggerEvent));
                    }
                }
                else
                {
                    for (var x = 0; x < NumberOfSteps.X; x++)
                    {
                        offsetVector.X = x * RobotDelta.X;
                        steps.Add(new RobotMeasurementStep(RobotOrigo + offsetVector, SamplesPerCoordinate, RobotOnly, TouchTriggerEvent));
                    }
                }

                offsetVector.Y += RobotDelta.Y;
                reverseDirectionX = !reverseDirectionX;
            }

            return steps;
        }

        private IEnumerable<ITestOperation> GenerateRobotMeasurementSampleOperations(IEnumerable<RobotMeasurementStep> steps)
        {
            var testOperations = new List<ITestOperation>();
            foreach (var step in steps)
            {
                testOperations.Add(new RobotMeasurementSampleOperation(step, this));
            }

            return testOperations;
        }

        private IEnumerable<ITestOperation> GenerateRobotMeasurementFloatingSampleOperations(IEnumerable<RobotMeasurementStep> steps)
        {
            var testOperations = new List<ITestOperation>();
            foreach (var step in steps)
            {
                testOperations.Add(new RobotMeasurementFloatingSampleOperation(step, this));
            }

            return testOperations;
        }
    }
}
