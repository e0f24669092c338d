/*
 * One storage region of a device: its id, type, size, delete level, block size, location and text
 * description, all set inside this assembly.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class StorageArea {

        internal StorageArea() {
        }

        public int Id { get; internal set; }

        public StorageType Type { get; internal set; }

        public int Size { get; internal set; }

        public int DeleteLevel { get; internal set; }

        public int BlockSize { get; internal set; }

        public StorageLocation Location { get; internal set; }

        public string Description { get; internal set; }
    }
}
