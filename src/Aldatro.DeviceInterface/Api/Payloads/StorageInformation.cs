/*
 * Lists a device's storage areas with the maximum read and write sizes it reports.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class StorageInformation {

        internal StorageInformation() {
        }

        public StorageArea[] StorageAreas { get; internal set; }

        public int MaxStorageReadSize { get; internal set; }

        public int MaxStorageWriteSize { get; internal set; }
    }
}
