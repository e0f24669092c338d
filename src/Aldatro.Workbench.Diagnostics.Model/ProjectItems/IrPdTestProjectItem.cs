/*
 * While running, keeps the four highest samples of each PD from the first device output of type
 * Signals or PdSignals, then judges and exports them on stop. Start subscribes OnData to that
 * channel. OnData may be called on the channel's own thread and updates the shared peaks array
 * under peaksLock. StopAndVerifyAsync unsubscribes and runs VerifyAndExport on a worker thread;
 * that method copies the ranked values under the same lock, writes a CSV and returns the text that
 * becomes Status. Peak and Threshold are saved in the metadata contract together with the selected
 * device id.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.Common.Csv;
using Aldatro.Common.Model;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    /// <summary>
    /// Records, for each PD signal of the device's signals channel, its highest samples between <see cref="Start"/> and
    /// <see cref="StopAndVerifyAsync"/>; a PD passes when its sample of rank <see cref="Peak"/> (0 the highest) reaches
    /// <see cref="Threshold"/>. The result is written to the item's exports folder.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IrPdTestProjectItem : DiagnosticsProjectItemBase<IProjectItem,
        IrPdTestProjectItem.MetadataContractContent, IrPdTestProjectItem.UserStateContractContent>
    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "dg-irpdtest-item";

        private readonly object peaksLock = new object();
        /// <summary>
        /// One array per PD, sorted from highest to lowest and holding at most four samples. It is
        /// null until the first usable packet after Start. OnData and VerifyAndExport share it, so
        /// reads and writes go through peaksLock.
        /// </summary>
        private int[][] peaks;
        private IVirtualChannel channel;
        private string status = "Not started";

        public event EventHandler StatusChanged;

        /// <summary>
        /// Rank into each PD's kept samples. Only four are kept, so a value of 4 or more reads 0
        /// for every PD and compares that 0 with Threshold.
        /// </summary>
        public int Peak { get; set; }

        /// <summary>
        /// Compared with ushort samples, so values from 0 to 65535 are meaningful.
        /// </summary>
        public int Threshold { get; set; } = 2048;

        public bool IsRunning { get; private set; }

        public bool IsVerifying { get; private set; }

        public string Status
        {
            get { return status; }
            private set
            {
                status = value;
                // Raised on every assignment, so a stop produces "Verifying" and then the result.
                StatusChanged.Raise(this);
            }
        }

        public override void SelectVirtualSourceGadget(string gadgetId)
        {
        }

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            // Takes the first matching output. A missing device or a missing channel both end in
            // the message below, and nothing is subscribed.
            channel = VirtualChannelComponent.GetVirtualSourceDevice()?.Outputs
                .FirstOrDefault(c => c.DataType == ChannelDataType.Signals || c.DataType == ChannelDataType.PdSignals);
            if (channel == null)
            {
                Status = "The device has no PD signals channel";
                return;
            }

            // Clears counts from an earlier run so a new run starts empty. The next packet sizes
            // the array again.
            peaks = null;
            channel.Data += OnData;
            IsRunning = true;
            Status = "Running";
        }

        public async Task StopAndVerifyAsync()
        {
            if (!IsRunning)
            {
                return;
            }

            // Detached before verifying so no new samples arrive during the export; a packet
            // already being handled finishes under the lock.
            channel.Data -= OnData;
            IsRunning = false;
            IsVerifying = true;
            Status = "Verifying";
            try
            {
                // The file write runs off the caller's thread. If VerifyAndExport throws, the
                // finally block still clears IsVerifying, the exception reaches the caller and
                // Status stays "Verifying".
                Status = await Task.Run(() => VerifyAndExport());
            }
            finally
            {
                IsVerifying = false;
            }
        }

        protected override void DisposeManaged()
        {
            if (channel != null)
            {
                // Detaches the handler if the item is disposed while still running.
                channel.Data -= OnData;
            }

            base.DisposeManaged();
        }

        private void OnData(object sender, ChannelDataEventArgs<IChannelData> e)
        {
            // Packets of any other data type are ignored.
            var samples = (e.Data as IHotspotsSignalData<ushort>)?.Samples;
            if (samples == null)
            {
                return;
            }

            lock (peaksLock)
            {
                // The first packet fixes the PD count. Extra PDs in later, longer packets are
                // ignored, and shorter packets update only the PDs they contain.
                peaks = peaks ?? samples.Select(_ => new int[0]).ToArray();
                for (var pd = 0; pd < Math.Min(samples.Length, peaks.Length); pd++)
                {
                    // Example: kept [900, 700, 500, 300] plus a new 800 gives [900, 800, 700,
                    // 500]; the 300 drops out.
                    peaks[pd] = peaks[pd].Append(samples[pd]).OrderByDescending(s => s).Take(4).ToArray();
                }
            }
        }

        private string VerifyAndExport()
        {
            int[] values;
            lock (peaksLock)
            {
                if (peaks == null)
                {
                    return "NOK: no signals received";
                }

                // Example with Peak 1: [900, 800, 700, 500] gives 800, while a PD that has seen
                // one sample gives 0. The comparison after this runs outside the lock on the
                // copied values.
                values = peaks.Select(p => p.Length > Peak ? p[Peak] : 0).ToArray();
            }

            // Indices of the PDs that fail; a value equal to Threshold passes.
            var failed = values.Select((value, pd) => new { value, pd }).Where(v => v.value < Threshold).Select(v => v.pd).ToArray();

            var csvBuilder = new CsvBuilder();
            csvBuilder.AddRow("PD", "Peak " + Peak, "Threshold", "Status");
            for (var pd = 0; pd < values.Length; pd++)
            {
                csvBuilder.AddRow(pd, values[pd], Threshold, failed.Contains(pd) ? "NOK" : "OK");
            }

            var directory = Project.GetLocalDirectoryInfo($"user\\exports\\{Name}");
            if (!directory.Exists)
            {
                directory.Create();
            }

            // The timestamp in the name gives each run its own file in user\exports\<item name>.
            File.WriteAllText(directory.GetFile($"IrPdTest_{DateTime.Now.ToFileNameFriendlyString()}.csv").FullName, csvBuilder.Build());

            // Example: PDs 2 and 5 fail, giving "NOK: 2 PDs below threshold (2, 5)".
            return failed.Any() ? $"NOK: {failed.Length} PDs below threshold ({string.Join(", ", failed)})" : "OK";
        }

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
            {
                VirtualDeviceId = VirtualChannelComponent.VirtualSourceDeviceId,
                Peak = Peak,
                Threshold = Threshold
            };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            Peak = content.Peak;
            Threshold = content.Threshold;
        }

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public int Peak { get; set; }
            public int Threshold { get; set; } = 2048;
        }

        public class UserStateContractContent
        {
        }

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<IrPdTestProjectItem>
        {
            public Factory()
                : base(IrPdTestProjectItem.ProjectItemTypeId, IrPdTestProjectItem.CurrentVersion)
            {
            }
        }
    }
}
