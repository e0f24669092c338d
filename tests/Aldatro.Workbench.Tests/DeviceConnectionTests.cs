/*
 * Connects to gadgets of the device interface's own simulator and checks what they report and
 * accept. Each test creates a simulator with a description and a number of core, air and lighting
 * devices, finds it among the available gadgets by that description, connects, and disposes both
 * the connection and the simulator when it ends. Three tests go through DeviceInterfaceServices
 * and its gadget API; the last builds the transport and MessageLayer by hand from a
 * SimulatorManager to send raw requests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Model.Enums;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Transport.Simulator;

using Xunit;

using AsicType = Aldatro.Products.Configuration.Model.AsicType;
using Version = Aldatro.DeviceInterface.Api.Version;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// Gadgets of the project's own simulator, through the device interface's transports, message layer and serializer.
	/// </summary>
	public class DeviceConnectionTests
	{
		[Fact]
		public async Task SimulatedGadgetIsListedAndConnectsWithTheDevicesItWasBuiltWith()
		{
			var services = new DeviceInterfaceServices();
			GadgetDescriptor descriptor;
			// Disposing the simulator at the end of this block removes the gadget, which the
			// asserts after it check.
			using (services.SimulatorConfiguration.CreateSimulator("listed", numCoreDevices: 1, numAirDevices: 2, numLightingDevices: 1))
			{
				// Chosen by description, so other simulators running at the same time do not
				// match.
				descriptor = Assert.Single(services.GetAvailableGadgets(), g => g.Description == "listed");
				Assert.True(services.ProbeGadget(descriptor.GadgetConnectionDescriptor));

				using (var gadget = await services.ConnectAsync(descriptor.GadgetConnectionDescriptor))
				{
					var count = await gadget.Platform.GetDeviceCountAsync();
					var information = (await gadget.Platform.GetDeviceInformationAsync()).PlatformInformation;
					var layout = await gadget.Air.GetSignalsLayoutAsync();

					// Worked from the simulator's arguments: 1 core + 2 air + 1 lighting gives
					// NumDevices 4, with no plus devices.
					Assert.Equal(new int?[] { 4, 1, 2, 0, 1 }, new[] { count.NumDevices, count.NumCoreDevices, count.NumAirDevices, count.NumPlusDevices, count.NumLightingDevices });
					// Five devices, one more than NumDevices counts.
					Assert.Equal(5, gadget.Devices.Count());
					Assert.Equal(AsicType.NN1001, information.AsicType);
					Assert.Equal(new[] { new Version(1, 0), new Version(1, 6) }, new[] { information.FirmwareVersion, information.ProtocolVersion });
					Assert.Equal(24, gadget.McuId.Length);
					// The air device's signals layout has 11 hotspots along its first dimension.
					Assert.Equal(11, layout.Hotspots.GetLength(0));
					// acknowledged, or it fails after 3 s
					await gadget.Lighting.SetLightingAsync(new byte[] { 1 }, new byte[] { 200, 200, 200 }, 1);
				}
			}

			// Once disposed the simulator is neither listed nor answers a probe of its old
			// connection descriptor.
			Assert.DoesNotContain(services.GetAvailableGadgets(), g => g.Description == "listed");
			Assert.False(services.ProbeGadget(descriptor.GadgetConnectionDescriptor));
		}

		[Fact]
		public async Task EnabledAirDeviceStreamsSignalsAndTouchesToTheCaller()
		{
			var services = new DeviceInterfaceServices();
			using (services.SimulatorConfiguration.CreateSimulator("streaming", numAirDevices: 1))
			using (var gadget = await services.ConnectAsync(services.GetAvailableGadgets().Single(g => g.Description == "streaming").GadgetConnectionDescriptor))
			{
				// Notifications keep arriving while the device streams; TrySetResult keeps only
				// the first of each kind.
				var signals = new TaskCompletionSource<Vector>();
				var touches = new TaskCompletionSource<TouchData>();
				gadget.Air.NotificationReceived += (sender, e) =>
				{
					if (e.Message.Payload is Vector vector)
						signals.TrySetResult(vector);
					if (e.Message.Payload is TouchData touchData)
						touches.TrySetResult(touchData);
				};

				// Signals mode is switched on, then detection is toggled on as well, so the device
				// streams both signal vectors and touch data.
				var operationModes = new OperationModeData(OperationMode.Signals, true);
				operationModes.ToggleOperationMode(OperationMode.Detection, true);
				await gadget.Air.SetOperationModeAsync(operationModes);
				// Streaming starts only once the device is enabled, after its modes are set.
				await gadget.Air.SetEnableAsync(EnableOptions.Enable);

				// The simulated air device sends 110 signal values; both waits give up after 2
				// seconds.
				Assert.Equal(110, (await signals.Task.WaitAsync(TimeSpan.FromSeconds(2))).Data.Length);
				var touch = Assert.Single((await touches.Task.WaitAsync(TimeSpan.FromSeconds(2))).Touches);
				// One simulated touch at 200, 200 with a size of 20.
				Assert.Equal(new[] { 200, 200, 20 }, new[] { touch.X, touch.Y, touch.SizeX });
				Assert.Equal(EnableOptions.Enable, (await gadget.Air.GetEnableAsync()).EnableOption);
			}
		}

		[Fact]
		public async Task SettingsWrittenToTheSimulatedDevicesAreReadBackWithTheFieldsTheyDidNotCarryKept()
		{
			var services = new DeviceInterfaceServices();
			using (services.SimulatorConfiguration.CreateSimulator("settings", numCoreDevices: 1))
			using (var gadget = await services.ConnectAsync(services.GetAvailableGadgets().Single(g => g.Description == "settings").GadgetConnectionDescriptor))
			{
				var core = gadget.Core;
				await core.SetTouchModeAsync(TouchMode.ClickOnTouch, 300, 12);
				await core.SetDoubleClickPreventionAsync(true, 250, 8);
				// This call carries only the time, so enabled and radius keep the values written
				// above: 400 replaces 250, while true and 8 stay.
				await core.SetDoubleClickPreventionAsync(time: 400);
				// Sides passed as null read back as 0 and 0; the last side carries only Outer 9,
				// so its Inner reads 0.
				await core.SetSnappingFilterAsync(true, new SnappingDistance { Inner = 1, Outer = 2 }, null, null, new SnappingDistance { Outer = 9 });
				// Only the tracked-touch count and the floating protection time are written;
				// NumberOfReportedTouches keeps the simulator's 2, and protection's Enabled reads
				// false.
				await core.SetDeviceConfigurationAsync(numberOfTrackedTouches: 5, floatingProtection: new FloatingProtection { Time = 40 });

				var touchMode = await core.GetTouchModeAsync();
				var doubleClick = await core.GetDoubleClickPreventionAsync();
				var snapping = await core.GetSnappingFilterAsync();
				var configuration = await core.GetDeviceConfigurationAsync();

				Assert.Equal(new object[] { TouchMode.ClickOnTouch, 300, 12 }, new object[] { touchMode.CurrentTouchMode, touchMode.ClickOnTouchTime, touchMode.ClickOnTouchRadius });
				Assert.Equal(new object[] { true, 400, 8 }, new object[] { doubleClick.Enabled, doubleClick.Time, doubleClick.Radius });
				Assert.Equal(new int?[] { 1, 2, 0, 0, 0, 9 }, new[] { snapping.Left.Inner, snapping.Left.Outer, snapping.Right.Inner, snapping.Right.Outer, snapping.Bottom.Inner, snapping.Bottom.Outer });
				Assert.Equal(new int?[] { 5, 2 }, new[] { configuration.NumberOfTrackedTouches, configuration.NumberOfReportedTouches });
				Assert.Equal(new object[] { false, 40 }, new object[] { configuration.FloatingProtection.Enabled, configuration.FloatingProtection.Time });
				Assert.NotNull((await gadget.Platform.GetI2CAddressAsync()).Address);
			}
		}

		[Fact]
		public async Task RequestToADeviceTheSimulatorLacksFailsWithTheDeviceInterfaceError()
		{
			// The simulator manager is used directly, beneath DeviceInterfaceServices, to get its
			// transport.
			var manager = new SimulatorManager();
			using (manager.SimulatorConfiguration.CreateSimulator("core only", numCoreDevices: 1))
			using (var channel = manager.TryCreateTransport(manager.EnumerateGadgets().Single().GadgetConnectionDescriptor))
			using (var messageLayer = new MessageLayer(channel, channel.CreateSerializer()))
			{
				// The transport is connected and the message layer initialised before any request
				// is sent.
				await channel.ConnectAsync();
				messageLayer.Init();

				// An air device it lacks; a core device that has no signals layout.
				foreach (var address in new[] { new DeviceAddress(DeviceType.Air, 0), new DeviceAddress(DeviceType.Core, 0) })
				{
					// Each request waits 200 ms; both must fail with DeviceInterfaceException
					// rather than time out silently or return a payload.
					await Assert.ThrowsAsync<DeviceInterfaceException>(() => messageLayer.SendRequest(
						new Message<Vector>(MessageType.Request, PayloadType.SignalsLayout, null, address), false, 200));
				}
			}
		}
	}
}
