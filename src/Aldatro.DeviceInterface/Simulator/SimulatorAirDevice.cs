/*
 * simulates an Air module on top of the shared zForce device behaviour. It streams random air
 * signals through one channel added at construction and answers a signals layout request with a
 * fixed vector. Every message goes to the base handler first, and what neither handles is reported
 * as unhandled.
 */
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulator for the Air zForce module
    class SimulatorAirDevice:SimulatorzForceDevice
    {
        public SimulatorAirDevice(Simulator simulator, int address):base(simulator,address)
        {
            // the channel is sampled at most once per 50 ms of simulation time, and only once it
            // is enabled
            StreamingChannels.Add(new AirSignalChannel(50));
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            if (base.HandleDeviceMessage(message))
                return true;

            // a message the base did not take that is addressed to another device counts as
            // handled, and no reply is sent
            if (!message.DeviceAddress.Equals(GetDeviceAddress()))
                return true;

            IMessage responseMsg = null;
            switch (message.PayloadType)
            {
                case PayloadType.SignalsLayout:
                    responseMsg = GetSignalsLayout();
                    break;
                default:
                    return false;
            }

            Simulator.SendMessage(responseMsg);

            return true;
        }

        private IMessage GetSignalsLayout()
        {
            // a constant 2 by 12 uint16 vector, so its 24 values fill the shape exactly
            Vector response=new Vector
            {
                Shape = new[]{2,12},
                Data = new ushort[]{0,0,1,3,6,10,15,21,28,36,45,55,55,65,74,82,89,95,100,104,107,109,110,110},
                DataType = VectorDataType.uint16
                
            };

            return new Message<Vector>(MessageType.Response, PayloadType.SignalsLayout,
                response, GetDeviceAddress());
        }
        
        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Air, Address);
        }
    }
}
