using System;
using System.Threading.Tasks;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Runs a device operation and reports its failure to the device communication error notifier.
    /// </summary>
    public static class DeviceOperationHelper
    {
        /// <summary>
        /// Runs the operation; when it fails, the failure is reported to <paramref name="deviceCommErrorNotifier"/>
        /// and, with <paramref name="performSafeAsync"/>, the default value is given back instead of the exception.
        /// </summary>
        public static async Task<T> HandledDeviceOperationAsync<T>(
            Func<Task<T>> operation,
            IDeviceCommErrorNotifier deviceCommErrorNotifier,
            bool performSafeAsync = false)
        {
            // A missing notifier only skips the report; the rethrow or default result still
            // applies.
            try
            {
                return await operation();
            }
            catch (Exception)
            {
                deviceCommErrorNotifier?.ReportDeviceCommunicationError();
                if (!performSafeAsync)
                {
                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }

                // Callers cannot tell this default (null, or zero for value types) from a real
                // result.
                return default(T);
            }
        }

        /// <summary>
        /// Runs the operation as <see cref="HandledDeviceOperationAsync{T}"/> does, for an operation without a result.
        /// </summary>
        public static Task HandledDeviceOperationAsync(
            Func<Task> operation,
            IDeviceCommErrorNotifier deviceCommErrorNotifier,
            bool performSafeAsync = false)
        {
            return HandledDeviceOperationAsync(
                async () =>
                {
                    await operation();
                    // This placeholder result only lets the generic overload be reused, and it is
                    // discarded.
                    return true;
                },
                deviceCommErrorNotifier,
                performSafeAsync);
        }
    }
}
