/*
 * Base for a tree of test operations that share one context. PerformAsync wraps each run: pre
 * hook, a wait while the context is paused, then skip, stop, fail on the error limit or
 * OnPerformAsync, with exceptions caught, then the post hook. The default OnPerformAsync runs the
 * children in order, gives each an equal share of progress and copies a child's Stopped or Failed
 * status to this operation and the context, so later operations skip. Status and Progress raise
 * change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.Common.Logging;

namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    public abstract class TestOperationBase<TContext> :
        ObservableBase, ITestOperation, ILoggable
        where TContext : ITestContext
    {
        #region Data members

        private TestStatus status;

        private double progress;

        /// <summary>
        /// Children in run order; every access locks this list, and readers get a copy.
        /// </summary>
        private readonly List<ITestOperation> testOperations = new List<ITestOperation>();

        #endregion Data members

        #region Constructors

        protected TestOperationBase(string name)
        {
            Name = name;
        }

        #endregion Constructors

        #region Properties

        public string Name { get; private set; }

        public TestStatus Status
        {
            get { return status; }
            set { SetPropertyBackingField(ref status, value, OnStatusChanged); }
        }

        public double Progress
        {
            get { return progress; }
            set { SetPropertyBackingField(ref progress, value, OnProgressChanged); }
        }
        #endregion Properties

        #region Events

        public event EventHandler StatusChanged;

        public event EventHandler ProgressChanged;

        #endregion Events

        #region API

        public virtual async Task PerformAsync(TContext context)
        {
            // On pre operations
            await OnPrePerform(context);

            // A paused context shows this operation as Paused until WaitUntilReady completes;
            // Running then replaces it.
            if (context.Status == TestStatus.Paused)
            {
                Status = TestStatus.Paused;
                await context.WaitUntilReady();
            }

            Status = TestStatus.Running;
            try
            {
                // After the context fails, later operations skip their work but still get
                // OnSkipAsync for cleanup, and end as Skipped.
                if (context.Status == TestStatus.Failed)
                {
                    this.LogDebug("Skipping operation: {0}", Name);
                    await OnSkipAsync(context);

                    Status = TestStatus.Skipped;
                }
                else if (context.Status == TestStatus.Stopped)
                {
                    this.LogDebug("Stopping operation: {0}", Name);
                    await OnSkipAsync(context);
                    Status = TestStatus.Stopped;
                }
                else if (context.NumberOfErrors >= context.MaxNumberOfErrors && context.MaxNumberOfErrors != 0)
                {
                    // A MaxNumberOfErrors of 0 turns the limit off; otherwise reaching it (3
                    // errors with a maximum of 3) fails this operation and the context without
                    // running it.
                    this.LogError("Operation: {0} failed! Exceeded maximum number of errors", Name);
                    Status = TestStatus.Failed;
                    context.Status = TestStatus.Failed;

                }
                else
                {
                    this.LogDebug("Running operation: {0}", Name);
                    await OnPerformAsync(context);

                    // OnPerformAsync may already have set Failed or Stopped, for example through a
                    // child; only otherwise is the operation marked Passed with full progress.
                    if (Status != TestStatus.Failed && Status != TestStatus.Stopped)
                    {
                        Progress = 1.0;
                        Status = TestStatus.Passed;
                    }
                    this.LogDebug("Operation: {0} completed with status: {1}!", Name, Status);
                }
            }
            catch (Exception e)
            {
                // An exception from any hook in the try block fails this operation and the
                // context, so the remaining operations skip.
                this.LogError(e, "Operation: {0} failed!", Name);
                Status = TestStatus.Failed;
                context.Status = TestStatus.Failed;
            }

            // On post operations
            await OnPostPerform(context);
        }

        /// <summary>
        /// Resets to Waiting with zero progress, then resets the children one by one; a child's
        /// exception is logged without stopping the rest, and OnResetAsync runs last.
        /// </summary>
        public async Task ResetAsync()
        {
            Status = TestStatus.Waiting;
            Progress = 0.0;
            foreach (var operation in GetChildOperations())
            {
                try
                {
                    await operation.ResetAsync();
                }
                catch (Exception e)
                {
                    this.LogError(e);
                }
            }
            await OnResetAsync();
        }

        public void AddChildOperation(params ITestOperation[] operations)
        {
            AddChildOperation(operations.AsEnumerable());
        }

        public void AddChildOperation(IEnumerable<ITestOperation> operations)
        {
            lock (testOperations)
            {
                testOperations.AddRange(operations);
            }
        }

        public void RemoveChildOperation(ITestOperation operation)
        {
            lock (testOperations)
            {
                testOperations.Remove(operation);
            }
        }
        
        public void RemoveChildOperationAt(int index)
        {
            lock (testOperations)
            {
                testOperations.RemoveAt(index);
            }
        }

        public void InsertChildOperationAt(ITestOperation operation, int index)
        {
            lock (testOperations)
            {
                testOperations.Insert(index, operation);
            }
        }

        /// <summary>
        /// The copy taken under the lock lets callers iterate while the list changes.
        /// </summary>
        public IEnumerable<ITestOperation> GetChildOperations()
        {
            lock (testOperations)
            {
                return testOperations.ToArray();
            }
        }

        #endregion API

        #region Protected methods
        protected virtual Task OnResetAsync()
        {
            return Task.FromResult<object>(null);
        }

        protected virtual async Task OnPrePerform(TContext context)
        {
        }

        protected virtual async Task OnPostPerform(TContext context)
        {
        }

        protected virtual async Task OnPerformAsync(TContext context)
        {
            var childOperations = GetChildOperations();
            // Each child adds an equal share, so 4 children add 0.25 each; with no children the
            // share is infinite but never used.
            var progressPerChildOperation = 1.0 / childOperations.Count();
            foreach (var testOperation in childOperations)
            {
                try
                {
                    await testOperation.PerformAsync(context);
                    Progress += progressPerChildOperation;
                    // Copying Stopped or Failed to the context sends the following children down
                    // PerformAsync's stop or skip path; this loop itself keeps going.
                    if (testOperation.Status == TestStatus.Stopped)
                    {
                        Status = TestStatus.Stopped;
                        context.Status = TestStatus.Stopped;
                    }
                    if (testOperation.Status == TestStatus.Failed)
                    {
                        Status = TestStatus.Failed;
                        context.Status = TestStatus.Failed;
                    }
                }
                catch (Exception e)
                {
                    // An exception escaping a child ends the loop early, with this operation and
                    // the context failed.
                    this.LogError(e);
                    Status = TestStatus.Failed;
                    context.Status = TestStatus.Failed;
                    return;
                }
            }
        }

        /// <summary>
        /// Called instead of OnPerformAsync when the context is Failed or Stopped; the default does
        /// nothing.
        /// </summary>
        protected virtual Task OnSkipAsync(TContext context)
        {
            return Task.FromResult<object>(null);
        }

        #endregion Protected methods

        #region Private methods

        private void RaiseStatusChanged()
        {
            StatusChanged.Raise(this);
        }

        private void RaiseProgressChanged()
        {
            ProgressChanged.Raise(this);
        }

        private void OnStatusChanged()
        {
            RaiseStatusChanged();
        }

        private void OnProgressChanged()
        {
            RaiseProgressChanged();
        }

        #endregion Private methods

        /// <summary>
        /// The cast throws InvalidCastException for a context of another type, before PerformAsync
        /// starts.
        /// </summary>
        Task ITestOperation.PerformAsync(ITestContext context)
        {
            return PerformAsync((TContext)context);
        }
    }
}
