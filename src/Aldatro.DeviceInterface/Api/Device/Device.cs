/*
 * Wraps one addressed device on a shared message layer. Each request method builds a Request
 * message with a typed payload and this descriptor's address, awaits the layer's SendRequest, and
 * casts the response payload. The three storage operations share one payload type that differs
 * only by operation kind, and they throw DeviceInterfaceStorageException when the status is not
 * Success. The constructor subscribes to the layer's notifications. Each notification passes
 * through the virtual HandleNotification filter, which matches the address here and is extended by
 * subclasses, and non-null results are re-raised. DisposeManaged removes the subscription, and
 * InitAsync runs the virtual OnInitAsync hook.
 */
using System;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Common;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.MessageLayer;

namespace Aldatro.DeviceInterface.Api.Device
{
    internal class Device : DisposableBase, IDevice
    {
        /// <summary>
        /// Shared with subclasses, which send their own requests through the same layer instance.
        /// </summary>
        internal readonly MessageLayer.MessageLayer messageLayer;

        internal Device(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
        {
            this.messageLayer = messageLayer;
            DeviceDescriptor = deviceDescriptor;
            // The layer raises every notification to this handler whatever its address, and keeps
            // a reference to this device until DisposeManaged unsubscribes.
            this.messageLayer.NotificationReceived += OnNotificationMessage;
        }

        #region IDevice Members

        /// <summary>
        /// Device information about the device
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceInformationData> GetDeviceInformationAsync()
        {
            // The payload is cast directly, so a response carrying any other payload type throws
            // InvalidCastException.
            var response = await messageLayer.SendRequest<DeviceInformationData>(
                new Message<DeviceInformationData>(MessageType.Request, PayloadType.DeviceInformation, new DeviceInformationData(),
                                                             DeviceDescriptor.Address)).ConfigureAwait(false);
            return (DeviceInformationData)response.Payload;
          
         }

        public DeviceDescriptor DeviceDescriptor { get; }

        #endregion

        /// <summary>
        /// Initialize the device
        /// </summary>
        /// <returns></returns>
        internal async Task InitAsync()
        {
            // Subclasses load device state here; ZForceDevice, for example, reads its touch format
            // before touch notifications can be decoded.
            await OnInitAsync();
        }

        #region Storage  Handling

        /// <summary>
        /// Sends the data with its range and returns normally only when the response status is
        /// Success; any other status is thrown along with its code.
        /// </summary>
        public async Task WriteStorageAsync(int storageId, int offset, int size, byte[] data)
        {
            var writeRequestPayload = new StorageOperationData(StorageOperationData.OperationType.Write,
                                                               storageId, offset, size, data);
            var response =
                (StorageOperationData)(await
                    messageLayer.SendRequest<StorageOperationData>(
                        new Message<StorageOperationData>(MessageType.Request, PayloadType.StorageOperation,
                                                          writeRequestPayload, DeviceDescriptor.Address)).ConfigureAwait(false)).Payload;            
            if (response.StatusCode != StorageOperationStatusCode.Success)
            {
                throw new DeviceInterfaceStorageException(string.Format("ReadStorage failed with error {0}", response.StatusCode), response.StatusCode);
            }
        }

        /// <summary>
        /// The read request carries no data; on Success the bytes come from the response payload's
        /// Payload property.
        /// </summary>
        public async Task<byte[]> ReadStorageAsync(int storageId, int offset, int size)
        {
            var readRequestPayload = new StorageOperationData(StorageOperationData.OperationType.Read,
                                                              storageId, offset, size, null);
            var response =
                (StorageOperationData)(await messageLayer.SendRequest<StorageOperationData>(
                        new Message<StorageOperationData>(MessageType.Request, PayloadType.StorageOperation,
                                                          readRequestPayload, DeviceDescriptor.Address)).ConfigureAwait(false)).Payload;            
            if (response.StatusCode != StorageOperationStatusCode.Success)
            {                
                throw new DeviceInterfaceStorageException(string.Format("ReadStorage failed with error {0}", response.StatusCode), response.StatusCode);            
            }
            return response.Payload;
        }

        public async Task DeleteStorageAsync(int storageId, int offset, int size)
        {
            var deleteRequestPayload = new StorageOperationData(StorageOperationData.OperationType.Delete,
                                                                storageId, offset, size, null);
            var response =
                (StorageOperationData)(await
                    messageLayer.SendRequest<StorageOperationData>(
                        new Message<StorageOperationData>(MessageType.Request, PayloadType.StorageOperation,
                                                          deleteRequestPayload, DeviceDescriptor.Address)).ConfigureAwait(false)).Payload;
            if (response.StatusCode != StorageOperationStatusCode.Success)
            {
                throw new DeviceInterfaceStorageException(
                    string.Format("ReadStorage failed with error {0}", response.StatusCode), response.StatusCode);
            }
        }

        #endregion

        /// <summary>
        /// The base hook does no work and returns an already completed task, so overrides can
        /// always await it first.
        /// </summary>
        protected virtual Task OnInitAsync()
        {
            return Task.FromResult(0);
        }

        #region Notification

        /// <summary>
        /// Carries only messages that passed HandleNotification, which may have been converted by a
        /// subclass; this device is the sender.
        /// </summary>
        public event EventHandler<MessageEventArgs> NotificationReceived;

        protected override void DisposeManaged()
        {
            // Without this the shared layer would keep calling into a disposed device.
            messageLayer.NotificationReceived -= OnNotificationMessage;
            base.DisposeManaged();
        }

        /// <summary>
        /// Only messages addressed to this device are handled; a
        /// descending class can override this method to handle them further
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected virtual IMessage HandleNotification(IMessage message)
        {
            // DeviceAddress.Equals compares both type and index, so notifications meant for other
            // devices on the same layer are dropped here.
            if (!message.DeviceAddress.Equals(DeviceDescriptor.Address))
            {
                return null;
            }
            return message;
        }

        #endregion


        #region Internal

        private void OnNotificationMessage(object sender, MessageEventArgs messageEventArgs)
        {
            // Virtual dispatch runs the most derived override, and each override shown calls this
            // base filter first.
            IMessage messageToBeSent = HandleNotification(messageEventArgs.Message);
            if (messageToBeSent != null)
            {
                // A null result means the message was filtered out or suppressed, so nothing is
                // raised.
                NotificationReceived.Raise(this, new MessageEventArgs(messageToBeSent));
            }
        }

        #endregion

    }
}
