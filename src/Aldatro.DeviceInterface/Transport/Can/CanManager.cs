/*
 * Keeps the CAN gadgets that were registered by hand and opens CAN channels to them; enumeration
 * returns only what was registered. Every access locks the list, and EnumerateGadgets returns a
 * copy so a caller can iterate while others register.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Gadget.Can;

namespace Aldatro.DeviceInterface.Transport.Can
{
    /// <summary>
    /// The gadgets registered on CAN adapters (<see cref="CanAdapter.RegisterGadget"/>); a CAN bus is not searched.
    /// </summary>
    internal class CanManager : ITransportManager
    {
        private readonly List<GadgetDescriptor> gadgets = new List<GadgetDescriptor>();

        public CanManager()
        {
            this.CanConfiguration = new CanConfiguration(this);
        }

        public CanConfiguration CanConfiguration { get; }

        public void RegisterGadget(GadgetDescriptor gadgetDescriptor)
        {
            lock (this.gadgets)
            {
                // Registering the same descriptor twice lists it twice; each Deregister call
                // removes one entry.
                this.gadgets.Add(gadgetDescriptor);
            }
        }

        public void DeregisterGadget(GadgetDescriptor gadgetDescriptor)
        {
            lock (this.gadgets)
            {
                this.gadgets.Remove(gadgetDescriptor);
            }
        }

        public IEnumerable<GadgetDescriptor> EnumerateGadgets()
        {
            lock (this.gadgets)
            {
                return this.gadgets.ToArray();
            }
        }

        public ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor)
        {
            // Other kinds of descriptor give null, so another manager can try them.
            var canConnectionDescriptor = connectionDescriptor as CanConnectionDescriptor;
            return canConnectionDescriptor == null
                ? null
                : new CanTransportChannel(canConnectionDescriptor.CanAdapter, canConnectionDescriptor.TxId, canConnectionDescriptor.RxId);
        }
    }
}
