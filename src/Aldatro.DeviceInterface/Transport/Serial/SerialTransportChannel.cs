/*
 * Carries a gadget's bytes over a serial port at 115200 baud. Send writes the bytes straight to
 * the port, and each port DataReceived event raises the bytes available at that moment.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;

using Aldatro.Common;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Serialization.Asn1;

namespace Aldatro.DeviceInterface.Transport.Serial
{
    /// <summary>
    /// The ASN.1 messages of a gadget on a serial port.
    /// </summary>
    internal class SerialTransportChannel : DisposableBase, ITransportChannel
    {
        private const int BaudRate = 115200;

        private readonly SerialPort serialPort;

        public SerialTransportChannel(string portName)
        {
            this.serialPort = new SerialPort(portName, BaudRate);
        }

        public event EventHandler<byte[]> DataReceived;

        public Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                this.serialPort.Open();
                // Bytes waiting from before the open are dropped so decoding starts with an empty
                // stream; the handler is attached only after that.
                this.serialPort.DiscardInBuffer();
                this.serialPort.DataReceived += this.OnDataReceived;
            });
        }

        public ISerializer CreateSerializer()
        {
            return new Asn1Serializer();
        }

        public void Send(byte[] data)
        {
            this.serialPort.Write(data, 0, data.Length);
        }

        protected override void DisposeManaged()
        {
            this.serialPort.DataReceived -= this.OnDataReceived;
            this.serialPort.Dispose();
            base.DisposeManaged();
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // A read can return fewer bytes than were announced, in which case the array is
            // trimmed to count; for example, 12 announced and 9 read gives a 9-byte array.
            var data = new byte[this.serialPort.BytesToRead];
            var count = this.serialPort.Read(data, 0, data.Length);
            // Nothing is raised when no byte was read.
            if (count > 0)
            {
                this.DataReceived.Raise(this, count == data.Length ? data : data.AsSpan(0, count).ToArray());
            }
        }
    }
}
