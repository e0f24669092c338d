/*
 * Exposes one output channel of a virtual device's digitizer as a project item, chosen by a
 * nullable index into the digitizer's outputs. It relays that channel's data, active-state and
 * format-change events as its own, and looks the channel up again on every access instead of
 * storing it. Channel subscriptions are torn down and rebuilt when the index changes, when the
 * device connects, disconnects or changes, and when the gadget above it starts changing, and they
 * are removed on dispose. The index is persisted through the metadata contract and reapplied on
 * load.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceChannelProjectItem : ProjectItemBase<VirtualZForceDeviceProjectItem,
                                                                    VirtualZForceChannelProjectItem.MetadataContractContent,
                                                                    VirtualZForceChannelProjectItem.UserStateContractContent>,
                                                   IVirtualChannel,
                                                   IRenamableModel
    {
        public const string CurrentVersion = "1.0";

        public const string ProjectItemTypeId = "virtual-channel-item";

        /// <summary>
        /// Null means no channel is selected, and every channel-based property then reports null or
        /// false.
        /// </summary>
        public int? ChannelIndex { get; private set; }

        public IVirtualDevice Device
        {
            get { return ParentItem; }
        }

        /// <summary>
        /// Null when no index is set, no digitizer exists, or the index is past the last output.
        /// </summary>
        public ChannelDataType? DataType
        {
            get
            {
                return GetZForceChannel()?.DataType;
            }
        }

        public event EventHandler<ChannelDataEventArgs<IChannelData>> Data;

        public bool IsActive
        {
            get
            {
                IZForceChannel channel = GetZForceChannel();
                if (channel == null)
                {
                    return false;
                }
                return channel.IsActive;
            }
        }

        public override bool IsPrivate
        {
            get { return true; }
        }

        public ChannelDataFormatDescriptor DataFormatDescriptor
        {
            get { return GetZForceChannel()?.DataFormatDescriptor; }
        }

        public event EventHandler DataFormatDescriptorChanged;


        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Unsubscribing must happen before the index changes, because UnsubscribeFromChannelData
        /// finds the channel through ChannelIndex. Doing it afterwards would detach from the new
        /// channel and leave handlers on the old one. Passing the current index does nothing.
        /// </summary>
        public void SelectChannel(int? channelIndex)
        {
            if (channelIndex == ChannelIndex)
            {
                return;
            }

            UnsubscribeFromChannelData();
            ChannelIndex = channelIndex;
            SubscribeToChannelData();
        }

        /// <summary>
        /// Removes the handlers OnReady attached to the device and gadget, plus those on the
        /// channel, so the disposed item stops receiving their events.
        /// </summary>
        protected override void DisposeManaged()
        {
            VirtualZForceDeviceProjectItem device = ParentItem;
            if (device != null)
            {
                device.ZForceDeviceConnected -= OnZForceDeviceConnected;
                device.ZForceDeviceDisconnected -= OnZForceDeviceDisconnected;
                device.ZForceDeviceChanged -= OnZForceDeviceChanged;
                UnsubscribeFromChannelData();
                var gadget = device.ParentItem;
                if (gadget != null)
                {
                    gadget.ZForceGadgetChanging -= OnZForceGadgetChanging;
                }
            }

            base.DisposeManaged();
        }


        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
                {
                    ChannelIndex = ChannelIndex
                };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            // Restores the saved index through SelectChannel, so a channel that already resolves
            // is subscribed at load time.
            SelectChannel(content.ChannelIndex);
        }


        protected override void OnReady()
        {
            base.OnReady();

            VirtualZForceDeviceProjectItem device = ParentItem;
            if (device != null)
            {
                device.ZForceDeviceConnected += OnZForceDeviceConnected;
                device.ZForceDeviceDisconnected += OnZForceDeviceDisconnected;
                device.ZForceDeviceChanged += OnZForceDeviceChanged;

                var gadget = device.ParentItem;
                if (gadget != null)
                {
                    gadget.ZForceGadgetChanging += OnZForceGadgetChanging;
                }
            }

            // Removing first keeps handlers from being attached twice when a subscription already
            // exists, for example one made by SelectChannel. Removing a handler that was never
            // attached has no effect on a C# event.
            UnsubscribeFromChannelData();
            SubscribeToChannelData();
        }




        private void OnZForceGadgetChanging(object sender, EventArgs e)
        {
            UnsubscribeFromChannelData();
        }

        /// <summary>
        /// Detaching and then reattaching moves the handlers to whichever channel the current index
        /// resolves to after the change.
        /// </summary>
        private void OnZForceDeviceChanged(object sender, EventArgs e)
        {
            UnsubscribeFromChannelData();
            SubscribeToChannelData();
        }

        private void OnZForceDeviceConnected(object sender, EventArgs e)
        {
            SubscribeToChannelData();
        }

        private void OnZForceDeviceDisconnected(object sender, EventArgs e)
        {
            UnsubscribeFromChannelData();
        }

        /// <summary>
        /// Does nothing when no channel resolves. IsActiveChanged is raised after attaching so that
        /// listeners re-read IsActive against the new channel.
        /// </summary>
        private void SubscribeToChannelData()
        {
            IZForceChannel channel = GetZForceChannel();
            if (channel == null)
            {
                return;
            }

            channel.IsActiveChanged += OnChannelIsActiveChanged;
            channel.Data += OnChannelData;
            channel.DataFormatDescriptorChanged += OnChannelFormatDescriptorChanged;

            OnIsActiveChanged();
        }

        /// <summary>
        /// IsActiveChanged is raised first, even when no channel resolves. The channel is looked up
        /// again through the current index and digitizer, so only handlers on the channel those
        /// resolve to now are removed.
        /// </summary>
        private void UnsubscribeFromChannelData()
        {
            OnIsActiveChanged();

            IZForceChannel channel = GetZForceChannel();
            if (channel == null)
            {
                return;
            }

            channel.IsActiveChanged -= OnChannelIsActiveChanged;
            channel.Data -= OnChannelData;
            channel.DataFormatDescriptorChanged -= OnChannelFormatDescriptorChanged;
        }

        public event EventHandler IsActiveChanged;


        private void OnChannelIsActiveChanged(object sender, EventArgs e)
        {
            OnIsActiveChanged();
        }

        /// <summary>
        /// Virtual so that derived items can add work before or instead of raising the event.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            RaiseIsActiveChanged();
        }

        private void OnChannelData(object sender, ChannelDataEventArgs<IChannelData> e)
        {
            RaiseData(e.Data);
        }

        private void OnChannelFormatDescriptorChanged(object sender, EventArgs e)
        {
            RaiseChannelFormatDescriptorChanged();
        }


        /// <summary>
        /// Skip(index).FirstOrDefault returns null when the index is at or past the output count:
        /// with three outputs, index 2 gives the third and index 3 gives null. Null is also
        /// returned when no index is set or the parent has no digitizer.
        /// </summary>
        public IZForceChannel GetZForceChannel()
        {
            if (!ChannelIndex.HasValue)
            {
                return null;
            }

            IZForceDigitizer digitizer = ParentItem.GetZForceDigitizer();
            if (digitizer == null)
            {
                return null;
            }

            return digitizer.Outputs.Skip(ChannelIndex.Value).FirstOrDefault();
        }


        private void RaiseIsActiveChanged()
        {
            IsActiveChanged.Raise(this);
        }

        private void RaiseData(IChannelData data)
        {
            Data.Raise(this, new ChannelDataEventArgs<IChannelData>(data));
        }

        private void RaiseChannelFormatDescriptorChanged()
        {
            DataFormatDescriptorChanged.Raise(this);
        }


        public class MetadataContractContent
        {
            public int? ChannelIndex { get; set; }
        }

        public class UserStateContractContent
        {
        }

        /// <summary>
        /// Registered with MEF as an IProjectItemFactory, and creates these items for the
        /// "virtual-channel-item" type id at version "1.0".
        /// </summary>
        [Export(typeof (IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<VirtualZForceChannelProjectItem>
        {
            public Factory() : base(VirtualZForceChannelProjectItem.ProjectItemTypeId, VirtualZForceChannelProjectItem.CurrentVersion)
            {
            }
        }
    }
}
