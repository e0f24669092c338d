using System;
using System.Threading.Tasks;

using Aldatro.DeviceInterface.Serialization;

namespace Aldatro.DeviceInterface.Transport
{
    /// <summary>
    /// A byte channel to a gadget (serial port, USB HID, CAN, simulator).
    /// </summary>
    internal interface ITransportChannel : IDisposable
    {
        /// <summary>
        /// Raised with the bytes received from the gadget; a message may come in several parts.
        /// </summary>
        event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// Opens the connection; data is received only once this completes.
        /// </summary>
        Task ConnectAsync();

        /// <summary>
        /// The serializer of the gadget's message format on this channel.
        /// </summary>
        ISerializer CreateSerializer();

        /// <summary>
        /// The bytes of one serialized message; a channel may split them into frames.
        /// </summary>
        void Send(byte[] data);
    }
}
