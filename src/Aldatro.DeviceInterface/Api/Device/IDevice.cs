/*
 * Defines the operations every device offers: its descriptor, device information, raw storage
 * read, write and delete, and a notification event. Each operation carries a DeviceOperation
 * attribute that names the earliest protocol version supporting it and the device types it applies
 * to.
 */
using System;
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api.Device
{
    public interface IDevice
    {
        /// <summary>
        /// Gets the device descriptor of the device.
        /// </summary>
        DeviceDescriptor DeviceDescriptor { get; }

        /// <summary>
        /// Marked as available from Protocol1_0 on all device types, as are the storage operations
        /// below.
        /// </summary>
        [DeviceOperation(SinceProtocolVersion = ProtocolVersion.Protocol1_0, ValidForDevices = DeviceType.AllDevices)]
        Task<DeviceInformationData> GetDeviceInformationAsync();
        
        /// <summary>
        /// Raised for notifications addressed to this device.
        /// </summary>
        event EventHandler<MessageEventArgs> NotificationReceived;

        [DeviceOperation(SinceProtocolVersion = ProtocolVersion.Protocol1_0, ValidForDevices = DeviceType.AllDevices)]
        Task WriteStorageAsync(int storageId, int offset, int size, byte[] data);

        /// <summary>
        /// Returns the bytes of the requested range and throws when the device reports a status
        /// other than success.
        /// </summary>
        [DeviceOperation(SinceProtocolVersion = ProtocolVersion.Protocol1_0, ValidForDevices = DeviceType.AllDevices)]
        Task<byte[]> ReadStorageAsync(int storageId, int offset, int size);

        [DeviceOperation(SinceProtocolVersion = ProtocolVersion.Protocol1_0, ValidForDevices = DeviceType.AllDevices)]
        Task DeleteStorageAsync(int storageId, int offset, int size);
        
    }
}
