/*
 * Identity and build details of a platform: platform, protocol and firmware versions, hardware
 * identifier and version, ASIC type and count, MCU identifier, project and platform references,
 * and build time and date. Every property is set only inside this assembly.
 */
using AsicType = Aldatro.Products.Configuration.Model.AsicType;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class PlatformInformation {

        internal PlatformInformation()
        {
        }

        public Version PlatformVersion { get; internal set; }

        public Version ProtocolVersion { get; internal set; }

        public Version FirmwareVersion { get; internal set; }

        public string HardwareIdentifier { get; internal set; }

        public string HardwareVersion { get; internal set; }

        public AsicType AsicType { get; internal set; }

        public int NumberOfAsics { get; internal set; }

        public byte[] MCUUniqueIdentifier { get; internal set; }

        public string ProjectReference { get; internal set; }

        public string PlatformReference { get; internal set; }

        /// <summary>
        /// Build time and date stay as strings and are not parsed into date or time values.
        /// </summary>
        public string BuildTime { get; internal set; }

        public string BuildDate { get; internal set; }
    }
}
