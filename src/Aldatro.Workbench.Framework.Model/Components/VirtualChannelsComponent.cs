/*
 * Keeps several channel subscriptions on one selected virtual device, with one VirtualChannel
 * entry per channel id. Each entry is created with the device id that is current at that moment.
 * SubscribeToVirtualChannel creates and wires up an entry, and UnsubscribeFromVirtualChannel tears
 * one down. The changing, changed and active-state events of each entry are re-raised from this
 * component, passing the entry's event args through unchanged. Selecting another device, or the
 * device raising Removing, releases every entry before the switch, and data callbacks are set on
 * entries only after they have been subscribed.
 */
namespace Aldatro.Workbench.Framework.Model.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.Composition;

    using Aldatro.Common.Model;

    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

    /// <summary>
    /// Contains logic for subscribing to some virtual source channels.
    /// Channels are owned by devices.
    /// </summary>
    [Export(typeof(VirtualChannelsComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualChannelsComponent
    {
        #region Fields

        /// <summary>
        /// Injected by MEF; used for device lookups and handed to each new entry.
        /// </summary>
        [Import]
        private IVirtualGadgetServices virtualGadgetServices;

        /// <summary>
        /// Channel ids in this list are kept unique: SubscribeToVirtualChannel refuses an id that
        /// is already present, and lookups take the first match.
        /// </summary>
        private List<VirtualChannel> subscribedVirtualChannels = new List<VirtualChannel>();

        #endregion
        #region Properties

        public string VirtualSourceDeviceId { get; protected set; }

        /// <summary>
        /// Returns the live list, not a copy, so what callers see changes as channels are
        /// subscribed or released.
        /// </summary>
        public IEnumerable<VirtualChannel> SubscribedVirtualChannels
        {
            get { return this.subscribedVirtualChannels; }
        }

        #endregion
        #region Events

        public event EventHandler VirtualSourceDeviceChanging;

        public event EventHandler VirtualSourceDeviceChanged;

        public event EventHandler<VirtualSourceChannelEventArgs> VirtualSourceChannelChanging;

        public event EventHandler<VirtualSourceChannelEventArgs> VirtualSourceChannelChanged;

        public event EventHandler<VirtualSourceChannelEventArgs> IsVirtualSourceChannelActiveChanged;

        #endregion

        public IVirtualDevice GetVirtualSourceDevice()
        {
            return this.virtualGadgetServices.FindVirtualDeviceById(this.VirtualSourceDeviceId);
        }

        public IEnumerable<IVirtualChannel> GetVirtualSourceChannels()
        {
            // Evaluated lazily: nothing is looked up until the result is enumerated, and then only
            // for the entries present at that time.
            return subscribedVirtualChannels.Select((c) => c.GetVirtualSourceChannel());
        }

        public IVirtualChannel GetVirtualSourceChannel(string virtualSourceChannelId)
        {
            // Returns null when no entry has this id.
            return subscribedVirtualChannels.Where((c) => c.VirtualSourceChannelId.Equals(virtualSourceChannelId)).FirstOrDefault()?.GetVirtualSourceChannel();
        }

        public void SelectVirtualSourceDevice(string virtualDeviceId)
        {
            // Reselecting the same id returns at once, so existing entries survive and no events
            // fire.
            if (virtualDeviceId == VirtualSourceDeviceId) 
                return;

            this.RaiseVirtualDeviceChanging();

            //free subscribed to old sourceDevice's resources
            foreach (string virtualSourceChannelId in this.subscribedVirtualChannels.Select((c) => c.VirtualSourceChannelId).ToArray())
            {
                // The loop runs over a ToArray snapshot because this call removes entries from the
                // list, and a foreach directly over a List that is modified during iteration
                // throws.
                this.UnsubscribeFromVirtualChannel(virtualSourceChannelId);
            }
            // Drops any entry the loop left behind, such as one whose id is null, which
            // UnsubscribeFromVirtualChannel skips.
            subscribedVirtualChannels.Clear();

            // Detaches from the old device while the old id can still find it.
            this.UnsubscribeFromVirtualDevice();

            this.VirtualSourceDeviceId = virtualDeviceId;

            this.RaiseVirtualDeviceChanged();

            // The entry list stays empty for the new device until SubscribeToVirtualChannel is
            // called again.
            this.SubscribeToVirtualDevice();
        }

        public void SubscribeToVirtualChannel(string virtualChannelId)
        {
            // Ignored when no device is selected, the id is null, or an entry for this id already
            // exists; this check is what keeps ids unique.
            if (
                this.VirtualSourceDeviceId == null || 
                virtualChannelId == null ||
                this.subscribedVirtualChannels.Any( (c) => c.VirtualSourceChannelId.Equals(virtualChannelId))
                )
                return;
            
            // The entry keeps the device id current at creation; entries are never moved to
            // another device but are released when the device changes.
            var virtualChannel = new VirtualChannel(this.VirtualSourceDeviceId, virtualGadgetServices);

            this.subscribedVirtualChannels.Add(virtualChannel);

            // Handlers are attached before SelectVirtualSourceChannel so any events that selection
            // raises reach this component's listeners.
            virtualChannel.IsVirtualSourceChannelActiveChanged += this.OnIsVirtualSourceChannelActiveChanged;
            virtualChannel.VirtualSourceChannelChanged         += this.OnVirtualSourceChannelChanged;
            virtualChannel.VirtualSourceChannelChanging        += this.OnVirtualSourceChannelChanging;

            virtualChannel.SelectVirtualSourceChannel(virtualChannelId);
        }

        public void UnsubscribeFromVirtualChannel(string virtualChannelId)
        {
            if(virtualChannelId == null)
                return;

            // Takes the first entry with this id; if none is found there is nothing to release.
            var virtualChannel = subscribedVirtualChannels.Where((c) => c.VirtualSourceChannelId.Equals(virtualChannelId)).FirstOrDefault();
            if(virtualChannel == null)
                return;

            // Detaches the entry from its source channel first, then removes the forwarding
            // handlers so the entry no longer reaches this component.
            virtualChannel.UnsubscribeFromVirtualChannel();

            virtualChannel.IsVirtualSourceChannelActiveChanged -= this.OnIsVirtualSourceChannelActiveChanged;
            virtualChannel.VirtualSourceChannelChanged         -= this.OnVirtualSourceChannelChanged;
            virtualChannel.VirtualSourceChannelChanging        -= this.OnVirtualSourceChannelChanging;

            subscribedVirtualChannels.Remove(virtualChannel);
        }

        /// <summary>
        /// Affects only the entries present now; a channel subscribed later has no callbacks until
        /// one of these methods is called for it.
        /// </summary>
        public void SetCallbacksForAllVirtualChannels(
            Action<IChannelData> onData,
            Action<VirtualChannel> onDataFormatDescriptionChanged)
        {
            foreach (var virtualChannel in this.subscribedVirtualChannels)
            {
                virtualChannel.SetCallbacks(onData, onDataFormatDescriptionChanged);
            }
        }
        /// <summary>
        /// Does nothing when no entry has this id, for example when called before
        /// SubscribeToVirtualChannel for that channel.
        /// </summary>
        public void SetCallbacksForVirtualChannel(
            string virtualChannelId,
            Action<IChannelData> onData,
            Action<VirtualChannel> onDataFormatDescriptionChanged)
        {
            var virtualChannel = subscribedVirtualChannels.Where((c) => c.VirtualSourceChannelId.Equals(virtualChannelId)).FirstOrDefault();
            if (virtualChannel == null)
                return;

            virtualChannel.SetCallbacks(onData, onDataFormatDescriptionChanged);
        }

        private void OnSourceVirtualDeviceRemoving(object sender, EventArgs e)
        {
            // Clearing the device releases every channel entry and detaches from the device being
            // removed.
            this.SelectVirtualSourceDevice(virtualDeviceId: null);
        }

        private void OnVirtualSourceChannelChanging(object sender, VirtualSourceChannelEventArgs e)
        {
            this.RaiseVirtualChannelChanging(e);
        }

        private void OnVirtualSourceChannelChanged(object sender, VirtualSourceChannelEventArgs e)
        {
            this.RaiseVirtualChannelChanged(e);
        }

        private void OnIsVirtualSourceChannelActiveChanged(object sender, VirtualSourceChannelEventArgs e)
        {
            this.RaiseIsVirtualSourceChannelActiveChanged(e);
        }

        private void SubscribeToVirtualDevice()
        {
            var sourceDevice = this.GetVirtualSourceDevice();

            if (sourceDevice == null)
                return;

            sourceDevice.Removing += this.OnSourceVirtualDeviceRemoving;
        }

        private void UnsubscribeFromVirtualDevice()
        {
            var sourceDevice = this.GetVirtualSourceDevice();

            if (sourceDevice == null)
                return;

            sourceDevice.Removing -= this.OnSourceVirtualDeviceRemoving;
        }

        
        private void RaiseVirtualDeviceChanging()
        {
            this.VirtualSourceDeviceChanging.Raise(this);
        }

        private void RaiseVirtualDeviceChanged()
        {
            this.VirtualSourceDeviceChanged.Raise(this);
        }

        /// <summary>
        /// Passes the entry's args through unchanged, with this component handed to Raise instead
        /// of the entry.
        /// </summary>
        private void RaiseVirtualChannelChanging(VirtualSourceChannelEventArgs args)
        {
            this.VirtualSourceChannelChanging.Raise(this, args);
        }

        private void RaiseVirtualChannelChanged(VirtualSourceChannelEventArgs args)
        {
            this.VirtualSourceChannelChanged.Raise(this, args);
        }

        private void RaiseIsVirtualSourceChannelActiveChanged(VirtualSourceChannelEventArgs args)
        {
            this.IsVirtualSourceChannelActiveChanged.Raise(this, args);
        }
        

    }
}
