/*
 * Describes a named test step that runs against an ITestContext and can be reset. It reports its
 * status and a progress value from 0 to 1, each with a change event, and may hold child
 * operations, so operations can form a tree.
 */
namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for a test operation.
    /// </summary>
    public interface ITestOperation
    {
        string Name { get; }

        TestStatus Status { get; }

        /// <summary>
        /// Progress in range 0-1.
        /// </summary>
        double Progress { get; }

        event EventHandler StatusChanged;

        event EventHandler ProgressChanged;

        Task PerformAsync(ITestContext context);

        Task ResetAsync();

        IEnumerable<ITestOperation> GetChildOperations();
    }
}
