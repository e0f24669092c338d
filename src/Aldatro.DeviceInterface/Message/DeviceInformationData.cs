/*
 * Groups platform, device and storage information. All three stay null after the internal
 * constructor, which is how HexGenerator builds its empty request payload.
 */
namespace Aldatro.DeviceInterface.Message
{
    using Aldatro.DeviceInterface.Api.Payloads;

    public class DeviceInformationData
    {
        internal DeviceInformationData()
        {
        }

        public PlatformInformation PlatformInformation { get; internal set; }

        public DeviceInformation DeviceInformation { get; internal set; }

        public StorageInformation StorageInformation { get; internal set; }
    }
}
