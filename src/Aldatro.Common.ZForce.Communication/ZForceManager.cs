/*
 * Discovers zForce gadgets through DeviceInterfaceServices, keeps those it connects to, and raises
 * GadgetConnected and GadgetDisconnected. After MEF import, OnImportsSatisfied reads
 * configuration, creates the configured simulators and turns scanning on. Turning scanning on
 * subscribes to GadgetsChanged and starts a long-running UpdateGadgets loop, plus a CAN adapter
 * polling loop when CAN is enabled. OnGadgetsChanged queues each change event and signals an
 * AutoResetEvent. UpdateGadgets drains that queue, connects to new descriptors and drops gadgets
 * missing from the reported list, and the gadgets dictionary shared between these threads is
 * guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Common.Configuration;
using Aldatro.Common.Logging;
using Aldatro.DeviceInterface;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Gadget.Can;
using Aldatro.DeviceInterface.Api.Simulator;
using Aldatro.DeviceInterface.Transport.Can;
using LogLevel = Aldatro.DeviceInterface.Api.LogLevel;

namespace Aldatro.Common.ZForce.Communication
{
	[Export]
	public class ZForceManager : DisposableBase, ILoggable, IDeviceCommErrorNotifier, IPartImportsSatisfiedNotification
	{
		/// <summary>
		/// Filled in by MEF before OnImportsSatisfied runs, which is the only place it is read.
		/// </summary>
		[Import]
		IConfigurationServices configurationServices;

		private class LogWriter : ILoggable, ILogHandler
		{
			/// <summary>
			/// Adds the "NDI: " prefix and forwards the message to the log method for that level.
			/// Any level outside these four throws inside the device interface's logging callback.
			/// </summary>
			public void OnLogMessage(LogLevel logLevel, string message)
			{
				var msg = "NDI: " + message;
				switch (logLevel)
				{
					case LogLevel.Error:
						this.LogError(msg);
						break;
					case LogLevel.Warning:
						this.LogWarning(msg);
						break;
					case LogLevel.Info:
						this.LogInfo(msg);
						break;
					case LogLevel.Debug:
						this.LogDebug(msg);
						break;
					default:
						throw new ArgumentOutOfRangeException("logLevel", logLevel, null);
				}
			}
		}

		public ZForceManager()
		{
			deviceInterfaceServices = new DeviceInterfaceServices();
			deviceInterfaceServices.SetLogHandler(new LogWriter());
			deviceInterfaceServices.SetLogLevel(LogLevel.Warning);
		}

		/// <summary>
		/// These defaults hold only until OnImportsSatisfied overwrites them from configuration.
		/// UpdateGadgets reads them on every pass, and OnIsScanningEnabledChanged reads the CAN
		/// flag.
		/// </summary>
		public bool SerialConnectionEnabled { get; set; } = true;
		public bool HidConnectionEnabled { get; set; } = true;
		public bool CanConnectionEnabled { get; set; } = true;

		/// <summary>
		/// Keyed by each gadget's TransportDescriptor, which UpdateGadgets compares with descriptor
		/// connector strings.
		/// </summary>
		private readonly Dictionary<string, IZForceGadget> gadgets = new Dictionary<string, IZForceGadget>();
		/// <summary>
		/// Written only by the ScanForCanAdapters thread and exposed unlocked through CanAdapters.
		/// </summary>
		private readonly List<CanAdapter> canAdapters = new List<CanAdapter>();
		private readonly DeviceInterfaceServices deviceInterfaceServices;
		private readonly List<ISimulator> simulators = new List<ISimulator>();

		private Task canScanTask;
		private CancellationTokenSource canScanTaskCT;

		private Task updateGadgetsTask;
		private CancellationTokenSource updateGadgetsTaskCT;

		private IDeviceCommErrorNotifier deviceCommErrorNotifier;

		private bool isScanningEnabled;
		/// <summary>
		/// The setter calls OnIsScanningEnabledChanged even when the value is unchanged. That
		/// method only starts or stops work when updateGadgetsTask shows a real change.
		/// </summary>
		public bool IsScanningEnabled
		{
			get { return isScanningEnabled; }
			set
			{
				isScanningEnabled = value;
				OnIsScanningEnabledChanged();
			}
		}

		public event EventHandler<ZForceGadgetConnectionEventArgs> GadgetConnected;
		public event EventHandler<ZForceGadgetConnectionEventArgs> GadgetDisconnected;
		public IEnumerable<CanAdapter> CanAdapters => canAdapters;

		/// <summary>The simulated gadgets started from the configuration; disposing one makes its gadget go away.</summary>
		internal IEnumerable<ISimulator> Simulators => simulators;

		public void SetErrorNotifier(IDeviceCommErrorNotifier errorNotifier)
		{
			deviceCommErrorNotifier = errorNotifier;
		}

		public event EventHandler CanAdaptersChanged;

		/// <summary>
		/// Returns a copied array taken under the lock, so callers can enumerate it while the
		/// update loop adds or removes gadgets. When the argument is true, disabled gadgets are
		/// included too.
		/// </summary>
		public IEnumerable<IZForceGadget> GetGadgets(bool exposeOnlyLowLevelEnabled = false)
		{
			lock (gadgets)
				return gadgets.Values.Where(g => g.IsEnabled || exposeOnlyLowLevelEnabled).ToArray();
		}

		/// <summary>
		/// Searches only enabled gadgets, using an exact match on ConnectionDescriptor.
		/// </summary>
		public IZForceGadget GetGadgetFromConnectionDescriptor(string connectionDescriptor)
		{
			if (connectionDescriptor == null)
				return null;

			return GetGadgets().FirstOrDefault(g => g.ConnectionDescriptor == connectionDescriptor);
		}

		public IEnumerable<IZForceDevice> FindDevicesOnSerialPort(string targetPort)
		{
			return GetGadgetFromConnectionDescriptor("serial://" + targetPort)?.Devices
				   ?? Enumerable.Empty<IZForceDevice>();
		}

		public void ReportDeviceCommunicationError()
		{
			deviceCommErrorNotifier?.ReportDeviceCommunicationError();
		}

		public IEnumerable<string> GetAvailableGadgetConnectionStrings()
		{
			return deviceInterfaceServices.GetAvailableGadgets()
				.Select(g => g.GadgetConnectionDescriptor.Connector);
		}

		public IGadget ConnectToSerialPort(string port)
		{
			if (string.IsNullOrEmpty(port))
				return null;

			try
			{
				var gadgetDescriptor = deviceInterfaceServices.GetAvailableGadgets()
					.FirstOrDefault(g => g.GadgetConnectionDescriptor.Connector == port
						|| g.GadgetConnectionDescriptor.Connector == "serial://" + port);
				if (gadgetDescriptor == null)
					return null;
				return deviceInterfaceServices.ConnectAsync(gadgetDescriptor.GadgetConnectionDescriptor).Result;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Removes the entry under the lock and unsubscribes outside it, without disposing the
		/// gadget or raising events; UpdateGadgets does those steps itself. An unknown key is
		/// ignored.
		/// </summary>
		public void RemoveGadget(string port)
		{
			IZForceGadget gadget;
			lock (gadgets)
			{
				if (!gadgets.TryGetValue(port, out gadget))
					return;

				gadgets.Remove(port);
			}

			gadget.IsEnabledChanged -= OnGadgetIsEnabledChanged;
		}

		/// <summary>
		/// The flags must be read before IsScanningEnabled is set to true, because starting the
		/// scan checks CanConnectionEnabled and UpdateGadgets filters by the Serial and HID flags.
		/// </summary>
		public void OnImportsSatisfied()
		{
			SerialConnectionEnabled = configurationServices.GetModule<ZForceManagerConfiguration>().SerialConnectionEnabled;
			HidConnectionEnabled = configurationServices.GetModule<ZForceManagerConfiguration>().HidConnectionEnabled;
			CanConnectionEnabled = configurationServices.GetModule<ZForceManagerConfiguration>().CanConnectionEnabled;

			// the project's own simulated gadgets, where the configuration asks for them, each with the lighting device of its kind
			if (configurationServices.GetModule<ZForceManagerConfiguration>().CoreSimulator)
				simulators.Add(deviceInterfaceServices.SimulatorConfiguration.CreateSimulator("zForce Core Simulator", numCoreDevices: 1, numLightingDevices: 1));
			if (configurationServices.GetModule<ZForceManagerConfiguration>().AirSimulator)
				simulators.Add(deviceInterfaceServices.SimulatorConfiguration.CreateSimulator("zForce Air Simulator", numAirDevices: 1, numLightingDevices: 1));

			IsScanningEnabled = true;
		}

		/// <summary>
		/// Unsubscribes first so that no new events are queued, then disposes gadgets and
		/// simulators. The gadgets dictionary is not cleared, and no disconnection events are
		/// raised.
		/// </summary>
		protected override void DisposeManaged()
		{
			deviceInterfaceServices.GadgetsChanged -= OnGadgetsChanged;
			deviceInterfaceServices.StopListeningForGadgetEvents();

			foreach (var gadget in gadgets.Values)
				gadget.Dispose();

			foreach (var simulator in simulators)
				simulator.Dispose();

			// allow UpdateGadgets() to exit, if hanging at gadgetsChanged.WaitOne
			gadgetsChanged.Set();
			try
			{
				canScanTaskCT?.Cancel();
				updateGadgetsTaskCT?.Cancel();
				// Each task gets 1100 ms, just over the 1000 ms sleep and wait timeouts in the
				// loops, so a loop has time to see the cancellation. Exceptions from waiting are
				// only logged.
				canScanTask?.Wait(1100);
				updateGadgetsTask?.Wait(1100);
			}
			catch (Exception ex)
			{
				this.LogDebug("Failed to dispose: " + ex.Message);
			}

			base.DisposeManaged();
		}

		/// <summary>
		/// Work starts only when no update task exists. Stopping cancels both loops and waits for
		/// them without a timeout, so it blocks until each loop observes its token.
		/// </summary>
		private void OnIsScanningEnabledChanged()
		{
			if (isScanningEnabled)
			{
				if (updateGadgetsTask == null)
				{
					deviceInterfaceServices.GadgetsChanged += OnGadgetsChanged;
					deviceInterfaceServices.StartListeningForGadgetEvents();

					if (CanConnectionEnabled)
					{
						canScanTaskCT = new CancellationTokenSource();
						// LongRunning asks for a dedicated thread, because this loop sleeps and
						// polls for its whole life.
						canScanTask = Task.Factory.StartNew(() => ScanForCanAdapters(canScanTaskCT.Token),
							canScanTaskCT.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
					}

					updateGadgetsTaskCT = new CancellationTokenSource();
					updateGadgetsTask = Task.Factory.StartNew(() => UpdateGadgets(updateGadgetsTaskCT.Token),
						updateGadgetsTaskCT.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
				}
			}
			else
			{
				if (updateGadgetsTask != null)
				{
					deviceInterfaceServices.GadgetsChanged -= OnGadgetsChanged;
					deviceInterfaceServices.StopListeningForGadgetEvents();


					if (CanConnectionEnabled)
					{
						canScanTaskCT.Cancel();
						canScanTask.Wait();
						canScanTask = null;
					}

					updateGadgetsTaskCT.Cancel();
					updateGadgetsTask.Wait();
					updateGadgetsTask = null;
				}
			}
		}

		/// <summary>
		/// Filled by OnGadgetsChanged on the device interface's thread and drained by
		/// UpdateGadgets; both sides lock on the queue itself.
		/// </summary>
		private readonly Queue<GadgetsChangedEventArgs> gadgetChangedEvents = new Queue<GadgetsChangedEventArgs>();
		/// <summary>
		/// Auto-reset, so one Set wakes one WaitOne. Queued events are still drained in a loop, so
		/// several Sets that arrive together lose no events.
		/// </summary>
		private readonly AutoResetEvent gadgetsChanged = new AutoResetEvent(false);

		/// <summary>
		/// Returns a task that completes after the gadget is created, added and announced, or an
		/// already-completed task when the probe fails or throws. When TryCreate fails, the
		/// connected gadget is disposed instead of being kept. A fault inside the continuation
		/// surfaces through Task.WaitAll in UpdateGadgets.
		/// </summary>
		private Task TryConnectAndAddGadget(GadgetDescriptor gadgetDescriptor)
		{
			try
			{
				if (deviceInterfaceServices.ProbeGadget(gadgetDescriptor.GadgetConnectionDescriptor))
				{
					return deviceInterfaceServices.ConnectAsync(gadgetDescriptor.GadgetConnectionDescriptor)
						.ContinueWith(t =>
						{
							ZForceGadget zforceGadget;
							if (!ZForceGadget.TryCreate(out zforceGadget, t.Result, gadgetDescriptor, this))
							{
								t.Result?.Dispose();
								return;
							}
							AddGadget(zforceGadget);
							NotifyGadgetConnected(zforceGadget);
						});
				}
			}
			catch (Exception ex)
			{
				this.LogDebug("Failed to connect to " + gadgetDescriptor + ": " + ex.Message);
			}
			return Task.FromResult(0);
		}

		private void UpdateGadgets(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				// The 1000 ms timeout lets the loop check for cancellation even when no event
				// arrives.
				gadgetsChanged.WaitOne(1000);
				while (gadgetChangedEvents.Count > 0)
				{
					GadgetsChangedEventArgs args = null;
					lock (gadgetChangedEvents)
						args = gadgetChangedEvents.Dequeue();

					try
					{
						// Skips busy descriptors and connectors that are already registered, so
						// each pass connects only to new ones.
						var gadgetDescriptors = args.GadgetDescriptors
							.Where(d => !d.IsBusy && !gadgets.ContainsKey(d.GadgetConnectionDescriptor.Connector))
							.ToArray();
						if (!SerialConnectionEnabled)
						{
							gadgetDescriptors = gadgetDescriptors
								.Where(g => !g.GadgetConnectionDescriptor.Connector.StartsWith("serial://")).ToArray();
						}

						if (!HidConnectionEnabled)
						{
							gadgetDescriptors = gadgetDescriptors
								.Where(g => !g.GadgetConnectionDescriptor.Connector.StartsWith("usb-hid://"))
								.ToArray();
						}


						// Connects to all candidates at once and waits for every one to finish. A
						// fault becomes an AggregateException that is caught below, while gadgets
						// that connected successfully stay added.
						Task.WaitAll(gadgetDescriptors.Select(TryConnectAndAddGadget).ToArray());
					}
					catch (Exception ex)
					{
						this.LogDebug("Failed to connect to a device: " + ex.Message);
					}

					// Removal runs even when connecting failed, because it compares against the
					// event's full descriptor list.
					lock (gadgets)
					{
						var removedElements = new List<IZForceGadget>();
						foreach (var gadget in gadgets)
						{
							if (args.GadgetDescriptors.All(gd =>
								gd.GadgetConnectionDescriptor.Connector != gadget.Value.TransportDescriptor))
								removedElements.Add(gadget.Value);
						}

						foreach (var removedElement in removedElements)
						{
							// The removed gadgets are collected before this loop, so the
							// dictionary is not changed while it is being enumerated. RemoveGadget
							// takes the same lock again, which Monitor allows on the same thread.
							RemoveGadget(removedElement.TransportDescriptor);

							NotifyGadgetDisconnected(removedElement);
							removedElement.Dispose();
						}
					}
				}
			}
		}

		private void OnGadgetsChanged(object sender, GadgetsChangedEventArgs gadgetsChangedEventArgs)
		{
			lock (gadgetChangedEvents)
				gadgetChangedEvents.Enqueue(gadgetsChangedEventArgs);
			// Signalled after the enqueue, so the woken loop always finds the event already in the
			// queue.
			gadgetsChanged.Set();
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate TransportDescriptor, and that would fault the
		/// connect continuation.
		/// </summary>
		private void AddGadget(IZForceGadget gadget)
		{
			gadget.IsEnabledChanged += OnGadgetIsEnabledChanged;
			lock (gadgets)
			{
				gadgets.Add(gadget.TransportDescriptor, gadget);
			}
		}

		private void NotifyGadgetConnected(IZForceGadget gadget)
		{
			this.LogDebug("Adding gadget {0}", gadget.Name);
			GadgetConnected.Raise(this, new ZForceGadgetConnectionEventArgs(gadget));
		}

		/// <summary>
		/// The disconnect notification is passed to the gadget's internal operations before the
		/// public event is raised.
		/// </summary>
		private void NotifyGadgetDisconnected(IZForceGadget gadget)
		{
			this.LogDebug("Removing gadget {0}", gadget.Name);
			gadget.As<IZForceGadgetInternalOperations>(i => i.NotifyDisconnected());
			GadgetDisconnected.Raise(this, new ZForceGadgetConnectionEventArgs(gadget));
		}

		/// <summary>
		/// Turning IsEnabled on or off reuses the connect and disconnect notifications, while the
		/// gadget stays in the dictionary.
		/// </summary>
		private void OnGadgetIsEnabledChanged(object sender, EventArgs e)
		{
			var gadget = (IZForceGadget) sender;
			if (gadget.IsEnabled)
				NotifyGadgetConnected(gadget);
			else
				NotifyGadgetDisconnected(gadget);
		}

		/// <summary>
		/// Polls once a second and considers only the first adapter from each scan. When the first
		/// stored adapter reports disconnected, it is disposed and the list cleared. Any exception
		/// ends polling for good after it is logged.
		/// </summary>
		private void ScanForCanAdapters(CancellationToken cancellationToken)
		{
			try
			{
				while (!cancellationToken.IsCancellationRequested)
				{
					Thread.Sleep(1000);
					var newCanAdapters = deviceInterfaceServices.CanConfiguration.GetCanAdapters().ToArray();
					if (newCanAdapters.Any() && canAdapters.All(a => a.Id != newCanAdapters.First().Id))
					{
						canAdapters.Add(newCanAdapters.First());
						CanAdaptersChanged.Raise(this);
					}

					if (canAdapters.Any())
					{
						var status = canAdapters.First().GetStatus();

						if (status == CanStatus.CanStatusDisconnected)
						{
							canAdapters.First().Dispose();
							canAdapters.Clear();
							CanAdaptersChanged.Raise(this);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.LogError("scan for CAN adapters thread got exception :" + ex);
			}
		}
	}
}
