using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.Storage;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;
using Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The program's parts with the core and air simulators on, as the shipped configuration has them (serial, USB HID and
	/// CAN off), a workspace in a temporary folder with the Gadget Manager project and its view model, and the simulated
	/// gadgets once connected. It answers the create-gadget request as the shell's dialog does: the requested gadget (or a
	/// connected one), named <see cref="GadgetName"/>.
	/// </summary>
	internal sealed class GadgetManagerFixture : IDisposable
	{
		/// <summary>
		/// Every gadget created through the request handler gets this name.
		/// </summary>
		public const string GadgetName = "Air Gadget";

		public const string Configuration =
			@"{ ""modules"": {
				""zforce-manager"": { ""coreSimulator"": true, ""airSimulator"": true, ""serialConnectionEnabled"": false, ""hidConnectionEnabled"": false, ""canConnectionEnabled"": false },
				""gadget-manager"": { ""sizeRestrictionEnabled"": true, ""detectionModeEnabled"": true, ""deviceInformationSectionEnabled"": true,
					""deviceControlPanelDeviceSelectionEnabled"": true, ""deviceControlPanelModeDetectionEnabled"": true, ""deviceControlPanelModePdSignalsEnabled"": true,
					""deviceControlPanelModeLedLevelsEnabled"": true, ""deviceControlPanelModeDetectionHidEnabled"": true, ""deviceControlPanelModeGesturesEnabled"": true,
					""gadgetControlPanelSectionEnabled"": true, ""createGadgetNotificationEnabled"": true } } }";

		public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly WorkspaceViewModel tree;

		/// <summary>
		/// Private: StartAsync builds the fixture and waits for the gadgets to connect.
		/// </summary>
		private GadgetManagerFixture()
		{
			Directory.CreateDirectory(folder);
			Parts = new Parts(Configuration);
			// The store file lies in the temporary folder, so Dispose removes it with the
			// workspace.
			Parts.Container.ComposeExportedValue<IApplicationStoreServices>(new ApplicationStoreServices(Path.Combine(folder, "store.json")));
			Parts.Container.ComposeExportedValue<IWorkbenchServices>(new Workbench());
			Manager = Parts.Get<ZForceManager>();
			// Gadgets are told apart by name prefix: a name starting with "zForce Core" completes
			// the core source, any other name the air one. TrySetResult keeps only the first of
			// each.
			Manager.GadgetConnected += (sender, e) => (e.Gadget.Name.StartsWith("zForce Core") ? CoreGadgetConnected : GadgetConnected).TrySetResult(e.Gadget);
			Parts.Get<INotificationServices>().NotificationPublished += (sender, e) =>
			{
				// Only activatable notifications complete this; the first one is kept.
				if ((e.Notification as BasicNotification)?.IsActivatable == true)
					NewGadgetNotification.TrySetResult((BasicNotification)e.Notification);
			};
			var gadgets = Parts.Get<IVirtualGadgetServices>();
			// A null descriptor falls back to the first connected gadget. With no gadget
			// connected, null is passed on.
			gadgets.CreateGadgetRequested += (sender, descriptor) => gadgets.CompleteCreateGadgetRequest(GadgetName, descriptor ?? Manager.GetGadgets().FirstOrDefault()?.ConnectionDescriptor);

			var workspace = Parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			Project = (GadgetManagerProject)Parts.AddProject(workspace, workspace, GadgetManagerProjectConstants.ProjectId, folder, "Gadget Manager");
			tree = Parts.OpenWorkspace(workspace);
			ProjectViewModel = (GadgetManagerProjectViewModel)tree.ProjectViewModels.Single();
		}

		public Parts Parts { get; }

		public ZForceManager Manager { get; }

		public GadgetManagerProject Project { get; }

		public GadgetManagerProjectViewModel ProjectViewModel { get; }

		/// <summary>The simulated air gadget, once connected.</summary>
		public IZForceGadget Gadget { get; private set; }

		/// <summary>The simulated core gadget, once connected.</summary>
		public IZForceGadget CoreGadget { get; private set; }

		/// <summary>The first notification the Gadget Manager posts that creates a virtual gadget when activated.</summary>
		public TaskCompletionSource<BasicNotification> NewGadgetNotification { get; } = new TaskCompletionSource<BasicNotification>();

		private TaskCompletionSource<IZForceGadget> GadgetConnected { get; } = new TaskCompletionSource<IZForceGadget>();

		private TaskCompletionSource<IZForceGadget> CoreGadgetConnected { get; } = new TaskCompletionSource<IZForceGadget>();

		/// <summary>Starts the fixture and waits for the simulated gadgets to connect.</summary>
		public static async Task<GadgetManagerFixture> StartAsync()
		{
			var fixture = new GadgetManagerFixture();
			try
			{
				// The air gadget first, then the core one; each wait is bounded by Timeout.
				fixture.Gadget = await fixture.ConnectedAsync(fixture.GadgetConnected, "zForce Air");
				fixture.CoreGadget = await fixture.ConnectedAsync(fixture.CoreGadgetConnected, "zForce Core");
				return fixture;
			}
			catch
			{
				// Without this, a start that fails or times out would leave the parts running and
				// the temporary folder behind.
				fixture.Dispose();
				throw;
			}
		}

		/// <summary>Requests a virtual gadget for the connected gadget (the air one unless given) and gives its node: the devices, their channels and a recorder are made with it.</summary>
		public VirtualZForceGadgetProjectItemViewModel CreateVirtualGadget(IZForceGadget gadget = null)
		{
			Project.RequestCreateGadget((gadget ?? Gadget).ConnectionDescriptor);
			// Relies on the new node already being in the tree when the request returns, as the
			// last virtual gadget node.
			return ProjectViewModel.ChildNodeViewModels.OfType<VirtualZForceGadgetProjectItemViewModel>().Last();
		}

		/// <summary>Switches the device's signals (PD signals unless given) on and gives the virtual channel they arrive on.</summary>
		public static async Task<VirtualZForceChannelProjectItem> StreamSignalsAsync(VirtualZForceDeviceProjectItem device, DigitizerMode mode = DigitizerMode.PdSignals)
		{
			var signals = device.Outputs.OfType<VirtualZForceChannelProjectItem>().Single(c => c.DataType == ChannelDataType.Signals);
			var active = new TaskCompletionSource<bool>();
			// Subscribed before SetMode so an activation raised during SetMode is not missed. The
			// device is enabled only once the channel is active.
			signals.IsActiveChanged += (sender, e) => { if (signals.IsActive) active.TrySetResult(true); };
			device.SetMode(mode);
			await active.Task.WaitAsync(Timeout);
			device.SetEnabled(true);
			return signals;
		}

		/// <summary>Waits for the next data sample of a channel.</summary>
		public static Task<IChannelData> NextDataAsync(IVirtualChannel channel)
		{
			var data = new TaskCompletionSource<IChannelData>();
			EventHandler<ChannelDataEventArgs<IChannelData>> handler = null;
			handler = (sender, e) =>
			{
				// The handler detaches on the first sample, so later samples do not complete an
				// already finished task.
				channel.Data -= handler;
				data.TrySetResult(e.Data);
			};
			channel.Data += handler;
			return data.Task.WaitAsync(Timeout);
		}

		/// <summary>Waits until the condition holds, as for what a view model fetches from the device in the background.</summary>
		public static async Task WaitUntilAsync(Func<bool> condition)
		{
			var deadline = DateTime.UtcNow + Timeout;
			while (!condition())
			{
				// A condition that already holds returns at once. Otherwise it is polled every 10
				// ms until Timeout has passed.
				if (DateTime.UtcNow > deadline)
					throw new TimeoutException();
				await Task.Delay(10);
			}
		}

		private async Task<IZForceGadget> ConnectedAsync(TaskCompletionSource<IZForceGadget> connected, string name)
		{
			// A gadget that connected before the handler was attached would never complete the
			// source, so the current list is checked first.
			return Manager.GetGadgets().FirstOrDefault(g => g.Name.StartsWith(name)) ?? await connected.Task.WaitAsync(Timeout);
		}

		public void Dispose()
		{
			// The tree goes before the parts it was built from. The folder is deleted last, once
			// nothing holds its files.
			tree?.Dispose();
			Parts?.Dispose();
			Directory.Delete(folder, true);
		}

		private sealed class Workbench : IWorkbenchServices
		{
			public void SelectWorkspaceNode(string nodeId)
			{
			}
		}
	}
}
