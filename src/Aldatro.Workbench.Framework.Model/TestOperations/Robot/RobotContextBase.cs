/*
 * Test context that holds the robot used by robot operations and disposes of it together with the
 * context.
 */
using Aldatro.Common;
using Aldatro.Domain.Robot.Model;

namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
    public class RobotContextBase : TestContextBase, IRobotContext
    {
        protected RobotContextBase(IRobot robot)
        {
            Robot = robot;
        }

        public IRobot Robot { get; private set; }

        protected override void DisposeManaged()
        {
            // The robot is disposed before the base context cleanup runs.
            Robot.SafeDispose();
            base.DisposeManaged();
        }
    }
}
