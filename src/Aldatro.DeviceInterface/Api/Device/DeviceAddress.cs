/*
 * Identifies a device by its type and an index, with value equality and hashing on both so that
 * separate instances with the same pair match.
 */
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api.Device
{
    public class DeviceAddress
    {
        public DeviceAddress(DeviceType deviceType, int index)
        {
            DeviceType = deviceType;
            Index = index;
        }

        public DeviceType DeviceType { get; }
        public int Index { get; }

        public override bool Equals(object obj)
        {
            // The exact type check means an instance of a derived type never equals a plain
            // DeviceAddress.
            if (obj == null || obj.GetType() != GetType())
                return false;
            DeviceAddress other = (DeviceAddress)obj;
            return other.Index == Index && other.DeviceType == DeviceType;
        }

        public override int GetHashCode()
        {
            // Equal addresses always hash alike, but distinct pairs can collide; a type with
            // numeric value 1 and index 3 gives 1 ^ 3 = 2.
            return (int) DeviceType ^ Index;
        }

        public override string ToString()
        {
            return string.Format("{0} : {1}", DeviceType, Index);
        }
    }
}
