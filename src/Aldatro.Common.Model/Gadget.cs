using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Represents any gadget type owning a set of devices.
    /// </summary>
    /// <typeparam name="TDevice">The type of the device.</typeparam>
    public abstract class Gadget<TDevice> : NodeBase, IGadget<TDevice>, IGadget where TDevice : class, IDevice
    {
        /// <summary>
        /// Exposed only as IEnumerable; changes go through AddDevice and RemoveDevice.
        /// </summary>
        private readonly ObservableCollection<TDevice> devices = new ObservableCollection<TDevice>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Gadget{TDevice}"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Gadget(string name) : base(null, name) { }

        /// <summary>Gets the devices.</summary>
        public IEnumerable<TDevice> Devices { get { return devices; } }

        /// <summary>
        /// IEnumerable covariance lets the typed sequence serve as IDevice without copying.
        /// </summary>
        IEnumerable<IDevice> IGadget.Devices { get { return Devices; } }

        /// <summary>Adds a device.</summary>
        /// <param name="device">The device.</param>
        public void AddDevice(TDevice device)
        {
            devices.Add(device);
        }

        /// <summary>Removes a device.</summary>
        /// <param name="device">The device.</param>
        public void RemoveDevice(TDevice device)
        {
            // Removes the first match only; it does nothing if the device is absent.
            devices.Remove(device);
        }

        /// <summary>Propagates the enabled state to all devices.</summary>
        protected override void OnIsEnabledChanged()
        {
            // Base first, so the gadget's own event fires before any device changes.
            base.OnIsEnabledChanged();

            foreach (var device in devices)
            {
                // Each device then pushes the state down to its channels, so one change reaches
                // the whole tree.
                device.IsEnabled = IsEnabled;
            }
        }
    }
}
