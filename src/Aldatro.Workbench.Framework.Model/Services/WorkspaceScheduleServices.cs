/*
 * Runs asynchronous workspace jobs one at a time on a single dedicated long-running thread.
 * EnqueueJob wraps each job so its result or exception flows into the returned task, queues it and
 * signals the worker. The worker drains the queue, blocking on each job before starting the next.
 * RunJob runs a job inline when it is already on the worker thread. Disposal signals the worker so
 * it can leave its loop, then waits for the worker task to end.
 */
namespace Aldatro.Workbench.Framework.Model.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel.Composition;
    using System.Threading;
    using System.Threading.Tasks;
    using Aldatro.Common;
    using Aldatro.Common.Logging;

    [Export(typeof(IWorkspaceSchedulingServices))]
    public class WorkspaceSchedulingServices : DisposableBase, IWorkspaceSchedulingServices, ILoggable
    {
        private readonly Task schedulerTask;
        private readonly ConcurrentQueue<Func<Task>> jobs = new ConcurrentQueue<Func<Task>>();
        private readonly AutoResetEvent hasJobsEvent = new AutoResetEvent(false);
        private Thread schedulerThread;

        public WorkspaceSchedulingServices()
        {
            var isShedulerInitializedEvent = new AutoResetEvent(true);

            this.schedulerTask = Task.Factory.StartNew(() =>
            {
                this.schedulerThread = Thread.CurrentThread;
                isShedulerInitializedEvent.Set();
                this.ProcessJobs();
            }, TaskCreationOptions.LongRunning);

            isShedulerInitializedEvent.WaitOne();
        }

        public Task<TResult> RunJob<TResult>(Func<Task<TResult>> job)
        {
            // Running inline on the worker avoids a deadlock: a job that queued and awaited
            // another job would block the only thread able to run it.
            return Thread.CurrentThread == this.schedulerThread ? job() : this.EnqueueJob(job);
        }

        public Task<TResult> EnqueueJob<TResult>(Func<Task<TResult>> job)
        {
            var jobTaskCompletionSource = new TaskCompletionSource<TResult>();

            this.jobs.Enqueue(async () =>
            {
                try
                {
                    var result = await job();
                    jobTaskCompletionSource.TrySetResult(result);
                }
                catch (Exception e)
                {
                    // Exceptions go to the caller's task, so the wrapper never throws into the
                    // worker loop.
                    jobTaskCompletionSource.TrySetException(e);
                }
            });

            this.hasJobsEvent.Set();

            return jobTaskCompletionSource.Task;
        }

        protected override void DisposeManaged()
        {
            this.hasJobsEvent.Set();
            this.schedulerTask.Wait();

            this.hasJobsEvent.Dispose();

            base.DisposeManaged();
        }

        private void ProcessJobs()
        {
            while (true)
            {
                this.hasJobsEvent.WaitOne();

                if (this.IsDisposed) break; // quit the scheduler

                Func<Task> job;
                // All queued jobs are drained on each wake-up, since the auto-reset event may have
                // been set several times for a single wait.
                while (this.jobs.TryDequeue(out job))
                {
                    job().Wait();
                }
            }
        }
    }
}
