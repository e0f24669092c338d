/*
 * Describes how a gadget is reached over CAN: the adapter it sits on and the frame ids used to
 * send to it and receive from it.
 */
namespace Aldatro.DeviceInterface.Api.Gadget.Can
{
    public class CanConnectionDescriptor : GadgetConnectionDescriptor
    {
        public CanConnectionDescriptor(CanAdapter canAdapter, int txId, int rxId)
            : base("")
        {
            this.CanAdapter = canAdapter;
            this.TxId = txId;
            this.RxId = rxId;
        }

        public CanAdapter CanAdapter { get; private set; }

        public int TxId { get; private set; }

        public int RxId { get; private set; }
    }
}
