using System;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Serialization;
using HidSharp;

namespace Aldatro.DeviceInterface.Transport.UsbHid
{
    /// <summary>
    /// The input reports of a USB HID gadget. Requests are not sent: <see cref="SybeViaSerializer"/> answers them and
    /// keeps the enable and operation mode state, by which the signals and touches reports are passed on or dropped.
    /// </summary>
    internal class UsbHidTransportChannel : DisposableBase, ITransportChannel
    {
        private readonly HidDevice device;
        /// <summary>
        /// One instance serves both the caller and ReportSize, because its enable and mode state
        /// decides which reports pass; CreateSerializer must keep returning this instance.
        /// </summary>
        private readonly SybeViaSerializer serializer = new SybeViaSerializer();
        private HidStream stream;
        private Thread readThread;

        public UsbHidTransportChannel(HidDevice device)
        {
            this.device = device;
        }

        public event EventHandler<byte[]> DataReceived;

        public Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                if (!this.device.TryOpen(out this.stream))
                {
                    throw new DeviceInterfaceException("Could not open USB HID device " + this.device.DevicePath);
                }

                // Read blocks until a report arrives; the background thread does not keep the
                // process alive.
                this.stream.ReadTimeout = Timeout.Infinite;
                this.readThread = new Thread(this.ReadReports) { IsBackground = true, Name = "USB HID " + this.device.DevicePath };
                this.readThread.Start();
            });
        }

        public ISerializer CreateSerializer()
        {
            return this.serializer;
        }

        public void Send(byte[] data)
        {
            // The serializer writes no requests for this gadget.
        }

        protected override void DisposeManaged()
        {
            // Disposing the stream ends a blocked Read with an exception, which stops the read
            // thread.
            this.stream?.Dispose();
            base.DisposeManaged();
        }

        private void ReadReports()
        {
            // The buffer is reused, so each report raised is a copy.
            var buffer = new byte[this.device.GetMaxInputReportLength()];
            try
            {
                while (!this.IsDisposed)
                {
                    var count = this.stream.Read(buffer, 0, buffer.Length);
                    // The first byte is the report ID. A report is passed on only when at least
                    // its full size was read, and it is trimmed to that size.
                    var size = this.ReportSize(buffer[0]);
                    if (size > 0 && count >= size)
                    {
                        this.DataReceived.Raise(this, buffer.AsSpan(0, size).ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                // A read that fails after disposal is the normal way out and is not logged.
                if (!this.IsDisposed)
                {
                    LogManager.Get().LogWarning("USB HID read stopped: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The size of a report to pass on, or 0 for one that the serializer does not read or that is not enabled.
        /// </summary>
        private int ReportSize(byte reportId)
        {
            if (reportId == SybeViaSerializer.ReportIdSignals && this.serializer.SignalsEnabled())
            {
                return SybeViaSerializer.SignalsSize;
            }

            if (reportId == SybeViaSerializer.ReportIdTouches && this.serializer.TouchesEnabled())
            {
                return SybeViaSerializer.TouchesSize;
            }

            return 0;
        }
    }
}
