/*
 * Tests a Production Tools project in a fresh workspace. They check that its "Add" menu offers two
 * test types, and that its air sensor and light guide tests produce pass and fail results, export
 * files and serial numbers. The constructor registers a test workbench, creates the workspace
 * "Bench" in the test folder and adds the project, and each test then creates its items in that
 * project. Air sensor runs go through Run: it starts the test, feeds SignalFrameCount copies of
 * one frame, optionally adds a touch sweep, and takes the result from NewProductionTestResult.
 * Light guide runs go through RunLightGuide with three frames of a hand-built AxesFrame, and
 * SimulatorFrame takes the first real signals frame from the air simulator.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Configuration;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Model.Channels.Data;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.ProductionTools.Model;
using Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels;

using Xunit;

using Status = Aldatro.Workbench.ProductionTools.Model.AirSensorProductionTestStatus;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The Production Tools project in a workspace: its two tests, run over data in the device's formats (hotspot signals from the air simulator).
	/// </summary>
	public class ProductionToolsTests : NoteWorkspaceTestBase
	{
		/// <summary>
		/// Turns on the air simulator with serial, HID and CAN connections switched off, so the
		/// frame comes from the simulator without probing the machine's ports.
		/// </summary>
		private const string AirSimulatorConfiguration =
			@"{ ""modules"": { ""zforce-manager"": { ""airSimulator"": true, ""serialConnectionEnabled"": false, ""hidConnectionEnabled"": false, ""canConnectionEnabled"": false } } }";

		/// <summary>
		/// Set once in the constructor; xUnit builds a new instance per test, so each test gets its
		/// own workspace and project.
		/// </summary>
		private readonly IWorkspace workspace;
		private readonly ProductionToolsProject project;

		public ProductionToolsTests()
		{
			// Composed before the workspace is created and opened, so the view models built later
			// can import an IWorkbenchServices.
			parts.Container.ComposeExportedValue<IWorkbenchServices>(new FrameworkViewModelTests.TestWorkbench());
			// Blocks on the async creation; the two true flags are the folder and .gitignore
			// options, as ShellTests passes them from its dialog.
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			// The project type id selects ProductionToolsProject, which the cast relies on; the
			// workspace is passed both as workspace and as parent.
			project = (ProductionToolsProject)parts.AddProject(workspace, workspace, ProductionToolsProject.ProjectTypeId, folder, "Production");
		}

		[Fact]
		public void BothTestsAreAddedFromTheProductionToolsMenu()
		{
			// The view services are set before any menu command runs, because those commands go
			// through them.
			var production = (ProductionToolsProjectViewModel)parts.OpenWorkspace(workspace).ProjectViewModels.Single();
			((IViewServicesTarget)production).ViewServicesProvider = new FrameworkViewModelTests.TestViewServices();

			// The "Add" entry is itself a list of sub-items; the null-conditional skips null
			// entries in the menu.
			var add = production.ContextMenuItemViewModels.First(m => m?.Caption == "Add").Cast<IContextMenuItemViewModel>().ToList();
			// Order matters here: the light guide entry comes first and the air sensor entry last,
			// and the next line runs the last one.
			Assert.Equal(new[] { "New Light Guide Validation Test", "New Air Sensor Production Test" }, add.Select(m => m.Caption));
			add.Last().SelectCommand.Execute(null);
			// The light guide test asks for its name first (a WPF dialog through IDialogServices); this is what its OK runs.
			parts.Get<IProjectItemServices>().CreateProjectItem(LightGuideValidationTestProjectItem.ProjectItemTypeId, "Light Guide", project, project);

			// The air sensor entry adds its item at once, under the default name.
			Assert.Equal("Air Sensor Production Test", Assert.Single(project.Items.OfType<AirSensorProductionTestProjectItem>()).Name);
			// The view model opened before the light guide was created shows only the item added
			// through its own menu.
			Assert.IsType<AirSensorProductionTestProjectItemViewModel>(Assert.Single(production.ChildNodeViewModels));
			// Opening the workspace again builds the nodes from the project's items, so both tests
			// appear.
			var nodes = parts.OpenWorkspace(workspace).ProjectViewModels.Single().ChildNodeViewModels.ToList();
			Assert.Single(nodes.OfType<AirSensorProductionTestProjectItemViewModel>());
			Assert.Equal("Light Guide", Assert.Single(nodes.OfType<LightGuideValidationTestProjectItemViewModel>()).Caption);
		}

		[Fact]
		public async Task AirSensorRunPassesWithTheSignalsAboveTheThresholdAndAStraightTouchAndFailsBelowIt()
		{
			// A real simulator frame, so the thresholds below are derived from its actual samples.
			var frame = await SimulatorFrame();
			var test = CreateAirSensorTest();
			// With this set, the result carries a product serial number and the export file
			// records it (checked below).
			test.Configuration.SerialNumbersConfiguration.ProductSerialNumberEnabled = true;

			// A threshold equal to the smallest sample puts every sample at or above it, so the
			// signal stage passes.
			test.Configuration.GeneralConfiguration.TestThresholds.Add(new AirSensorProductionConfiguration.TestThreshold { Title = "Low", SignalTestThreshold = frame.Samples.Min() });
			test.SetTestThreshold("Low");
			// The sweep is needed because, once signals pass, the run waits for a touch before
			// finishing (Run asserts Waiting).
			var passed = Run(test, frame, sweep: true);

			Assert.Equal(Status.Passed, passed.Status);
			Assert.Equal(0, passed.TestResultIndex);
			// The sweep keeps y at 50, alternating 51 and 49, so 49..51 brackets every y it sends.
			Assert.InRange(passed.TouchStatistics.Mean, 49, 51);
			Assert.Equal(Status.Passed, test.ProductionTestStatus);
			// One averaged value per sample of the frame.
			Assert.Equal(frame.Samples.Length, test.LastTestAverageSignalDataSamples.Count());
			var passedFile = File.ReadAllLines(passed.ExportFilePath);
			Assert.Contains("Test result;PASS", passedFile);
			Assert.Contains("Product serial number;" + passed.ProductSerialNumber, passedFile);

			// Max + 1 puts every sample below the threshold, so the failure index is
			// SignalBelowThresholdIndex.
			test.Configuration.GeneralConfiguration.TestThresholds.Add(new AirSensorProductionConfiguration.TestThreshold { Title = "High", SignalTestThreshold = frame.Samples.Max() + 1 });
			test.SetTestThreshold("High");
			// No sweep: a run that fails on signals ends without waiting for a touch, hence no
			// touch statistics.
			var failed = Run(test, frame, sweep: false);

			Assert.Equal(Status.Failed, failed.Status);
			Assert.Equal(new[] { AirSensorProductionTestProjectItem.SignalBelowThresholdIndex }, failed.TestResultIndexes);
			Assert.Null(failed.TouchStatistics);
			Assert.Contains("Test result;FAIL", File.ReadAllLines(failed.ExportFilePath));
			// One export file per run, two runs in all.
			Assert.Equal(2, Directory.GetFiles(test.GetProjectExportPath()).Length);
			Assert.Equal(2, test.LatestUniqueTestResults.Count());
		}

		[Fact]
		public async Task SerialNumberAdvancesPerRunAndRefusesPast99999()
		{
			var frame = await SimulatorFrame();
			var test = CreateAirSensorTest();
			test.Configuration.SerialNumbersConfiguration.ProductSerialNumberEnabled = true;
			// Starts two below the top, so the third start exceeds 99999.
			test.SerialNumberRunningNumber = 99998;
			var date = DateTime.Today.ToString("yyMMdd");

			// The serial is today's yyMMdd, then " 01 ", then the five-digit running number.
			Assert.Equal(date + " 01 99998", test.GetCurrentSerialNumber());
			// Each run uses the current number and then advances it: 99998, then 99999.
			Assert.Equal(date + " 01 99998", Run(test, frame, sweep: false).ProductSerialNumber);
			Assert.Equal(date + " 01 99999", Run(test, frame, sweep: false).ProductSerialNumber);

			// The next start would need 100000, so it refuses: the status stays Idle and no serial
			// is shown.
			test.StartNewProductionTest();
			Assert.Equal(Status.Idle, test.ProductionTestStatus);
			Assert.Contains("used up", test.ProductionTestStatusText);
			Assert.Equal("", test.GetCurrentSerialNumber());
			Assert.Throws<ArgumentOutOfRangeException>(() => test.SerialNumberRunningNumber = 100000);
		}

		[Fact]
		public void ConfigurationExportAndImportKeepThePasswordEncrypted()
		{
			var test = CreateAirSensorTest();
			var file = Path.Combine(folder, "station.cfg");
			// The dialog edits a deep copy, so test.Configuration is untouched; the export writes
			// the dialog's model.
			using (var dialog = new AirSensorProductionConfigurationDialogViewModel(test.Configuration.DeepCopy(), test.ImportConfiguration, test.ExportConfiguration, test.BuildConfigTitle, test.TouchTestThreshold, test.SignalTestThreshold, test.TestThresholdTitles))
			{
				dialog.SetDatabaseUserPassword("s3cret-pw");
				dialog.Model.GeneralConfiguration.StationID = 7;
				test.ExportConfiguration(file, dialog.Model);
			}

			// Only an encrypted form of the password reaches the file.
			Assert.DoesNotContain("s3cret-pw", File.ReadAllText(file));
			var imported = test.ImportConfiguration(file, new AirSensorProductionConfiguration());
			Assert.Equal(7, imported.GeneralConfiguration.StationID);
			// Only the default threshold title, because a freshly created item was exported.
			Assert.Equal(new[] { AirSensorProductionConfiguration.DefaultThresholdTitle }, imported.GeneralConfiguration.TestThresholds.Select(t => t.Title));
			using (var dialog = new AirSensorProductionConfigurationDialogViewModel(imported, test.ImportConfiguration, test.ExportConfiguration, test.BuildConfigTitle, test.TouchTestThreshold, test.SignalTestThreshold, test.TestThresholdTitles))
			{
				// A dialog over the imported configuration decrypts the password back to plain
				// text.
				Assert.Equal("s3cret-pw", dialog.GetDatabaseUserPassword());
			}

			// A missing file imports as null rather than throwing.
			Assert.Null(test.ImportConfiguration(Path.Combine(folder, "missing.cfg"), new AirSensorProductionConfiguration()));
		}

		[Fact]
		public async Task LightGuideRunOverACreatedAxisPassesThenFailsAfterTheLimitsAreTightenedAndExportsCsv()
		{
			var test = (LightGuideValidationTestProjectItem)parts.Get<IProjectItemServices>().CreateProjectItem(LightGuideValidationTestProjectItem.ProjectItemTypeId, "Light Guide", project, project);
			// Axis index 1, signals 2..4 (three signals), default limits 100..1000, and three
			// frames needed per result.
			var settings = new AxisSettings { Caption = "X", Index = 1, MinSignalIndex = 2, MaxSignalIndex = 4, DefaultLowerLimit = 100, DefaultUpperLimit = 1000, RequiredSampleCount = 3 };
			// Builds one signal setting per index from MinSignalIndex to MaxSignalIndex; the CSV
			// header later shows them as A1 S2..S4.
			settings.GenerateSignalSettings();
			test.CreateAxis(test, settings);
			// Axis 0 is {1, 2} and axis 1 is {0, 0, 500, 510, 490, 3000}. Axis index 1 reads
			// signals 2..4, which are 500, 510 and 490, all inside 100..1000. The 3000 at index 5
			// lies outside the axis's signal range.
			var frame = new AxesFrame(new ushort[] { 1, 2 }, new ushort[] { 0, 0, 500, 510, 490, 3000 });

			// Three frames match RequiredSampleCount = 3.
			var passed = RunLightGuide(test, "LG-1", frame);
			Assert.Equal(LightGuideValidationTestResultStatus.Pass, passed.Status);
			Assert.Equal(new[] { 500, 510, 490 }, Assert.Single(passed.AxisResults).Values);
			Assert.Equal(ProductionTestStatus.Passed, test.Status);

			// Marks this result as the one SetLimitsFromResults derives the limits from.
			passed.IsSelected = true;
			// Lower factor 1.01: 500 gives 505, 510 gives 515.1 and 490 gives 494.9. The asserted
			// 515 and 494 show the fraction is dropped. The upper factor is 1.02.
			test.SetLimitsFromResults(101 / 100.0, 102 / 100.0);
			Assert.True(test.ReferenceComparisonEnabled);
			Assert.Equal(new[] { 505, 515, 494 }, test.Axes.Single().Signals.Select(s => s.LowerLimit));

			// Every value of the same frame is now below its new lower limit (500 < 505, 510 <
			// 515, 490 < 494), so the run fails.
			var failed = RunLightGuide(test, "LG-2", frame);
			Assert.Equal(LightGuideValidationTestResultStatus.Fail, failed.Status);
			Assert.Equal(ProductionTestStatus.Failed, test.Status);

			// The export returns the path of the CSV it wrote for the given results.
			var csv = File.ReadAllLines(await test.ExportTestResultsAsCsv(test.TestResults));
			// Column titles are "A" plus the axis index and "S" plus the signal index.
			Assert.Equal("Serial Number;Timestamp;Result;A1 S2;A1 S3;A1 S4", csv[0]);
			Assert.EndsWith(";PASS;500;510;490", csv[1]);
			Assert.StartsWith("LG-2;", csv[2]);
			// Same values as the first run, with only the status differing, because the limits
			// changed rather than the data.
			Assert.EndsWith(";FAIL;500;510;490", csv[2]);
		}

		private AirSensorProductionTestProjectItem CreateAirSensorTest()
		{
			return (AirSensorProductionTestProjectItem)parts.Get<IProjectItemServices>().CreateProjectItem(AirSensorProductionTestProjectItem.ProjectItemTypeId, "Air", project, project);
		}

		// one run: the frame as the signals channel brings it, then a straight sweep along the sensor while the run waits for a touch
		private static AirSensorProductionTestResult Run(AirSensorProductionTestProjectItem test, IChannelData frame, bool sweep)
		{
			// Set by the handler; the result is raised while this method feeds the test.
			AirSensorProductionTestResult result = null;
			EventHandler<NewProductionTestResultEventArgs> onResult = (sender, e) => result = e.TestResult;
			// Subscribed before the start, because the result is raised during HandleData or
			// HandleTouch.
			test.NewProductionTestResult += onResult;

			test.StartNewProductionTest();
			Assert.Equal(Status.GettingSignals, test.ProductionTestStatus);
			// SignalFrameCount is the number of frames the test gathers before it evaluates the
			// signals.
			for (var i = 0; i < AirSensorProductionTestProjectItem.SignalFrameCount; i++)
			{
				test.HandleData(frame);
			}

			if (sweep)
			{
				Assert.Equal(Status.Waiting, test.ProductionTestStatus);
				// One touch, id 3, going down at x 0.
				test.HandleTouch(3, TouchEvent.Down, 0, 50);
				for (var x = 5; x <= 95; x += 5)
				{
					// Moves x from 5 to 95 in steps of 5. Even x gives y 51 and odd x gives 49, so
					// the touch runs straight along y 50.
					test.HandleTouch(3, TouchEvent.Move, x, 50 + (x % 2 == 0 ? 1 : -1));
				}

				test.HandleTouch(3, TouchEvent.Up, 100, 50);
			}

			// Unsubscribed so that later runs on the same item don't write into this call's local.
			test.NewProductionTestResult -= onResult;
			// The result must already exist here, since every event came from the calls above.
			Assert.NotNull(result);
			return result;
		}

		private static LightGuideValidationTestResult RunLightGuide(LightGuideValidationTestProjectItem test, string serialNumber, IChannelData frame)
		{
			test.StartTest(serialNumber);
			// Three frames, matching the RequiredSampleCount the light guide test configures.
			for (var i = 0; i < 3; i++)
			{
				test.HandleData(frame);
			}

			// The newest result is this run's.
			return test.TestResults.Last();
		}

		// a frame of hotspot signals from the air simulator, connected through the program's ZForceManager
		private async Task<ZForceHotspotsSignalsData> SimulatorFrame()
		{
			// Loading this configuration into the shared parts starts the air simulator.
			await parts.Get<IConfigurationServices>().LoadAsync(AirSimulatorConfiguration);
			var manager = parts.Get<ZForceManager>();
			var connected = new TaskCompletionSource<IZForceGadget>();
			// Subscribed before GetGadgets so that a connection made between the two calls is not
			// lost.
			manager.GadgetConnected += (sender, e) => connected.TrySetResult(e.Gadget);
			// Takes a gadget that is already connected; otherwise waits up to 5 s, and WaitAsync
			// throws TimeoutException if none comes.
			var gadget = manager.GetGadgets(true).FirstOrDefault() ?? await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));

			var digitizer = (ZForceAirDigitizer)gadget.Digitizers.Single();
			var frame = new TaskCompletionSource<IChannelData>();
			// Subscribed before the stream is enabled, so the first frame is caught.
			digitizer.Outputs.Single(c => c.DataType == ChannelDataType.Signals).Data += (sender, e) => frame.TrySetResult(e.Data);
			// The signals mode is applied first, then the stream is switched on.
			await digitizer.ApplyModes(new[] { ChannelDataType.Signals });
			digitizer.IsDataStreamEnabled = true;
			var data = (ZForceHotspotsSignalsData)await frame.Task.WaitAsync(TimeSpan.FromSeconds(5));
			// Switches streaming off (ZForceCommunicationTests checks that it stops), so no
			// further frames arrive.
			await digitizer.EnableNumSamplesAsync(false, 0);
			return data;
		}

		/// <summary>
		/// Axis signals, each axis's samples indexed by signal index, as a zForce core device streams them.
		/// </summary>
		private sealed class AxesFrame : AxesSignalsDataBase<ushort, AxesFrame.Axis>
		{
			/// <summary>
			/// Each array becomes one Axis in order, so axis i holds axes[i]; there are no format
			/// descriptors.
			/// </summary>
			public AxesFrame(params ushort[][] axes)
				: base(axes.Select(samples => new Axis(samples)), AxesSignalsFormatDescriptor.Empty)
			{
			}

			public override string ToCsvTitle() => "";

			/// <summary>
			/// A new axis starts with no samples.
			/// </summary>
			protected override Axis CreateAxis() => new Axis(new ushort[0]);

			public sealed class Axis : SignalsAxisBase<ushort>
			{
				public Axis(IEnumerable<ushort> samples)
					: base(samples)
				{
				}

				/// <summary>
				/// Writes nothing: these frames are only fed in memory.
				/// </summary>
				protected override void WriteSamples(ushort[] samples, BinaryWriter writer)
				{
				}

				/// <summary>
				/// Returns sampleCount zeros without reading, so only the count survives a binary
				/// read.
				/// </summary>
				protected override ushort[] ReadSamples(int sampleCount, BinaryReader reader) => new ushort[sampleCount];
			}
		}
	}
}
