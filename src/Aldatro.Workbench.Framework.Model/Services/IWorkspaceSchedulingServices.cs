namespace Aldatro.Workbench.Framework.Model.Services
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides services for scheduling jobs.
    /// </summary>
    public interface IWorkspaceSchedulingServices
    {
        /// <summary>
        /// Ensures no parallel execution.
        /// </summary>
        /// <param name="job">
        /// The job.
        /// </param>
        /// <typeparam name="TResult">
        /// The return value
        /// </typeparam>
        /// <returns>
        /// The <see cref="TResult"/> based on <paramref name="job"/>.
        /// </returns>
        Task<TResult> RunJob<TResult>(Func<Task<TResult>> job);

        /// <summary>
        /// Ensures no parallel execution.
        /// </summary>
        /// <param name="job">
        /// The job.
        /// </param>
        /// <typeparam name="TResult">
        /// The return value
        /// </typeparam>
        /// <returns>
        /// The <see cref="TResult"/> based on <paramref name="job"/>.
        /// </returns>
        Task<TResult> EnqueueJob<TResult>(Func<Task<TResult>> job);
    }
}
