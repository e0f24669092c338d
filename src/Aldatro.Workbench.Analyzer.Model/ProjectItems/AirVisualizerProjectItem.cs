/*
 * Project item for a visualizer bound to one virtual device channel. Its factory offers it only
 * for Hover devices and Signals channels. It keeps view state (zoom plus horizontal and vertical
 * pan), and each value raises its own change event. It also keeps a set of hotspots, each
 * identified by a pair of optional forward and back indices, that have textual values turned on.
 * Device and channel ids go into the metadata contract, while view state and the hotspot set go
 * into the user-state contract. Both are read back when the item is initialized from contracts,
 * and its custom data stream type is File.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirVisualizerProjectItem
        : VirtualChannelComponentProjectItemBase<IProjectItem, AirVisualizerProjectItem.MetadataContractContent,
              AirVisualizerProjectItem.UserStateContractContent, AirVisualizerProjectItem.CustomDataContract>
    {
        #region IAnalyzerProjectItemFactory: Factory

        /// <summary>
        /// Exported under two contracts: as the analyzer-specific factory, whose ValidForDevices
        /// and ValidForChannels lists restrict where it is offered, and as a general project item
        /// factory.
        /// </summary>
        [Export(typeof(IAnalyzerProjectItemFactory))]
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<AirVisualizerProjectItem>, IAnalyzerProjectItemFactory
        {
            public Factory()
            : base(AirVisualizerProjectItem.ProjectItemTypeId, AirVisualizerProjectItem.CurrentVersion)
            {
            }

            #region ProjectItemFactoryBase<AirVisualizerProjectItem> Members

            public IEnumerable<DeviceType> ValidForDevices
            {
                get
                {
                    return new List<DeviceType> { DeviceType.Hover };
                }
            }

            public IEnumerable<ChannelDataType> ValidForChannels
            {
                get
                {
                    return new List<ChannelDataType> { ChannelDataType.Signals };
                }
            }

            #endregion
        }

        #endregion


        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "air-visualizer-item";

        /// <summary>
        /// Zoom starts at 1 and both pan offsets start at 0. A restored user state overwrites all
        /// three.
        /// </summary>
        private double zoom = 1;
        private double panOffsetX;
        private double panOffsetY;

        /// <summary>
        /// Tuple compares its components by value, so a pair built again from the same indices
        /// finds the stored entry. Nulls match nulls, so (null, 3) added once is found again by a
        /// new (null, 3).
        /// </summary>
        private HashSet<Tuple<int?,int?>> hotspotsWithTextualValuesEnabled = new HashSet<Tuple<int?, int?>>();


        public double Zoom
        {
            get => this.zoom;
            // The new value goes through SetPropertyBackingField with OnZoomChanged as callback,
            // which leads to ZoomChanged. The pan offsets below work the same way with their own
            // events.
            set => this.SetPropertyBackingField(ref this.zoom, value, this.OnZoomChanged);
        }

        public double PanOffsetX
        {
            get => this.panOffsetX;
            set => this.SetPropertyBackingField(ref this.panOffsetX, value, this.OnPanOffsetXChanged);
        }

        public double PanOffsetY
        {
            get => this.panOffsetY;
            set => this.SetPropertyBackingField(ref this.panOffsetY, value, this.OnPanOffsetYChanged);
        }


        #region ZoomChanged

        public event EventHandler ZoomChanged;

        #endregion

        #region PanOffsetXChanged

        public event EventHandler PanOffsetXChanged;

        #endregion

        #region PanOffsetYChanged

        public event EventHandler PanOffsetYChanged;

        #endregion

        #region TextualValuesCleared

        public event EventHandler TextualValuesCleared;

        #endregion

        public override CustomDataStreamType CustomDataStreamType => CustomDataStreamType.File;


        /// <summary>
        /// Empties the set and then raises TextualValuesCleared. Changing a single hotspot through
        /// SetHotspotWithTextualValuesEnabled raises no event.
        /// </summary>
        public void ClearHotspotsWithTextualValuesEnabled()
        {
            this.hotspotsWithTextualValuesEnabled.Clear();
            this.TextualValuesCleared.Raise(this);
        }

        /// <summary>
        /// Adding a pair already present, or removing one that is absent, leaves the set unchanged.
        /// For example, enabling (2, null) twice keeps one entry, and a single disable removes it.
        /// </summary>
        public void SetHotspotWithTextualValuesEnabled(int? indexForward, int? indexBack, bool enabled)
        {
            if (enabled)
            {
                this.hotspotsWithTextualValuesEnabled.Add(new Tuple<int?, int?>(indexForward, indexBack));
            }
            else
            {
                this.hotspotsWithTextualValuesEnabled.Remove(new Tuple<int?, int?>(indexForward, indexBack));
            }
        }

        public bool GetHotspotWithTextualValuesEnabled(int? indexForward, int? indexBack)
        {
            return this.hotspotsWithTextualValuesEnabled.Contains(new Tuple<int?, int?>(indexForward, indexBack));
        }

        #region VirtualChannelComponentProjectItemBase Members

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
                       {
                           VirtualDeviceId = this.VirtualChannelComponent.VirtualSourceDeviceId,
                           VirtualChannelId = this.VirtualChannelComponent.VirtualSourceChannelId
                       };
        }

        /// <summary>
        /// ToArray copies the set into a new array, so later changes to the set do not alter the
        /// contract being returned.
        /// </summary>
        protected override UserStateContractContent GetTypedUserStateContractContent()
        {
            return new UserStateContractContent()
                       {
                           Zoom = this.Zoom,
                           PanOffsetX = this.PanOffsetX,
                           PanOffsetY = this.PanOffsetY,
                           HotspotsWithTextualValuesEnabled = this.hotspotsWithTextualValuesEnabled.ToArray()
                       };
        }

        /// <summary>
        /// Restores the source binding from the saved ids, selecting the device before the channel.
        /// </summary>
        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            this.VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            this.VirtualChannelComponent.SelectVirtualSourceChannel(content.VirtualChannelId);
        }

        /// <summary>
        /// Assigning through the properties routes each value through SetPropertyBackingField and
        /// its change callback. When the hotspot array is null, the current set is kept rather than
        /// cleared. Otherwise the set is replaced by a new one built from the array, with duplicate
        /// pairs collapsed.
        /// </summary>
        protected override void InitializeFromTypedUserStateContractContent(UserStateContractContent contract)
        {
            base.InitializeFromTypedUserStateContractContent(contract);

            this.Zoom = contract.Zoom;
            this.PanOffsetX = contract.PanOffsetX;
            this.PanOffsetY = contract.PanOffsetY;
            if (contract.HotspotsWithTextualValuesEnabled != null)
            {
                this.hotspotsWithTextualValuesEnabled = new HashSet<Tuple<int?, int?>>(contract.HotspotsWithTextualValuesEnabled);
            }
        }

        #endregion

        #region API

        /// <summary>
        /// The property callback calls OnZoomChanged, which only forwards to RaiseZoomChanged. Both
        /// pan offsets use the same two-step pattern.
        /// </summary>
        private void OnZoomChanged()
        {
            this.RaiseZoomChanged();
        }

        private void RaiseZoomChanged()
        {
            this.ZoomChanged.Raise(this);
        }

        private void OnPanOffsetXChanged()
        {
            this.RaisePanOffsetXChanged();
        }

        private void RaisePanOffsetXChanged()
        {
            this.PanOffsetXChanged.Raise(this);
        }

        private void OnPanOffsetYChanged()
        {
            this.RaisePanOffsetYChanged();
        }

        private void RaisePanOffsetYChanged()
        {
            this.PanOffsetYChanged.Raise(this);
        }

        #endregion

        #region Contract Content

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public string VirtualChannelId { get; set; }
        }

        public class UserStateContractContent
        {
            public double Zoom { get; set; }
            public double PanOffsetX { get; set; }
            public double PanOffsetY { get; set; }
            /// <summary>
            /// Stored as an array because the item rebuilds its HashSet from this array on load.
            /// </summary>
            public Tuple<int?, int?>[] HotspotsWithTextualValuesEnabled { get; set; }
        }

        public class CustomDataContract
        {
        }

        #endregion
    }
}
