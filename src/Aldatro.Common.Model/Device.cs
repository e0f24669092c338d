using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Represents any device type owning a set of channels.
    /// </summary>
    /// <typeparam name="TChannel">The type of the channel.</typeparam>
    public abstract class Device<TChannel> : NodeBase, IDevice<TChannel>, IDevice where TChannel : class, IChannel
    {
        /// <summary>
        /// Exposed only as IEnumerable; changes go through AddOutput and RemoveOutput.
        /// </summary>
        private readonly ObservableCollection<TChannel> outputs = new ObservableCollection<TChannel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Device{TChannel}"/> class.
        /// </summary>
        /// <param name="gadget">The gadget owning this device.</param>
        /// <param name="name">The name.</param>
        protected Device(IGadget gadget, string name) : base(gadget, name) { }

        /// <summary>Gets the gadget owning this device.</summary>
        public IGadget Gadget { get { return (IGadget)Parent; } }

        /// <summary>Gets the output channels.</summary>
        public IEnumerable<TChannel> Outputs { get { return outputs; } }

        /// <summary>
        /// IEnumerable covariance lets the typed sequence serve as IChannel without copying.
        /// </summary>
        IEnumerable<IChannel> IDevice.Outputs { get { return Outputs; } }

        /// <summary>Adds an output channel.</summary>
        /// <param name="channel">The channel.</param>
        protected void AddOutput(TChannel channel)
        {
            // Duplicates are not rejected.
            outputs.Add(channel);
        }

        /// <summary>Removes an output channel.</summary>
        /// <param name="channel">The channel.</param>
        protected void RemoveOutput(TChannel channel)
        {
            // Removes the first match only; it does nothing if the channel is absent.
            outputs.Remove(channel);
        }

        /// <summary>Propagates the enabled state to all output channels.</summary>
        protected override void OnIsEnabledChanged()
        {
            // Base first, so this device's IsEnabledChanged fires before any channel changes.
            base.OnIsEnabledChanged();

            foreach (var output in Outputs)
            {
                // Every channel takes the device's state. Enabling the device re-enables channels
                // that were disabled one by one.
                output.IsEnabled = IsEnabled;
            }
        }
    }
}
