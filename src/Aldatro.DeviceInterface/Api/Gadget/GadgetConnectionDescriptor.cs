using System;

namespace Aldatro.DeviceInterface.Api.Gadget
{
    public class GadgetConnectionDescriptor
    {
        internal GadgetConnectionDescriptor(string connectionString)
        {
            this.Connector = connectionString;
        }

        public string Connector { get; private set; }

        public static GadgetConnectionDescriptor FromString(string uri)
        {
            if (!uri.StartsWith("serial://") && !uri.StartsWith("usb-hid://"))
            {
                throw new ArgumentException("Malformed uri, must start with 'serial://' or 'usb-hid://'", uri);
            }

            return new GadgetConnectionDescriptor(uri);
        }
    }
}
