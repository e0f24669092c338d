using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The Analyzer's visualizers over the signals channel of the simulated core gadget. The signals visualizer's signal view
	/// models carry WPF points and colours, which do not load here: its section's axes path is followed through the code, from
	/// the channel's format and data that it reads.
	/// </summary>
	public class CoreSignalsAnalyzerTests
	{
		/// <summary>
		/// The demo canvas plugin and the signals visualizer read the same core signals channel.
		/// Only the visualizer switches the device mode, and the plugin's average is read once that
		/// channel streams.
		/// </summary>
		[Fact]
		public async Task CoreSignalsReachTheSignalsVisualizerByAxisAndTheDemoPluginAsTheirAverage()
		{
			using (var fixture = await GadgetManagerFixture.StartAsync())
			{
				// Single throws unless exactly one device of the core gadget has a ZForce
				// digitizer; that device owns the signals output.
				var core = fixture.CreateVirtualGadget(fixture.CoreGadget).Model.Devices.OfType<VirtualZForceDeviceProjectItem>().Single(d => d.GetZForceDigitizer() != null);
				var channel = core.Outputs.Single(c => c.DataType == ChannelDataType.Signals);
				var analyzers = fixture.Parts.AddProject(fixture.Project.Workspace, fixture.Project.Workspace, AnalyzerProjectConstants.ProjectId, fixture.Project.FileInfo.DirectoryName, "Analyzers");
				var items = fixture.Parts.Get<IProjectItemServices>();
				var canvas = (CustomCanvasVisualizerProjectItem)items.CreateProjectItem(CustomCanvasVisualizerProjectItem.ProjectItemTypeId, "Canvas", analyzers, analyzers);
				canvas.SelectCustomCanvasPlugin(DemoCustomCanvasPluginProjectItem.ProjectItemTypeId);
				canvas.SetupVirtualSources(core.Id, channel.Id);
				var plugin = (DemoCustomCanvasPluginProjectItem)canvas.GetCustomCanvasPlugin();
				var signals = (SignalsVisualizerProjectItem)items.CreateProjectItem(SignalsVisualizerProjectItem.ProjectItemTypeId, "Signals", analyzers, analyzers);
				signals.SetupVirtualSources(core.Id, channel.Id);

				// as its document does when activated: the device in the mode of the channel, streaming
				signals.SetDeviceModeToChannelModeExclusive();
				// Waits for the first data after the mode switch. The plugin's average is set
				// asynchronously, so it is polled and not read at once.
				var data = Assert.IsAssignableFrom<IAxesSignalsData<ushort>>(await GadgetManagerFixture.NextDataAsync(signals.VirtualChannelComponent.GetVirtualSourceChannel()));
				await GadgetManagerFixture.WaitUntilAsync(() => plugin.AverageSignalValue != null);

				Assert.Equal(DigitizerMode.PdSignals, core.GetZForceDigitizer().Mode);
				var format = Assert.IsType<AxesSignalsFormatDescriptor>(signals.VirtualChannelComponent.GetVirtualSourceChannel().DataFormatDescriptor);
				Assert.Equal((ChannelDataFormatType.SignalsFormat, SignalsFormat.Axes), (format.DataFormatType, format.SignalsFormat));
				Assert.Equal(format, data.FormatDescriptor);
				// Each axis carries as many samples as its descriptor declares, compared axis by
				// axis in order.
				Assert.Equal(format.AxisDescriptors.Select(a => a.SampleCount), data.Axes.Select(a => a.Samples.Length));
				Assert.InRange(plugin.AverageSignalValue.Value, 100, 129);
			}
		}
	}
}
