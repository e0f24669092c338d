/*
 * Test step that moves the context's robot to a fixed 3D position. Its name shows the coordinates
 * with two decimals, so (1.5, 2, 0) is named "Move robot to (1.50, 2.00, 0.00)".
 */
using System.Threading.Tasks;
using System.Windows.Media.Media3D;

namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
    public class MoveRobotOperation : TestOperationBase<IRobotContext>
    {
        public MoveRobotOperation(Vector3D position)
            : base(string.Format("Move robot to ({0:0.00}, {1:0.00}, {2:0.00})", position.X, position.Y, position.Z))
        {
            Position = position;
        }

        public Vector3D Position { get; set; }

        protected override async Task OnPerformAsync(IRobotContext context)
        {
            // Passes false as the second argument, where ParkRobotOperation passes true.
            await context.Robot.SetPositionAsync(Position, false);
            await base.OnPerformAsync(context);
        }
    }
}
