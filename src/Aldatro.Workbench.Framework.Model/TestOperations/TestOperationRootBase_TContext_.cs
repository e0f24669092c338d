/*
 * Outermost operation of a run. Before it, it stamps the context's start time and marks the
 * context Running; afterwards it stamps the end time and copies its own final status to the
 * context.
 */
using System;
using System.Threading.Tasks;

namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    public abstract class TestOperationRootBase<TContext> : 
        TestOperationBase<TContext>
        where TContext : ITestContext
    {
        protected TestOperationRootBase(string name)
            : base(name)
        {
        }

        protected override Task OnPrePerform(TContext context)
        {
            context.StartTime = DateTime.Now;
            context.Status = TestStatus.Running;
            return base.OnPrePerform(context);
        }

        protected override async Task OnPostPerform(TContext context)
        {
            await base.OnPostPerform(context);
            context.EndTime = DateTime.Now;
            context.Status = Status;
        }
    }
}
