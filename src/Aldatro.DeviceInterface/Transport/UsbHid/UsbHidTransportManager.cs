using System;
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Serialization;
using HidSharp;

namespace Aldatro.DeviceInterface.Transport.UsbHid
{
    /// <summary>
    /// USB HID gadgets, with connection strings "usb-hid://DEVICEPATH": the HID devices whose input reports are the
    /// signals and touches reports that <see cref="SybeViaSerializer"/> reads.
    /// </summary>
    internal class UsbHidTransportManager : ITransportManager
    {
        public const string Scheme = "usb-hid://";

        public IEnumerable<GadgetDescriptor> EnumerateGadgets()
        {
            try
            {
                // ToArray runs the lazy query inside the try, so errors raised while filtering are
                // caught here too, and the result is an empty list.
                return DeviceList.Local.GetHidDevices()
                    .Where(IsGadget)
                    .Select(device => new GadgetDescriptor(Describe(device), false, new GadgetConnectionDescriptor(Scheme + device.DevicePath)))
                    .ToArray();
            }
            catch (Exception e)
            {
                LogManager.Get().LogDebug("USB HID devices could not be listed: " + e.Message);
                return Enumerable.Empty<GadgetDescriptor>();
            }
        }

        /// <summary>
        /// Returns null when the connector is null, has another scheme, or names a path that no
        /// current HID device has.
        /// </summary>
        public ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor)
        {
            var connector = connectionDescriptor.Connector;
            if (connector == null || !connector.StartsWith(Scheme))
            {
                return null;
            }

            var devicePath = connector.Substring(Scheme.Length);
            var device = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == devicePath);
            return device == null ? null : new UsbHidTransportChannel(device);
        }

        /// <summary>
        /// A device counts if any one input report matches either ID and size pair, so a device
        /// with only the touches report is listed. A descriptor that cannot be read makes it false.
        /// </summary>
        private static bool IsGadget(HidDevice device)
        {
            try
            {
                return device.GetReportDescriptor().InputReports.Any(r =>
                    (r.ReportID == SybeViaSerializer.ReportIdSignals && r.Length == SybeViaSerializer.SignalsSize) ||
                    (r.ReportID == SybeViaSerializer.ReportIdTouches && r.Length == SybeViaSerializer.TouchesSize));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Falls back to the device path when the product name cannot be read.
        /// </summary>
        private static string Describe(HidDevice device)
        {
            try
            {
                return device.GetProductName();
            }
            catch (Exception)
            {
                return device.DevicePath;
            }
        }
    }
}
