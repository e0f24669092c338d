/*
 * Base for CAN adapters that keeps the bit rate, a per-adapter list of gadgets registered on it,
 * and an event through which received frames are passed on. Subclasses supply opening, status,
 * writing and the IsOpen flag, and call RaiseMessageReceived for each incoming frame. Registration
 * and deregistration update the local list and the shared CanManager together under one lock, and
 * disposal deregisters every listed gadget from the manager.
 */
using System;
using System.Collections.Generic;
using Aldatro.Common;
using Aldatro.DeviceInterface.Common;
using Aldatro.DeviceInterface.Transport.Can;

namespace Aldatro.DeviceInterface.Api.Gadget.Can
{
    public abstract class CanAdapter : DisposableBase
    {
        private int baudRateKbps = 250;
        private readonly List<GadgetDescriptor> registeredGadgets = new List<GadgetDescriptor>();
        internal readonly CanManager canManager;

        internal CanAdapter(string id, CanManager canManager)
        {
            this.Id = id;
            this.canManager = canManager;
        }

        internal event EventHandler<CanMessageEventArgs> MessageReceived;

        public string Id { get; private set; }

        /// <summary>
        /// Defaults to 250 and can only be changed while the adapter is closed, because the rate is
        /// read when the subclass opens the connection.
        /// </summary>
        public int BaudrateKbps
        {
            get
            { 
                return this.baudRateKbps;
            }
            set
            {
                if (this.IsOpen)
                {
                    throw new DeviceInterfaceException("Cannot set baud rate on an open can adapter");
                }
                this.baudRateKbps = value;
            }
        }

        protected abstract bool IsOpen { get; set; }

        public abstract CanStatus GetStatus();

        internal abstract void Connect();

        internal abstract void Write(CanMessage message);

        /// <summary>
        /// Each gadget gets a not-busy descriptor tied to this adapter and the given transmit and
        /// receive ids; the lock keeps the local list and the manager in step when called from
        /// several threads.
        /// </summary>
        public GadgetDescriptor RegisterGadget(string description, int txId, int rxId)
        {
            var gadgetDescriptor = new GadgetDescriptor(description, false,
                new CanConnectionDescriptor(this, txId, rxId));
            lock (this.registeredGadgets)
            {
                registeredGadgets.Add(gadgetDescriptor);
                this.canManager.RegisterGadget(gadgetDescriptor);
            }

            return gadgetDescriptor;
        }

        public void DeregisterGadget(GadgetDescriptor gadgetDescriptor)
        {
            lock (this.registeredGadgets)
            {
                this.registeredGadgets.Remove(gadgetDescriptor);
                this.canManager.DeregisterGadget(gadgetDescriptor);
            }
        }

        internal void RaiseMessageReceived(CanMessage canMessage)
        {
            this.MessageReceived.Raise(this, new CanMessageEventArgs(canMessage));            
        }

        #region Lifecycle

        /// <summary>
        /// Takes the same lock as registration so no gadget is added part-way through the loop.
        /// </summary>
        protected override void DisposeManaged()
        {
            lock (this.registeredGadgets)
            {
                foreach (var descriptor in registeredGadgets)
                {
                    this.canManager.DeregisterGadget(descriptor);
                }
            }

            LogManager.Get().LogInfo("Can adapter " + this.Id + " disposed");
            base.DisposeManaged();
        }

        #endregion
    }

    internal class CanMessageEventArgs : EventArgs
    {
        public CanMessageEventArgs(CanMessage message)
        {
            this.Message = message;
        }

        public CanMessage Message { get; private set; }
    }
}
