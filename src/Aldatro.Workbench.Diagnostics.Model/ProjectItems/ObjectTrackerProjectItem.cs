/*
 * Captures short bursts of data from the selected virtual source channel. Once ready, the item
 * listens to the channel, to source-channel switches and, for zForce sources, to gadget
 * connection. StartSampling collects incoming items until either 20 are stored and one more
 * arrives or a 500 ms timer fires, whichever comes first, and then raises DataSamplingComplete.
 * Switching the source detaches from the old channel and gadget before attaching to the new ones.
 * The selected device and channel ids are saved in the item's metadata and restored from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Timers;
using Aldatro.Common;
using Aldatro.Common.Model;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import rather than sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ObjectTrackerProjectItem : DiagnosticsProjectItemBase<IProjectItem,
        ObjectTrackerProjectItem.MetadataContractContent, ObjectTrackerProjectItem.UserStateContractContent>
    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "dg-objecttracker-item";

        /// <summary>
        /// Filled only while isSampling is true; it is cleared at the start of each run and kept
        /// after the run ends, so callers can read it.
        /// </summary>
        private readonly List<IChannelData> collectedData = new List<IChannelData>();
        private bool isSampling;
        private Timer samplingTimer;

        public event EventHandler DataSamplingComplete;
        public event EventHandler SourceChannelChanged;
        public event EventHandler GadgetConnected;

        public IEnumerable<IChannelData> CollectedData => collectedData;

        /// <summary>
        /// Counts completed sampling runs; both completion paths increment it, and only
        /// ResetSampleCounter sets it back to 0.
        /// </summary>
        public int SampleNumber { get; private set; }


        public bool IsSampling => isSampling;

        /// <summary>
        /// True when the current source channel's data type is Tracking; it is refreshed on channel
        /// subscription and on gadget connection.
        /// </summary>
        public bool DetectionMode { get; private set; }

        public override void SelectVirtualSourceGadget(string gadgetId)
        {
        }

        public void StartSampling()
        {
            // A call during a run is ignored, so the active run's collected data and timer are
            // left alone.
            if (isSampling)
            {
                return;
            }

            collectedData.Clear();
            isSampling = true;

            // One-shot 500 ms timer. Storing it in samplingTimer lets SamplingTimeout tell this
            // run's timer apart from an older one that is still pending.
            var timer = new Timer { Interval = 500, AutoReset = false };
            samplingTimer = timer;
            timer.Elapsed += SamplingTimeout;
            timer.Start();
        }

        public void ResetSampleCounter()
        {
            SampleNumber = 0;
        }


        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
            {
                VirtualDeviceId = this.VirtualChannelComponent.VirtualSourceDeviceId,
                VirtualChannelId = this.VirtualChannelComponent.VirtualSourceChannelId
            };
        }

        /// <summary>
        /// Restores the saved device selection before the channel selection, matching the two ids
        /// written by GetTypedMetadataContractContent.
        /// </summary>
        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            VirtualChannelComponent.SelectVirtualSourceChannel(content.VirtualChannelId);
        }

        protected override void OnReady()
        {
            base.OnReady();

            VirtualChannelComponent.VirtualSourceChannelChanging += OnVirtualSourceChannelChanging;
            VirtualChannelComponent.VirtualSourceChannelChanged += OnVirtualSourceChannelChanged;

            // DisposeManaged undoes each of the subscriptions made here.
            SubscribeToGadgetEvents();

            // Get data flowing.
            SubscribeToChannel();
        }

        protected override void DisposeManaged()
        {
            VirtualChannelComponent.VirtualSourceChannelChanging -= OnVirtualSourceChannelChanging;
            VirtualChannelComponent.VirtualSourceChannelChanged -= OnVirtualSourceChannelChanged;

            UnsubscribeToGadgetEvents();

            var sourceChannel = VirtualChannelComponent.GetVirtualSourceChannel();
            if (sourceChannel != null)
                sourceChannel.Data -= OnData;

            base.DisposeManaged();
        }

        private void SubscribeToGadgetEvents()
        {
            // Only a source device that is an IVirtualZForceDevice holding an IVirtualZForceGadget
            // yields a gadget; any other device gets no connection handler.
            var gadget = (VirtualChannelComponent.GetVirtualSourceDevice() is IVirtualZForceDevice virtualZForceDevice 
                          && virtualZForceDevice.Gadget is IVirtualZForceGadget zForceGadget) 
                ? zForceGadget : null;
            
            if (gadget == null)
            {
                return;
            }

            gadget.ZForceGadgetConnected += OnZForceGadgetConnected;
        }

        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            var channel = VirtualChannelComponent.GetVirtualSourceChannel();
            if (channel == null)
            {
                return;
            }
            
            // Recomputed from the current channel before GadgetConnected is raised, so handlers
            // read an up-to-date DetectionMode.
            DetectionMode = channel.DataType == ChannelDataType.Tracking;
            GadgetConnected.Raise(this);
        }

        private void UnsubscribeToGadgetEvents()
        {
            var gadget = (VirtualChannelComponent.GetVirtualSourceDevice() is IVirtualZForceDevice virtualZForceDevice
                          && virtualZForceDevice.Gadget is IVirtualZForceGadget zForceGadget) 
                ? zForceGadget : null;
            
            if(gadget == null)
            {
                return;
            }

            gadget.ZForceGadgetConnected -= OnZForceGadgetConnected;
        }

        /// <summary>
        /// Runs while the old source is still selected, so the handlers come off the old gadget and
        /// channel; removing them after the switch would target the new ones and leave the old
        /// subscriptions in place.
        /// </summary>
        private void OnVirtualSourceChannelChanging(object sender, EventArgs e)
        {
            UnsubscribeToGadgetEvents();

            UnsubscribeToChannel();
        }

        private void OnVirtualSourceChannelChanged(object sender, EventArgs eventArgs)
        {
            SubscribeToGadgetEvents();

            SubscribeToChannel();

            SourceChannelChanged.Raise(this);
        }

        private void UnsubscribeToChannel()
        {
            var sourceChannel = VirtualChannelComponent.GetVirtualSourceChannel();
            if (sourceChannel != null)
            {
                sourceChannel.Data -= OnData;
            }
        }

        private void SubscribeToChannel()
        {
            var sourceChannel = VirtualChannelComponent.GetVirtualSourceChannel();
            if (sourceChannel == null)
            {
                return;
            }

            DetectionMode = sourceChannel.DataType == ChannelDataType.Tracking;
            sourceChannel.Data += OnData;
        }

        private void OnData(object sender, ChannelDataEventArgs<IChannelData> channelDataEventArgs)
        {
            HandleData(channelDataEventArgs.Data);
        }

        private void SamplingTimeout(object sender, ElapsedEventArgs e)
        {
            // Ignores a timer from an earlier run. If a run ended by data count and StartSampling
            // began another within 500 ms, the old timer's Elapsed arrives with a different sender
            // and is dropped.
            if (!isSampling || !ReferenceEquals(sender, samplingTimer))
            {
                return;
            }

            SampleNumber++;
            isSampling = false;

            DataSamplingComplete.Raise(this);
        }

        private void HandleData(IChannelData data)
        {
            if (!isSampling)
            {
                return;
            }

            // Items 1 to 20 are stored. The 21st is not stored but ends the run, so a full run
            // holds exactly 20 items; with fewer arrivals, the timer ends the run.
            if (collectedData.Count < 20)
            {
                collectedData.Add(data);
                return;
            }

            SampleNumber++;
            isSampling = false;

            DataSamplingComplete.Raise(this);
        }

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public string VirtualChannelId { get; set; }
        }

        public class UserStateContractContent
        {
        }

        /// <summary>
        /// Passes this item's type id and version to the project item factory base, which builds
        /// ObjectTrackerProjectItem instances.
        /// </summary>
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<ObjectTrackerProjectItem>
        {
            public Factory()
                : base(ObjectTrackerProjectItem.ProjectItemTypeId, ObjectTrackerProjectItem.CurrentVersion)
            {
            }
        }
    }
}
