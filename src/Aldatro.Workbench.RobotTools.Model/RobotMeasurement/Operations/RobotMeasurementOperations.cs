/*
 * Defines the operations that open, sample within and close a robot measurement run, all acting on
 * a shared RobotMeasurementContext. The start operation hands the configuration and result to the
 * context, and the end operation passes the same result back to it in its post-perform hook. The
 * floating sample operation keeps X and Y fixed and moves the robot in Z, choosing one of four
 * search strategies from the configuration's FloatingAlgorithm. Each strategy moves the robot
 * through context.Robot and samples through context.SampleAsync. When a strategy ends without a
 * counted or written sample and the run was not stopped, it falls back to
 * context.GenerateInvalidData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using Aldatro.Common.Model;
using Aldatro.Workbench.Framework.Model.TestOperations;

namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement.Operations
{
  public class RobotMeasurementStartOperation : TestOperationBase<RobotMeasurementContext>
  {
    private RobotMeasurementTestResult result;
    private RobotMeasurementConfiguration configuration;

    public RobotMeasurementStartOperation(RobotMeasurementConfiguration configuration, RobotMeasurementTestResult result) : base("Start Measurement")
    {
      this.configuration = configuration;
      this.result = result;
    }

    /// <summary>
    /// This operation is the first child of RobotMeasurementTestFlow, so StartMeasurement runs
    /// before any step operation samples through the same context.
    /// </summary>
    protected override async Task OnPerformAsync(RobotMeasurementContext context)
    {
      context.StartMeasurement(configuration, result);
      await base.OnPerformAsync(context);
    }
  }

  public class RobotMeasurementEndOperation : TestOperationBase<RobotMeasurementContext>
  {
    private RobotMeasurementTestResult result;

    public RobotMeasurementEndOperation(RobotMeasurementTestResult result) : base("End Measurement")
    {
      this.result = result;
    }

    /// <summary>
    /// The measurement is ended in the post-perform hook rather than in OnPerformAsync. As the last
    /// child of RobotMeasurementTestFlow, this operation receives the same result instance that the
    /// start operation was given.
    /// </summary>
    protected override async Task OnPostPerform(RobotMeasurementContext context)
    {
      context.EndMeasurement(result);

      await base.OnPostPerform(context);
    }
  }

  /// <summary>
  /// Performs sampling
  /// </summary>
  public class RobotMeasurementFloatingSampleOperation : TestOperationBase<RobotMeasurementContext>
  {
    private RobotMeasurementStep startStep;
    private RobotMeasurementConfiguration configuration;

    /// <summary>
    /// startStep must not be null, because the base name is built from its RobotPosition before the
    /// constructor body runs.
    /// </summary>
    public RobotMeasurementFloatingSampleOperation(RobotMeasurementStep startStep,
      RobotMeasurementConfiguration configuration)
      : base($"Sample at {startStep.RobotPosition}")
    {
      this.startStep = startStep;
      this.configuration = configuration;
    }
    
    /// <summary>
    /// A FloatingAlgorithm value outside the four handled cases throws before the base
    /// implementation runs.
    /// </summary>
    protected override async Task OnPerformAsync(RobotMeasurementContext context)
    {
      switch (configuration.FloatingAlgorithm)
      {
        case RobotMeasurementFloatingAlgorithm.Normal:
          await PerformNormalFloatingOperation(context);
          break;

        case RobotMeasurementFloatingAlgorithm.IncreasingZ:
          await PerformIncreasingZFloatingOperation(context);
          break;

        case RobotMeasurementFloatingAlgorithm.Reverse:
          await PerformReverseFloatingOperation(context);
          break;

        case RobotMeasurementFloatingAlgorithm.OffsetFromLastZ:
          await PerformOffsetFromLastZFloatingOperation(context);
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      await base.OnPerformAsync(context);
    }

    /// <summary>
    /// Steps upward from the start step's Z to RobotEndPoint.Z at the step's X and Y, sampling at
    /// each height, then returns the robot to the start position. For example, start 10, end 12 and
    /// step 1.5 visit 10, 11.5 and 12. The last height comes from the Math.Min clamp, and the
    /// equality check then ends the loop.
    /// </summary>
    private async Task PerformNormalFloatingOperation(RobotMeasurementContext context)
    {
      var numberOfSamples = 0;
      var currentZ = startStep.RobotPosition.Z;

      while (currentZ <= configuration.RobotEndPoint.Z)
      {
        await context.Robot.SetPositionAsync(
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), false);
        // This timestamp is taken right after the move completes and is passed to both sample
        // calls as the position time.
        var robotPositionTime = DateTime.Now;

        if (!startStep.RobotOnly)
        {
          try
          {
            // Perform don't care samples first
            if (configuration.NumberOfDontCareSamples > 0)
            {
              // These samples use trigger Any and pass false as the final argument, and their
              // result is discarded.
              await context.SampleAsync(configuration.NumberOfDontCareSamples,
                new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
                RobotMeasurementTouchTriggerEvent.Any, 150, configuration.DataTypes, false);
            }

            // Only this call passes true as the final argument, and a non-null return counts
            // toward numberOfSamples.
            var sample = await context.SampleAsync(startStep.SampleCount,
              new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
              startStep.TouchTriggerEvent, 150, configuration.DataTypes, true);

            if (sample != null)
            {
              ++numberOfSamples;
            }

            // The loop breaks after the first attempt that does not throw, whether or not that
            // attempt returned a sample.
            if (configuration.StopOnFirstFloatingSample)
            {
              break;
            }
          }
          catch (Exception e)
          {
            // Cancellations are swallowed silently. Other failures raise an error and increment
            // the context's error count, and the loop goes on to the next height.
            if (!(e is TaskCanceledException))
            {
              context.RaiseErrorOccurred($"Error has occurred during {Name}");
              ++context.NumberOfErrors;
            }
          }
        }

        // The equality test relies on the Math.Min clamp below landing exactly on RobotEndPoint.Z.
        if (context.Status == TestStatus.Stopped || currentZ == configuration.RobotEndPoint.Z)
        {
          break;
        }

        currentZ = Math.Min(currentZ + configuration.StepSize.Z, configuration.RobotEndPoint.Z);
      }

      // If no height produced a sample, invalid data is generated at the last Z visited. If that
      // also fails, both this operation and the context are marked Failed.
      if (numberOfSamples == 0 && context.Status != TestStatus.Stopped)
      {
        if (!context.GenerateInvalidData(startStep.SampleCount,
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), DateTime.Now,
          configuration.DataTypes))
        {
          Status = TestStatus.Failed;
          context.Status = Status;
          context.RaiseErrorOccurred("Unable to generate invalid data.");
        }
      }

      await context.Robot.SetPositionAsync(startStep.RobotPosition, false);
    }

    /// <summary>
    /// Performs the same upward scan as the normal algorithm, but derives the starting Z linearly
    /// from the step's Y and does not move the robot back afterwards. Y equal to RobotEndPoint.Y
    /// maps to RobotOrigo.Z, and Y equal to RobotOrigo.Y maps to RobotEndPoint.Z minus ZOffset.
    /// Example: origo (Y 100, Z 10), end point (Y 0, Z 40) and ZOffset 10 give normalize 0.2 and
    /// offset 10, so a step at Y 50 starts at Z 20.
    /// </summary>
    private async Task PerformIncreasingZFloatingOperation(RobotMeasurementContext context)
    {
      var numberOfSamples = 0;
      var normalize = (configuration.RobotEndPoint.Z - configuration.ZOffset - configuration.RobotOrigo.Z) /
                      (configuration.RobotOrigo.Y - configuration.RobotEndPoint.Y);
      var offset = configuration.RobotOrigo.Z - (configuration.RobotEndPoint.Y * normalize);
      // The start Z is rounded to one decimal, then clamped so it never lies below RobotOrigo.Z.
      var currentZ = Math.Round((startStep.RobotPosition.Y * normalize) + offset, 1);
      currentZ = currentZ < configuration.RobotOrigo.Z ? configuration.RobotOrigo.Z : currentZ;

      while (currentZ <= configuration.RobotEndPoint.Z)
      {
        await context.Robot.SetPositionAsync(
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), false);
        var robotPositionTime = DateTime.Now;

        if (!startStep.RobotOnly)
        {
          try
          {
            // Perform don't care samples first
            if (configuration.NumberOfDontCareSamples > 0)
            {
              await context.SampleAsync(configuration.NumberOfDontCareSamples,
                new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
                RobotMeasurementTouchTriggerEvent.Any, 150, configuration.DataTypes, false);
            }

            var sample = await context.SampleAsync(startStep.SampleCount,
              new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
              startStep.TouchTriggerEvent, 150, configuration.DataTypes, true);

            if (sample != null)
            {
              ++numberOfSamples;
            }

            if (configuration.StopOnFirstFloatingSample)
            {
              break;
            }
          }
          catch (Exception e)
          {
            if (!(e is TaskCanceledException))
            {
              context.RaiseErrorOccurred($"Error has occurred during {Name}");
              ++context.NumberOfErrors;
            }
          }
        }

        if (context.Status == TestStatus.Stopped || currentZ == configuration.RobotEndPoint.Z)
        {
          break;
        }

        currentZ = Math.Min(currentZ + configuration.StepSize.Z, configuration.RobotEndPoint.Z);
        // Need to round the number here to avoid that the coordinate shows something like 30.199999759942293.
        // We only want one decimal accuracy.
        currentZ = Math.Round(currentZ, 1);
      }

      if (numberOfSamples == 0 && context.Status != TestStatus.Stopped)
      {
        if (!context.GenerateInvalidData(startStep.SampleCount, new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), DateTime.Now,
          configuration.DataTypes))
        {
          Status = TestStatus.Failed;
          context.Status = Status;
          context.RaiseErrorOccurred("Unable to generate invalid data.");
        }
      }
    }

    /// <summary>
    /// Searches downward for the lowest Z that still yields a sample and writes the sample taken
    /// there. Z falls by StepSize while samples succeed and rises after a failure. The first
    /// success after both an earlier success and a failure is written and ends the search. Example
    /// with StepSize 1 starting at 20: 20 succeeds, 19 succeeds, 18 fails, 19 succeeds, so the
    /// sample at 19 is written.
    /// </summary>
    private async Task PerformReverseFloatingOperation(RobotMeasurementContext context)
    {
      // Robot-only steps return immediately, and no invalid data is generated for them.
      if (startStep.RobotOnly)
      {
        return;
      }

      RobotMeasurementSample lastValidSample = null;
      var hadFailedSample = false;
      var wroteSample = false;
      // The search starts from the robot's current position once the context holds samples for the
      // first configured data type, otherwise from RobotEndPoint. DataTypes must contain at least
      // one entry, or First throws.
      var curRobotPos = context.GetNumberOfSamplesForType(configuration.DataTypes.First()) > 0
        ? await context.Robot.GetPositionAsync(false)
        : configuration.RobotEndPoint;

      double currentZ = curRobotPos.Z;
      while (currentZ >= configuration.RobotOrigo.Z)
      {
        await context.Robot.SetPositionAsync(
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), false);
        var robotPositionTime = DateTime.Now;
        RobotMeasurementSample currentSample = null;

        try
        {
          if (configuration.NumberOfDontCareSamples > 0)
          {
            await context.SampleAsync(configuration.NumberOfDontCareSamples,
              new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
              RobotMeasurementTouchTriggerEvent.Any, 150, configuration.DataTypes, false);
          }

          // This call passes false as the final argument, and the chosen sample is written
          // explicitly below through WriteRobotMeasurementSample.
          currentSample = await context.SampleAsync(startStep.SampleCount,
            new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
            startStep.TouchTriggerEvent, 150, configuration.DataTypes, false);
        }
        catch (Exception e)
        {
          if (!(e is TaskCanceledException))
          {
            context.RaiseErrorOccurred($"Error has occurred during {Name}");
            ++context.NumberOfErrors;
          }
        }

        // A caught exception leaves currentSample null, so it counts as a failed sample and moves
        // Z up.
        if (currentSample != null)
        {
          if (lastValidSample != null && hadFailedSample)
          {
            context.WriteRobotMeasurementSample(currentSample);
            wroteSample = true;
            break;
          }

          hadFailedSample = false;
          lastValidSample = currentSample;

          if (context.Status == TestStatus.Stopped)
          {
            break;
          }

          // Reaching RobotOrigo.Z on a success with no pending failure ends the loop without
          // writing anything.
          if (currentZ == configuration.RobotOrigo.Z)
          {
            break;
          }

          currentZ = Math.Max(currentZ - configuration.StepSize.Z, configuration.RobotOrigo.Z);
        }
        else
        {
          hadFailedSample = true;

          if (context.Status == TestStatus.Stopped)
          {
            break;
          }

          // A failure at RobotEndPoint.Z cannot step any higher, so the search ends without a
          // written sample.
          if (currentZ == configuration.RobotEndPoint.Z)
          {
            break;
          }

          currentZ = Math.Min(currentZ + configuration.StepSize.Z, configuration.RobotEndPoint.Z);
        }

        // Keeps Z at one decimal so the equality checks against RobotOrigo.Z and RobotEndPoint.Z
        // can still match after repeated floating-point steps.
        currentZ = Math.Round(currentZ, 1);
      }

      // Invalid data is generated at the final Z whenever no sample was written and the run was
      // not stopped.
      if (!wroteSample && context.Status != TestStatus.Stopped)
      {
        if (!context.GenerateInvalidData(startStep.SampleCount,
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ),
          DateTime.Now,
          configuration.DataTypes))
        {
          Status = TestStatus.Failed;
          context.Status = Status;
          context.RaiseErrorOccurred("Unable to generate invalid data.");
        }
      }
    }

    /// <summary>
    /// Moves down by ZOffset while samples succeed, then climbs by StepSize after the first
    /// failure, and writes the first sample that succeeds after that. Example with origo 10,
    /// ZOffset 2, StepSize 0.5 and start 15: 15 succeeds, 13 fails, 13.5 fails and 14 succeeds. The
    /// sample at 14 is written and the robot is left at 12.
    /// </summary>
    private async Task PerformOffsetFromLastZFloatingOperation(RobotMeasurementContext context)
    {
      if (startStep.RobotOnly)
      {
        return;
      }

      var numberOfSamples = 0;
      var curRobotPos = context.GetNumberOfSamplesForType(configuration.DataTypes.First()) > 0
        ? await context.Robot.GetPositionAsync(false)
        : configuration.RobotOrigo;
      // The search starts from the current robot Z when samples already exist, otherwise from
      // RobotOrigo.Z. A position still at RobotEndPoint.Z is replaced by RobotOrigo.Z.
      double currentZ = curRobotPos.Z != configuration.RobotEndPoint.Z ? curRobotPos.Z : configuration.RobotOrigo.Z;
      // This flag stays true until the first failure. After that, any success is written and ends
      // the loop.
      var firstSample = true;
      
      while (currentZ <= configuration.RobotEndPoint.Z)
      {
        await context.Robot.SetPositionAsync(
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), false);
        var robotPositionTime = DateTime.Now;

        RobotMeasurementSample sample = null;

        try
        {
          if (configuration.NumberOfDontCareSamples > 0)
          {
            await context.SampleAsync(configuration.NumberOfDontCareSamples,
              new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
              RobotMeasurementTouchTriggerEvent.Any, 150, configuration.DataTypes, false);
          }

          sample = await context.SampleAsync(startStep.SampleCount,
            new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), robotPositionTime,
            startStep.TouchTriggerEvent, 150, configuration.DataTypes, false);
        }
        catch (Exception e)
        {
          if (!(e is TaskCanceledException))
          {
            context.RaiseErrorOccurred($"Error has occurred during {Name}");
            ++context.NumberOfErrors;
          }
        }

        if (sample != null && firstSample)
        {
          if (context.Status == TestStatus.Stopped)
          {
            break;
          }

          // Succeeding all the way down to RobotOrigo.Z ends the loop without writing, so invalid
          // data follows.
          if (currentZ == configuration.RobotOrigo.Z)
          {
            break;
          }

          // Steps down by ZOffset rather than StepSize, clamped to RobotOrigo.Z.
          currentZ = Math.Max(currentZ - configuration.ZOffset, configuration.RobotOrigo.Z);
        }
        else if (sample != null && !firstSample)
        {
          ++numberOfSamples;
          context.WriteRobotMeasurementSample(sample);
          break;
        }
        else
        {
          // This branch is also reached when the sample call threw, since sample is then null.
          firstSample = false;

          if (context.Status == TestStatus.Stopped)
          {
            break;
          }

          if (currentZ == configuration.RobotEndPoint.Z)
          {
            break;
          }

          currentZ = Math.Min(currentZ + configuration.StepSize.Z, configuration.RobotEndPoint.Z);
        }

        currentZ = Math.Round(currentZ, 1);
      }

      if (numberOfSamples == 0 && context.Status != TestStatus.Stopped)
      {
        if (!context.GenerateInvalidData(startStep.SampleCount,
          new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), DateTime.Now,
          configuration.DataTypes))
        {
          Status = TestStatus.Failed;
          context.Status = Status;
          context.RaiseErrorOccurred("Unable to generate invalid data.");
        }
      }

      // The robot finally moves ZOffset below the last Z, clamped to RobotOrigo.Z. When samples
      // exist, the next run of this algorithm starts from the position the robot then reports.
      currentZ = Math.Max(currentZ - configuration.ZOffset, configuration.RobotOrigo.Z);
      await context.Robot.SetPositionAsync(
        new Vector3D(startStep.RobotPosition.X, startStep.RobotPosition.Y, currentZ), false);
    }
  }
}
