/*
 * Extension helpers for IVirtualChannel. One builds a dotted display name from the device's
 * display name. The other is an asynchronous sampler: it subscribes to the channel's Data event,
 * collects a fixed number of samples, completes a task with them and then unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.Common.Model;

namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class _IVirtualChannelExtensions
    {
        public static string GetDisplayName(this IVirtualChannel self)
        {
            return self.Device.GetDisplayName() + '.' + self.Name;
        }
    
        /// <summary>
        /// The task resolves with exactly count samples, and a token that is canceled later cancels
        /// the task instead. With count 0 the task never completes from data, because the first
        /// sample sees Count equal to count and is dropped.
        /// </summary>
        public static Task<IChannelData[]> SampleAsync(this IVirtualChannel self, int count, Action<IChannelData> onSample = null, CancellationToken? cancellationToken = null)
        {
            if (cancellationToken != null)
                cancellationToken.Value.ThrowIfCancellationRequested();
            var datas = new List<IChannelData>();
            var completionSource = new TaskCompletionSource<IChannelData[]>();
            if (cancellationToken != null)
                cancellationToken.Value.Register(() => completionSource.TrySetCanceled());
            EventHandler<ChannelDataEventArgs<IChannelData>> onData = (sender, args) =>
            {
                // The lock keeps concurrent events from adding past count. Samples that arrive
                // after the list is full are ignored, and only the event that adds the last sample
                // falls through to complete the task.
                lock (datas)
                {
                    if (datas.Count == count)
                        return;
                    datas.Add(args.Data);
                    onSample?.Invoke(args.Data);
                    if (datas.Count < count)
                        return;
                }
                completionSource.TrySetResult(datas.ToArray());
            };
            self.Data += onData;
            // Detaches the handler once the task finishes, whether by result or by cancellation.
            completionSource.Task.ContinueWith(c => self.Data -= onData);
            return completionSource.Task;
        }
    }
}
