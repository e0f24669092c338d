using System;
using Aldatro.Common.Model.Channels;


namespace Aldatro.Common.Model
{

    /// <summary>
    /// Represents any channel type.
    /// This is internal implementation - for cross compatibility.
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    public abstract class Channel<TData> : NodeBase, IChannel<TData>, IChannelInternalOperations where TData : class, IChannelData
    {
        /// <summary>
        /// Starts false; it changes only through IChannelInternalOperations.SetIsActive, because
        /// the setter is private.
        /// </summary>
        private bool isActive;
        private ChannelDataFormatDescriptor dataFormatDescriptor;

        /// <summary>Occurs when [data format descriptor changed].</summary>
        public event EventHandler DataFormatDescriptorChanged;

        /// <summary>Occurs when [data].</summary>
        public event EventHandler<ChannelDataEventArgs<TData>> Data;

        /// <summary>Occurs when [is active changed].</summary>
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Backs the explicit IChannel.Data event, so subscribers holding only the non-generic
        /// IChannel receive the same payloads as Data.
        /// </summary>
        private event EventHandler<ChannelDataEventArgs<IChannelData>> untypedDataEvent;

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public abstract ChannelDataType DataType { get; }

        /// <summary>Initializes a new instance of the <see cref="Channel{TData}" /> class.</summary>
        /// <param name="device">The device owning this channel.</param>
        /// <param name="localChannelId">The local channel identifier for this channel which is always 0 for Digitizer types.</param>
        /// <param name="name">The user-friendly name of this channel for display.</param>
        /// <param name="dataFormatDescriptor">The data format descriptor instance.</param>
        protected Channel(IDevice device, string localChannelId, string name, ChannelDataFormatDescriptor dataFormatDescriptor)
            : base(device, name)
        {
            LocalChannelId = localChannelId;
            // Assigned through the property, so OnDataFormatDescriptorChanged may run from this
            // base constructor; overrides must not depend on state set later by a derived
            // constructor.
            DataFormatDescriptor = dataFormatDescriptor;
        }

        /// <summary>Gets the device owning this channel.</summary>
        /// <value>The device owning this channel.</value>
        public IDevice Device { get { return (IDevice)Parent; } }

        /// <summary>Gets the local channel identifier for this channel, required in subscription routing.</summary>
        /// <value>The local channel identifier for this channel.</value>
        public string LocalChannelId { get; private set; }

        /// <summary>Gets an indication of whether subscription for this channel exists or not.</summary>
        /// <value>Yes for active and existing channel, no for disabled or not existing channel.</value>
        public bool IsActive { get { return isActive; } private set { SetPropertyBackingField(ref isActive, value, OnIsActiveChanged); } }

        /// <summary>Gets or sets the data format descriptor which is crucial for deserialization operations.</summary>
        /// <value>The data format descriptor.</value>
        public ChannelDataFormatDescriptor DataFormatDescriptor { get { return dataFormatDescriptor; } set { SetPropertyBackingField(ref dataFormatDescriptor, value, OnDataFormatDescriptorChanged); } }

        /// <summary>Occurs when [data].</summary>
        event EventHandler<ChannelDataEventArgs<IChannelData>> IChannel.Data { add { untypedDataEvent += value; } remove { untypedDataEvent -= value; } }

        /// <summary>Called when IsActive changed.</summary>
        private void OnIsActiveChanged()
        {
            RaiseIsActiveChanged();
        }

        /// <summary>Called when Data is received.</summary>
        /// <param name="data">The data object.</param>
        protected virtual void OnData(TData data)
        {
            // Overrides that skip the base call suppress both the typed and the untyped data
            // events.
            RaiseData(data);
        }

        /// <summary>
        /// Called when [data format descriptor changed].
        /// </summary>
        protected virtual void OnDataFormatDescriptorChanged()
        {
            RaiseDataFormatDescriptorChanged();
        }

        /// <summary>Raises the <see cref="E:IsActiveChanged" /> event.</summary>
        private void RaiseIsActiveChanged()
        {
            IsActiveChanged.Raise(this);
        }

        /// <summary>Raises the <see cref="E:Data" /> event.</summary>
        /// <param name="data">The data.</param>
        private void RaiseData(TData data)
        {
            // Typed subscribers are notified first, then untyped ones. Each event gets its own
            // args instance wrapping the same data object.
            Data.Raise(this, new ChannelDataEventArgs<TData>(data));
            untypedDataEvent.Raise(this, new ChannelDataEventArgs<IChannelData>(data));
        }

        /// <summary>
        /// Raises the <see cref="E:DataFormatDescriptorChanged" /> event.
        /// </summary>
        private void RaiseDataFormatDescriptorChanged()
        {
            DataFormatDescriptorChanged.Raise(this);
        }

        /// <summary>Sets IsActive ignoring event or observer notification.</summary>
        /// <param name="isActive">Yes if active.</param>
        void IChannelInternalOperations.SetIsActive(bool isActive)
        {
            // This explicit member is the only way outside code can change IsActive. It goes
            // through the property setter like any other assignment.
            IsActive = isActive;
        }
    }
}
