/*
 * Runs an operation through a dispatcher, as ViewModelBase's InvokeOnUIThread helpers do,
 * returning a task for its result.
 */
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
    public interface IDispatcherServices
    {
        Task<TResult> InvokeAsync<TResult>(Func<TResult> operation);
        Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation);
    }
}
