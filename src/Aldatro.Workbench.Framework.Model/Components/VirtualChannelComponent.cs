/*
 * Keeps one selected virtual device and one of its output channels, both held only as ids and
 * looked up through the imported services on every access. The select methods detach handlers from
 * the old source, store the new id, attach handlers to the new source, and raise Changing/Changed
 * events around the switch. Channel data and format changes are passed on to the two callbacks
 * given to SetCallbacks. Removal of the device or channel clears that selection through the same
 * select methods. Handlers are found by looking up the stored ids again, so an id may only change
 * after the old source is unsubscribed.
 */
namespace Aldatro.Workbench.Framework.Model.Components
{
    using System;
    using System.ComponentModel.Composition;
    using System.Runtime.CompilerServices;

    using Aldatro.Common.Model;


    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

    /// <summary>
    /// Contains logic for subscribing to a virtual source channel.
    /// Channel is owned by a device.
    /// </summary>
    [Export(typeof(VirtualChannelComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualChannelComponent
    {
        #region Fields

        /// <summary>
        /// MEF fills this on composition; until then it is null and every lookup through
        /// GetVirtualSourceDevice throws a NullReferenceException.
        /// </summary>
        [Import]
        private IVirtualGadgetServices virtualGadgetServices;

        /// <summary>
        /// Both stay null until SetCallbacks runs, and the handlers check for null, so events
        /// arriving earlier are dropped.
        /// </summary>
        private Action<IChannelData> onData;
        private Action onDataFormatDescriptionChanged;

        #endregion
        #region Properties

        public string VirtualSourceDeviceId { get; protected set; }

        public string VirtualSourceChannelId { get; protected set; }

        /// <summary>
        /// True only when a channel id is set, the device and its output both resolve, and that
        /// output reports IsActive; any missing link gives false.
        /// </summary>
        public bool IsVirtualSourceChannelActive
        {
            get
            {
                return this.GetVirtualSourceChannel()?.IsActive == true;
            }
        }

        #endregion
        #region Events

        public event EventHandler VirtualSourceDeviceChanging;

        public event EventHandler VirtualSourceDeviceChanged;

        public event EventHandler VirtualSourceChannelChanging;

        public event EventHandler VirtualSourceChannelChanged;

        public event EventHandler IsVirtualSourceChannelActiveChanged;

        #endregion

        /// <summary>
        /// Replaces both callbacks at once; passing null stops forwarding from the next event on.
        /// </summary>
        public void SetCallbacks(Action<IChannelData> onData, Action onDataFormatDescriptionChanged)
        {
            this.onData = onData;
            this.onDataFormatDescriptionChanged = onDataFormatDescriptionChanged;
        }

        /// <summary>
        /// Nothing is cached, so the result follows the service's current state.
        /// </summary>
        public IVirtualDevice GetVirtualSourceDevice()
        {
            return this.virtualGadgetServices.FindVirtualDeviceById(this.VirtualSourceDeviceId);
        }

        /// <summary>
        /// The channel id is checked first so no device lookup happens when no channel is selected.
        /// </summary>
        public IVirtualChannel GetVirtualSourceChannel()
        {
            if (this.VirtualSourceChannelId == null)
                return null;

            var sourceDevice = this.GetVirtualSourceDevice();
            if (sourceDevice == null)
                return null;

            return sourceDevice.GetOutput(this.VirtualSourceChannelId);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SelectVirtualSourceDevice(string virtualDeviceId)
        {
            // Selecting the current id, null included, raises no events.
            if (virtualDeviceId == VirtualSourceDeviceId) return;

            // Taken before the switch so the check at the end can spot a change. For example, with
            // an active channel selected, switching devices clears the channel id, the property
            // becomes false, and the event fires.
            var isVirtualSourceActive = this.IsVirtualSourceChannelActive;

            this.RaiseVirtualDeviceChanging();

            // Must run while both old ids are still set, or the old channel could not be found and
            // its handlers would stay attached.
            this.UnsubscribeFromVirtualChannel();

            // The channel belongs to the old device, so it is cleared. Only the device is
            // subscribed afterwards, until a channel is selected again.
            this.VirtualSourceChannelId = null;
            
            this.UnsubscribeFromVirtualDevice();

            this.VirtualSourceDeviceId = virtualDeviceId;

            this.RaiseVirtualDeviceChanged();

            this.SubscribeToVirtualDevice();

            if (isVirtualSourceActive != this.IsVirtualSourceChannelActive)
                this.RaiseIsVirtualSourceChannelActiveChanged();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SelectVirtualSourceChannel(string virtualChannelId)
        {
            if (virtualChannelId == VirtualSourceChannelId) return;

            var isVirtualSourceActive = this.IsVirtualSourceChannelActive;

            this.RaiseVirtualChannelChanging();

            // Runs before the id changes because the handlers are found through the stored id.
            this.UnsubscribeFromVirtualChannel();

            this.VirtualSourceChannelId = virtualChannelId;

            this.RaiseVirtualChannelChanged();

            // Does nothing when the new id is null or is not an output of the current device.
            this.SubscribeToVirtualChannel();

            if (isVirtualSourceActive != this.IsVirtualSourceChannelActive)
                this.RaiseIsVirtualSourceChannelActiveChanged();
        }

        // one at a time with the selections: a selection on another thread between the drop and the subscription here
        // would subscribe the channel a second time
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SubsribeToSources()
        {
            // once: a source selected since (SelectVirtualSource*) is subscribed already
            this.UnsubscribeFromVirtualDevice();
            this.UnsubscribeFromVirtualChannel();
            // If an id no longer resolves, the matching subscribe step does nothing.
            this.SubscribeToVirtualDevice();
            this.SubscribeToVirtualChannel();
        }

        /// <summary>
        /// The event carries no value; listeners read IsVirtualSourceChannelActive to get the new
        /// state.
        /// </summary>
        private void OnVirtualChannelIsActiveChanged(object sender, EventArgs e)
        {
            this.RaiseIsVirtualSourceChannelActiveChanged();
        }

        private void OnSourceVirtualDeviceRemoving(object sender, EventArgs e)
        {
            // Goes through the synchronized select method, which takes the lock on this, so the
            // channel is dropped too and the usual events are raised.
            this.SelectVirtualSourceDevice(virtualDeviceId: null);
        }

        private void OnSourceVirtualChannelRemoving(object sender, EventArgs e)
        {
            this.SelectVirtualSourceChannel(virtualChannelId: null);
        }

        private void OnSourceVirtualChannelData(object sender, ChannelDataEventArgs<IChannelData> e)
        {
            // e.Data is passed on as it arrives.
            this.onData?.Invoke(e.Data);
        }

        private void OnSourceVirtualChannelDataFormatDescriptorChanged(object sender, EventArgs e)
        {
            if(this.onDataFormatDescriptionChanged != null)
                this.onDataFormatDescriptionChanged();
        }

        private void SubscribeToVirtualDevice()
        {
            var sourceDevice = this.GetVirtualSourceDevice();

            if (sourceDevice == null)
                return;

            sourceDevice.Removing += this.OnSourceVirtualDeviceRemoving;
        }

        /// <summary>
        /// When the stored id no longer resolves, no handler is detached.
        /// </summary>
        private void UnsubscribeFromVirtualDevice()
        {
            var sourceDevice = this.GetVirtualSourceDevice();

            if (sourceDevice == null)
                return;

            sourceDevice.Removing -= this.OnSourceVirtualDeviceRemoving;
        }

        /// <summary>
        /// These four handlers must match the four removed in UnsubscribeFromVirtualChannel, or a
        /// handler would stay attached after a switch.
        /// </summary>
        private void SubscribeToVirtualChannel()
        {
            var sourceChannel = this.GetVirtualSourceChannel();

            if (sourceChannel == null)
                return;

            sourceChannel.IsActiveChanged                 += this.OnVirtualChannelIsActiveChanged;
            sourceChannel.Removing                        += this.OnSourceVirtualChannelRemoving;
            sourceChannel.Data                            += this.OnSourceVirtualChannelData;
            sourceChannel.DataFormatDescriptorChanged     += this.OnSourceVirtualChannelDataFormatDescriptorChanged;

        }  

        private void UnsubscribeFromVirtualChannel()
        {
            var sourceChannel = this.GetVirtualSourceChannel();

            if (sourceChannel == null)
                return;

            sourceChannel.IsActiveChanged                 -= this.OnVirtualChannelIsActiveChanged;
            sourceChannel.Removing                        -= this.OnSourceVirtualChannelRemoving;
            sourceChannel.Data                            -= this.OnSourceVirtualChannelData;
            sourceChannel.DataFormatDescriptorChanged     -= this.OnSourceVirtualChannelDataFormatDescriptorChanged;
        }

        
        private void RaiseVirtualDeviceChanging()
        {
            this.VirtualSourceDeviceChanging.Raise(this);
        }

        private void RaiseVirtualDeviceChanged()
        {
            this.VirtualSourceDeviceChanged.Raise(this);
        }

        private void RaiseVirtualChannelChanging()
        {
            this.VirtualSourceChannelChanging.Raise(this);
        }

        private void RaiseVirtualChannelChanged()
        {
            this.VirtualSourceChannelChanged.Raise(this);
        }

        private void RaiseIsVirtualSourceChannelActiveChanged()
        {
            this.IsVirtualSourceChannelActiveChanged.Raise(this);
        }
        

    }
}
