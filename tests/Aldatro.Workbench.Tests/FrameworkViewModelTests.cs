/*
 * Tests the framework's view models over a workspace that the constructor builds afresh for each
 * test: one folder holding one helper project with one message generator item. TestWorkbench is
 * registered as IWorkbenchServices and keeps the first node id it is asked to select.
 * TestViewServices goes to project view models whose commands need view services, and it runs
 * dispatcher work at once on the calling thread. Tests open the tree and check its nodes, folder
 * renaming, the Add menu, removal and documents against the model.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.Helpers.Model;
using Aldatro.Workbench.Helpers.PresentationModel;
using Aldatro.Workbench.Helpers.PresentationModel.ViewModels;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Message;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class FrameworkViewModelTests : NoteWorkspaceTestBase
	{
		private readonly TestWorkbench workbench = new TestWorkbench();
		private readonly IWorkspace workspace;
		private readonly HelperProject project;
		private readonly IProjectItem generator;

		public FrameworkViewModelTests()
		{
			// Composed before the workspace is created, so parts that import IWorkbenchServices
			// receive this instance.
			parts.Container.ComposeExportedValue<IWorkbenchServices>(workbench);
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			project = (HelperProject)parts.AddProject(workspace, new WorkspaceFolder("Tools") { Parent = workspace }, HelperProject.ProjectTypeId, folder, "Helpers");
			// The generator is created directly in the project, so it is the project's only child.
			generator = parts.Get<IProjectItemServices>().CreateProjectItem(MessageGeneratorProjectItem.ProjectItemTypeId, "Generator", project, project);
		}

		[Fact]
		public void WorkspaceTreeShowsTheFolderWithItsProjectAndItem()
		{
			var tree = parts.OpenWorkspace(workspace);

			var tools = Assert.Single(tree.SubFolderViewModels);
			Assert.Equal("Tools", tools.Caption);
			var helpers = Assert.Single(tools.ProjectViewModels);
			Assert.Same(project, helpers.Model);
			Assert.Equal("Helpers", helpers.Caption);
			Assert.Same(helpers, Assert.Single(tree.ProjectViewModels));
			var generatorNode = Assert.IsType<MessageGeneratorProjectItemViewModel>(Assert.Single(helpers.ChildNodeViewModels));
			Assert.Equal("Generator", generatorNode.Caption);
			// The tree finds the item's node by its id.
			Assert.Same(generatorNode, tree.FindNodeViewModel(generator.Id));
		}

		[Fact]
		public void RenamingAFolderIsRefusedForASiblingsNameAndAcceptedOtherwise()
		{
			new WorkspaceFolder("Other") { Parent = workspace };
			var tools = (WorkspaceFolderViewModel)parts.OpenWorkspace(workspace).SubFolderViewModels.Single(f => f.Name == "Tools");

			tools.BeginRenameCommand.Execute(null);
			Assert.True(tools.IsBeingRenamed);
			// The name differs from the sibling "Other" only in case and is still refused, so the
			// caption stays.
			tools.Name = "other";
			Assert.Equal("Tools", tools.Caption);
			tools.Name = "Bench Tools";
			tools.EndRenameCommand.Execute(null);

			Assert.False(tools.IsBeingRenamed);
			Assert.Equal("Bench Tools", tools.Caption);
			// The model folder takes the new name, and its path follows.
			Assert.Equal("Bench Tools", workspace.SubFolders.Single(f => f.Path == "/Bench Tools").Name);
		}

		[Fact]
		public async Task HelperToolsMenuCreatesAMessageGeneratorThatShowsTheRequestHex()
		{
			var helpers = (HelperProjectViewModel)parts.OpenWorkspace(workspace).ProjectViewModels.Single();
			((IViewServicesTarget)helpers).ViewServicesProvider = new TestViewServices();

			var add = helpers.ContextMenuItemViewModels.First(m => m?.Caption == "Add");
			var newGenerator = Assert.Single(add.Cast<IContextMenuItemViewModel>());
			Assert.Equal("New Message Generator", newGenerator.Caption);
			newGenerator.SelectCommand.Execute(null);

			var created = project.Items.Single(i => i != generator);
			Assert.Equal(MessageGeneratorProjectItem.ProjectItemTypeId, created.TypeId);
			// Adding selects the new item's node in the workbench. The wait is limited to 5
			// seconds.
			Assert.Equal(created.Id, await workbench.SelectedNodeId.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			var node = (MessageGeneratorProjectItemViewModel)helpers.ChildNodeViewModels.Single(n => n.Id == created.Id);
			var section = (MessageGeneratorSectionViewModel)Assert.Single(((MessageGeneratorDocumentViewModel)node.GetDocumentViewModel(true)).SectionViewModels);

			// Choosing the message type sets Data to that message's options object.
			section.SelectedMessage = Helpers.PresentationModel.MessageType.Enable;
			var enable = (Enable)section.Data;
			enable.SelectedEnable = MessageGeneratorProjectItem.EnableMessage.Enable;
			enable.Samples = 5;

			// The expected bytes come from the same generator with the same options, Enable and 5
			// samples.
			var bytes = new HexGenerator().GetEnableMessage(EnableOptions.Enable, 5);
			// By default, two-digit hex bytes separated by spaces.
			Assert.Equal(string.Join(" ", bytes.Select(b => b.ToString("X2"))), section.Message);
			section.EnableCodeFormat = true;
			// Code format gives comma-separated bytes, each with a 0x prefix.
			Assert.Equal(string.Join(", ", bytes.Select(b => "0x" + b.ToString("X2"))), section.Message);
		}

		[Fact]
		public void RemovedProjectItemLeavesTheTreeAndTheProject()
		{
			// The confirmation before (ShowYesNoMessageBox with a MessageBoxImage) needs WPF: this is what its Yes runs.
			var tree = parts.OpenWorkspace(workspace);
			var helpers = tree.ProjectViewModels.Single();
			var generatorNode = (MessageGeneratorProjectItemViewModel)helpers.ChildNodeViewModels.Single();

			// What the Yes of the confirmation runs, without the dialog.
			generatorNode.Remove();

			Assert.Empty(helpers.ChildNodeViewModels);
			Assert.Null(tree.FindNodeViewModel(generator.Id));
			Assert.Empty(project.Items);
			Assert.True(generatorNode.IsDisposed);
		}

		[Fact]
		public void OpeningAnItemShowsItsDocumentWithItsSectionUntilClosed()
		{
			var generatorNode = (MessageGeneratorProjectItemViewModel)parts.OpenWorkspace(workspace).FindNodeViewModel(generator.Id);

			var document = Assert.IsType<MessageGeneratorDocumentViewModel>(generatorNode.GetDocumentViewModel(true));
			Assert.Equal(generator.Id, document.DocumentId);
			Assert.Equal("Generator", document.Caption);
			var section = Assert.IsType<MessageGeneratorSectionViewModel>(Assert.Single(document.SectionViewModels));
			Assert.Same(generator, section.Model);
			// With false, the open document is returned and no new one is made.
			Assert.Same(document, generatorNode.GetDocumentViewModel(false));

			document.Close();

			Assert.True(document.IsClosed);
			// Once closed, no document is returned.
			Assert.Null(generatorNode.GetDocumentViewModel(false));
		}

		/// <summary>
		/// The view services a view gives its view model, here only the dispatcher: it runs what is handed to the UI thread at once.
		/// </summary>
		internal sealed class TestViewServices : IViewServicesProvider, IDispatcherServices
		{
			/// <summary>
			/// Always available, so the events never fire and their accessors do nothing.
			/// </summary>
			public bool IsViewServicesAvailable => true;

			public event EventHandler ViewServicesAvailable { add { } remove { } }

			public event EventHandler ViewServicesUnavailable { add { } remove { } }

			public TViewServices GetViewServices<TViewServices>() where TViewServices : class
			{
				// Returns itself for IDispatcherServices, and null for a view service type it does
				// not implement.
				return this as TViewServices;
			}

			public Task<TResult> InvokeAsync<TResult>(Func<TResult> operation)
			{
				// Runs the operation synchronously and wraps its result.
				return Task.FromResult(operation());
			}

			public Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation)
			{
				// Returns the operation's own task.
				return operation();
			}

			public void Dispose()
			{
			}
		}

		internal sealed class TestWorkbench : IWorkbenchServices
		{
			public TaskCompletionSource<string> SelectedNodeId { get; } = new TaskCompletionSource<string>();

			public void SelectWorkspaceNode(string nodeId)
			{
				// TrySetResult keeps the first id and ignores later selections.
				SelectedNodeId.TrySetResult(nodeId);
			}
		}
	}
}
