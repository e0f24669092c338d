using System;
using System.Threading.Tasks;

using Aldatro.Common;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Serialization.Asn1;
using Sim = Aldatro.DeviceInterface.Simulator;

namespace Aldatro.DeviceInterface.Transport.Simulator
{
    /// <summary>
    /// An in-memory channel to a simulator: the bytes sent go to the simulator, and the bytes of its messages come back.
    /// </summary>
    internal class SimulatorTransportChannel : DisposableBase, ITransportChannel
    {
        private readonly Sim.Simulator simulator;

        public SimulatorTransportChannel(Sim.Simulator simulator)
        {
            this.simulator = simulator;
        }

        public event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// Completes at once; the simulator is attached during the call.
        /// </summary>
        public Task ConnectAsync()
        {
            this.simulator.Connect(this);
            return Task.CompletedTask;
        }

        public ISerializer CreateSerializer()
        {
            return new Asn1Serializer();
        }

        public void Send(byte[] data)
        {
            // Bytes go straight to the simulator, unsplit.
            this.simulator.Receive(data);
        }

        /// <summary>
        /// Gives the bytes of a simulator's message to the receiver.
        /// </summary>
        internal void Deliver(byte[] data)
        {
            // Raised on the caller's thread; each call carries the bytes of one simulator message.
            this.DataReceived.Raise(this, data);
        }

        protected override void DisposeManaged()
        {
            // Detaches from the simulator, so it stops delivering to this channel.
            this.simulator.Disconnect(this);
            base.DisposeManaged();
        }
    }
}
