/*
 * Drives a Lawicel CANUSB adapter through its native API. Connect opens the handle at the
 * configured bit rate and registers a receive callback that turns each native frame into a
 * CanMessage and raises it through the base event. Write converts outgoing messages to native
 * frames and spaces them at least 2 ms apart. Disposal detaches the callback and closes the
 * handle.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Lawicel;
using Aldatro.DeviceInterface.Transport.Can;

namespace Aldatro.DeviceInterface.Api.Gadget.Can
{
    public class LawicelCanAdapter : CanAdapter
    {
        private readonly object @lock = new object();
        private uint handle;
        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable for as long as the
        /// adapter lives.
        /// </summary>
        private CANUSB.CANMsgCallbackDef readCallback;
        private readonly Stopwatch stopWatch;
        private long timeSinceWriteStopwatchStart = 0;

        internal LawicelCanAdapter(string id, CanManager canManager)
            : base(id, canManager)
        {
            this.stopWatch = new Stopwatch();
            this.stopWatch.Start();
        }

        protected override bool IsOpen { get; set; }

        public override CanStatus GetStatus()
        {
            return (CanStatus)CANUSB.canusb_Status(this.handle);
        }

        /// <summary>
        /// Calling it again once open does nothing; every actual open first waits one second.
        /// </summary>
        internal override void Connect()
        {
            lock (this.@lock)
            {
                if (this.IsOpen)
                {
                    return;
                }

                Thread.Sleep(1000);
                this.handle = CANUSB.canusb_Open(this.Id, this.BaudrateKbps.ToString(), 0, 0xFFFFFFFF, 0);
                if (this.handle == 0)
                {
                    throw new DeviceInterfaceException("Could not open Can connection");
                }


                this.readCallback = ReceiveCallback;

                if (CANUSB.canusb_setReceiveCallBack(this.handle, this.readCallback) <= 0)
                    throw new DeviceInterfaceException("CAN: Couldn't assign rx callback");

                this.IsOpen = true;
            }
        }


        internal override void Write(CanMessage message)
        {
            // Spins until at least 2 ms have passed since the previous write started; for example,
            // a write at 10 ms lets the next one through at 12 ms.
            while (this.stopWatch.ElapsedMilliseconds < this.timeSinceWriteStopwatchStart + 2)
            {
                //Busywait
            }

            this.timeSinceWriteStopwatchStart = this.stopWatch.ElapsedMilliseconds;
            // Data must hold at least eight bytes from index 0, since ToUInt64 reads eight; Length
            // alone tells the adapter how many are valid.
            var msg = new CANUSB.CANMsg
            {
                id = (uint)message.Id,
                timestamp = 0,
                data = BitConverter.ToUInt64(message.Data, 0),
                len = (byte)message.Length,
                flags = 0
            };

            lock (this.@lock)
            {
                if (CANUSB.canusb_Write(this.handle, ref msg) <= 0)
                {
                    throw new DeviceInterfaceException("Failed to write can message to id " + message.Id);
                }
            }
        }


        protected override void DisposeManaged()
        {
            CANUSB.canusb_setReceiveCallBack(this.handle, null);
            CANUSB.canusb_Close(this.handle);


            base.DisposeManaged();
        }

        private void ReceiveCallback(ref CANUSB.CANMsgCallback msg)
        {
            var canMessage = new CanMessage((int)msg.id, BitConverter.GetBytes(msg.data), msg.len);
            this.RaiseMessageReceived(canMessage);
        }
    }
}
