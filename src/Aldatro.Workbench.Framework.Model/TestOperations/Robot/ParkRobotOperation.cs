/*
 * Test step that parks the robot: it reads the current position, lowers Y by Z, sets Z to zero and
 * moves to the result.
 */
using System.Threading.Tasks;
using System.Windows.Media.Media3D;

namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
    public class ParkRobotOperation : TestOperationBase<IRobotContext>
    {
        public ParkRobotOperation()
            : base(string.Format("Park robot"))
        {
        }

        protected override async Task OnPerformAsync(IRobotContext context)
        {
            var position = await context.Robot.GetPositionAsync(true);
            // Y drops by Z and is clamped at zero: Y 5 and Z 2 give Y 3, while Y 1 and Z 2 give 0
            // instead of -1.
            position.Y -= position.Z;
            if (position.Y < 0)
            {
                position.Y = 0;
            }
            position.Z = 0;
            await context.Robot.SetPositionAsync(position, true);
            await base.OnPerformAsync(context);
        }
    }
}
