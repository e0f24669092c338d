/*
 * Runs one fixed-position sample step: wait, move the robot, sample unless the step is robot-only,
 * handle any failure, then wait again. The sample call uses configuration.Timeout rather than the
 * fixed 150 used by the floating operation.
 */
using System;
using System.Threading.Tasks;
using Aldatro.Workbench.Framework.Model.TestOperations;

namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement.Operations
{
  /// <summary>
  /// Performs sampling
  /// </summary>
  public class RobotMeasurementSampleOperation : TestOperationBase<RobotMeasurementContext>
  {
    private RobotMeasurementStep step;
    private RobotMeasurementConfiguration configuration;

    public RobotMeasurementSampleOperation(RobotMeasurementStep step,
      RobotMeasurementConfiguration configuration)
      : base($"Sample at {step.RobotPosition}")
    {
      this.step = step;
      this.configuration = configuration;
    }

    protected override async Task OnPerformAsync(RobotMeasurementContext context)
    {
      await Task.Delay(step.DelayBefore);
      await context.Robot.SetPositionAsync(step.RobotPosition, false);
      var robotPositionTime = DateTime.Now;
      
      if (!step.RobotOnly)
      {
        try
        {
          await context.SampleAsync(step.SampleCount, step.RobotPosition, robotPositionTime,
            step.TouchTriggerEvent, configuration.Timeout, configuration.DataTypes, true);
        }
        catch (Exception e)
        {
          // A TaskCanceledException is reported as reaching the configured timeout, and any other
          // exception gets a generic message. In both cases invalid data is then generated at the
          // step position and the time the robot arrived.
          var text = (e is TaskCanceledException)
            ? string.Format("Operation {0} reached timeout: {1} ms.", Name, configuration.Timeout)
            : $"Error has occurred during {Name}";
          context.RaiseErrorOccurred(text);
          
          if (!context.GenerateInvalidData(step.SampleCount, step.RobotPosition, robotPositionTime,
            configuration.DataTypes))
          {
            // Only this operation's status is set to Failed here, and the context status is left
            // unchanged.
            Status = TestStatus.Failed;
            context.RaiseErrorOccurred("Unable to generate invalid data.");
          }
        }
      }

      // DelayAfter runs even when sampling failed or was skipped.
      await Task.Delay(step.DelayAfter);
      await base.OnPerformAsync(context);
    }
  }
}
