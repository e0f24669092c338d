/*
 * Test step that connects the context's robot on the given port, then runs the base logic, which
 * performs any child operations added to it.
 */
using System.Threading.Tasks;

namespace Aldatro.Workbench.Framework.Model.TestOperations.Robot
{
    public class ConnectRobotOperation : TestOperationBase<IRobotContext>
    {
        public ConnectRobotOperation(string port)
            : base("Connect to Robot")
        {
            Port = port;
        }

        public string Port { get; private set; }

        protected override Task OnPerformAsync(IRobotContext context)
        {
            context.Robot.Connect(Port);
            return base.OnPerformAsync(context);
        }
    }
}
