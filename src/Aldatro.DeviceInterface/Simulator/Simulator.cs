/*
 * Runs a simulated gadget in memory. The constructor builds one platform device, then the
 * requested numbers of core, air and lighting devices, and starts a 10 ms timer. Bytes that the
 * connected SimulatorTransportChannel sends arrive in Receive, wait there until whole messages
 * decode, and each request goes to the device with the same address. Devices answer through
 * SendMessage, which encodes the message with the message layer and delivers it to the current
 * channel. On each tick, every zForce device streams for the elapsed time, and tickLock keeps
 * ticks and request handling from running at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Aldatro.Common;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Simulator;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Serialization.Asn1;
using Aldatro.DeviceInterface.Transport.Simulator;

namespace Aldatro.DeviceInterface.Simulator
{
    // the project's own stand-in for a gadget: a platform with core, air and lighting devices that answer requests
    // and stream notifications, in the bytes of the real serializer
    internal class Simulator : DisposableBase, ISimulator
    {
        /// <summary>
        /// Tick passes the stopwatch's elapsed milliseconds rather than a tick count, so a skipped
        /// or late tick does not slow simulated time.
        /// </summary>
        private const int ClockPeriodMs = 10;

        private readonly List<SimulatorDevice> devices = new List<SimulatorDevice>();
        private readonly Asn1Serializer serializer = new Asn1Serializer();
        private readonly MessageLayer.MessageLayer writer;
        /// <summary>
        /// Holds bytes that have arrived but do not yet form a whole message, so a message split
        /// over several Send calls is completed here; it is guarded by locking the list itself.
        /// </summary>
        private readonly List<byte> received = new List<byte>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Timer clockTimer;
        /// <summary>
        /// Held while requests are handled and while a tick streams, so the two never overlap.
        /// </summary>
        private readonly object tickLock = new object();
        /// <summary>
        /// It is volatile because SendMessage reads it from timer and caller threads while Connect,
        /// Disconnect and dispose write it. Only the last channel to call Connect is connected.
        /// </summary>
        private volatile SimulatorTransportChannel channel;

        public Simulator(string description, int numCoreDevices, int numAirDevices, int numLightingDevices)
        {
            Description = description;
            writer = new MessageLayer.MessageLayer(serializer);

            devices.Add(new SimulatorPlatformDevice(this, 0));
            for (int i = 0; i < numCoreDevices; i++)
                devices.Add(new SimulatorCoreDevice(this, i));
            for (int i = 0; i < numAirDevices; i++)
                devices.Add(new SimulatorAirDevice(this, i));
            for (int i = 0; i < numLightingDevices; i++)
                devices.Add(new SimulatorLightingDevice(this, i));

            clockTimer = new Timer(Tick, null, ClockPeriodMs, ClockPeriodMs);
        }

        public event EventHandler Disposed;

        public string Description { get; }

        public IEnumerable<SimulatorDevice> Devices
        {
            get { return devices; }
        }

        // sends a message to the connected channel; it is lost when none is connected, as on a wire
        public void SendMessage(IMessage message)
        {
            // The field is read once, so a concurrent Disconnect cannot null it between the test
            // and the call.
            channel?.Deliver(writer.GetHex(message));
        }

        internal void Connect(SimulatorTransportChannel transportChannel)
        {
            // A later Connect replaces the earlier channel, which then gets no more messages.
            channel = transportChannel;
        }

        internal void Disconnect(SimulatorTransportChannel transportChannel)
        {
            // Only the connected channel can clear the field, so disposing a channel that was
            // already replaced leaves the newer one connected.
            if (channel == transportChannel)
                channel = null;
        }

        // the bytes a channel sent: each whole request goes to the device at its address
        internal void Receive(byte[] data)
        {
            // Requests are gathered under the buffer lock but handled after it is released, so
            // answers are produced outside that lock.
            var requests = new List<IMessage>();
            lock (received)
            {
                received.AddRange(data);
                // Decoding works on a copy, and the bytes up to the final position are then
                // removed from the list; for example, if decoding stops at 20 of 30 bytes, the
                // last 10 wait for the next call.
                var buffer = received.ToArray();
                int position = 0;
                try
                {
                    IMessage message;
                    // The loop ends at the end of the buffer or when Deserialize returns null for
                    // an incomplete message.
                    while (position < buffer.Length && (message = serializer.Deserialize(buffer, ref position, buffer.Length)) != null)
                        requests.Add(message);
                    received.RemoveRange(0, position);
                }
                catch (Exception e)
                {
                    LogManager.Get().LogWarning("Simulator " + Description + " dropped undecodable bytes: " + e.Message);
                    // On a decoding error every buffered byte is discarded, including any after
                    // the bad ones, while requests decoded before the error are still handled
                    // below.
                    received.Clear();
                }
            }

            // apart from the streaming, so that what was streamed before an answer arrives before it
            lock (tickLock)
            {
                // Only requests are dispatched; responses or notifications sent to the simulator
                // are decoded and dropped.
                foreach (var request in requests.Where(r => r.MessageType == MessageType.Request))
                {
                    // The first device whose full address equals the request's address gets the
                    // request.
                    var device = devices.FirstOrDefault(d => d.GetDeviceAddress().Equals(request.DeviceAddress));
                    if (device == null)
                        LogManager.Get().LogWarning("Simulator " + Description + " has no device " + request.DeviceAddress + " for " + request);
                    else if (!device.HandleMessage(request))
                        LogManager.Get().LogWarning("Simulator " + Description + " does not answer " + request);
                }
            }
        }

        protected override void DisposeManaged()
        {
            clockTimer.Dispose();
            channel = null;
            // Raised after the timer stops and the channel is released; SimulatorManager uses it
            // to remove the simulator from its list.
            Disposed.Raise(this);
            base.DisposeManaged();
        }

        private void Tick(object state)
        {
            // A tick that finds the lock taken, by request handling or by a tick still running, is
            // skipped instead of waiting, so timer callbacks do not pile up.
            if (!Monitor.TryEnter(tickLock))
                return;
            try
            {
                // Every device gets the same time within one tick.
                long simulationTime = clock.ElapsedMilliseconds;
                foreach (var device in devices.OfType<SimulatorzForceDevice>())
                    device.SendStreamingData(simulationTime);
            }
            catch (Exception e)
            {
                // The exception is logged rather than thrown, because an exception escaping a
                // timer callback ends the process; the next tick tries again.
                LogManager.Get().LogError("Simulator " + Description + " failed to stream: " + e.Message);
            }
            finally
            {
                Monitor.Exit(tickLock);
            }
        }
    }
}
