/*
 * Wraps a gadget from the device interface API as a zForce gadget. It builds one wrapper device
 * for each underlying device it can map, and sends platform queries and settings through
 * DeviceOperationHelper with the shared error notifier. It also turns incoming status
 * notifications into error notification and error log events. Instances come only from TryCreate,
 * because the constructor is private. Platform information is cached after the first non-null
 * result, and disposal releases the wrapped devices before the underlying gadget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication.ErrorInformation;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;
using Aldatro.Common.ZForce.Communication.ErrorThresholds;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using IDevice = Aldatro.DeviceInterface.Api.Device.IDevice;

namespace Aldatro.Common.ZForce.Communication
{
    public class ZForceGadget : Gadget<IZForceDevice>, IZForceGadget, IZForceGadgetInternalOperations
    {
        /// <summary>
        /// Cached result of GetPlatformInformationAsync; it stays null until a fetch returns a
        /// value, so a null result is requested again on the next call.
        /// </summary>
        private DeviceInformationData platformInformation;

        private readonly IDeviceCommErrorNotifier deviceCommErrorNotifier;

        private ZForceGadget(
            Aldatro.DeviceInterface.Api.Gadget.IGadget ndiGadget,
            GadgetDescriptor connectionDescriptor,
            IDeviceCommErrorNotifier deviceCommErrorNotifier) : base(connectionDescriptor.Description)
        {
            NdiGadget = ndiGadget;
            // Hooked up before the devices are wrapped, so platform status notifications become
            // ErrorNotificationReceived and ErrorLogReceived events from construction on.
            NdiGadget.Platform.NotificationReceived += OnNotificationReceived;
            // The McuId, when present, is appended in parentheses: description "Panel" with McuId
            // "A1" gives "Panel (A1)", while a null or empty id leaves the description unchanged.
            ConnectionDescriptor = string.IsNullOrEmpty(ndiGadget.McuId)
                ? connectionDescriptor.Description
                : connectionDescriptor.Description + " (" + NdiGadget.McuId + ")";
            TransportDescriptor = connectionDescriptor.GadgetConnectionDescriptor.Connector;
            this.deviceCommErrorNotifier = deviceCommErrorNotifier;
            // Name reuses the decorated descriptor, so gadgets with the same description but
            // different McuId values get different names.
            Name = ConnectionDescriptor;

            // Only devices that CreateDevice can map are wrapped; unsupported ones are skipped
            // rather than failing construction.
            foreach (var device in NdiGadget.Devices)
            {
                var zDevice = CreateDevice(device);
                if (zDevice != null)
                {
                    AddDevice(zDevice);
                }
            }
        }

        public Aldatro.DeviceInterface.Api.Gadget.IGadget NdiGadget { get; }

        public event EventHandler<ErrorNotificationEventArgs> ErrorNotificationReceived;
        public event EventHandler<ErrorLogEventArgs> ErrorLogReceived;

        public static bool TryCreate(
            out ZForceGadget gadget,
            Aldatro.DeviceInterface.Api.Gadget.IGadget ndiGadget,
            GadgetDescriptor connectionDescriptor,
            IDeviceCommErrorNotifier deviceCommErrorNotifier)
        {
            try
            {
                // Unfortunately, we have to wait for some time after obtaining ndiGadget
                // before we can return from this method or else we will flood the same
                // gadget object with too many commands.
                Thread.Sleep(100);

                // Any exception thrown by the constructor, while subscribing or wrapping devices,
                // is caught below and turned into a false result with a null gadget.
                gadget = new ZForceGadget(ndiGadget, connectionDescriptor, deviceCommErrorNotifier);
                return true;
            }
            catch (Exception)
            {
                // For the moment, we simply eat the exception and return false, as apparently some
                // gadgets (maybe all) disappear before we manage to properly connect with them.
                gadget = null;
                return false;
            }
        }

        public string ConnectionDescriptor { get; set; }
        public string TransportDescriptor { get; set; }

        /// <summary>
        /// Each access builds a new array of the devices that currently implement IZForceDigitizer.
        /// </summary>
        public IEnumerable<IZForceDigitizer> Digitizers => Devices.OfType<IZForceDigitizer>().ToArray();

        public void NotifyDisconnected()
        {
        }

        public bool HasCapability(GadgetCapability capability)
        {
            return false;
        }


        public async Task<ErrorInformation.ErrorInformation> GetErrorInformation()
        {
            // The raw platform result is converted by ErrorInformation.CreateFromNdiType after the
            // handled operation completes.
            return ErrorInformation.ErrorInformation.CreateFromNdiType(
                await DeviceOperationHelper.HandledDeviceOperationAsync(
                    () => NdiGadget.Platform.GetErrorInformationAsync(),
                    deviceCommErrorNotifier,
                    performSafeAsync: true));
        }

        public async Task<ErrorThresholds.ErrorThresholds> GetErrorThresholds()
        {
            // The returned platform data is converted through its CreateFromNdiType method after
            // the awaited operation finishes.
            return (await DeviceOperationHelper.HandledDeviceOperationAsync(
                () => NdiGadget.Platform.GetErrorThresholdsAsync(),
                deviceCommErrorNotifier,
                performSafeAsync: true)).CreateFromNdiType();
        }

        public async void SetErrorThresholds(ErrorThresholds.ErrorThresholds errorThresholds)
        {
            // The thresholds are translated to the platform format by GetNdiErrorThresholdsData
            // inside the lambda, so the conversion happens when the helper runs the operation.
            await DeviceOperationHelper.HandledDeviceOperationAsync(
                () => NdiGadget.Platform.SetErrorThresholdsAsync(errorThresholds.GetNdiErrorThresholdsData()),
                deviceCommErrorNotifier,
                performSafeAsync: true);
        }

        public async Task<OpenShortInformationData> GetOpenShortInformationAsync()
        {
            return await DeviceOperationHelper.HandledDeviceOperationAsync(
                () => NdiGadget.Platform.GetOpenShortInformationAsync(),
                deviceCommErrorNotifier,
                performSafeAsync: true);
        }

        public async Task<DeviceInformationData> GetPlatformInformationAsync()
        {
            if (platformInformation == null)
            {
                platformInformation = await DeviceOperationHelper.HandledDeviceOperationAsync(
                    () => NdiGadget.Platform.GetDeviceInformationAsync(),
                    deviceCommErrorNotifier,
                    performSafeAsync: true);
            }

            return platformInformation;
        }

        public async void EnableErrorLog(int sessionNumber)
        {
            await DeviceOperationHelper.HandledDeviceOperationAsync(
                () => NdiGadget.Platform.EnableErrorLogAsync(sessionNumber),
                deviceCommErrorNotifier,
                performSafeAsync: true);
        }

        private void OnNotificationReceived(object sender, MessageEventArgs messageEventArgs)
        {
            // Only status notifications are handled; the cast below relies on PayloadType matching
            // the payload's actual type.
            if (messageEventArgs.Message.PayloadType == PayloadType.StatusNotification)
            {
                StatusNotification statusNotification = (StatusNotification)messageEventArgs.Message.Payload;
                // Error and ErrorLog are checked independently, so one notification can raise both
                // events, the error notification first.
                if (statusNotification.Error != null)
                {
                    var errorNotification = new ErrorNotification(statusNotification.Error);
                    ErrorNotificationReceived.Raise(this, new ErrorNotificationEventArgs(errorNotification));
                }
                if (statusNotification.ErrorLog != null)
                {
                    var errorLog = new ErrorLog(statusNotification.ErrorLog);
                    ErrorLogReceived.Raise(this, new ErrorLogEventArgs(errorLog));
                }
            }
        }

        protected override void DisposeManaged()
        {
            // Wrapped devices are disposed before NdiGadget, because they were built over its
            // devices.
            foreach (var device in Devices)
            {
                device.Dispose();
            }
            NdiGadget.Dispose();
            base.DisposeManaged();
        }

        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();
        }

        private IZForceDevice CreateDevice(IDevice device)
        {
            // The type checks run in this order, so a device implementing several of these
            // interfaces is wrapped as a core digitizer first, then as an air digitizer, then as a
            // lighting device.
            var coreDevice = device as ICoreDevice;
            if (coreDevice != null)
            {
                return new ZForceCoreDigitizer(this, coreDevice, deviceCommErrorNotifier);
            }

            var airDevice = device as IAirDevice;
            if (airDevice != null)
            {
                return new ZForceAirDigitizer(this, airDevice, deviceCommErrorNotifier);
            }

            var lightingDevice = device as ILightingDevice;
            if (lightingDevice != null)
            {
                return new ZForceLightingDevice(this, lightingDevice, deviceCommErrorNotifier);
            }

            // Null tells the constructor to skip this device.
            return null;
        }
    }
}
