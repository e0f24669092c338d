/*
 * Base of a test run's context that lets a running test wait out a pause. Setting Status to Paused
 * makes WaitUntilReady hand out a pending task. Setting any other status, or disposing the
 * context, completes that task. The status and the completion source change together under one
 * lock, and the task is completed and StatusChanged is raised only after the lock is released.
 */
using System;
using System.Threading.Tasks;
using Aldatro.Common;

namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    public abstract class TestContextBase : DisposableBase, ITestContext
    {
        #region Data members

        private readonly object statusLock = new object();

        private TestStatus status;

        /// <summary>
        /// Non-null only while paused. Its task is what WaitUntilReady hands out.
        /// </summary>
        private TaskCompletionSource<object> readyCompletionSource;

        #endregion Data members

        #region Properties

        public int MaxNumberOfErrors { get; set; }

        public int NumberOfErrors { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TestStatus Status
        {
            get { return status; }
            set
            {
                TaskCompletionSource<object> released = null;
                lock (statusLock)
                {
                    // Setting the same status again changes nothing and raises no event.
                    if (status == value)
                        return;
                    status = value;
                    if (value == TestStatus.Paused)
                    {
                        readyCompletionSource = readyCompletionSource ?? new TaskCompletionSource<object>();
                    }
                    else
                    {
                        // Leaving Paused for any other status releases the waiters and clears the
                        // source, so the next pause starts a new task.
                        released = readyCompletionSource;
                        readyCompletionSource = null;
                    }
                }
                // Completed outside the lock, so waiter continuations that run inline don't run
                // while the lock is held.
                released?.TrySetResult(null);
                StatusChanged.Raise(this);
            }
        }

        #endregion Properties

        #region Events

        public event EventHandler StatusChanged;

        public event EventHandler<string> LogMessage;

        #endregion Events

        #region API

        public Task WaitUntilReady()
        {
            lock (statusLock)
            {
                // Outside a pause this returns an already completed task, so an awaiting caller
                // continues at once.
                return readyCompletionSource?.Task ?? Task.FromResult<object>(null);
            }
        }

        public void WriteLogMessage(string message)
        {
            LogMessage.Raise(this, message);
        }

        #endregion API

        #region Protected methods

        protected override void DisposeManaged()
        {
            TaskCompletionSource<object> released;
            lock (statusLock)
            {
                // Disposal releases anyone still waiting on a pause, so no awaiter is left
                // pending.
                released = readyCompletionSource;
                readyCompletionSource = null;
            }
            released?.TrySetResult(null);
            base.DisposeManaged();
        }

        #endregion Protected methods
    }
}
