/*
 * Major.minor version value. Equality needs both parts to match and identical runtime types, so a
 * subclass instance never equals a base one. == still compares references because it is not
 * overloaded. The hash XORs the parts, so 1.2 and 2.1 share a hash but compare unequal.
 */
using System;

namespace Aldatro.DeviceInterface.Api {

    public class Version {

        public Version(int major, int minor) {
            this.Major = major;
            this.Minor = minor;
        }

        public int Major { get; internal set; }

        public int Minor { get; internal set; }

        public override bool Equals(Object obj) {
            if (obj == null || obj.GetType() != this.GetType())  {
                return false;
            }

            Version v = (Version)obj;

            return v.Major == this.Major && v.Minor == this.Minor;
        }

        public override int GetHashCode()  {
            return this.Major ^ this.Minor;
        }

        public override string ToString() {
            return String.Format("{0}.{1}", this.Major, this.Minor);
        }
    }
}
