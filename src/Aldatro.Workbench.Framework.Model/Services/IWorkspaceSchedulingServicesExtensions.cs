/*
 * Overloads that let the workspace scheduler run or enqueue untyped jobs by wrapping each job in a
 * generic job that returns a null object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Aldatro.Workbench.Framework.Model.Services
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class IWorkspaceSchedulingServicesExtensions
    {
        public static Task RunJob(this IWorkspaceSchedulingServices self, Func<Task> job)
        {
            // Awaiting job inside the wrapper means the wrapper's task finishes only when the
            // inner task does, and any failure of job flows into that task.
            return self.RunJob<object>(
                async () =>
                {
                    await job();
                    return null;
                });
        }

        public static Task EnqueueJob(this IWorkspaceSchedulingServices self, Func<Task> job)
        {
            return self.EnqueueJob<object>(
                async () =>
                {
                    await job();
                    return null;
                });
        }

        public static Task RunJob(this IWorkspaceSchedulingServices self, Action job)
        {
            // Because job runs inside an async lambda, an exception it throws faults the wrapper's
            // task instead of being thrown directly from the lambda.
            return self.RunJob<object>(
                async () =>
                {
                    job();
                    return null;
                });
        }

        public static Task EnqueueJob(this IWorkspaceSchedulingServices self, Action job)
        {
            return self.EnqueueJob<object>(
                async () =>
                {
                    job();
                    return null;
                });
        }
    }
}
