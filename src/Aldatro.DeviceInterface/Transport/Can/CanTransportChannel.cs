/*
 * Carries a gadget's bytes over a CAN adapter. Send cuts them into frames with the transmit id.
 * After ConnectAsync, data from received frames with the receive id is raised as DataReceived.
 */
using System;
using System.Threading.Tasks;

using Aldatro.Common;
using Aldatro.DeviceInterface.Api.Gadget.Can;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Serialization.Asn1;

namespace Aldatro.DeviceInterface.Transport.Can
{
    /// <summary>
    /// The ASN.1 messages of a gadget on a CAN adapter: the bytes go out in frames of 8 with the gadget's transmit id,
    /// and the data of the frames with its receive id come in.
    /// </summary>
    internal class CanTransportChannel : DisposableBase, ITransportChannel
    {
        private readonly CanAdapter canAdapter;
        private readonly int txId;
        private readonly int rxId;

        public CanTransportChannel(CanAdapter canAdapter, int txId, int rxId)
        {
            this.canAdapter = canAdapter;
            this.txId = txId;
            this.rxId = rxId;
        }

        public event EventHandler<byte[]> DataReceived;

        public Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                this.canAdapter.Connect();
                // The handler is attached only after Connect returns, on a worker thread, and
                // DisposeManaged removes it.
                this.canAdapter.MessageReceived += this.OnMessageReceived;
            });
        }

        public ISerializer CreateSerializer()
        {
            return new Asn1Serializer();
        }

        public void Send(byte[] data)
        {
            for (var offset = 0; offset < data.Length; offset += CanMessage.MaxLength)
            {
                // For example, 20 bytes go out as frames carrying 8, 8 and 4 data bytes; an empty
                // array sends no frame.
                var length = Math.Min(CanMessage.MaxLength, data.Length - offset);
                // Every frame array is 8 bytes long, and bytes past length stay zero.
                var frame = new byte[CanMessage.MaxLength];
                Array.Copy(data, offset, frame, 0, length);
                this.canAdapter.Write(new CanMessage(this.txId, frame, length));
            }
        }

        protected override void DisposeManaged()
        {
            this.canAdapter.MessageReceived -= this.OnMessageReceived;
            base.DisposeManaged();
        }

        private void OnMessageReceived(object sender, CanMessageEventArgs e)
        {
            // Frames with any other id are ignored.
            if (e.Message.Id == this.rxId)
            {
                // Only the counted bytes are raised, as a new array, so frame padding never
                // reaches the decoder.
                this.DataReceived.Raise(this, e.Message.Data.AsSpan(0, e.Message.Length).ToArray());
            }
        }
    }
}
