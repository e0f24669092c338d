using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using Aldatro.Common.IO.Json;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.RobotTools.Model;
using Aldatro.Workbench.RobotTools.Model.ProjectItems;
using Aldatro.Workbench.RobotTools.Model.RobotMeasurement;
using Aldatro.Workbench.RobotTools.PresentationModel.ViewModels;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The robot, its configuration (Vector3D fields) and the measurement's test section are WPF: here the menu and the files are driven, the rest followed through the code.
	/// </summary>
	public class RobotToolsTests : NoteWorkspaceTestBase
	{
		[Fact]
		public void RobotToolsMenuAddsARobotMeasurementItemWithItsNode()
		{
			// Composed before the workspace is created and opened, so parts that import
			// IWorkbenchServices find this one.
			parts.Container.ComposeExportedValue<IWorkbenchServices>(new FrameworkViewModelTests.TestWorkbench());
			// The two true flags are the folder and .gitignore choices, in the order the create
			// dialog passes them.
			var workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			var project = parts.AddProject(workspace, new WorkspaceFolder("Tools") { Parent = workspace }, RobotToolsProject.ProjectId, folder, "Robot");
			var tree = parts.OpenWorkspace(workspace);
			var robot = Assert.IsType<RobotToolsProjectViewModel>(tree.ProjectViewModels.Single());
			((IViewServicesTarget)robot).ViewServicesProvider = new FrameworkViewModelTests.TestViewServices();

			// Menu entries can be null, so Caption is read through ?.
			var add = robot.ContextMenuItemViewModels.First(m => m?.Caption == "Add");
			// The Add submenu is expected to hold exactly one entry.
			var newMeasurement = Assert.Single(add.Cast<IContextMenuItemViewModel>());
			Assert.Equal("New Robot Measurement", newMeasurement.Caption);
			newMeasurement.SelectCommand.Execute(null);

			// The item is in the project; its OnReady then gives it the default configuration, whose Vector3D is WPF, so the menu's node is made here by the item's node factory.
			var item = Assert.IsType<RobotMeasurementProjectItem>(project.Items.Single());
			Assert.Equal("Robot Measurement", item.Name);
			Assert.Equal(RobotMeasurementProjectItem.ProjectItemTypeId, item.TypeId);
			var factory = parts.Container.GetExportedValues<IProjectItemViewModelFactory>().Single(f => f.ProjectItemTypeId == item.TypeId);
			var node = Assert.IsType<RobotMeasurementProjectItemViewModel>(factory.CreateProjectItemViewModel(item, robot));
			Assert.Same(item, node.Model);

			// Disposing the node disposes the item, which disconnects the robot and so unsubscribes its Vector3D position event: here that throws once, and both are disposed.
			Assert.Throws<FileNotFoundException>(node.Dispose);
			Assert.True(item.IsDisposed);
		}

		[Fact]
		public void MeasurementFilesHoldTheRowsTheDeviceInformationAndTheResult()
		{
			var rows = new RobotMeasurementDataTextFile();
			rows.CreateFile(folder, "Signals");
			rows.Write("Timestamp;");
			rows.Write("A;B;");
			rows.WriteLine();
			rows.Write("t1;1;2;");
			rows.WriteLine();
			rows.WriteLine("t2;0;0;");
			rows.Close();

			// Write without WriteLine stays on the same line, so "Timestamp;" and "A;B;" make one
			// header row: header plus two data rows gives 3.
			Assert.Equal(3u, rows.RowIndex);
			Assert.Equal("t2;0;0;", rows.LastWrittenLine);
			Assert.Equal(new[] { "Timestamp;A;B;", "t1;1;2;", "t2;0;0;" }, File.ReadAllLines(Path.Combine(folder, "Signals.csv")));

			// The export folder is given with a trailing separator, and the files are expected
			// directly inside it.
			var export = Path.Combine(folder, "export") + Path.DirectorySeparatorChar;
			var handler = new RobotMeasurementDataFileHandler(export);
			handler.CreateDeviceInformationFile(new DeviceInformationData { PlatformInformation = new PlatformInformation { FirmwareVersion = new DeviceInterface.Api.Version(1, 2), MCUUniqueIdentifier = new byte[] { 0xAB, 0x01 } } });
			handler.CreateRobotMeasurementTestResultFile(new RobotMeasurementTestResult { NumberOfSamples = 4, NumberOfErrors = 1 });

			Assert.StartsWith("1.2;AB 01;", File.ReadAllLines(Path.Combine(export, "DeviceInformation.csv"))[1]);
			var result = JsonHelper.Load<RobotMeasurementTestResult>(Path.Combine(export, "RobotMeasurement_TestResult.json"));
			Assert.Equal(4, result.NumberOfSamples);
			Assert.Equal(1, result.NumberOfErrors);
		}
	}
}
