/*
 * Lists every serial port as a gadget and opens a channel for any connector in the serial scheme.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using Aldatro.DeviceInterface.Api.Gadget;

namespace Aldatro.DeviceInterface.Transport.Serial
{
    /// <summary>
    /// Gadgets on serial ports, with connection strings "serial://PORT".
    /// </summary>
    internal class SerialTransportManager : ITransportManager
    {
        public const string Scheme = "serial://";

        public IEnumerable<GadgetDescriptor> EnumerateGadgets()
        {
            // Ports sort as strings, so COM10 comes before COM3, and each gadget is named by its
            // port.
            return SerialPort.GetPortNames()
                .OrderBy(port => port)
                .Select(port => new GadgetDescriptor(port, false, new GadgetConnectionDescriptor(Scheme + port)))
                .ToArray();
        }

        public ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor)
        {
            var connector = connectionDescriptor.Connector;
            return connector != null && connector.StartsWith(Scheme)
                ? new SerialTransportChannel(connector.Substring(Scheme.Length))
                : null;
        }
    }
}
