/*
 * Wraps device types that the gadget builds from the platform's device count, each talking through
 * the shared message layer and addressed by its DeviceDescriptor. The lighting type turns its
 * arguments into one lighting request and the air type asks for a signals layout. The plus and
 * core types add nothing to what their base gives.
 */
using System;
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Api.Device
{
    internal class LightingDevice : Device, ILightingDevice
    {
        internal LightingDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }

        /// <summary>
        /// Any argument left null is sent as null in the payload; the request requires an
        /// acknowledgement and waits up to 3000 ms.
        /// </summary>
        public async Task SetLightingAsync(byte[] bitmask = null, byte[] state = null, float? globalIntensity = null)
        {
            var lightingData = new LightingData
            {
                Bitmask = bitmask,
                State = state,
                GlobalIntensity = globalIntensity
            };

            await this.messageLayer.SendRequest(new Message.Message<LightingData>(MessageType.Request, PayloadType.Lighting, lightingData, this.DeviceDescriptor.Address), true, 3000);
        }
    }

    internal class PlusDevice : ZForceDevice, IPlusDevice
    {
        internal PlusDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }
    }

    internal class AirDevice : ZForceDevice, IAirDevice
    {
        internal AirDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }

        /// <summary>
        /// Sends a signals-layout request with no payload, needing an acknowledgement within 3000
        /// ms.
        /// </summary>
        public async Task<SignalsLayout> GetSignalsLayoutAsync()
        {
            IMessage result =
                await
                this.messageLayer.SendRequest(
                    new Message.Message<SignalsLayout>(MessageType.Request, PayloadType.SignalsLayout, null, this.DeviceDescriptor.Address), true, 3000);

            // A bare Ack reply carries no layout, so the caller gets null; any other reply's
            // payload is cast to SignalsLayout, and a payload of another type throws
            // InvalidCastException.
            if (result.PayloadType == PayloadType.Ack)
            {
                return null;
            }

            return (SignalsLayout)result.Payload;
        }
    }

    internal class CoreDevice : ZForceDevice, ICoreDevice
    {
        internal CoreDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }
    }
}
