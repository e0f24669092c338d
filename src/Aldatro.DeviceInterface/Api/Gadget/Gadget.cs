/*
 * Represents one connected gadget: a transport channel, the serializer it creates, a message layer
 * over both, and the devices found behind it. ConnectAsync opens the transport and starts the
 * message layer. It then asks platform device 0 for its information and device counts, builds one
 * device object per counted device and initialises each in turn; any failure disposes the
 * half-built gadget and rethrows. ProbeGadget only opens the link and checks that a device-count
 * request is answered. All devices share the one message layer, and disposal tears down devices,
 * then transport, then message layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Common;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Transport;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api.Gadget
{
    public class Gadget : DisposableBase, IGadget
    {
        private readonly ITransportChannel transportChannel;
        private readonly MessageLayer.MessageLayer messageLayer;
        private readonly List<IDevice> devices;

        internal Gadget(ITransportChannel transportChannel)
        {
            this.transportChannel = transportChannel;
            var serializer = transportChannel.CreateSerializer();
            this.Serializer = serializer;
            this.messageLayer = new MessageLayer.MessageLayer(this.transportChannel, serializer);
            this.devices = new List<IDevice>();
        }

        internal static async Task<IGadget> ConnectAsync(ITransportChannel transportChannel)
        {
            var gadget = new Gadget(transportChannel);
            try
            {
                await gadget.SetupGadgetAsync();
                await gadget.InitDevicesAsync();
            }
            catch (Exception)
            {
                gadget.Dispose();
                throw;
            }

            return gadget;
        }

        /// <summary>
        /// Returns true only if the platform answers a device-count request within 2000 ms without
        /// an acknowledgement being demanded. Any exception, including one from connection setup,
        /// gives false, and the temporary gadget is always disposed.
        /// </summary>
        internal static bool ProbeGadget(ITransportChannel transportChannel)
        {
            using (var gadget = new Gadget(transportChannel))
            {
                try
                {
                    gadget.SetupGadgetAsync().Wait();

                    return gadget.messageLayer.SendRequest<DeviceCountData>
                        (new Message.Message<DeviceCountData>(MessageType.Request, PayloadType.DeviceCount, new DeviceCountData(), new DeviceAddress(DeviceType.Platform, 0)),
                            ackRequired: false, timeoutMs: 2000).Result != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public IEnumerable<IDevice> Devices
        {
            get { return this.devices; }
        }

        /// <summary>
        /// Each typed accessor returns the first device of that type, or null if none was counted.
        /// </summary>
        public IPlatformDevice Platform
        {
            get { return this.devices.FirstOrDefault(d => d.DeviceDescriptor.Address.DeviceType == DeviceType.Platform) as IPlatformDevice; }
        }

        public ICoreDevice Core
        {
            get { return this.devices.FirstOrDefault(d => d.DeviceDescriptor.Address.DeviceType == DeviceType.Core) as ICoreDevice; }
        }

        public IPlusDevice Plus
        {
            get { return this.devices.FirstOrDefault(d => d.DeviceDescriptor.Address.DeviceType == DeviceType.Plus) as IPlusDevice; }
        }

        public IAirDevice Air
        {
            get { return this.devices.FirstOrDefault(d => d.DeviceDescriptor.Address.DeviceType == DeviceType.Air) as IAirDevice; }
        }

        public ILightingDevice Lighting
        {
            get { return this.devices.FirstOrDefault(d => d.DeviceDescriptor.Address.DeviceType == DeviceType.Lighting) as ILightingDevice; }
        }

        public ISerializer Serializer { get; private set; }

        public string McuId { get; private set; }

        /// <summary>
        /// Hands the bytes to the message layer's raw path and returns its result unchanged.
        /// </summary>
        public byte[] SendRawData(byte[] data)
        {
            return this.messageLayer.SendRawData(data);
        }

        /// <summary>
        /// Devices are disposed before the transport and message layer they were built on.
        /// </summary>
        protected override void DisposeManaged()
        {
            foreach (IDevice device in this.Devices)
            {
                ((IDisposable)device).Dispose();
            }

            this.transportChannel.Dispose();
            this.messageLayer.Dispose();

            base.DisposeManaged();
        }

        /// <summary>
        /// The transport must be connected before the message layer is initialised; both
        /// ConnectAsync and ProbeGadget rely on this order.
        /// </summary>
        private async Task SetupGadgetAsync()
        {
            await this.transportChannel.ConnectAsync();
            this.messageLayer.Init();
        }

        private async Task InitDevicesAsync()
        {
            var platformDevice = new PlatformDevice(this.messageLayer, new DeviceDescriptor(new DeviceAddress(DeviceType.Platform, 0)));
            var platforminfo = await platformDevice.GetDeviceInformationAsync();
            // McuId stays null unless the platform reports a non-empty identifier, which becomes
            // uppercase hex with two digits per byte; for example, bytes 0x0A and 0xFF give
            // "0AFF".
            if (platforminfo != null && platforminfo.PlatformInformation != null && platforminfo.PlatformInformation.MCUUniqueIdentifier != null
                && platforminfo.PlatformInformation.MCUUniqueIdentifier.Length > 0)
            {
                this.McuId = string.Join(string.Empty,
                    Array.ConvertAll(platforminfo.PlatformInformation.MCUUniqueIdentifier.ToArray(), b => b.ToString("X2")));
            }
            var deviceCountData = await platformDevice.GetDeviceCountAsync();

            // The list order is platform, cores, airs, pluses, then lighting devices, each type
            // numbered from 0; for example, two core devices get addresses Core 0 and Core 1.
            this.devices.Add(platformDevice);

            for (int i = 0; i < deviceCountData.NumCoreDevices; i++)
                this.devices.Add(new CoreDevice(this.messageLayer, new DeviceDescriptor(new DeviceAddress(DeviceType.Core, i))));

            for (int i = 0; i < deviceCountData.NumAirDevices; i++)
                this.devices.Add(new AirDevice(this.messageLayer, new DeviceDescriptor(new DeviceAddress(DeviceType.Air, i))));

            for (int i = 0; i < deviceCountData.NumPlusDevices; i++)
                this.devices.Add(new PlusDevice(this.messageLayer, new DeviceDescriptor(new DeviceAddress(DeviceType.Plus, i))));

            for (int i = 0; i < deviceCountData.NumLightingDevices; i++)
                this.devices.Add(new LightingDevice(this.messageLayer, new DeviceDescriptor(new DeviceAddress(DeviceType.Lighting, i))));

            // Devices are initialised one after another in list order, so the platform comes
            // first; a failure stops the loop and ConnectAsync disposes the gadget.
            foreach (var device in this.Devices)
            {
                await ((Device.Device) device).InitAsync();
            }
        }
    }
}
