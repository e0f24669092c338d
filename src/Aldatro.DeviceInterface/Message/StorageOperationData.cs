/*
 * Describes one storage operation: a read, write or delete at an offset and size within a storage
 * id, with an optional payload and a returned status code.
 */
namespace Aldatro.DeviceInterface.Message
{
    using Aldatro.DeviceInterface.Api.Payloads;

    internal class StorageOperationData
    {
        /// <summary>
        /// payload defaults to null. StatusCode is not set here and keeps its enum default until
        /// the library assigns one.
        /// </summary>
        public StorageOperationData(OperationType operation, int storageId, int offset, int size, byte[] payload = null)
        {
            this.Operation = operation;
            this.StorageId = storageId;
            this.Offset = offset;
            this.Size = size;
            this.Payload = payload;
        }

        internal StorageOperationData()
        {
        }

        public int StorageId { get; set; }

        public int Offset { get; internal set; }

        public int Size { get; internal set; }

        public byte[] Payload { get; internal set; }

        public StorageOperationStatusCode StatusCode { get; internal set; }

        internal OperationType Operation { get; set; }

        /// <summary>
        /// Only read, write and delete exist. The order sets their underlying values, 0, 1 and 2.
        /// </summary>
        internal enum OperationType
        {
            Read,
            Write,
            Delete
        }
    }
}
