/*
 * Keeps the state of a signals visualizer in three contracts that the base class saves and loads
 * separately. The metadata holds the selected virtual device and channel ids. The custom data
 * holds the zoom and each signal's layout position. The user state holds the details-panel flags
 * for each signal. The Get methods build contracts for saving, and each InitializeFrom method
 * calls the base before copying its fields back. A nested factory registers the item under its
 * type id and version and limits it to one device type and two channel data types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalsVisualizerProjectItem : VirtualChannelComponentProjectItemBase<IProjectItem, SignalsVisualizerProjectItem.MetadataContractContent, SignalsVisualizerProjectItem.UserStateContractContent, SignalsVisualizerProjectItem.CustomDataContract>
    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "raw-data-visualizer-item";

        public override CustomDataStreamType CustomDataStreamType => CustomDataStreamType.File;
        /// <summary>
        /// Starts at 1 so an item with no loaded custom data shows unit zoom.
        /// </summary>
        private double zoom = 1;
        public double Zoom
        {
            get { return zoom; }
            // OnZoomChanged is handed in as the callback, which is how ZoomChanged subscribers
            // learn of a new value.
            set { SetPropertyBackingField(ref zoom, value, OnZoomChanged); }
        }
        public LayoutContract Layout { get; set; }
        public SignalUserStateContract[] SignalsUsersStates { get; set; }
        public event EventHandler ZoomChanged;

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            // Reads the ids currently selected on the virtual channel component, so the saved
            // metadata reflects the live selection rather than cached copies.
            return new MetadataContractContent
            {
                VirtualDeviceId = VirtualChannelComponent.VirtualSourceDeviceId,
                VirtualChannelId = VirtualChannelComponent.VirtualSourceChannelId
            };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);
            VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            VirtualChannelComponent.SelectVirtualSourceChannel(content.VirtualChannelId);
        }

        protected override CustomDataContract GetCustomDataContract()
        {
            return new CustomDataContract
            {
                Zoom = Zoom == 0 ? 1 : Zoom,
                Layout = Layout
            };
        }

        protected override UserStateContractContent GetTypedUserStateContractContent()
        {
            return new UserStateContractContent { SignalsUsersStates = SignalsUsersStates };
        }

        protected override void InitializeFromCustomDataContract(CustomDataContract contract)
        {
            base.InitializeFromCustomDataContract(contract);
            // Assigns through the property instead of the field, so loading a zoom also raises
            // ZoomChanged.
            Zoom = contract.Zoom;
            Layout = contract.Layout;
        }

        protected override void InitializeFromTypedUserStateContractContent(UserStateContractContent contract)
        {
            base.InitializeFromTypedUserStateContractContent(contract);
            // Keeps the contract's array reference as is, so a null array in the contract leaves
            // the property null.
            SignalsUsersStates = contract.SignalsUsersStates;
        }

        private void OnZoomChanged()
        {
            RaiseZoomChanged();
        }

        private void RaiseZoomChanged()
        {
            ZoomChanged.Raise(this);
        }


        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public string VirtualChannelId { get; set; }
        }

        public class UserStateContractContent
        {
            public SignalUserStateContract[] SignalsUsersStates { get; set; }
        }

        public class CustomDataContract
        {
            public double Zoom { get; set; }
            public LayoutContract Layout { get; set; }
        }

        public class LayoutContract 
        {
            public LayoutSignalContract[] SignalsContract { get; set; }
        }

        /// <summary>
        /// Both per-signal contract types inherit Key, so layout entries and user-state entries
        /// carry the same identifying field.
        /// </summary>
        public class SignalContractBase 
        {
            public string Key { get; set; }
        }

        public class SignalUserStateContract : SignalContractBase 
        {
            public bool IsDetailsOpen { get; set; }
            public bool IsDetailsExpanded { get; set; }
        }

        public class LayoutSignalContract : SignalContractBase 
        {
            /// <summary>
            /// X and Y give the signal's position within the saved layout.
            /// </summary>
            public double X { get; set; }
            public double Y { get; set; }
        }

        [Export(typeof(IAnalyzerProjectItemFactory))]
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<SignalsVisualizerProjectItem>, IAnalyzerProjectItemFactory
        {
            /// <summary>
            /// The type id and version constants are passed to the base factory, tying this factory
            /// to this item type.
            /// </summary>
            public Factory() : base(SignalsVisualizerProjectItem.ProjectItemTypeId, SignalsVisualizerProjectItem.CurrentVersion)
            {
            }

            /// <summary>
            /// Builds a new list on each read, so callers can't change the set the factory reports.
            /// </summary>
            public IEnumerable<DeviceType> ValidForDevices
            {
                get
                {
                    return new List<DeviceType>
                    {
                        DeviceType.GestureDevice,
                    };
                }
            }

            public IEnumerable<ChannelDataType> ValidForChannels
            {
                get
                {
                    return new List<ChannelDataType>
                    {
                        ChannelDataType.BaseLine,
                        ChannelDataType.ServiceData,
                    };
                }
            }
        }
    }
}
