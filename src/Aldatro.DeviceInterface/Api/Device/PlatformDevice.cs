/*
 * Platform-type device that adds queries for device count, error information, error thresholds,
 * open-short information and the I2C address. Each query is a request to its own address whose
 * response payload is cast. It also tracks error-log streaming in one flag. EnableErrorLogAsync
 * sets the flag before sending and clears it if the send fails, and HandleNotification clears it
 * when a status notification marks an error-log entry as the last one. A second enable is rejected
 * until one of those two things happens.
 */
using System;
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Message.ErrorInformation;
using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Api.Device
{
    // ReSharper disable once InconsistentNaming
    internal class PlatformDevice : Device, IPlatformDevice
    {
        /// <summary>
        /// True from a successful enable request until a status notification reports the last
        /// error-log entry.
        /// </summary>
        private bool errorLogIsStreaming;

        internal PlatformDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }

        public async Task<DeviceCountData> GetDeviceCountAsync()
        {
            var response = await messageLayer.SendRequest<DeviceCountData>(
                new Message<DeviceCountData>(MessageType.Request, PayloadType.DeviceCount, new DeviceCountData(),
                                             DeviceDescriptor.Address)).ConfigureAwait(false);
            return (DeviceCountData)response.Payload;
        }

        /// <summary>
        /// Gets the Error Information about the device
        /// </summary>
        public async Task<ErrorInformationData> GetErrorInformationAsync()
        {
            // The request carries a null payload; the answer comes back in the response payload.
            var response =
                await
                    messageLayer.SendRequest<ErrorInformationData>(new Message<ErrorInformationData>(MessageType.Request,
                                                                    PayloadType.ErrorInformation, null, DeviceDescriptor.Address)).ConfigureAwait(false);

            return (ErrorInformationData)response.Payload;
        }

        public async Task EnableErrorLogAsync(int sessionNumber)
        {            
            // Rejects a second stream while one is still running on this instance.
            if (errorLogIsStreaming)
            {
                throw new DeviceInterfaceException("ErrorLog already streaming.");
            }
            // Set before awaiting the send, so a call that arrives during the send is also
            // rejected.
            errorLogIsStreaming = true;
            try
            {
                // The response is not inspected; the log entries arrive later as status
                // notifications.
                await messageLayer.SendRequest<int>(new Message<int>(MessageType.Request, PayloadType.ErrorLog,
                                                                               sessionNumber, DeviceDescriptor.Address)).ConfigureAwait(false);
            }
            catch
            {
                // Cleared on any failure so that enabling can be tried again; the original
                // exception is rethrown unchanged.
                errorLogIsStreaming = false;
                throw;
            }
        }

        public async Task<ErrorThresholdsData> GetErrorThresholdsAsync()
        {
            var response =
                await
                    messageLayer.SendRequest<ErrorThresholdsData>(
                        new Message<ErrorThresholdsData>(MessageType.Request, PayloadType.ErrorThresholds, null, DeviceDescriptor.Address)).ConfigureAwait(false);

            return (ErrorThresholdsData)response.Payload;
        }

        public async Task SetErrorThresholdsAsync(ErrorThresholdsData errorThresholdsData)
        {
            // The response is not used; the method completes once the layer returns.
            var response =
                await
                    messageLayer.SendRequest<ErrorThresholdsData>(
                        new Message<ErrorThresholdsData>(MessageType.Request, PayloadType.ErrorThresholds, errorThresholdsData, DeviceDescriptor.Address)).ConfigureAwait(false);

        }

        /// <summary>
        /// Get Open-Short Information.
        /// </summary>
        public async Task<OpenShortInformationData> GetOpenShortInformationAsync()
        {
            var response =
                await
                    messageLayer.SendRequest<OpenShortInformationData>(new Message<OpenShortInformationData>(
                        MessageType.Request, PayloadType.OpenShort, null, DeviceDescriptor.Address)).ConfigureAwait
                        (false);

            return (OpenShortInformationData)response.Payload;
        }

        public async Task<I2CAddressData> GetI2CAddressAsync()
        {
            var response =
                await
                    messageLayer.SendRequest<I2CAddressData>(new Message<I2CAddressData>(
                        MessageType.Request, PayloadType.I2CAddress, new I2CAddressData(), DeviceDescriptor.Address)).ConfigureAwait(false);

            return (I2CAddressData)response.Payload;
        }

        /// <summary>
        ///     Handle device specific notifications.
        ///     If the <paramref name="message" /> is intended for the current instance
        ///     of the platform device, then it should be return as it is. If not then the
        ///     method can either change the message in place and return it as is or return a new
        ///     message.
        ///     If messages should not be processed further then null should be returned.
        /// </summary>
        protected override IMessage HandleNotification(IMessage message)
        {
            // Runs the base address filter first, so flags are only touched for this device's own
            // notifications.
            if (base.HandleNotification(message) == null)
                return null;    //Message was not handled, stop fo further checking

            if (message.PayloadType == PayloadType.StatusNotification)
            {
                // A missing ErrorLog counts as false through ?. and ??, so the flag only clears on
                // a real last entry.
                if (((StatusNotification)message.Payload).ErrorLog?.IsLastEntry ?? false)
                {
                    errorLogIsStreaming = false;
                }
            }
            // Status and other notifications are forwarded unchanged.
            return message;
        }
    }
}
