/*
 * Gives one entry point for finding, probing and connecting to gadgets over the serial, USB HID,
 * simulator and CAN transports. Each public call walks the transport manager list built in the
 * constructor. Enumeration merges the gadgets of every manager, while connecting and probing hand
 * the descriptor to the first manager that yields a transport channel. A background polling loop,
 * driven by the start and stop listening methods, re-enumerates every 500 ms and raises
 * GadgetsChanged when the set of descriptors differs from the previous pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Gadget.Can;
using Aldatro.DeviceInterface.Api.Simulator;
using Aldatro.DeviceInterface.Common;
using Aldatro.DeviceInterface.Transport;
using Aldatro.DeviceInterface.Transport.Can;
using Aldatro.DeviceInterface.Transport.Serial;
using Aldatro.DeviceInterface.Transport.Simulator;
using Aldatro.DeviceInterface.Transport.UsbHid;

namespace Aldatro.DeviceInterface.Api {
    public class DeviceInterfaceServices {

        /// <summary>
        /// Order matters: ConnectAsync and ProbeGadget stop at the first manager whose
        /// TryCreateTransport returns a channel, so a descriptor accepted by two managers goes to
        /// the earlier one.
        /// </summary>
        private readonly List<ITransportManager> transportManagers;

        public DeviceInterfaceServices() {

            CanManager canManager = new CanManager();
            SimulatorManager simulatorManager = new SimulatorManager();

            // Both configurations come from the same manager instances placed in the list below,
            // so changes made through them act on the managers that are enumerated and connected.
            this.SimulatorConfiguration = simulatorManager.SimulatorConfiguration;
            this.CanConfiguration = canManager.CanConfiguration;

            this.transportManagers = new List<ITransportManager> {
                new SerialTransportManager(),
                new UsbHidTransportManager(),
                simulatorManager,
                canManager
            };
        }

        /// <summary>
        /// Set by StartListeningForGadgetEvents and cleared by StopListeningForGadgetEvents; a
        /// non-null task marks the polling loop as running.
        /// </summary>
        private Task gadgetEventListenerTask;
        private CancellationTokenSource gadgetEventListenerCT;

        public event EventHandler<GadgetsChangedEventArgs> GadgetsChanged;

        public SimulatorConfiguration SimulatorConfiguration { get; }

        public CanConfiguration CanConfiguration { get; }

        public IEnumerable<GadgetDescriptor> GetAvailableGadgets() {
            // SelectMany defers the work: managers are queried each time the result is iterated,
            // not when this method returns.
            return this.transportManagers.SelectMany(t => t.EnumerateGadgets());
        }

        public Task<IGadget> ConnectAsync(GadgetConnectionDescriptor connectionDescriptor) {
            // The whole search runs on the thread pool, so an unrecognized descriptor surfaces as
            // a faulted task carrying DeviceInterfaceException rather than as a synchronous throw.
            return Task.Run<IGadget>(async () => {
                foreach (ITransportManager transportManager in this.transportManagers) {
                    ITransportChannel transportChannel = transportManager.TryCreateTransport(connectionDescriptor);
                    if (transportChannel != null) {
                        return await Gadget.Gadget.ConnectAsync(transportChannel);
                    }
                }

                throw new DeviceInterfaceException("Unrecognized protocol: " + connectionDescriptor);
            });
        }

        /// <summary>
        /// Only the first manager that creates a channel is probed, and its result is returned even
        /// when false; false also means no manager recognized the descriptor.
        /// </summary>
        public bool ProbeGadget(GadgetConnectionDescriptor connectionDescriptor) {
            foreach (ITransportManager transportManager in this.transportManagers) {
                ITransportChannel transportChannel = transportManager.TryCreateTransport(connectionDescriptor);

                if (transportChannel != null) {
                    return Gadget.Gadget.ProbeGadget(transportChannel);
                }
            }

            return false;
        }

        public void StartListeningForGadgetEvents() {
            // A second call while the loop is running does nothing.
            if (this.gadgetEventListenerTask != null) {
                return;
            }

            this.gadgetEventListenerCT = new CancellationTokenSource();
            var token = this.gadgetEventListenerCT.Token;
            // LongRunning asks for a dedicated thread because the loop blocks in Thread.Sleep for
            // its whole life; passing the token to StartNew keeps a task cancelled before it
            // starts from running.
            this.gadgetEventListenerTask = Task.Factory.StartNew(() => {
                    this.ListenForGadgetEvents(token);
                },
               this.gadgetEventListenerCT.Token,
               TaskCreationOptions.LongRunning,
               TaskScheduler.Default);
        }


        public void StopListeningForGadgetEvents() {
            if (this.gadgetEventListenerTask == null) {
                return;
            }

            // The loop is not awaited: it exits at its next token check, so a pass already under
            // way may still raise GadgetsChanged. Nulling the task lets a later start create a
            // fresh loop.
            this.gadgetEventListenerCT.Cancel();
            this.gadgetEventListenerTask = null;
        }

        public void SetLogLevel(LogLevel logLevel) {
            // Forwarded to LogManager.Get() rather than held on this instance.
            LogManager.Get().SetLogLevel(logLevel);
        }

        public void SetLogHandler(ILogHandler logHandler) {
            LogManager.Get().SetLogHandler(logHandler);
        }

        private void ListenForGadgetEvents(CancellationToken cancellationToken) {

            List<GadgetDescriptor> currentGadgets = new List<GadgetDescriptor>();
            List<GadgetDescriptor> previousGadgets = new List<GadgetDescriptor>();

            // previousGadgets starts empty, so the first pass raises GadgetsChanged if any gadget
            // is present and stays silent if none is.
            while (!cancellationToken.IsCancellationRequested) {

                currentGadgets.Clear();
                foreach (ITransportManager transportManager in this.transportManagers) {
                    currentGadgets.AddRange(transportManager.EnumerateGadgets());
                }

                this.NotifyGadgetListChanges(currentGadgets, previousGadgets);

                // Copied because currentGadgets is cleared and refilled on the next pass; sharing
                // the reference would make both lists identical and hide every change.
                previousGadgets = new List<GadgetDescriptor>(currentGadgets);

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Compares as sets through Contains, so GadgetDescriptor equality decides. Example: old
        /// [A, B] and new [B, A] raise nothing, while new [A] raises because B is gone. A change
        /// only in duplicate counts is not detected.
        /// </summary>
        private void NotifyGadgetListChanges(ICollection<GadgetDescriptor> newGadgetlist, ICollection<GadgetDescriptor> oldGadgetList) {
            bool changes = false;

            foreach (GadgetDescriptor newGadget in newGadgetlist) {
                if (!oldGadgetList.Contains(newGadget)) {
                    changes = true;
                }
            }

            foreach (GadgetDescriptor oldGadget in oldGadgetList) {
                if (!newGadgetlist.Contains(oldGadget)) {
                    changes = true;
                }
            }

            if (changes) {
                this.GadgetsChanged.Raise(this, new GadgetsChangedEventArgs(newGadgetlist));
            }
        }
    }
}
