/*
 * Defines the exception type raised by the device interface and a storage subclass that also
 * carries the storage status code reported for the failed operation.
 */
namespace Aldatro.DeviceInterface.Api
{
    using Aldatro.DeviceInterface.Api.Payloads;

    using System;

    public class DeviceInterfaceException : Exception
    {
        public DeviceInterfaceException()
        {
        }

        public DeviceInterfaceException(string message)
            : base(message)
        {
        }

        public DeviceInterfaceException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class DeviceInterfaceStorageException : DeviceInterfaceException
    {
        /// <summary>
        /// The constructor fills this field, so a catch block can branch on the reported storage
        /// status without parsing the message.
        /// </summary>
        public StorageOperationStatusCode StatusCode;

        public DeviceInterfaceStorageException(string message, StorageOperationStatusCode statusCode)
            : base(message)
        {
            this.StatusCode = statusCode;
        }
    }
}
