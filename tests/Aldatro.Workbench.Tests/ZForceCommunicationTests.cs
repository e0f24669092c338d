/*
 * Starts the program's parts with simulator configurations, then checks what ZForceManager
 * connects, the air digitizer's signal stream, its device information and the disconnect event.
 * Each test builds and disposes its own Parts, so its manager and simulators end with it.
 * ConnectedGadget subscribes to GadgetConnected and waits up to Timeout for the air simulator's
 * gadget, which the other tests then drive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;

using Newtonsoft.Json.Linq;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The program's ZForceManager with the simulators switched on through its configuration module (serial, USB HID and CAN off).
	/// </summary>
	public class ZForceCommunicationTests
	{
		/// <summary>
		/// Only the air simulator is on; serial, HID and CAN are off, so no machine port is probed.
		/// </summary>
		private const string AirSimulatorConfiguration =
			@"{ ""modules"": { ""zforce-manager"": { ""airSimulator"": true, ""serialConnectionEnabled"": false, ""hidConnectionEnabled"": false, ""canConnectionEnabled"": false } } }";

		/// <summary>
		/// Every wait here fails with TimeoutException after 5 s instead of hanging.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

		[Fact]
		public async Task ShippedConfigurationStartsTheSimulatedCoreAndAirGadgetsEachWithALightingDevice()
		{
			// the shipped configuration with serial, USB HID and CAN off, so that no port of the machine is probed
			JObject configuration;
			using (var reader = new StreamReader(typeof(ZForceManager).Assembly.GetManifestResourceStream("Aldatro.Workbench.Application.config.json")))
				configuration = JObject.Parse(reader.ReadToEnd());
			// Clearing the three connection flags in the loaded JSON keeps the shipped simulator
			// settings and drops real ports.
			foreach (var connection in new[] { "serialConnectionEnabled", "hidConnectionEnabled", "canConnectionEnabled" })
				configuration["modules"]["zforce-manager"][connection] = false;

			using (var parts = new Parts(configuration.ToString()))
			{
				var manager = parts.Get<ZForceManager>();
				// Waits until both simulated gadgets have connected.
				await GadgetManagerFixture.WaitUntilAsync(() => manager.GetGadgets().Count() == 2);

				// Sorting by name puts Air before Core, matching the order of the expected arrays.
				var gadgets = manager.GetGadgets().OrderBy(g => g.Name).ToArray();
				// The part of the name from " (" onward varies, so only the prefix is compared.
				Assert.Equal(new[] { "zForce Air Simulator", "zForce Core Simulator" }, gadgets.Select(g => g.Name.Substring(0, g.Name.IndexOf(" ("))));
				Assert.Equal(new[] { typeof(ZForceAirDigitizer), typeof(ZForceLightingDevice) }, gadgets[0].Devices.Select(d => d.GetType()));
				Assert.Equal(new[] { typeof(ZForceCoreDigitizer), typeof(ZForceLightingDevice) }, gadgets[1].Devices.Select(d => d.GetType()));
			}
		}

		[Fact]
		public async Task ConnectedAirGadgetStreamsHotspotSignalsOnItsChannelUntilTheStreamIsSwitchedOff()
		{
			using (var parts = new Parts(AirSimulatorConfiguration))
			{
				var digitizer = Assert.IsType<ZForceAirDigitizer>(Assert.Single((await ConnectedGadget(parts)).Digitizers));
				var signals = digitizer.Outputs.Single(c => c.DataType == ChannelDataType.Signals);
				var count = 0;
				var first = new TaskCompletionSource<IChannelData>();
				signals.Data += (sender, e) =>
				{
					// The handler runs off the test thread, hence Interlocked here and
					// Volatile.Read below.
					Interlocked.Increment(ref count);
					first.TrySetResult(e.Data);
				};

				await digitizer.ApplyModes(new[] { ChannelDataType.Signals });
				digitizer.IsDataStreamEnabled = true;

				var data = Assert.IsType<ZForceHotspotsSignalsData>(await first.Task.WaitAsync(Timeout));
				Assert.True(signals.IsActive);
				// 110 samples, with one hotspot descriptor each.
				Assert.Equal(110, data.Samples.Length);
				Assert.Equal(110, data.FormatDescriptor.HotspotDescriptors.Length);

				await digitizer.EnableNumSamplesAsync(false, 0);
				// 100 ms lets frames already in flight arrive; over the next 300 ms the count must
				// stay the same.
				await Task.Delay(100);
				var countWhenSwitchedOff = Volatile.Read(ref count);
				await Task.Delay(300);
				Assert.Equal(countWhenSwitchedOff, Volatile.Read(ref count));
				Assert.False(digitizer.IsDataStreamEnabled);
			}
		}

		[Fact]
		public async Task DeviceInformationIsReadThroughTheSafeGetter()
		{
			using (var parts = new Parts(AirSimulatorConfiguration))
			{
				var digitizer = (ZForceDigitizer)Assert.Single((await ConnectedGadget(parts)).Digitizers);

				var information = (await digitizer.GetDeviceInformationAsyncSafe()).DeviceInformation;

				Assert.Equal(new[] { 110 }, information.NumSignalsPerAxis);
				Assert.Equal(100, information.PhysicalWidth);
			}
		}

		[Fact]
		public async Task SimulatedGadgetThatGoesAwayRaisesGadgetDisconnected()
		{
			using (var parts = new Parts(AirSimulatorConfiguration))
			{
				var gadget = await ConnectedGadget(parts);
				var manager = parts.Get<ZForceManager>();
				var disconnected = new TaskCompletionSource<IZForceGadget>();
				// Starts true, so a false afterwards proves the handler ran while the gadget was
				// not yet disposed.
				var disposedWhenHandedOver = true;
				manager.GadgetDisconnected += (sender, e) =>
				{
					disposedWhenHandedOver = ((ZForceGadget)e.Gadget).IsDisposed;
					disconnected.TrySetResult(e.Gadget);
				};

				// Disposing the only simulator takes its gadget away, which raises
				// GadgetDisconnected.
				Assert.Single(manager.Simulators).Dispose();

				Assert.Same(gadget, await disconnected.Task.WaitAsync(Timeout));
				Assert.False(disposedWhenHandedOver);
				// Passing true to GetGadgets lists nothing once the gadget is gone.
				Assert.Empty(manager.GetGadgets(true));
			}
		}

		// the gadget of the air simulator, as the manager's GadgetConnected hands it over
		private static async Task<IZForceGadget> ConnectedGadget(Parts parts)
		{
			var connected = new TaskCompletionSource<IZForceGadget>();
			var manager = parts.Get<ZForceManager>();
			manager.GadgetConnected += (sender, e) => connected.TrySetResult(e.Gadget);

			var gadget = await connected.Task.WaitAsync(Timeout);
			Assert.StartsWith("zForce Air Simulator (", gadget.Name);
			return gadget;
		}
	}
}
