using System;
using System.Linq;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Simulator
{
    // a device of a simulated gadget, at an address of its own kind
    internal abstract class SimulatorDevice
    {
        protected SimulatorDevice(Simulator simulator, int address)
        {
            Simulator = simulator;
            Address = address;
        }

        public Simulator Simulator { get; }

        public int Address { get; }

        public abstract DeviceAddress GetDeviceAddress();

        /// <summary>
        /// Simulator goes through this entry point to reach the protected handler.
        /// </summary>
        internal bool HandleMessage(IMessage message)
        {
            return HandleDeviceMessage(message);
        }

        // answers a request through Simulator.SendMessage; false when the device can't answer it
        protected abstract bool HandleDeviceMessage(IMessage message);

        protected IMessage Response<T>(PayloadType payloadType, T payload)
        {
            return new Message<T>(MessageType.Response, payloadType, payload, GetDeviceAddress());
        }

        // a setting written: the fields it carries replace the stored ones, a nested value's fields the same way
        protected static object Merge(object stored, object written)
        {
            // Properties come from the written object's type, so the stored object must be of that
            // type or derive from it. Only writable properties are taken.
            foreach (var property in written.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var value = property.GetValue(written);
                var current = property.GetValue(stored);
                // A null field leaves the stored one. Value types and arrays replace it whole, and
                // other objects merge field by field into the stored one when it has one.
                if (value != null)
                    property.SetValue(stored, current == null || value is ValueType || value is Array ? value : Merge(current, value));
            }

            // The stored object itself is updated in place and returned.
            return stored;
        }
    }
}
