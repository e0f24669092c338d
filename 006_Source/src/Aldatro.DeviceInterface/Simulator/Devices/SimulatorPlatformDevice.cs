using System.Linq;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;
using AsicType = Aldatro.Products.Configuration.Model.AsicType;

namespace Aldatro.DeviceInterface.Simulator
{
    internal class SimulatorPlatformDevice : SimulatorDevice
    {
        public SimulatorPlatformDevice(Simulator simulator, int address) : base(simulator, address)
        {
        }

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Platform, Address);
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            if (!message.DeviceAddress.Equals(GetDeviceAddress()))
                return true;

            IMessage responseMsg = null;
            switch (message.PayloadType)
            {
                case PayloadType.DeviceInformation:
                    responseMsg = HandleDeviceInformation(message);
                    break;
                case PayloadType.DeviceCount:
                    responseMsg = GetDeviceCount();
                    break;
                case PayloadType.I2CAddress:
                    responseMsg = new Message<I2CAddressData>(MessageType.Response, PayloadType.I2CAddress,
                        new I2CAddressData { Address = 0x50 + Address }, GetDeviceAddress());
                    break;
                default:
                    return false;
            }

            Simulator.SendMessage(responseMsg);

            return true;
        }

        private IMessage HandleDeviceInformation(IMessage message)
        {
            var response = new DeviceInformationData
            {
                PlatformInformation = new PlatformInformation
                {
                    PlatformVersion = new Api.Version(1, 0),
                    ProtocolVersion = new Api.Version(1, 0),
                    AsicType = AsicType.NN1001,
                    BuildDate = "xxx",
                    BuildTime = "xxx",
                    FirmwareVersion = new Api.Version(1, 0),
                    HardwareIdentifier = "xxx",
                    HardwareVersion = "xxx",
                    MCUUniqueIdentifier = new byte[1],
                    NumberOfAsics = 1,
                    PlatformReference = "xxx",
                    ProjectReference = "xxx"
                }
            };
            return new Message<DeviceInformationData>(MessageType.Response, PayloadType.DeviceInformation,
                response, GetDeviceAddress());
        }
        private IMessage GetDeviceCount()
        {
            var payload = new DeviceCountData
            {
                NumDevices = Simulator.Devices.Count()-1,
                NumCoreDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorCoreDevice)),
                NumAirDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorAirDevice)),
                NumPlusDevices = 0,
                NumLightingDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorLightingDevice))
            };

            return new Message<DeviceCountData>(MessageType.Response, PayloadType.DeviceCount,
                payload, GetDeviceAddress());
    }
    }
}
