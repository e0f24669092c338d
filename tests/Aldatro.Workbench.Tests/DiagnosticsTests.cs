/*
 * Tests for the Diagnostics tool. DiagnosticsTests builds a workspace with a Diagnostics project
 * in its constructor, using the base class's parts and folder, and checks the project's Add menu.
 * DiagnosticsJobTests runs each item's job against simulated gadgets through DiagnosticsBench. The
 * bench starts a GadgetManagerFixture, makes virtual gadgets for the core and air simulators, adds
 * a Diagnostics project to the fixture's workspace and opens its view model tree. A test adds an
 * item by executing its Add menu entry and then selects a source device or gadget. It runs the
 * job, polls with WaitUntilAsync or awaits events within the fixture's Timeout, and reads exports
 * from disk with ExportAsync. Each bench is disposed by its test's using block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorNotifications;
using Aldatro.DeviceInterface.Simulator;
using Aldatro.Workbench.Diagnostics.Model;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The Diagnostics tool: its project's menu and the jobs of its items.
	/// </summary>
	public class DiagnosticsTests : NoteWorkspaceTestBase
	{
		private readonly IWorkspace workspace;
		private readonly DiagnosticsProject project;

		public DiagnosticsTests()
		{
			// Registers the test workbench in the composition container before any workspace
			// service is requested.
			parts.Container.ComposeExportedValue<IWorkbenchServices>(new FrameworkViewModelTests.TestWorkbench());
			// Blocks on the workspace task, so the project below is added only after the workspace
			// exists.
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			// The project is placed in a Tools folder whose Parent is set to the workspace, and it
			// is cast to DiagnosticsProject to reach its items.
			project = (DiagnosticsProject)parts.AddProject(workspace, new WorkspaceFolder("Tools") { Parent = workspace }, DiagnosticsProject.ProjectId, folder, "Diagnostics");
		}

		[Fact]
		public void EachItemIsAddedFromTheDiagnosticsProjectsMenu()
		{
			var tree = parts.OpenWorkspace(workspace);
			// The workspace holds only the Diagnostics project, so its one project view model is
			// this project's.
			var diagnostics = (DiagnosticsProjectViewModel)tree.ProjectViewModels.Single();
			((IViewServicesTarget)diagnostics).ViewServicesProvider = new FrameworkViewModelTests.TestViewServices();

			// The null-conditional skips null entries in the context menu. The Add entry's own
			// children are the commands, one per item type.
			var add = diagnostics.ContextMenuItemViewModels.First(m => m?.Caption == "Add").Cast<IContextMenuItemViewModel>().ToArray();
			foreach (var menuItem in add)
			{
				// Each command adds one item to the project, so after the loop the project holds
				// one item per menu entry, in menu order.
				menuItem.SelectCommand.Execute(null);
			}

			Assert.Equal(
				new[] { "New Discrete Sampler", "New Error Settings", "New Open Short Test", "New Fixed LED Summary", "New IR PD Test", "New Lighting Control" },
				add.Select(m => m.Caption));
			Assert.Equal(
				new[] { ObjectTrackerProjectItem.ProjectItemTypeId, ErrorSettingsProjectItem.ProjectItemTypeId, OpenShortTestProjectItem.ProjectItemTypeId,
					FixedLedSummaryProjectItem.ProjectItemTypeId, IrPdTestProjectItem.ProjectItemTypeId, LightingControlProjectItem.ProjectItemTypeId },
				project.Items.Select(i => i.TypeId));
			// The tree's child nodes must follow the project's items one for one and in the same
			// order.
			Assert.Equal(project.Items.Select(i => i.Id), diagnostics.ChildNodeViewModels.Select(n => n.Id));
		}
	}

	/// <summary>
	/// The jobs of the Diagnostics items, each added from the project's menu, over the Gadget Manager's virtual gadgets of the
	/// simulated air and core gadgets that the program's ZForceManager starts from its configuration.
	/// </summary>
	public class DiagnosticsJobTests
	{
		[Fact]
		public async Task DiscreteSamplerCollectsPdSamplesFromTheChannelAndExportsThem()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				// Starts the air device's signal stream and returns the channel that the sampler
				// is pointed at below.
				var signals = await GadgetManagerFixture.StreamSignalsAsync(bench.Air);
				var sampler = bench.AddItem<ObjectTrackerProjectItem>("New Discrete Sampler", out var sections);
				var results = sections.OfType<ObjectTrackerResultsSectionViewModel>().Single();
				// TrySetResult is used so that a repeated DataSamplingComplete does not throw.
				var complete = new TaskCompletionSource<bool>();
				sampler.DataSamplingComplete += (sender, e) => complete.TrySetResult(true);
				// The device is selected before its channel, since the channel id belongs to that
				// device.
				sampler.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				sampler.VirtualChannelComponent.SelectVirtualSourceChannel(signals.Id);

				sections.OfType<ObjectTrackerControlPanelSectionViewModel>().Single().RunCommand.Execute(null);
				// WaitAsync bounds the wait by the fixture's Timeout, so a sampler that never
				// finishes fails the test instead of hanging it.
				await complete.Task.WaitAsync(GadgetManagerFixture.Timeout);
				results.ExportToCsvCommand.Execute(null);

				// The upper bound of 20 samples is only a loose check that sampling stopped. It is
				// not an exact count.
				Assert.InRange(sampler.CollectedData.Count(), 1, 20);
				Assert.False(results.DetectionMode);
				Assert.Equal(1, Assert.Single(results.PdSampleViewModels).SampleNumber);
				var export = await bench.ExportAsync(sampler, "PdSamples_*.csv");
				// Two lines means a header plus one data row, and that row starts with sample
				// number 1.
				Assert.Equal(2, export.Length);
				Assert.StartsWith("1,", export[1]);
			}
		}

		[Fact]
		public async Task FixedLedSummaryTakesTheLedLevelsAtEachLevelTheDeviceAppliedAndExportsTheSummaryOrStopsWhenCancelled()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				// The core device streams in LedLevels mode, which the summary reads its per-LED
				// values from.
				await GadgetManagerFixture.StreamSignalsAsync(bench.Core, DigitizerMode.LedLevels);
				var summary = bench.AddItem<FixedLedSummaryProjectItem>("New Fixed LED Summary", out var sections);
				summary.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Core.Id);
				var completed = new List<FixedLedSummary>();
				summary.SummaryCompleted += (sender, e) => completed.Add(e.Summary);
				// Levels 10 to 12 give 3 levels, and with 2 samples at each level that makes 6
				// completed samples, as checked below.
				summary.MinValue = 10;
				summary.MaxValue = 12;
				summary.SampleCount = 2;

				await summary.RunAsync(CancellationToken.None);
				var csv = File.ReadAllLines(await Assert.Single(completed).ExportToCsvAsync());

				Assert.Equal(6, summary.CompletedSampleCount);
				var shown = Assert.Single(sections.OfType<FixedLedSummaryResultsSectionViewModel>().Single().SummaryViewModels);
				// The shown summary repeats the settings and reports 64 LEDs for the core device.
				Assert.Equal(new[] { 10, 12, 2, 64 }, new[] { shown.MinValue, shown.MaxValue, shown.SampleCount, shown.LedCount });
				Assert.StartsWith(@"\META", csv[0]);
				// each LED at the level the device was set to
				var rows = csv.Skip(Array.FindIndex(csv, l => l.StartsWith(@"\DATA")) + 2).Select(l => l.Split(',')).ToArray();
				Assert.Equal(new[] { "10", "11", "12" }, rows.Select(r => r[0]));
				// Each row's first 64 values after the level column must equal that row's level.
				Assert.All(rows, r => Assert.Equal(Enumerable.Repeat(r[0], 64), r.Skip(1).Take(64)));

				// A large sample count keeps the run going long enough to cancel it while it is
				// still in progress.
				summary.SampleCount = 1000;
				using (var cancellation = new CancellationTokenSource())
				{
					var run = summary.RunAsync(cancellation.Token);
					// Cancels only once at least one sample is done, so the cancellation hits a
					// run that is actually in progress.
					await GadgetManagerFixture.WaitUntilAsync(() => summary.CompletedSampleCount > 0);
					cancellation.Cancel();
					// ThrowsAnyAsync also accepts OperationCanceledException subtypes such as
					// TaskCanceledException.
					await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
				}

				Assert.False(summary.IsRunning);
				// The cancelled run must not raise SummaryCompleted, so only the first run's
				// summary stays in the list.
				Assert.Single(completed);
			}
		}

		[Fact]
		public async Task FixedLedSummaryStopsWithItsMessageWhenTheDeviceDoesNotApplyTheLevel()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				// an air device has no fixed LED level: it does not answer the request within the message layer's 3 s
				await GadgetManagerFixture.StreamSignalsAsync(bench.Air);
				// Uses the overload without sections, since only the model is driven here.
				var summary = bench.AddItem<FixedLedSummaryProjectItem>("New Fixed LED Summary");
				summary.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				summary.MinValue = 10;
				summary.MaxValue = 10;
				var completed = false;
				summary.SummaryCompleted += (sender, e) => completed = true;

				// The run must fail on the first level with this exact message. It must not record
				// samples or raise SummaryCompleted.
				var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => summary.RunAsync(CancellationToken.None));

				Assert.Equal("The device did not apply the fixed LED level 10.", refused.Message);
				Assert.Equal(0, summary.CompletedSampleCount);
				Assert.False(summary.IsRunning || completed);
			}
		}

		[Fact]
		public async Task ErrorSettingsReadErrorInformationAndThresholdsAndWriteThresholdsTheDeviceReadsBack()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var settings = bench.AddItem<ErrorSettingsProjectItem>("New Error Settings", out var sections);
				var report = sections.OfType<ErrorStatusReportSectionViewModel>().Single();
				// a notification before the error information has no tree to go to
				var shortLed1 = new ErrorNotificationData { ErrorEntry = new ErrorEntryData { Asic = new AsicErrorEntryData { Index = 0, IrLedIndex = 1, Short = true } } };
				// The null sender and the missing gadget make this notification arrive before the
				// status tree exists. The status snapshot below shows it did not mark LED 1 as
				// short.
				settings.OnErrorNotification(null, new ErrorNotificationEventArgs(new ErrorNotification(shortLed1)));

				settings.SelectVirtualSourceGadget(bench.Gadget.Id);
				// Waits for the thresholds to be shown, which happens once the gadget's error
				// information and thresholds have been read.
				await GadgetManagerFixture.WaitUntilAsync(() => report.ErrorThresholdViewModels.Any());
				var root = Assert.Single(report.ErrorInformationViewModels);
				var asic = root.ChildViewModels.Single(n => n.Name == "Asic Information").ChildViewModels.Single();
				// Takes the IR LED statuses now, before the simulator's short notification, so the
				// expected values reflect only the device's own report.
				var irLeds = asic.ChildViewModels.Single(n => n.Name == "IR Leds").ChildViewModels.Select(n => n.Status).ToArray();
				// the open LED reports a short too: it keeps its open part
				var simulator = bench.Simulated(bench.Fixture.Gadget);
				// The simulator sends the same short entry, this time from the platform device,
				// and it must update LED 1 in the existing tree.
				simulator.SendMessage(new Message<StatusNotification>(MessageType.Notification, PayloadType.StatusNotification, new StatusNotification { Error = shortLed1 },
					simulator.Devices.OfType<SimulatorPlatformDevice>().Single().GetDeviceAddress()));
				var led1 = asic.ChildViewModels.Single(n => n.Name == "IR Leds").ChildViewModels.ElementAt(1);
				await GadgetManagerFixture.WaitUntilAsync(() => led1.Status.Contains("Short:NOK"));
				// The short is added to the LED's status and the open reported earlier is kept.
				Assert.Equal("Open:NOK, Short:NOK", led1.Status);
				var shortThreshold = report.ErrorThresholdViewModels.Single(t => t.Name == "IR Led Short Threshold");
				shortThreshold.High = 250;
				settings.SaveThresholds();
				// Keeps the current thresholds object so the wait below can detect when a new one
				// is read back.
				var written = settings.ErrorThresholds;
				settings.UpdateDeviceErroStatus();
				// Compares references, so this waits until UpdateDeviceErroStatus has replaced the
				// thresholds with the device's answer.
				await GadgetManagerFixture.WaitUntilAsync(() => settings.ErrorThresholds != written);

				Assert.Equal("NOK", root.Status);
				Assert.Equal("Asic 0", asic.Name);
				Assert.Equal(new[] { "Open:OK, Short:OK", "Open:NOK, Short:OK", "Open:OK, Short:OK", "Open:OK, Short:OK" }, irLeds);
				var read = settings.ErrorThresholds.AsicsThresholds.Single();
				// Only the short threshold's High changed, to 250. The other values (short Low 5,
				// open 5 and 200) come back as the device held them.
				Assert.Equal(new int?[] { 5, 250, 5, 200 }, new[] { read.IrLedShortThresholds.Low, read.IrLedShortThresholds.High, read.IrLedOpenThresholds.Low, read.IrLedOpenThresholds.High });
			}
		}

		[Fact]
		public async Task ErrorLogListsTheDevicesLogAndALedThatAThresholdOpensIsNotifiedLoggedAndWrittenToTheFile()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var settings = bench.AddItem<ErrorSettingsProjectItem>("New Error Settings", out var sections);
				var log = sections.OfType<ErrorLogSectionViewModel>().Single();
				var published = new TaskCompletionSource<BasicNotification>();
				bench.Fixture.Parts.Get<INotificationServices>().NotificationPublished += (sender, e) =>
				{
					// Filters on this item's id so that notifications published by other items
					// cannot complete the task.
					if (e.Notification is BasicNotification notification && notification.ProjectItemId == settings.Id)
						published.TrySetResult(notification);
				};

				// selecting the gadget switches the error log on
				settings.SelectVirtualSourceGadget(bench.Gadget.Id);
				// Waits for the thresholds to load and for the log to hold the two rows the
				// simulator reports at start.
				await GadgetManagerFixture.WaitUntilAsync(() => settings.ErrorThresholds != null && log.ErrorLogRows.Count() == 2);
				// Takes the rows now, before raising the open threshold adds a third row.
				var logged = log.ErrorLogRows.Select(r => new[] { r.SessionNumber, r.Type, r.Name, r.Status }).ToArray();
				// IR LED 2 reads 118: below this, it is open
				settings.ErrorThresholds.AsicsThresholds.Single().IrLedOpenThresholds.Low = 119;
				settings.SaveThresholds();

				var notification = await published.Task.WaitAsync(GadgetManagerFixture.Timeout);
				Assert.Equal("Hardware Status Changed", notification.Title);
				// The starting log holds LED 1 open and a hard reset, both from session 1. The
				// reset row has an empty status.
				Assert.Equal(new[] { new[] { "1", "Asic 0, Led 1", "Open", "NOK" }, new[] { "1", "Reset", "Hard", "" } }, logged);
				await GadgetManagerFixture.WaitUntilAsync(() => log.ErrorLogRows.Count() == 3);
				// The new entry is the first row, so the log lists its newest row first.
				var row = log.ErrorLogRows.First();
				Assert.Equal(new[] { "Asic 0, Led 2", "Open", "NOK" }, new[] { row.Type, row.Name, row.Status });
				// The export waits for a non-empty file whose name matches the pattern in the
				// item's exports folder.
				var file = await bench.ExportAsync(settings, "mcu_*_notified_errors.csv");
				Assert.StartsWith("\"Time\";\"Session\";\"Header\";\"Detail\";\"Status\"", file[0]);
				// The file separates fields with semicolons and quotes each field, and its first
				// data row is the new LED 2 open entry.
				Assert.Contains(";\"Asic 0, Led 2\";\"Open\";\"NOK\"", file[1]);
			}
		}

		[Fact]
		public async Task OpenShortTestShowsTheResultPerAsic()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var test = bench.AddItem<OpenShortTestProjectItem>("New Open Short Test", out var sections);
				var section = sections.OfType<OpenShortTestSectionViewModel>().Single();
				test.SelectVirtualSourceGadget(bench.Gadget.Id);

				sections.OfType<OpenShortTestControlPanelSectionViewModel>().Single().PerformOpenShortTestCommand.Execute(null);
				// The result view model stays null until the test has finished, so it is polled
				// for.
				await GadgetManagerFixture.WaitUntilAsync(() => section.OpenShortTestResultViewModel != null);

				// The only error is LED 1 of ASIC 0 being open, and all shorts read false.
				Assert.Equal(1, section.OpenShortTestResultViewModel.TotalNumErrors);
				var asic = Assert.Single(section.OpenShortTestResultViewModel.AsicOpenShortInformations);
				Assert.Equal(0, asic.AsicIndex);
				Assert.Equal(new[] { false, true, false, false }, asic.LedsOpen.Select(s => s.Status));
				Assert.Equal(new[] { false, false, false, false }, asic.LedsShort.Select(s => s.Status));
				Assert.Equal(new[] { false, false, false, false }, asic.PdsShort.Select(s => s.Status));
			}
		}

		[Fact]
		public async Task IrPdTestVerifiesEachPdsPeakAgainstTheThresholdAndExportsTheResult()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var signals = await GadgetManagerFixture.StreamSignalsAsync(bench.Air);
				var test = bench.AddItem<IrPdTestProjectItem>("New IR PD Test", out var sections);
				var panel = sections.OfType<IrPdTestControlPanelSectionViewModel>().Single();
				test.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				// With a threshold of 0, every PD's peak passes, so each exported row ends in
				// ",0,OK,".
				panel.Threshold = 0;

				panel.StartCommand.Execute(null);
				// Waits for a fresh data frame after starting, so verification has samples to
				// check.
				await GadgetManagerFixture.NextDataAsync(signals);
				await test.StopAndVerifyAsync();
				// The export is read before the second run so that it holds the first run's
				// results.
				var export = await bench.ExportAsync(test, "IrPdTest_*.csv");
				// A threshold of 4096 is above every PD's peak, so the second run reports all 110
				// PDs as NOK.
				panel.Threshold = 4096;
				panel.StartCommand.Execute(null);
				await GadgetManagerFixture.NextDataAsync(signals);
				await test.StopAndVerifyAsync();

				// 111 lines means a header plus one line for each of the 110 PDs.
				Assert.Equal(111, export.Length);
				Assert.All(export.Skip(1), line => Assert.EndsWith(",0,OK,", line));
				Assert.StartsWith("NOK: 110 PDs below threshold", panel.Status);
				Assert.False(test.IsRunning || test.IsVerifying);
			}
		}

		[Fact]
		public async Task LightingControlSetsTheColorsOfTheSelectedLedsOfASwitchOrARim()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				// the LEDs section's color editors hold WPF colors: the model is driven as the section drives it
				var lighting = bench.AddItem<LightingControlProjectItem>("New Lighting Control");
				lighting.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				var switchLeds = bench.SimulatedLighting(bench.Fixture.Gadget);
				// One byte per color selects monochrome mode. LEDs 0 and 2 are set to 200 with a
				// global intensity of 0.5.
				lighting.SetLedColors(new[] { 0, 2 }, new byte[] { 200 }, 0.5f);
				await GadgetManagerFixture.WaitUntilAsync(() => switchLeds.State.Any(b => b != 0));
				var switchMode = lighting.LightingLedMode;
				// The LED order is taken while the switch device is selected, before switching
				// devices replaces the list.
				var switchOrder = lighting.Leds.Select(l => l.Index).ToArray();

				// a gadget with a touch controller (the core device) is a rim
				lighting.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Core.Id);
				var rimLeds = bench.SimulatedLighting(bench.Fixture.CoreGadget);
				// Three bytes give one RGB color, so LED 1 takes state bytes 3 to 5 on the rim
				// simulator.
				lighting.SetLedColors(new[] { 1 }, new byte[] { 10, 20, 30 }, 1);
				await GadgetManagerFixture.WaitUntilAsync(() => rimLeds.State.Any(b => b != 0));

				Assert.Equal(LightingLedMode.Monochrome, switchMode);
				// The switch lists its six LEDs in this order, not in index order.
				Assert.Equal(new[] { 4, 2, 0, 5, 3, 1 }, switchOrder);
				Assert.Equal(new byte[] { 200, 0, 200, 0, 0, 0 }, switchLeds.State);
				Assert.Equal(0.5f, switchLeds.GlobalIntensity, 0.001f);
				Assert.Equal(LightingLedMode.Rgb, lighting.LightingLedMode);
				// The rim lists its 64 LEDs in index order.
				Assert.Equal(Enumerable.Range(0, 64), lighting.Leds.Select(l => l.Index));
				Assert.Equal(new byte[] { 0, 0, 0, 10, 20, 30, 0 }, rimLeds.State.Take(7));
			}
		}

		/// <summary>
		/// The Gadget Manager fixture with virtual gadgets of the simulated air and core gadgets, and a Diagnostics project in
		/// the same workspace with its view model.
		/// </summary>
		private sealed class DiagnosticsBench : IDisposable
		{
			private WorkspaceViewModel tree;
			private DiagnosticsProjectViewModel projectViewModel;

			public GadgetManagerFixture Fixture { get; private set; }

			/// <summary>The virtual gadget of the simulated air gadget.</summary>
			public VirtualZForceGadgetProjectItem Gadget { get; private set; }

			public VirtualZForceDeviceProjectItem Air { get; private set; }

			public VirtualZForceDeviceProjectItem Core { get; private set; }

			public static async Task<DiagnosticsBench> StartAsync()
			{
				// The fixture is started outside the try block, so a failure there leaves no bench
				// to dispose.
				var bench = new DiagnosticsBench { Fixture = await GadgetManagerFixture.StartAsync() };
				// If any later step fails, the bench is disposed so the fixture and its simulators
				// are stopped before the exception is rethrown.
				try
				{
					// CoreGadget makes the core gadget's virtual gadget, and the call without
					// arguments below makes the air gadget's.
					bench.Core = Digitizer(bench.Fixture.CreateVirtualGadget(bench.Fixture.CoreGadget).Model);
					bench.Gadget = bench.Fixture.CreateVirtualGadget().Model;
					bench.Air = Digitizer(bench.Gadget);

					var workspace = bench.Fixture.Project.Workspace;
					// Adds the project directly to the workspace root, in the parent of the
					// fixture project's directory.
					bench.Fixture.Parts.AddProject(workspace, workspace, DiagnosticsProject.ProjectId, Path.GetDirectoryName(bench.Fixture.Project.FileInfo.DirectoryName), "Diagnostics");
					bench.tree = bench.Fixture.Parts.OpenWorkspace(workspace);
					bench.projectViewModel = bench.tree.ProjectViewModels.OfType<DiagnosticsProjectViewModel>().Single();
					return bench;
				}
				catch
				{
					bench.Dispose();
					throw;
				}
			}

			/// <summary>Adds the item from the project's menu and opens its document.</summary>
			public TItem AddItem<TItem>(string menuCaption, out ISectionViewModel[] sections)
			{
				var item = AddItem<TItem>(menuCaption);
				// Takes the last child node, which relies on the new item's node being appended at
				// the end, as the ordering check in DiagnosticsTests shows.
				var node = (IProjectItemViewModel<IProjectItem>)projectViewModel.ChildNodeViewModels.Last();
				// The document view model is reached through dynamic, so any document type that
				// exposes SectionViewModels works here.
				sections = ((IEnumerable<ISectionViewModel>)((dynamic)node.GetDocumentViewModel(true)).SectionViewModels).ToArray();
				return item;
			}

			/// <summary>Adds the item from the project's menu.</summary>
			public TItem AddItem<TItem>(string menuCaption)
			{
				projectViewModel.ContextMenuItemViewModels.First(m => m?.Caption == "Add").Cast<IContextMenuItemViewModel>()
					.Single(m => m.Caption == menuCaption).SelectCommand.Execute(null);
				return (TItem)((IProjectItemViewModel<IProjectItem>)projectViewModel.ChildNodeViewModels.Last()).Model;
			}

			/// <summary>The lighting device of a simulated gadget, as its simulator keeps it.</summary>
			public SimulatorLightingDevice SimulatedLighting(IZForceGadget gadget)
			{
				return Simulated(gadget).Devices.OfType<SimulatorLightingDevice>().Single();
			}

			/// <summary>The simulator of a simulated gadget.</summary>
			public Simulator Simulated(IZForceGadget gadget)
			{
				// Matches a simulator by the gadget name starting with its Description. Single
				// throws if none or several simulators match.
				return Fixture.Manager.Simulators.Cast<Simulator>().Single(s => gadget.Name.StartsWith(s.Description));
			}

			/// <summary>The lines of the item's one export that matches the pattern, once written.</summary>
			public async Task<string[]> ExportAsync(IProjectItem item, string pattern)
			{
				var directory = item.Project.GetLocalDirectoryInfo("user\\exports\\" + item.Name).FullName;
				// Waits for a file that exists and is non-empty, so a file still being created is
				// not read.
				await GadgetManagerFixture.WaitUntilAsync(() => Directory.Exists(directory) && Directory.GetFiles(directory, pattern).Any(f => new FileInfo(f).Length > 0));
				// Single throws if the pattern matches more than one export.
				return File.ReadAllLines(Directory.GetFiles(directory, pattern).Single());
			}

			public void Dispose()
			{
				// tree is null if StartAsync failed before the workspace was opened.
				tree?.Dispose();
				Fixture.Dispose();
			}

			private static VirtualZForceDeviceProjectItem Digitizer(VirtualZForceGadgetProjectItem gadget)
			{
				// A gadget is expected to hold exactly one device with a digitizer, and Single
				// throws otherwise.
				return gadget.Devices.OfType<VirtualZForceDeviceProjectItem>().Single(d => d.GetZForceDigitizer() != null);
			}
		}
	}
}
