/*
 * Keeps the simulators made through configuration, each under a numbered connector, lists them as
 * gadgets and opens an in-memory channel to one by its connector. A simulator's Disposed event
 * removes its entry, so it leaves the enumeration and can no longer be connected. Every access to
 * the table is locked.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Simulator;
using Sim = Aldatro.DeviceInterface.Simulator;

namespace Aldatro.DeviceInterface.Transport.Simulator
{
    /// <summary>
    /// The simulated gadgets made through <see cref="SimulatorConfiguration"/>, with connection strings
    /// "simulator://N"; each is listed until it is disposed.
    /// </summary>
    internal class SimulatorManager : ITransportManager
    {
        public const string Scheme = "simulator://";

        private readonly Dictionary<string, Sim.Simulator> simulators = new Dictionary<string, Sim.Simulator>();
        private int lastNumber;

        public SimulatorManager()
        {
            this.SimulatorConfiguration = new SimulatorConfiguration(this);
        }

        public SimulatorConfiguration SimulatorConfiguration { get; }

        public void RegsiterSimulator(Sim.Simulator simulator)
        {
            lock (this.simulators)
            {
                var connector = Scheme + ++this.lastNumber;
                this.simulators.Add(connector, simulator);
                // The lambda captures this connector, so disposal removes exactly this entry.
                simulator.Disposed += (sender, e) => this.Deregister(connector);
            }
        }

        public IEnumerable<GadgetDescriptor> EnumerateGadgets()
        {
            lock (this.simulators)
            {
                // A copy is returned, so callers iterate without holding the lock.
                return this.simulators
                    .Select(s => new GadgetDescriptor(s.Value.Description, false, new GadgetConnectionDescriptor(s.Key)))
                    .ToArray();
            }
        }

        public ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor)
        {
            lock (this.simulators)
            {
                Sim.Simulator simulator;
                // A null connector, an unknown number or an already removed number gives null.
                return connectionDescriptor.Connector != null && this.simulators.TryGetValue(connectionDescriptor.Connector, out simulator)
                    ? new SimulatorTransportChannel(simulator)
                    : null;
            }
        }

        private void Deregister(string connector)
        {
            lock (this.simulators)
            {
                this.simulators.Remove(connector);
            }
        }
    }
}
