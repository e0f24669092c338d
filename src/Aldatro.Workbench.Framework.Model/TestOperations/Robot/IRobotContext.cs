/*
 * Extends the test context so test operations can also reach a robot.
 */
using Aldatro.Domain.Robot.Model;


namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
  public interface IRobotContext : ITestContext
  {
    IRobot Robot { get; }
  }
}
