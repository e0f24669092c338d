/*
 * Drives an analyzer project through its view models and project items, inside a workspace that
 * the constructor builds from the base class's parts and folder. The class composes itself into
 * the parts as IWorkbenchServices, so when the framework selects a workspace node the id lands in
 * selectedNodeId, which the visualizer-creation test awaits. Each test opens its own view-model
 * tree, dialog or document and disposes or closes it before it ends. The save test reloads the
 * project file into a second AnalyzerProject and compares values. The last test starts a
 * GadgetManagerFixture to get a simulated gadget's device for the channel dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

using Xunit;

using Signals = Aldatro.Workbench.Analyzer.Model.ProjectItems.SignalsVisualizerProjectItem;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The analyzer project in a workspace, driven through its view models. The signal (and signal details), hotspot and
	/// tracking canvas item view models carry WPF colours, points and vectors, which do not load here: followed through the code.
	/// </summary>
	public class AnalyzerTests : NoteWorkspaceTestBase, IWorkbenchServices
	{
		/// <summary>
		/// Completed by SelectWorkspaceNode with TrySetResult, so only the first selected node id
		/// is kept and later selections are ignored.
		/// </summary>
		private readonly TaskCompletionSource<string> selectedNodeId = new TaskCompletionSource<string>();
		private readonly IWorkspace workspace;
		private readonly AnalyzerProject project;

		public AnalyzerTests()
		{
			// Composed before the workspace and project are created, so any part that imports
			// IWorkbenchServices gets this instance and its SelectWorkspaceNode.
			parts.Container.ComposeExportedValue<IWorkbenchServices>(this);
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			project = (AnalyzerProject)parts.AddProject(workspace, workspace, AnalyzerProjectConstants.ProjectId, folder, "Analyzers");
		}

		[Fact]
		public async Task MenuOffersEachVisualizerAndCreatesTheNamedOneWithItsDocument()
		{
			using var tree = parts.OpenWorkspace(workspace);
			var analyzer = (AnalyzerProjectViewModel)tree.ProjectViewModels.Single();
			var add = analyzer.ContextMenuItemViewModels.First(m => m?.Caption == "Add").Cast<IContextMenuItemViewModel>();
			// Sorted before comparing, so the order the menu lists its items in does not matter,
			// only that each of the four visualizers is offered.
			Assert.Equal(new[] { "New Air Visualizer", "New Core Signals Visualizer", "New Custom Canvas Visualizer", "New Tracking Visualizer" }, add.Select(m => m.Caption).OrderBy(c => c));

			// Choosing one shows the name dialog (WPF dialog services): this is the dialog, then what its OK runs.
			var visualizer = parts.Container.GetExportedValues<IVisualizerProjectItemViewModelFactory>().Single(f => f.ProjectItemTypeId == Signals.ProjectItemTypeId);
			using (var dialog = parts.Get<CreateVisualizerDialogViewModel>())
			{
				dialog.Setup(visualizer);
				// The dialog's default name is the factory's caption without the "New " prefix the
				// menu shows.
				Assert.Equal("Core Signals Visualizer", dialog.Name);
				// A name of only whitespace leaves OK disabled.
				dialog.Name = " ";
				Assert.False(dialog.OkCommand.CanExecute(null));
			}
			// Called directly with the name, as the dialog's OK would, since showing the dialog
			// needs the WPF dialog services.
			analyzer.CreateVisualizer(visualizer, "Core signals");

			var item = Assert.IsType<Signals>(Assert.Single(project.Items));
			Assert.Equal("Core signals", item.Name);
			// Creating the item selects its node through IWorkbenchServices; the 5-second
			// WaitAsync makes a missing selection fail rather than hang.
			Assert.Equal(item.Id, await selectedNodeId.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			var node = Assert.IsType<SignalsVisualizerProjectItemViewModel>(Assert.Single(analyzer.ChildNodeViewModels));
			var document = Assert.IsType<SignalsVisualizerDocumentViewModel>(node.GetDocumentViewModel(true));
			Assert.Collection(document.SectionViewModels,
				s => Assert.IsType<SignalsVisualizerControlPanelSectionViewModel>(s),
				s => Assert.Equal("Signals", Assert.IsType<SignalsVisualizerSectionViewModel>(s).Caption));
			document.Close();
		}

		[Fact]
		public void DemoPluginShowsTheAverageOfAllAxesSamplesWithItsLeastAndGreatest()
		{
			var canvas = (CustomCanvasVisualizerProjectItem)parts.Get<IProjectItemServices>().CreateProjectItem(CustomCanvasVisualizerProjectItem.ProjectItemTypeId, "Canvas", project, project);
			canvas.SelectCustomCanvasPlugin(DemoCustomCanvasPluginProjectItem.ProjectItemTypeId);
			var plugin = Assert.IsType<DemoCustomCanvasPluginProjectItem>(canvas.GetCustomCanvasPlugin());
			using var tree = parts.OpenWorkspace(workspace);
			var node = (IWorkspaceNodeViewModel)tree.FindNodeViewModel(canvas.Id);
			var document = Assert.IsType<CustomCanvasVisualizerDocumentViewModel>(node.GetDocumentViewModel(true));
			var pluginViewModel = Assert.IsType<DemoCustomCanvasPluginViewModel>(document.SectionViewModels.OfType<CustomCanvasVisualizerPluginSectionViewModel>().Single().PluginViewModel);
			var changed = new List<string>();
			pluginViewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			// All samples of a notification count as one set, whatever axis they are on: 10, 20,
			// 30 average 20; then 40, 50, 60 average 50; then 30 and 30 average 30.
			plugin.NotifyData(new AxesSamples(new ushort[] { 10, 20 }, new ushort[] { 30 }));
			plugin.NotifyData(new AxesSamples(new ushort[] { 40, 50, 60 }));
			plugin.NotifyData(new AxesSamples(new ushort[] { 30 }, new ushort[] { 30 }));

			// So the latest average is 30, with the least at 20 and the greatest at 50 over the
			// three notifications.
			Assert.Equal((30.0, 20.0, 50.0), (pluginViewModel.AverageSignalValue.Value, pluginViewModel.MinAverageSignalValue.Value, pluginViewModel.MaxAverageSignalValue.Value));
			Assert.Contains(nameof(DemoCustomCanvasPluginViewModel.AverageSignalValue), changed);
			document.Close();
		}

		[Fact]
		public void VisualizerLayoutAndViewStateAreSavedAndLoadedBackWithTheProject()
		{
			var items = parts.Get<IProjectItemServices>();
			var signals = (Signals)items.CreateProjectItem(Signals.ProjectItemTypeId, "Signals", project, project);
			// Each value is set away from its default so that reading it back proves it was saved.
			signals.Zoom = 2;
			signals.Layout = new Signals.LayoutContract { SignalsContract = new[] { new Signals.LayoutSignalContract { Key = "0:1", X = 56, Y = 16 } } };
			// Only IsDetailsOpen is set, so IsDetailsExpanded keeps its default and reads back
			// false.
			signals.SignalsUsersStates = new[] { new Signals.SignalUserStateContract { Key = "0:1", IsDetailsOpen = true } };
			var air = (AirVisualizerProjectItem)items.CreateProjectItem(AirVisualizerProjectItem.ProjectItemTypeId, "Air", project, project);
			air.Zoom = 3;
			air.PanOffsetX = -40;
			// Hotspot 4 with a null second argument is switched on, and the same pair is read back
			// after loading.
			air.SetHotspotWithTextualValuesEnabled(4, null, true);
			var projects = parts.Get<IProjectServices>();
			projects.SaveProject(project);

			// LoadProject reads the saved file into a second project instance, so the asserts see
			// what was written rather than the objects edited above.
			using (var loaded = (AnalyzerProject)projects.LoadProject(project.FileInfo.FullName))
			{
				var loadedSignals = loaded.Items.OfType<Signals>().Single();
				Assert.Equal(2, loadedSignals.Zoom);
				var layout = Assert.Single(loadedSignals.Layout.SignalsContract);
				Assert.Equal(("0:1", 56.0, 16.0), (layout.Key, layout.X, layout.Y));
				var state = Assert.Single(loadedSignals.SignalsUsersStates);
				Assert.Equal(("0:1", true, false), (state.Key, state.IsDetailsOpen, state.IsDetailsExpanded));
				var loadedAir = loaded.Items.OfType<AirVisualizerProjectItem>().Single();
				Assert.Equal((3.0, -40.0), (loadedAir.Zoom, loadedAir.PanOffsetX));
				Assert.True(loadedAir.GetHotspotWithTextualValuesEnabled(4, null));
			}
		}

		[Fact]
		public async Task SignalsVisualizerControlPanelOffersTheSimulatedGadgetsSignalsChannel()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// The simulated gadget's device that has a zForce digitizer, which is the one that
				// offers a signals output.
				var device = fixture.CreateVirtualGadget().Model.Devices.OfType<VirtualZForceDeviceProjectItem>().Single(d => d.GetZForceDigitizer() != null);
				// The panel's Select Channel shows this dialog (WPF dialog services) for its device, with the channel types the panel allows.
				using (var dialog = fixture.Parts.Get<SelectVirtualChannelDialogViewModel>())
				{
					dialog.VirtualDeviceId = device.Id;
					// The channel types come from the panel itself, through SignalsPanel, so the
					// dialog offers what the real control panel would allow.
					dialog.AllowedChannelTypes = new SignalsPanel().AllowedChannels;
					((IViewServicesTarget)dialog).ViewServicesProvider = new FrameworkViewModelTests.TestViewServices();

					// The dialog lists a null entry first, then only the device's signals output;
					// its other outputs are filtered out by the allowed types.
					Assert.Equal(new[] { null, device.Outputs.Single(c => c.DataType == ChannelDataType.Signals) }, dialog.SelectableChannelViewModels.Select(c => c.Model));
				}
			}
		}

		/// <summary>
		/// Explicit implementation: the framework calls it when a node is selected, and it only
		/// completes selectedNodeId.
		/// </summary>
		void IWorkbenchServices.SelectWorkspaceNode(string nodeId)
		{
			selectedNodeId.TrySetResult(nodeId);
		}

		/// <summary>
		/// The signals visualizer's control panel, showing the channel types it lets its dialogs offer.
		/// </summary>
		private sealed class SignalsPanel : SignalsVisualizerControlPanelSectionViewModel
		{
			/// <summary>
			/// AllowedChannelDataTypes is not public on the panel; this subclass exists only to
			/// read it.
			/// </summary>
			public ChannelDataType? AllowedChannels => AllowedChannelDataTypes;
		}

		/// <summary>
		/// Axes samples as a signals channel delivers them.
		/// </summary>
		private sealed class AxesSamples : IAxesSignalsData<ushort>
		{
			/// <summary>
			/// Each array passed is one axis, so AxesSamples(new[] {10, 20}, new[] {30}) has two
			/// axes of two and one samples.
			/// </summary>
			public AxesSamples(params ushort[][] axes)
			{
				Axes = axes.Select(samples => (ISignalsAxis<ushort>)new Axis { Samples = samples }).ToArray();
			}

			public ISignalsAxis<ushort>[] Axes { get; }

			/// <summary>
			/// The demo plugin is fed only the axes; this object carries no format descriptor.
			/// </summary>
			public ChannelDataFormatDescriptor FormatDescriptor => null;

			/// <summary>
			/// CSV output and serialization are not used when samples are pushed straight into the
			/// plugin, so they throw.
			/// </summary>
			public string ToCsv(string timestamp) => throw new NotSupportedException();

			public string ToCsvTitle() => throw new NotSupportedException();

			public void Serialize(Stream targetStream) => throw new NotSupportedException();

			public void Deserialize(Stream sourceStream, byte versionHigh, byte versionLow) => throw new NotSupportedException();

			private sealed class Axis : ISignalsAxis<ushort>
			{
				public ushort[] Samples { get; set; }
			}
		}
	}
}
