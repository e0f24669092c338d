/*
 * Runs a fixed-LED sweep on the source device's zForce digitizer. For each level from MinValue to
 * MaxValue, it sets the level, drops any samples already queued, and waits for SampleCount new
 * samples from the first Signals, PdSignals or LedLevels output. It then averages each signal
 * position over those samples. The data handler fills a queue and releases a semaphore once per
 * sample, and the loop waits on that semaphore before each dequeue. When every level is done,
 * SummaryCompleted carries the FixedLedSummary. Only the device id and the level range are saved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    /// <summary>
    /// Takes <see cref="SampleCount"/> samples of the device's PD/LED-level channel at each fixed LED level from
    /// <see cref="MinValue"/> to <see cref="MaxValue"/>, once the device applied the level, and gives their averages as a
    /// <see cref="FixedLedSummary"/>.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FixedLedSummaryProjectItem : DiagnosticsProjectItemBase<IProjectItem,
        FixedLedSummaryProjectItem.MetadataContractContent, FixedLedSummaryProjectItem.UserStateContractContent>
    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "dg-fixedledsummary-item";

        /// <summary>
        /// This counts samples over the whole run, not per level.
        /// </summary>
        private int completedSampleCount;

        public event EventHandler CompletedSampleCountChanged;
        public event EventHandler<FixedLedSummaryCompletedEventArgs> SummaryCompleted;

        public int MinValue { get; set; }

        public int MaxValue { get; set; } = 255;

        public int SampleCount { get; set; } = 10;

        public bool IsRunning { get; private set; }

        public int CompletedSampleCount
        {
            get { return completedSampleCount; }
            set
            {
                completedSampleCount = value;
                // Raised on every set, including the reset to 0 and each increment.
                CompletedSampleCountChanged.Raise(this);
            }
        }

        /// <summary>
        /// Takes no action. The source of this item is the virtual device id kept in its metadata.
        /// </summary>
        public override void SelectVirtualSourceGadget(string gadgetId)
        {
        }

        /// <summary>
        /// Cancellation is checked only while waiting for samples, not while a level is being
        /// applied. The finally block restores state on success, failure or cancellation.
        /// </summary>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            var device = VirtualChannelComponent.GetVirtualSourceDevice();
            var digitizer = (device as IVirtualZForceDevice)?.GetZForceDigitizer() as ZForceDigitizer;
            var channel = device?.Outputs.FirstOrDefault(c => c.DataType == ChannelDataType.Signals
                || c.DataType == ChannelDataType.PdSignals || c.DataType == ChannelDataType.LedLevels);
            if (digitizer == null || channel == null)
            {
                throw new InvalidOperationException("The device has no digitizer with a PD/LED level channel.");
            }

            // a sample's signals, by hotspot or axis after axis
            var received = new ConcurrentQueue<ushort[]>();
            var receivedCount = new SemaphoreSlim(0);
            EventHandler<ChannelDataEventArgs<IChannelData>> onData = (sender, e) =>
            {
                // Hotspot samples are taken as they are. Axes samples are joined in axis order;
                // for example, axes [1,2] and [3] give [1,2,3]. Data of any other kind is ignored.
                var data = (e.Data as IHotspotsSignalData<ushort>)?.Samples ?? (e.Data as IAxesSignalsData<ushort>)?.Axes.SelectMany(a => a.Samples).ToArray();
                if (data != null)
                {
                    received.Enqueue(data);
                    receivedCount.Release();
                }
            };

            IsRunning = true;
            CompletedSampleCount = 0;
            channel.Data += onData;
            try
            {
                var measurements = new List<FixedLedMeasurement>();
                // Example: with 0 to 255 and SampleCount 10, there are 256 levels and
                // CompletedSampleCount ends at 2560. If MinValue > MaxValue, no level runs.
                for (var level = MinValue; level <= MaxValue; level++)
                {
                    try
                    {
                        await digitizer.SetFixedLedLevelAsync((byte)level);
                    }
                    catch (Exception e)
                    {
                        throw new InvalidOperationException("The device did not apply the fixed LED level " + level + ".", e);
                    }

                    // Samples from before the level was applied are dropped. Each dequeue also
                    // takes its matching semaphore count, so the count keeps in step with the
                    // queue.
                    while (received.TryDequeue(out _))
                    {
                        await receivedCount.WaitAsync(cancellationToken);
                    }

                    var samples = new List<ushort[]>();
                    while (samples.Count < SampleCount)
                    {
                        // This waits for a new sample, so one was released before the dequeue.
                        await receivedCount.WaitAsync(cancellationToken);
                        received.TryDequeue(out var sample);
                        samples.Add(sample);
                        CompletedSampleCount++;
                    }

                    // Each signal position is averaged over the level's samples. For example,
                    // [10,20], [12,22] and [14,24] give Signal 0 = 12 and Signal 1 = 22. The first
                    // sample fixes how many signals there are.
                    measurements.Add(new FixedLedMeasurement(level, samples[0].Select((_, index) =>
                        new FixedLedSample("Signal " + index, samples.Average(s => (double)s[index])))));
                }

                // The signal count is taken from the first measurement, or is 0 when no level ran.
                var summary = new FixedLedSummary(this, DateTime.Now, SampleCount,
                    measurements.Select(m => m.Samples.Length).FirstOrDefault(), MinValue, MaxValue, measurements);
                SummaryCompleted.Raise(this, new FixedLedSummaryCompletedEventArgs(summary));
            }
            finally
            {
                channel.Data -= onData;
                // The fixed LED level is set to null, even after a failure, which releases the
                // digitizer from the fixed level.
                digitizer.FixedLedLevel = null;
                IsRunning = false;
            }
        }

        /// <summary>
        /// The metadata holds the source device id and the level range, but not SampleCount.
        /// </summary>
        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
            {
                VirtualDeviceId = VirtualChannelComponent.VirtualSourceDeviceId,
                MinValue = MinValue,
                MaxValue = MaxValue
            };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            // The source device is selected from the stored id before the range is restored.
            VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            MinValue = content.MinValue;
            MaxValue = content.MaxValue;
        }

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public int MinValue { get; set; }
            /// <summary>
            /// The default of 255 matches the item's own MaxValue default.
            /// </summary>
            public int MaxValue { get; set; } = 255;
        }

        public class UserStateContractContent
        {
        }

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<FixedLedSummaryProjectItem>
        {
            public Factory()
                : base(FixedLedSummaryProjectItem.ProjectItemTypeId, FixedLedSummaryProjectItem.CurrentVersion)
            {
            }
        }
    }
}
