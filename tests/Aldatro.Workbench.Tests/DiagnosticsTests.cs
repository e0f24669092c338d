using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common.Model.Enums;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorInformation;
using Aldatro.DeviceInterface.Message.ErrorNotifications;
using Aldatro.DeviceInterface.Message.ErrorThresholds;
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
			parts.Container.ComposeExportedValue<IWorkbenchServices>(new FrameworkViewModelTests.TestWorkbench());
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			project = (DiagnosticsProject)parts.AddProject(workspace, new WorkspaceFolder("Tools") { Parent = workspace }, DiagnosticsProject.ProjectId, folder, "Diagnostics");
		}

		[Fact]
		public void EachItemIsAddedFromTheDiagnosticsProjectsMenu()
		{
			var tree = parts.OpenWorkspace(workspace);
			var diagnostics = (DiagnosticsProjectViewModel)tree.ProjectViewModels.Single();
			((IViewServicesTarget)diagnostics).ViewServicesProvider = new FrameworkViewModelTests.TestViewServices();

			var add = diagnostics.ContextMenuItemViewModels.First(m => m?.Caption == "Add").Cast<IContextMenuItemViewModel>().ToArray();
			foreach (var menuItem in add)
			{
				menuItem.SelectCommand.Execute(null);
			}

			Assert.Equal(
				new[] { "New Discrete Sampler", "New Error Settings", "New Open Short Test", "New Fixed LED Summary", "New IR PD Test", "New Lighting Control" },
				add.Select(m => m.Caption));
			Assert.Equal(
				new[] { ObjectTrackerProjectItem.ProjectItemTypeId, ErrorSettingsProjectItem.ProjectItemTypeId, OpenShortTestProjectItem.ProjectItemTypeId,
					FixedLedSummaryProjectItem.ProjectItemTypeId, IrPdTestProjectItem.ProjectItemTypeId, LightingControlProjectItem.ProjectItemTypeId },
				project.Items.Select(i => i.TypeId));
			Assert.Equal(project.Items.Select(i => i.Id), diagnostics.ChildNodeViewModels.Select(n => n.Id));
		}
	}

	/// <summary>
	/// The jobs of the Diagnostics items, each added from the project's menu, over the Gadget Manager's virtual gadget of
	/// an <see cref="AnsweringSimulator"/>: the simulator streams, its transport answers what needs a real device.
	/// </summary>
	public class DiagnosticsJobTests
	{
		private static readonly DeviceAddress Platform = new DeviceAddress(DeviceType.Platform, 0);

		[Fact]
		public async Task DiscreteSamplerCollectsPdSamplesFromTheChannelAndExportsThem()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var signals = await GadgetManagerFixture.StreamSignalsAsync(bench.Air);
				var sampler = bench.AddItem<ObjectTrackerProjectItem>("New Discrete Sampler", out var sections);
				var results = sections.OfType<ObjectTrackerResultsSectionViewModel>().Single();
				var complete = new TaskCompletionSource<bool>();
				sampler.DataSamplingComplete += (sender, e) => complete.TrySetResult(true);
				sampler.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				sampler.VirtualChannelComponent.SelectVirtualSourceChannel(signals.Id);

				sections.OfType<ObjectTrackerControlPanelSectionViewModel>().Single().RunCommand.Execute(null);
				await complete.Task.WaitAsync(GadgetManagerFixture.Timeout);
				results.ExportToCsvCommand.Execute(null);

				Assert.InRange(sampler.CollectedData.Count(), 1, 20);
				Assert.False(results.DetectionMode);
				Assert.Equal(1, Assert.Single(results.PdSampleViewModels).SampleNumber);
				var export = await bench.ExportAsync(sampler, "PdSamples_*.csv");
				Assert.Equal(2, export.Length);
				Assert.StartsWith("1,", export[1]);
			}
		}

		[Fact]
		public async Task FixedLedSummaryTakesSamplesAtEachLevelAndExportsTheSummaryOrStopsWhenCancelled()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				bench.Device.Answers[PayloadType.DiagnosticsSettings] = request => request.Payload;
				await GadgetManagerFixture.StreamSignalsAsync(bench.Air);
				var summary = bench.AddItem<FixedLedSummaryProjectItem>("New Fixed LED Summary", out var sections);
				summary.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);
				var completed = new List<FixedLedSummary>();
				summary.SummaryCompleted += (sender, e) => completed.Add(e.Summary);
				summary.MinValue = 10;
				summary.MaxValue = 12;
				summary.SampleCount = 2;

				await summary.RunAsync(CancellationToken.None);
				var csv = File.ReadAllLines(await Assert.Single(completed).ExportToCsvAsync());

				Assert.Equal(6, summary.CompletedSampleCount);
				Assert.Equal(new[] { 10, 11, 12 }, bench.Device.Requests.Select(r => r.Payload).OfType<DiagnosticsSettingsData>().Select(s => s.FixedStrength.Value));
				var shown = Assert.Single(sections.OfType<FixedLedSummaryResultsSectionViewModel>().Single().SummaryViewModels);
				Assert.Equal(new[] { 10, 12, 2, 110 }, new[] { shown.MinValue, shown.MaxValue, shown.SampleCount, shown.LedCount });
				Assert.StartsWith(@"\META", csv[0]);
				Assert.Equal(new[] { "10", "11", "12" }, csv.Skip(Array.FindIndex(csv, l => l.StartsWith(@"\DATA")) + 2).Select(l => l.Split(',')[0]));

				summary.SampleCount = 1000;
				using (var cancellation = new CancellationTokenSource())
				{
					var run = summary.RunAsync(cancellation.Token);
					await GadgetManagerFixture.WaitUntilAsync(() => summary.CompletedSampleCount > 0);
					cancellation.Cancel();
					await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
				}

				Assert.False(summary.IsRunning);
				Assert.Single(completed);
			}
		}

		[Fact]
		public async Task ErrorSettingsReadErrorInformationAndThresholdsAndWriteThresholdsBack()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var settings = bench.AddErrorSettings(out var sections);
				var report = sections.OfType<ErrorStatusReportSectionViewModel>().Single();

				settings.SelectVirtualSourceGadget(bench.Gadget.Id);
				await GadgetManagerFixture.WaitUntilAsync(() => report.ErrorThresholdViewModels.Any());
				report.ErrorThresholdViewModels.Single(t => t.Name == "IR Led Open Threshold").High = 250;
				settings.SaveThresholds();
				await GadgetManagerFixture.WaitUntilAsync(() => bench.Device.Requests.Any(r => r.Payload is ErrorThresholdsData));

				var root = Assert.Single(report.ErrorInformationViewModels);
				Assert.Equal("NOK", root.Status);
				var asic = root.ChildViewModels.Single(n => n.Name == "Asic Information").ChildViewModels.Single();
				Assert.Equal("Asic 0", asic.Name);
				Assert.Equal(new[] { "Open:OK, Short:OK", "Open:NOK, Short:OK" }, asic.ChildViewModels.Single(n => n.Name == "IR Leds").ChildViewModels.Select(n => n.Status));
				Assert.Equal(5, report.ErrorThresholdViewModels.Single(t => t.Name == "IR Led Open Threshold").Low);
				var written = (ErrorThresholdsData)bench.Device.Requests.Single(r => r.Payload is ErrorThresholdsData).Payload;
				Assert.Equal(new int?[] { 5, 250 }, new[] { written.AsicsThresholds[0].IrLedOpenThresholds.Low, written.AsicsThresholds[0].IrLedOpenThresholds.High });
			}
		}

		[Fact]
		public async Task ErrorNotificationAddsALogRowAWorkbenchNotificationAndAFileRow()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				var settings = bench.AddErrorSettings(out var sections);
				var published = new TaskCompletionSource<BasicNotification>();
				bench.Fixture.Parts.Get<INotificationServices>().NotificationPublished += (sender, e) =>
				{
					if (e.Notification is BasicNotification notification && notification.ProjectItemId == settings.Id)
						published.TrySetResult(notification);
				};
				settings.SelectVirtualSourceGadget(bench.Gadget.Id);
				await GadgetManagerFixture.WaitUntilAsync(() => settings.ErrorThresholds != null);

				bench.Device.Notify(PayloadType.StatusNotification, new StatusNotification
				{
					Error = new ErrorNotificationData { ErrorEntry = new ErrorEntryData { Asic = new AsicErrorEntryData { Index = 0, IrLedIndex = 0, Open = true } } }
				}, Platform);

				var notification = await published.Task.WaitAsync(GadgetManagerFixture.Timeout);
				Assert.Equal("Hardware Status Changed", notification.Title);
				Assert.Contains(bench.Device.Requests, r => r.PayloadType == PayloadType.ErrorLog && (int)r.Payload == -2);
				var row = Assert.Single(sections.OfType<ErrorLogSectionViewModel>().Single().ErrorLogRows);
				Assert.Equal(new[] { "Asic 0, Led 0", "Open", "NOK" }, new[] { row.Type, row.Name, row.Status });
				var file = await bench.ExportAsync(settings, "mcu_*_notified_errors.csv");
				Assert.StartsWith("\"Time\";\"Session\";\"Header\";\"Detail\";\"Status\"", file[0]);
				Assert.Contains(";\"Asic 0, Led 0\";\"Open\";\"NOK\"", file[1]);
			}
		}

		[Fact]
		public async Task OpenShortTestShowsTheResultPerAsic()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				bench.Device.Answers[PayloadType.OpenShort] = request => new OpenShortInformationData
				{
					TotalNumErrors = 2,
					AsicOpenShortInformations = new[]
					{
						new AsicOpenShortInformation { AsicIndex = 0, LedsOpen = new[] { false, true }, LedsShort = new[] { false, false }, PdsOpen = new[] { false }, PdsShort = new[] { true } }
					}
				};
				var test = bench.AddItem<OpenShortTestProjectItem>("New Open Short Test", out var sections);
				var section = sections.OfType<OpenShortTestSectionViewModel>().Single();
				test.SelectVirtualSourceGadget(bench.Gadget.Id);

				sections.OfType<OpenShortTestControlPanelSectionViewModel>().Single().PerformOpenShortTestCommand.Execute(null);
				await GadgetManagerFixture.WaitUntilAsync(() => section.OpenShortTestResultViewModel != null);

				Assert.Equal(2, section.OpenShortTestResultViewModel.TotalNumErrors);
				var asic = Assert.Single(section.OpenShortTestResultViewModel.AsicOpenShortInformations);
				Assert.Equal(0, asic.AsicIndex);
				Assert.Equal(new[] { false, true }, asic.LedsOpen.Select(s => s.Status));
				Assert.Equal(new[] { false, false }, asic.LedsShort.Select(s => s.Status));
				Assert.Equal(new[] { true }, asic.PdsShort.Select(s => s.Status));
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
				panel.Threshold = 0;

				panel.StartCommand.Execute(null);
				await GadgetManagerFixture.NextDataAsync(signals);
				await test.StopAndVerifyAsync();
				var export = await bench.ExportAsync(test, "IrPdTest_*.csv");
				panel.Threshold = 4096;
				panel.StartCommand.Execute(null);
				await GadgetManagerFixture.NextDataAsync(signals);
				await test.StopAndVerifyAsync();

				Assert.Equal(111, export.Length);
				Assert.All(export.Skip(1), line => Assert.EndsWith(",0,OK,", line));
				Assert.StartsWith("NOK: 110 PDs below threshold", panel.Status);
				Assert.False(test.IsRunning || test.IsVerifying);
			}
		}

		[Fact]
		public async Task LightingControlSetsTheColorsOfTheSelectedLeds()
		{
			using (var bench = await DiagnosticsBench.StartAsync())
			{
				// the LEDs section's color editors hold WPF colors: the model is driven as the section drives it
				bench.Device.Answers[PayloadType.Lighting] = request => request.Payload;
				var lighting = bench.AddItem<LightingControlProjectItem>("New Lighting Control");
				lighting.VirtualChannelComponent.SelectVirtualSourceDevice(bench.Air.Id);

				lighting.SetLedColors(new[] { 0, 2 }, new byte[] { 200 }, 0.5f);
				await GadgetManagerFixture.WaitUntilAsync(() => bench.Device.Requests.Any(r => r.PayloadType == PayloadType.Lighting));

				Assert.Equal(LightingLedMode.Monochrome, lighting.LightingLedMode);
				Assert.Equal(new[] { 4, 2, 0, 5, 3, 1 }, lighting.Leds.Select(l => l.Index));
				var sent = (LightingData)bench.Device.Requests.Single(r => r.PayloadType == PayloadType.Lighting).Payload;
				Assert.Equal(new byte[] { 0b101 }, sent.Bitmask);
				Assert.Equal(new byte[] { 200, 0, 200, 0, 0, 0 }, sent.State);
				Assert.Equal(0.5f, sent.GlobalIntensity);
			}
		}

		/// <summary>
		/// The Gadget Manager fixture with an <see cref="AnsweringSimulator"/> gadget and its virtual gadget, and a Diagnostics
		/// project in the same workspace with its view model.
		/// </summary>
		private sealed class DiagnosticsBench : IDisposable
		{
			private WorkspaceViewModel tree;
			private DiagnosticsProjectViewModel projectViewModel;

			public GadgetManagerFixture Fixture { get; private set; }

			public AnsweringSimulator Device { get; private set; }

			public VirtualZForceGadgetProjectItem Gadget { get; private set; }

			public VirtualZForceDeviceProjectItem Air { get; private set; }

			public static async Task<DiagnosticsBench> StartAsync()
			{
				var bench = new DiagnosticsBench { Fixture = await GadgetManagerFixture.StartAsync() };
				try
				{
					var connected = new TaskCompletionSource<IZForceGadget>();
					bench.Fixture.Manager.GadgetConnected += (sender, e) =>
					{
						if (e.Gadget.Name.StartsWith(AnsweringSimulator.Description))
							connected.TrySetResult(e.Gadget);
					};
					bench.Device = new AnsweringSimulator(bench.Fixture.Manager);
					bench.Fixture.Project.RequestCreateGadget((await connected.Task.WaitAsync(GadgetManagerFixture.Timeout)).ConnectionDescriptor);
					bench.Gadget = (VirtualZForceGadgetProjectItem)bench.Fixture.Project.VirtualGadgets.Last();
					bench.Air = bench.Gadget.Devices.OfType<VirtualZForceDeviceProjectItem>().Single(d => d.GetZForceDigitizer() != null);

					var workspace = bench.Fixture.Project.Workspace;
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
				var node = (IProjectItemViewModel<IProjectItem>)projectViewModel.ChildNodeViewModels.Last();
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

			/// <summary>Adds error settings; the gadget answers error information (IR LED 1 of ASIC 0 open), thresholds and the error log.</summary>
			public ErrorSettingsProjectItem AddErrorSettings(out ISectionViewModel[] sections)
			{
				var thresholds = new ErrorThresholdsData
				{
					AsicsThresholds = new[] { new AsicThresholdsData { AsicIdentifier = 0, IrLedOpenThresholds = new ThresholdsData { Low = 5, High = 200 }, IrLedShortThresholds = new ThresholdsData(), IrPdOpenThresholds = new ThresholdsData(), IrPdShortThresholds = new ThresholdsData() } },
					VisibleLedDriversThresholds = new VisibleLedDriverThresholdsData[0]
				};
				Device.Answers[PayloadType.ErrorThresholds] = request => request.Payload ?? thresholds;
				Device.Answers[PayloadType.ErrorLog] = request => null;
				Device.Answers[PayloadType.ErrorInformation] = request => new ErrorInformationData
				{
					Asics = new[]
					{
						new AsicInformationData
						{
							Index = 0,
							IrLeds = new[] { Diode(0, false), Diode(1, true) },
							IrPds = new[] { Diode(0, false) }
						}
					}
				};
				return AddItem<ErrorSettingsProjectItem>("New Error Settings", out sections);
			}

			/// <summary>The lines of the item's one export that matches the pattern, once written.</summary>
			public async Task<string[]> ExportAsync(IProjectItem item, string pattern)
			{
				var directory = item.Project.GetLocalDirectoryInfo("user\\exports\\" + item.Name).FullName;
				await GadgetManagerFixture.WaitUntilAsync(() => Directory.Exists(directory) && Directory.GetFiles(directory, pattern).Any(f => new FileInfo(f).Length > 0));
				return File.ReadAllLines(Directory.GetFiles(directory, pattern).Single());
			}

			public void Dispose()
			{
				tree?.Dispose();
				Device?.Dispose();
				Fixture.Dispose();
			}

			private static DiodeComponentInformationData Diode(int index, bool open)
			{
				return new DiodeComponentInformationData { Index = index, Open = open, OpenApplicable = true, Short = false, ShortApplicable = true };
			}
		}
	}
}
