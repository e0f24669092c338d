/*
 * Follows one selected output channel of a fixed device. The channel is looked up by id through
 * IVirtualGadgetServices on each use and is never held. Selecting a channel raises Changing,
 * detaches from the old channel, stores the new id, raises Changed and attaches to the new
 * channel; IsVirtualSourceChannelActiveChanged follows when the active state differs. Data and
 * format changes from the source are forwarded to the callbacks given to SetCallbacks. When the
 * source channel is being removed, the selection becomes null. VirtualSourceChannelEventArgs
 * carries the channel id for all three events.
 */
namespace Aldatro.Workbench.Framework.Model.Components
{
    using System;

    using Aldatro.Common.Model;

    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

    public class VirtualSourceChannelEventArgs : EventArgs
    {
        public VirtualSourceChannelEventArgs(string virtualSourceChannelId)
        {
            this.VirtualSourceChannelId = virtualSourceChannelId;
        }

        public string VirtualSourceChannelId { get; private set; }
    }

    /// <summary>
    /// Contains logic for subscribing to one virtual source channel of a given device; one of the channels of a <see cref="VirtualChannelsComponent"/>.
    /// </summary>
    public class VirtualChannel
    {
        #region Fields

        private readonly string virtualSourceDeviceId;
        private readonly IVirtualGadgetServices virtualGadgetServices;

        /// <summary>
        /// Null until SetCallbacks is called; until then incoming data and format changes are
        /// dropped.
        /// </summary>
        private Action<IChannelData> onData;
        private Action<VirtualChannel> onDataFormatDescriptionChanged;

        #endregion
        #region Constructors

        public VirtualChannel(string virtualSourceDeviceId, IVirtualGadgetServices virtualGadgetServices)
        {
            this.virtualSourceDeviceId = virtualSourceDeviceId;
            this.virtualGadgetServices = virtualGadgetServices;
        }

        #endregion
        #region Properties

        public string VirtualSourceChannelId { get; private set; }

        #endregion
        #region Events

        public event EventHandler<VirtualSourceChannelEventArgs> VirtualSourceChannelChanging;

        public event EventHandler<VirtualSourceChannelEventArgs> VirtualSourceChannelChanged;

        public event EventHandler<VirtualSourceChannelEventArgs> IsVirtualSourceChannelActiveChanged;

        #endregion

        /// <summary>
        /// Replaces both callbacks. The change applies from the next forwarded event.
        /// </summary>
        public void SetCallbacks(Action<IChannelData> onData, Action<VirtualChannel> onDataFormatDescriptionChanged)
        {
            this.onData = onData;
            this.onDataFormatDescriptionChanged = onDataFormatDescriptionChanged;
        }

        /// <summary>
        /// Returns null when no channel is selected or the device can no longer be found.
        /// </summary>
        public IVirtualChannel GetVirtualSourceChannel()
        {
            if (this.VirtualSourceChannelId == null)
                return null;

            return this.virtualGadgetServices.FindVirtualDeviceById(this.virtualSourceDeviceId)?.GetOutput(this.VirtualSourceChannelId);
        }

        public void SelectVirtualSourceChannel(string virtualChannelId)
        {
            // Selecting the current id again, including null over null, raises nothing.
            if (virtualChannelId == this.VirtualSourceChannelId)
                return;

            // Active state is taken before switching. A channel that cannot be found counts as
            // inactive.
            var wasActive = this.GetVirtualSourceChannel()?.IsActive == true;

            this.VirtualSourceChannelChanging.Raise(this, new VirtualSourceChannelEventArgs(this.VirtualSourceChannelId));

            // Must run before the id changes, because the lookup uses the current id; afterwards
            // the old channel could no longer be found to detach.
            this.UnsubscribeFromVirtualChannel();

            this.VirtualSourceChannelId = virtualChannelId;

            this.VirtualSourceChannelChanged.Raise(this, new VirtualSourceChannelEventArgs(virtualChannelId));

            this.SubscribeToVirtualChannel();

            // Example: moving from an inactive channel to an active one raises the event once;
            // moving between two inactive channels raises nothing.
            if (wasActive != (this.GetVirtualSourceChannel()?.IsActive == true))
                this.RaiseIsVirtualSourceChannelActiveChanged();
        }

        public void UnsubscribeFromVirtualChannel()
        {
            var sourceChannel = this.GetVirtualSourceChannel();

            if (sourceChannel == null)
                return;

            sourceChannel.IsActiveChanged -= this.OnVirtualChannelIsActiveChanged;
            sourceChannel.Removing -= this.OnSourceVirtualChannelRemoving;
            sourceChannel.Data -= this.OnSourceVirtualChannelData;
            sourceChannel.DataFormatDescriptorChanged -= this.OnSourceVirtualChannelDataFormatDescriptorChanged;
        }

        private void SubscribeToVirtualChannel()
        {
            var sourceChannel = this.GetVirtualSourceChannel();

            if (sourceChannel == null)
                return;

            sourceChannel.IsActiveChanged += this.OnVirtualChannelIsActiveChanged;
            sourceChannel.Removing += this.OnSourceVirtualChannelRemoving;
            sourceChannel.Data += this.OnSourceVirtualChannelData;
            sourceChannel.DataFormatDescriptorChanged += this.OnSourceVirtualChannelDataFormatDescriptorChanged;
        }

        private void OnVirtualChannelIsActiveChanged(object sender, EventArgs e)
        {
            this.RaiseIsVirtualSourceChannelActiveChanged();
        }

        private void OnSourceVirtualChannelRemoving(object sender, EventArgs e)
        {
            // The channel is still findable at this point, so selecting null detaches from it and
            // raises Changing and Changed with a null id.
            this.SelectVirtualSourceChannel(virtualChannelId: null);
        }

        private void OnSourceVirtualChannelData(object sender, ChannelDataEventArgs<IChannelData> e)
        {
            this.onData?.Invoke(e.Data);
        }

        private void OnSourceVirtualChannelDataFormatDescriptorChanged(object sender, EventArgs e)
        {
            this.onDataFormatDescriptionChanged?.Invoke(this);
        }

        private void RaiseIsVirtualSourceChannelActiveChanged()
        {
            this.IsVirtualSourceChannelActiveChanged.Raise(this, new VirtualSourceChannelEventArgs(this.VirtualSourceChannelId));
        }
    }
}
