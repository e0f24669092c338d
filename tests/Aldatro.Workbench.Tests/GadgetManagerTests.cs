/*
 * Tests that drive the Gadget Manager end to end over the fixture's simulated air and core
 * gadgets. Each test starts its own fixture, creates a virtual gadget through the project and
 * works through the section view models (control panel, information, configuration, recorder). It
 * then checks what reaches the model, the simulated device or the files on disk. Node and section
 * lookups go through the Digitizer and Sections helpers, and the two recorder tests share
 * RecordAndSaveSignalsAsync. Every wait is bounded by the fixture's Timeout, either on a task or
 * by polling a condition that a view model fills in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;
using Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The Gadget Manager over the simulated air and core gadgets: virtual gadgets, device control, information and
	/// configuration, the recorder.
	/// </summary>
	public class GadgetManagerTests
	{
		/// <summary>
		/// The same bound the fixture uses for its own waits, so a stalled step here fails like a
		/// stalled step inside the fixture.
		/// </summary>
		private static readonly TimeSpan Timeout = GadgetManagerFixture.Timeout;

		[Fact]
		public async Task ConnectedGadgetBecomesAVirtualGadgetWithDeviceChannelAndRecorderItemsOnceTheCreateRequestIsCompleted()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// Activating the notification raises the create-gadget request, which the fixture
				// answers with GadgetName; the assertions that follow read the project straight
				// away and expect exactly one virtual gadget.
				Assert.True((await fixture.NewGadgetNotification.Task.WaitAsync(Timeout)).Activate());

				var gadget = Assert.IsType<VirtualZForceGadgetProjectItem>(Assert.Single(fixture.Project.VirtualGadgets));
				Assert.Equal(GadgetManagerFixture.GadgetName, gadget.Name);
				Assert.True(gadget.HasPhysicalGadget);
				// a device for each of the gadget's, its lighting device too
				var physical = fixture.Manager.GetGadgetFromConnectionDescriptor(gadget.ZForceGadgetConnectionDescriptor);
				var devices = gadget.Devices.OfType<VirtualZForceDeviceProjectItem>().ToArray();
				// Assert.Equal compares sequences, so the virtual devices must follow the physical
				// gadget's device order exactly, not just cover the same devices.
				Assert.Equal(physical.Devices, devices.Select(d => d.GetZForceDevice()));
				var digitizer = Assert.Single(physical.Digitizers);
				var device = devices.Single(d => d.GetZForceDigitizer() == digitizer);
				Assert.Equal(digitizer.Outputs.Select(c => c.Name), device.Outputs.Select(c => c.Name));
				var recorder = Assert.Single(gadget.Devices.OfType<RecorderProjectItem>());
				// The recorder gets one channel per output of every device, in device order then
				// output order.
				Assert.Equal(devices.SelectMany(d => d.Outputs), recorder.ChannelsProjectItems.Select(c => c.SourceChannel));

				var node = Assert.IsType<VirtualZForceGadgetProjectItemViewModel>(Assert.Single(fixture.ProjectViewModel.ChildNodeViewModels));
				// The gadget node lists the device nodes first and the recorder node last, which
				// is what the next line relies on.
				Assert.Equal(devices.Select(d => d.Id).Append(recorder.Id), node.ChildNodeViewModels.Select(n => n.Id));
				var recorderNode = Assert.IsType<RecorderProjectItemViewModel>(node.ChildNodeViewModels.Last());
				Assert.Equal(recorder.ChannelsProjectItems.Select(c => c.Id), recorderNode.ChildNodeViewModels.Select(n => n.Id));
			}
		}

		[Fact]
		public async Task DeviceControlPanelSwitchingTheStreamOnMakesDataArriveOnTheVirtualChannel()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// With no argument, CreateVirtualGadget targets the air gadget.
				var deviceNode = Digitizer(fixture.CreateVirtualGadget());
				var panel = Sections(deviceNode).OfType<VirtualZForceDeviceControlPanelSectionViewModel>().Single();
				// The air digitizer reports exactly these two modes, in this order, and they are
				// read without waiting.
				Assert.Equal(new[] { DigitizerMode.Detection, DigitizerMode.PdSignals }, panel.SupportedModes);
				var signals = deviceNode.Model.Outputs.Single(c => c.DataType == ChannelDataType.Signals);

				// The mode is chosen first, and the test waits until the signals channel becomes
				// active before it enables the device.
				panel.SelectedMode = DigitizerMode.PdSignals;
				await GadgetManagerFixture.WaitUntilAsync(() => signals.IsActive);
				// The handler is attached before streaming is enabled, so the first sample cannot
				// arrive unobserved; the task is only awaited further down.
				var data = GadgetManagerFixture.NextDataAsync(signals);
				panel.IsEnabled = true;

				// 110 samples per frame, which matches the NumSignalsPerAxis value that the
				// information section shows for the same simulated device.
				Assert.Equal(110, Assert.IsType<ZForceHotspotsSignalsData>(await data).Samples.Length);
				// Polled rather than read once, because the panel can report its enabled state
				// back later than the first data sample.
				await GadgetManagerFixture.WaitUntilAsync(() => panel.IsEnabled);
			}
		}

		[Fact]
		public async Task InformationSectionsShowWhatTheSimulatedGadgetAndDeviceReport()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				var gadgetNode = fixture.CreateVirtualGadget();
				var deviceNode = Digitizer(gadgetNode);

				var device = Sections(deviceNode).OfType<VirtualZForceDeviceInformationSectionViewModel>().Single();
				var gadget = Sections(gadgetNode).OfType<VirtualZForceGadgetInformationSectionViewModel>().Single();
				// Information is fetched in the background, and I2CAddress is checked separately
				// because the availability flags alone do not guarantee it is filled.
				await GadgetManagerFixture.WaitUntilAsync(() => device.DeviceInformationAvailable && gadget.DeviceInformationAvailable && gadget.I2CAddress != null);

				Assert.Equal("100", device.PhysicalWidth);
				Assert.Equal(new[] { "110" }, device.NumSignalsPerAxis.Items.Select(i => i.Value));
				Assert.Equal("1.6", gadget.ProtocolVersion);
				// The MCU identifier is shown as twelve space-separated groups.
				Assert.Equal(12, gadget.MCUIdentifier.Split(' ').Length);
				Assert.NotEmpty(gadget.I2CAddress);
			}
		}

		[Fact]
		public async Task DeviceConfigurationSectionShowsTheDevicesConfigurationAndSendsTheEditedOne()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				var deviceNode = Digitizer(fixture.CreateVirtualGadget());
				var section = Sections(deviceNode).OfType<VirtualZForceDeviceConfigurationSectionViewModel>().Single();
				var digitizer = (ZForceDigitizer)deviceNode.Model.GetZForceDigitizer();

				await GadgetManagerFixture.WaitUntilAsync(() => section.DeviceConfigurationAvailable);
				// Captured before the edits, so the later assertion compares the values the device
				// first reported with 2, 4000, 100 and 0.
				var shown = new object[] { section.NumberOfTrackedTouches, section.UpperBoundX, section.FingerFrequency, section.SnappingFilterLeftOuter };
				section.NumberOfTrackedTouches = 5;
				section.SnappingFilterLeftOuter = 30;
				section.SendDeviceConfigurationCommand.Execute(null);
				// A non-null DeviceConfiguration on the model is the sign that the send has
				// completed.
				await GadgetManagerFixture.WaitUntilAsync(() => deviceNode.Model.DeviceConfiguration != null);

				Assert.Equal(new object[] { 2, 4000, 100, 0 }, shown);
				Assert.Contains(DetectionMode.Sweep, section.DetectionModes);
				// The gadget name ends with the MCU id in parentheses with its spaces removed, so
				// an id shown as "AB CD" would give the suffix "(ABCD)".
				Assert.EndsWith("(" + deviceNode.Model.CurrentMcuId.Replace(" ", "") + ")", fixture.Gadget.Name);
				// The original configuration keeps the value from before the edit.
				Assert.Equal(2, deviceNode.Model.OriginalDeviceConfiguration.NumberOfTrackedTouches);
				// Read straight from the simulated digitizer, so the check sees what the device
				// holds rather than what the view model shows.
				Assert.Equal(5, (await digitizer.GetDeviceConfigurationAsyncSafe()).NumberOfTrackedTouches);
				Assert.Equal(30, (await digitizer.GetSnappingFilterAsyncSafe()).Left.Outer);
			}
		}

		[Fact]
		public async Task CoreDeviceControlPanelStreamsThePdSignalsOrTheFixedLedLevelsByAxis()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// The same flow as the air test, but on the core gadget's digitizer.
				var deviceNode = Digitizer(fixture.CreateVirtualGadget(fixture.CoreGadget));
				var panel = Sections(deviceNode).OfType<VirtualZForceDeviceControlPanelSectionViewModel>().Single();
				var signals = deviceNode.Model.Outputs.Single(c => c.DataType == ChannelDataType.Signals);
				IChannelData last = null;
				// This keeps the most recent sample, because NextDataAsync catches only one and
				// the LED-level frames may take several samples to settle.
				signals.Data += (sender, e) => last = e.Data;
				// The core panel's modes arrive asynchronously, unlike the air panel's.
				await GadgetManagerFixture.WaitUntilAsync(() => panel.SupportedModes.Any());
				Assert.Equal(new[] { DigitizerMode.Detection, DigitizerMode.Gestures, DigitizerMode.PdSignals, DigitizerMode.LedLevels }, panel.SupportedModes);

				panel.SelectedMode = DigitizerMode.PdSignals;
				await GadgetManagerFixture.WaitUntilAsync(() => signals.IsActive);
				var data = GadgetManagerFixture.NextDataAsync(signals);
				panel.IsEnabled = true;
				var pdSignals = Assert.IsType<ZForceAxesSignalsData>(await data);
				// The fixed level is set before the switch to LedLevels, so the wait below can
				// demand that every sample on every axis equals 42.
				panel.FixedLedLevel = 42;
				panel.UseFixedLedLevel = true;
				panel.SelectedMode = DigitizerMode.LedLevels;
				await GadgetManagerFixture.WaitUntilAsync(() => last is ZForceAxesSignalsData levels && levels.Axes.All(a => a.Samples.All(s => s == 42)));

				// Eight axes of eight samples each in PD-signals mode.
				Assert.Equal(Enumerable.Repeat(8, 8), pdSignals.Axes.Select(a => a.Samples.Length));
				Assert.All(pdSignals.Axes.SelectMany(a => a.Samples), s => Assert.InRange(s, 100, 129));
			}
		}

		[Fact]
		public async Task RecordedSignalsAreSavedAndPlayedBackIntoTheRecorderChannel()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// The helper leaves a saved recording, and the recorder has already moved on to a
				// new recording.
				var recording = await RecordAndSaveSignalsAsync(fixture);
				var recorder = recording.Recording.Recorder;
				// The recording's data is written to the project's Items folder as a .dat file
				// named by the recording id.
				Assert.True(File.Exists(Path.Combine(fixture.Project.FileInfo.DirectoryName, "Items", recording.Recording.Id + ".dat")));
				// Streaming is switched off before playback, so the sample awaited on the recorder
				// channel below is expected to come from the recording.
				recording.Device.SetEnabled(false);
				Assert.True(recording.Recording.TryGetSample(out var first, recording.Stream, 0));
				Assert.True(recording.Recording.TryGetSample(out var second, recording.Stream, 1));
				// Each index gives its own data object, so one sample was not stored twice.
				Assert.NotSame(first.Data, second.Data); // each sample recorded once

				// save the project with it, read back its .dat, then load it in the recordings section and play it
				fixture.Parts.Get<IProjectServices>().SaveProject(fixture.Project);
				((IProjectItemInternalOperations)recording.Recording).LoadCustomData();
				var recordings = recording.Document.SectionViewModels.OfType<RecordingsSectionViewModel>().Single();
				// Only the saved recording is listed; loading it makes it the recorder's selected
				// recording again.
				Assert.Single(recordings.RecordingViewModels).LoadCommand.Execute(null);
				Assert.Same(recording.Recording, recorder.SelectedRecording);
				// Both the data handler and the stop handler are attached before PlayCommand runs,
				// so neither event can be missed.
				var played = GadgetManagerFixture.NextDataAsync(recording.Channel);
				var stopped = new TaskCompletionSource<bool>();
				recorder.PlaybackStopped += (sender, e) => stopped.TrySetResult(true);
				recording.Panel.PlayCommand.Execute(null);

				var sample = Assert.IsType<ZForceHotspotsSignalsData>(await played);
				// The first sample played back equals the first sample recorded.
				Assert.Equal(((ZForceHotspotsSignalsData)first.Data).Samples, sample.Samples);
				Assert.Equal(110, sample.FormatDescriptor.HotspotDescriptors.Length);
				// Playback stops on its own when it reaches the end of the recording.
				await stopped.Task.WaitAsync(Timeout);
				Assert.False(recorder.IsPlaying);
			}
		}

		[Fact]
		public async Task RecordingIsExportedAsCsvWithATitleAndARowPerSample()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				var recording = await RecordAndSaveSignalsAsync(fixture);
				var samples = 0;
				// The samples are counted by asking for indexes 0, 1, 2 and so on until
				// TryGetSample returns false.
				while (recording.Recording.TryGetSample(out _, recording.Stream, samples))
					samples++;

				// the recording's Export command runs this, then opens the folder in Explorer (Windows)
				var directory = await recording.Recording.ExportToCsvAsync();

				// The export folder holds exactly one file, named after the recorder channel.
				var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(directory)));
				Assert.Equal(recording.Channel.Name + ".csv", Path.GetFileName(Directory.GetFiles(directory).Single()));
				// The header row uses a semicolon separator.
				Assert.StartsWith("Time Offset (ms);", lines[0]);
				// One header row plus one row per sample, so 7 recorded samples give 8 lines.
				Assert.Equal(samples + 1, lines.Length);
			}
		}

		[Fact]
		public async Task CreateRequestForAGadgetThatIsGoneGivesAVirtualGadgetWithoutDevices()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// The descriptor is kept before the gadget disconnects, because the request below
				// is made for the gadget after it is gone.
				var descriptor = fixture.Gadget.ConnectionDescriptor;
				var gone = new TaskCompletionSource<bool>();
				// The result is true only if the gadget that disconnected is the fixture's air
				// gadget.
				fixture.Manager.GadgetDisconnected += (sender, e) => gone.TrySetResult(e.Gadget == fixture.Gadget);
				// The simulator whose Description the gadget name starts with is disposed, which
				// disconnects that gadget.
				fixture.Manager.Simulators.Single(s => fixture.Gadget.Name.StartsWith(s.Description)).Dispose();
				Assert.True(await gone.Task.WaitAsync(Timeout));

				// The request goes to the project directly, with no notification involved.
				fixture.Project.RequestCreateGadget(descriptor);

				var node = Assert.IsType<VirtualZForceGadgetProjectItemViewModel>(Assert.Single(fixture.ProjectViewModel.ChildNodeViewModels));
				Assert.Equal(descriptor, node.Model.ZForceGadgetConnectionDescriptor);
				Assert.False(node.Model.HasPhysicalGadget);
				Assert.Empty(node.Model.Devices);
				Assert.Empty(node.ChildNodeViewModels);
				var panel = Sections(node).OfType<VirtualZForceGadgetControlPanelSectionViewModel>().Single();
				// The control panel shows the missing gadget's descriptor in its message.
				Assert.Equal($"Selected gadget not connected ({descriptor})", panel.ZForceGadgetDescriptor);
			}
		}

		// the node of the gadget's digitizer, beside its lighting device's
		private static VirtualZForceDeviceProjectItemViewModel Digitizer(VirtualZForceGadgetProjectItemViewModel gadgetNode)
		{
			// Picks the only child whose model has a digitizer; the lighting device's model
			// returns null for GetZForceDigitizer.
			return gadgetNode.ChildNodeViewModels.OfType<VirtualZForceDeviceProjectItemViewModel>().Single(n => n.Model.GetZForceDigitizer() != null);
		}

		private static IEnumerable<ISectionViewModel> Sections<TModel>(GadgetManagerProjectItemViewModelBase<TModel> node) where TModel : class, IProjectItem
		{
			// The cast throws if the node's document is not section-based.
			return ((SectionBasedWorkspaceNodeDocumentViewModelBase<TModel>)node.GetDocumentViewModel(true)).SectionViewModels;
		}

		// streams the signals of the gadget's device, records a few samples with the recorder's document open, stops and saves
		private static async Task<Recorded> RecordAndSaveSignalsAsync(GadgetManagerFixture fixture)
		{
			// This goes through the same steps as the device control panel test, via the fixture's
			// StreamSignalsAsync.
			var gadgetNode = fixture.CreateVirtualGadget();
			var device = Digitizer(gadgetNode).Model;
			var signals = await GadgetManagerFixture.StreamSignalsAsync(device);
			var recorderNode = gadgetNode.ChildNodeViewModels.OfType<RecorderProjectItemViewModel>().Single();
			var document = (RecorderDocumentViewModel)recorderNode.GetDocumentViewModel(true);
			var panel = document.SectionViewModels.OfType<RecorderControlPanelSectionViewModel>().Single();
			var recorder = recorderNode.Model;
			var channel = recorder.ChannelsProjectItems.Single(c => c.SourceChannel == signals);
			var arrived = 0;
			// Interlocked and Volatile.Read are used so that the count stays exact when Data is
			// raised on another thread.
			channel.Data += (sender, e) => Interlocked.Increment(ref arrived);

			// the Record and Save commands name MessageBoxImage (WPF, not here) for what they may ask: this is what they run when nothing needs asking
			recorder.IsRecording = true;
			// Read right after recording starts, so this is the recording being filled; it stays
			// referenced after the recorder moves on.
			var recording = recorder.SelectedRecording;
			// At least five samples and a positive duration are needed before stopping.
			await GadgetManagerFixture.WaitUntilAsync(() => Volatile.Read(ref arrived) >= 5 && recording.Duration > TimeSpan.Zero);
			panel.StopCommand.Execute(null);
			Assert.False(recorder.IsRecording);
			recording.SaveRecording();
			// A fresh recording is started after the save, so the saved one is no longer selected,
			// as the assertion below checks.
			recorder.CreateNewRecording();

			Assert.True(recording.IsSaved);
			Assert.NotSame(recording, recorder.SelectedRecording);
			// Stream is the channel's index among the recorder's channels, which is the index
			// TryGetSample expects.
			return new Recorded(recording, channel, recorder.ChannelsProjectItems.ToList().IndexOf(channel), device, document, panel);
		}

		/// <summary>
		/// Bundles what the recorder tests need after recording: the saved recording, its channel
		/// and stream index, the device, the recorder document and its control panel.
		/// </summary>
		private sealed record Recorded(RecordingProjectItem Recording, RecorderChannelProjectItem Channel, int Stream, VirtualZForceDeviceProjectItem Device, RecorderDocumentViewModel Document, RecorderControlPanelSectionViewModel Panel);
	}
}
