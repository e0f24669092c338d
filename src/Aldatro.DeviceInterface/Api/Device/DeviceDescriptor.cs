/*
 * Describes a device by its address and exposes the device type taken from that address. Equality
 * and hashing delegate to the address, so two descriptors built from the same type and index are
 * interchangeable as keys.
 */
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api.Device
{
    public class DeviceDescriptor
    {
        internal DeviceDescriptor(DeviceAddress address)
        {
            Address = address;
            // The type is copied once at construction, so it always matches Address.DeviceType.
            Type = address.DeviceType;
        }

        public DeviceAddress Address { get; }
        public DeviceType Type { get; }

        /// <summary>
        /// Public entry point, since the constructor is internal.
        /// </summary>
        public static DeviceDescriptor FromAddress(DeviceType type, int index)
        {            
            return new DeviceDescriptor(new DeviceAddress(type, index));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
                return false;

            return ((DeviceDescriptor) obj).Address.Equals(Address);
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

       
    }
}
