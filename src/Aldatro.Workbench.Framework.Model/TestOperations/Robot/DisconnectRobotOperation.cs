/*
 * Test step that disconnects the context's robot. It also disconnects when skipped, so a failed or
 * stopped run still releases the connection; the skip path then runs base perform, including any
 * child operations.
 */
using System.Threading.Tasks;

namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
    public class DisconnectRobotOperation : TestOperationBase<IRobotContext>
    {
        public DisconnectRobotOperation()
            : base("Disconnect Robot")
        {
        }

        protected override Task OnPerformAsync(IRobotContext context)
        {
            context.Robot.Disconnect();
            return base.OnPerformAsync(context);
        }

        protected override Task OnSkipAsync(IRobotContext context)
        {
            context.Robot.Disconnect();
            return base.OnPerformAsync(context);
        }
    }
}
