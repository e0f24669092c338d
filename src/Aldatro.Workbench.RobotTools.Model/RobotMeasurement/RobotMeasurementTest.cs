/*
 * Ties a measurement configuration and result to an executable operation tree. CreateTestFlow
 * builds a RobotMeasurementTestFlow whose children run the start operation, the generated step
 * operations, then the end operation, all sharing the test's Result instance.
 */
using Aldatro.Workbench.Framework.Model.TestOperations;

namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
  public class RobotMeasurementTest
  {
    public RobotMeasurementConfiguration Configuration { get; set; }

    public RobotMeasurementTestFlow TestFlow { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Builds a new flow on every call and overwrites TestFlow. Configuration must be set first,
    /// because the flow constructor calls GenerateRobotMeasurementOperations on it.
    /// </summary>
    public ITestOperation CreateTestFlow()
    {
      return TestFlow = new RobotMeasurementTestFlow(Configuration, Result);
    }

    public RobotMeasurementTestResult Result { get; set; } = new RobotMeasurementTestResult();
  }

  public class RobotMeasurementTestFlow : TestOperationRootBase<RobotMeasurementContext>
  {
    public RobotMeasurementTestFlow(RobotMeasurementConfiguration configuration, RobotMeasurementTestResult result)
      : base("Robot Measurement")
    {
      // The generated steps are added as a single child between the start and end operations,
      // which fixes the order in which they run.
      var steps = configuration.GenerateRobotMeasurementOperations();

      AddChildOperation(new Operations.RobotMeasurementStartOperation(configuration, result));
      AddChildOperation(steps);
      AddChildOperation(new Operations.RobotMeasurementEndOperation(result));
    }
  }

  /// <summary>
  /// A plain holder in which start and end times are kept as strings rather than DateTime values.
  /// </summary>
  public class RobotMeasurementTestResult
  {
    public string StartTime { get; set; }

    public string EndTime { get; set; }

    public int NumberOfErrors { get; set; }

    public int NumberOfSamples { get; set; }

    public string TestInformation { get; set; }
  }
}
