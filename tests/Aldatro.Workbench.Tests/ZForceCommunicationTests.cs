using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The program's ZForceManager with the air simulator switched on through its configuration module (serial, USB HID and CAN off).
	/// </summary>
	public class ZForceCommunicationTests
	{
		private const string AirSimulatorConfiguration =
			@"{ ""modules"": { ""zforce-manager"": { ""airSimulator"": true, ""serialConnectionEnabled"": false, ""hidConnectionEnabled"": false, ""canConnectionEnabled"": false } } }";

		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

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
					Interlocked.Increment(ref count);
					first.TrySetResult(e.Data);
				};

				await digitizer.ApplyModes(new[] { ChannelDataType.Signals });
				digitizer.IsDataStreamEnabled = true;

				var data = Assert.IsType<ZForceHotspotsSignalsData>(await first.Task.WaitAsync(Timeout));
				Assert.True(signals.IsActive);
				Assert.Equal(110, data.Samples.Length);
				Assert.Equal(110, data.FormatDescriptor.HotspotDescriptors.Length);

				await digitizer.EnableNumSamplesAsync(false, 0);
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
				manager.GadgetDisconnected += (sender, e) => disconnected.TrySetResult(e.Gadget);

				Assert.Single(manager.Simulators).Dispose();

				Assert.Same(gadget, await disconnected.Task.WaitAsync(Timeout));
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
			Assert.Equal("zForce Air Simulator (00)", gadget.Name);
			return gadget;
		}
	}
}
