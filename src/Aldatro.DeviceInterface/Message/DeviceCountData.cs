/*
 * Holds device counts per kind, together with their total.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class DeviceCountData
    {
        internal DeviceCountData(int numCoreDevices, int numAirDevices, int numPlusDevices, int numLightingDevices)
        {
            // The total is the sum of the four counts. For example, counts of 1, 2, 0 and 1 give
            // NumDevices 4.
            this.NumDevices = numCoreDevices + numAirDevices + numPlusDevices + numLightingDevices;
            this.NumCoreDevices = numCoreDevices;
            this.NumAirDevices = numAirDevices;
            this.NumPlusDevices = numPlusDevices;
            this.NumLightingDevices = numLightingDevices;
        }

        /// <summary>
        /// Leaves every count null, including the total, until the library sets them.
        /// </summary>
        internal DeviceCountData()
        {
        }

        public int? NumDevices { get; internal set; }

        public int? NumCoreDevices { get; internal set; }

        public int? NumAirDevices { get; internal set; }

        public int? NumPlusDevices { get; internal set; }
        
        public int? NumLightingDevices { get; internal set; }
    }
}
