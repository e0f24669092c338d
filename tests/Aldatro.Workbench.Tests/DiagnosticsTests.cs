using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Diagnostics.Model;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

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
			var projects = parts.Get<IProjectServices>();
			project = (DiagnosticsProject)projects.CreateProject(DiagnosticsProject.ProjectId, folder, "Diagnostics");
			projects.NotifyReady(project);
			workspace.AddProject(project, new WorkspaceFolder("Tools") { Parent = workspace });
		}

		[Fact]
		public void EachItemIsAddedFromTheDiagnosticsProjectsMenu()
		{
			var tree = new WorkspaceViewModel(workspace, parts.Container.GetExportedValues<IProjectViewModelFactory>(), new WorkspaceViewModelCallbacks(), parts.Get<IConfigurationServices>());
			var diagnostics = (Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.DiagnosticsProjectViewModel)tree.ProjectViewModels.Single();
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
}
