/*
 * Plain data holders for device information: a DeviceInformation carries one PlatformInformation,
 * which groups version strings, hardware and MCU identifiers, platform and project references,
 * build time and date, and two integer ASIC values.
 */
namespace Aldatro.Common.ZForce.Communication
{
    public class DeviceInformation
    {
        public PlatformInformation PlatformInformation { get; set; }
    }

    public class PlatformInformation
    {
        public string PlatformVersion { get; set; }
        public string ProtocolVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string HardwareIdentifier { get; set; }
        public string MCUIdentifier { get; set; }
        public string PlatformReference { get; set; }
        public string ProjectReference { get; set; }
        public string BuildTime { get; set; }
        public string BuildDate { get; set; }
        public int AsicType { get; set; }
        public int NumAsics { get; set; }
    }
}
