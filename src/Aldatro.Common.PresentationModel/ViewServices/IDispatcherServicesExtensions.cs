/*
 * Adapts a plain action or a task-returning function to the object-returning InvokeAsync of
 * IDispatcherServices by wrapping it in a delegate that returns null, so callers can await
 * completion without a result. The task overload awaits the inner task, so the returned task
 * finishes only after that task does.
 */
using System;
using System.Threading.Tasks;

using Aldatro.Common.PresentationModel.ViewServices;

public static class IDispatcherServicesExtensions
{
    public static Task InvokeAsync(this IDispatcherServices self, Action operation)
	{
	    return self.InvokeAsync(
            () =>
            {
                operation();
                return (object)null;
            });
	}

    public static Task InvokeAsync(this IDispatcherServices self, Func<Task> operation)
    {
        return self.InvokeAsync(
            async () =>
            {
                await operation();
                return (object)null;
            });
    }
}
