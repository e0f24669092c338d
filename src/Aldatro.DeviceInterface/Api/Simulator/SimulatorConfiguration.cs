/*
 * Creates simulated gadgets on request. Each call builds a Simulator from a description and
 * per-kind device counts. It registers the Simulator with the SimulatorManager given at
 * construction and returns it. DeviceInterfaceServices takes this object from the same manager it
 * enumerates.
 */
using Aldatro.DeviceInterface.Transport.Simulator;

namespace Aldatro.DeviceInterface.Api.Simulator {
    public class SimulatorConfiguration {

        private readonly SimulatorManager simulatorManager;

        internal SimulatorConfiguration(SimulatorManager simulatorManager) {
            this.simulatorManager = simulatorManager;
        }

        /// <summary>
        ///  Create a simulated gadget
        /// </summary>
        public ISimulator CreateSimulator(string description, int numCoreDevices = 0, int numAirDevices = 0, int numLightingDevices = 0) {
            // Device counts default to zero, and every call creates and registers a new instance.
            var sim = new Aldatro.DeviceInterface.Simulator.Simulator(description, numCoreDevices, numAirDevices, numLightingDevices);
            this.simulatorManager.RegsiterSimulator(sim);
            return sim;
        }
    }
}
