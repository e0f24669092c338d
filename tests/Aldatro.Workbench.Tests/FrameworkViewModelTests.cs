using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class FrameworkViewModelTests : NoteWorkspaceTestBase
	{
		private readonly TestWorkbench workbench = new TestWorkbench();
		private readonly IWorkspace workspace;
		private readonly NoteProject project;
		private readonly IProjectItem note;

		public FrameworkViewModelTests()
			: base(typeof(NoteProjectViewModel), typeof(NoteProjectViewModel.Factory), typeof(NoteItemViewModel), typeof(NoteItemViewModel.Factory), typeof(NoteDocumentViewModel), typeof(NoteSectionViewModel))
		{
			parts.Container.ComposeExportedValue<IWorkbenchServices>(workbench);
			workspace = parts.Get<IWorkspaceServices>().CreateWorkspace(folder, "Bench", true, true).Result;
			var tools = new WorkspaceFolder("Tools") { Parent = workspace };
			var projects = parts.Get<IProjectServices>();
			project = (NoteProject)projects.CreateProject(NoteProject.ProjectTypeId, folder, "Notes");
			projects.NotifyReady(project);
			workspace.AddProject(project, tools);
			note = parts.Get<IProjectItemServices>().CreateProjectItem(NoteItem.TypeIdentifier, "Note", project, project);
		}

		[Fact]
		public void WorkspaceTreeShowsTheFolderWithItsProjectAndItem()
		{
			var tree = OpenWorkspace();

			var tools = Assert.Single(tree.SubFolderViewModels);
			Assert.Equal("Tools", tools.Caption);
			var notes = Assert.Single(tools.ProjectViewModels);
			Assert.Same(project, notes.Model);
			Assert.Equal("Notes", notes.Caption);
			Assert.Same(notes, Assert.Single(tree.ProjectViewModels));
			var noteNode = Assert.IsType<NoteItemViewModel>(Assert.Single(notes.ChildNodeViewModels));
			Assert.Equal("Note", noteNode.Caption);
			Assert.Same(noteNode, tree.FindNodeViewModel(note.Id));
		}

		[Fact]
		public void RenamingAFolderIsRefusedForASiblingsNameAndAcceptedOtherwise()
		{
			new WorkspaceFolder("Other") { Parent = workspace };
			var tools = (WorkspaceFolderViewModel)OpenWorkspace().SubFolderViewModels.Single(f => f.Name == "Tools");

			tools.BeginRenameCommand.Execute(null);
			Assert.True(tools.IsBeingRenamed);
			tools.Name = "other";
			Assert.Equal("Tools", tools.Caption);
			tools.Name = "Bench Tools";
			tools.EndRenameCommand.Execute(null);

			Assert.False(tools.IsBeingRenamed);
			Assert.Equal("Bench Tools", tools.Caption);
			Assert.Equal("Bench Tools", workspace.SubFolders.Single(f => f.Path == "/Bench Tools").Name);
		}

		[Fact]
		public async Task ProjectContextMenuOffersItsItemsAndCreatesOne()
		{
			var notes = (NoteProjectViewModel)OpenWorkspace().ProjectViewModels.Single();
			((IViewServicesTarget)notes).ViewServicesProvider = new TestViewServices();

			var add = notes.ContextMenuItemViewModels.First(m => m?.Caption == "Add");
			var newNote = Assert.Single(add.Cast<IContextMenuItemViewModel>());
			Assert.Equal("New Note", newNote.Caption);
			newNote.SelectCommand.Execute(null);

			var created = project.Items.Single(i => i != note);
			Assert.Equal(NoteItem.TypeIdentifier, created.TypeId);
			Assert.Contains(notes.ChildNodeViewModels, n => n.Id == created.Id);
			Assert.Equal(created.Id, await workbench.SelectedNodeId.Task.WaitAsync(TimeSpan.FromSeconds(5)));
		}

		[Fact]
		public void RemovedProjectItemLeavesTheTreeAndTheProject()
		{
			// The confirmation before (ShowYesNoMessageBox with a MessageBoxImage) needs WPF: this is what its Yes runs.
			var tree = OpenWorkspace();
			var notes = tree.ProjectViewModels.Single();
			var noteNode = (NoteItemViewModel)notes.ChildNodeViewModels.Single();

			noteNode.Remove();

			Assert.Empty(notes.ChildNodeViewModels);
			Assert.Null(tree.FindNodeViewModel(note.Id));
			Assert.Empty(project.Items);
			Assert.True(noteNode.IsDisposed);
		}

		[Fact]
		public void OpeningANoteShowsItsDocumentWithItsSectionUntilClosed()
		{
			var noteNode = (NoteItemViewModel)OpenWorkspace().FindNodeViewModel(note.Id);

			var document = Assert.IsType<NoteDocumentViewModel>(noteNode.GetDocumentViewModel(true));
			Assert.Equal(note.Id, document.DocumentId);
			Assert.Equal("Note", document.Caption);
			var section = Assert.IsType<NoteSectionViewModel>(Assert.Single(document.SectionViewModels));
			Assert.Same(note, section.Model);
			Assert.Same(document, noteNode.GetDocumentViewModel(false));

			document.Close();

			Assert.True(document.IsClosed);
			Assert.Null(noteNode.GetDocumentViewModel(false));
		}

		private WorkspaceViewModel OpenWorkspace()
		{
			return new WorkspaceViewModel(workspace, parts.Container.GetExportedValues<IProjectViewModelFactory>(), new WorkspaceViewModelCallbacks(), parts.Get<IConfigurationServices>());
		}

		/// <summary>
		/// The view services a view gives its view model, here only the dispatcher: it runs what is handed to the UI thread at once.
		/// </summary>
		private sealed class TestViewServices : IViewServicesProvider, IDispatcherServices
		{
			public bool IsViewServicesAvailable => true;

			public event EventHandler ViewServicesAvailable { add { } remove { } }

			public event EventHandler ViewServicesUnavailable { add { } remove { } }

			public TViewServices GetViewServices<TViewServices>() where TViewServices : class
			{
				return this as TViewServices;
			}

			public Task<TResult> InvokeAsync<TResult>(Func<TResult> operation)
			{
				return Task.FromResult(operation());
			}

			public Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation)
			{
				return operation();
			}

			public void Dispose()
			{
			}
		}

		private sealed class TestWorkbench : IWorkbenchServices
		{
			public TaskCompletionSource<string> SelectedNodeId { get; } = new TaskCompletionSource<string>();

			public void SelectWorkspaceNode(string nodeId)
			{
				SelectedNodeId.TrySetResult(nodeId);
			}
		}
	}

	/// <summary>
	/// The note project in the workspace tree, with the create entry of its items in its context menu.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	[ProjectId(NoteProject.ProjectTypeId)]
	public class NoteProjectViewModel : ProjectViewModelBase<NoteProject>
	{
		protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
		{
			contextMenu.ForCategory("add", ContextMenuCategoryArea.Top, addCategory =>
				addCategory.AddMenuItem("Add", subMenu => subMenu.AddMenuItem("New Note", OnAddNote)));
			base.OnPopulateContextMenu(contextMenu);
		}

		private void OnAddNote()
		{
			CreateProjectItemAndViewModel(NoteItem.TypeIdentifier, "Note");
		}

		[Export(typeof(IProjectViewModelFactory))]
		public class Factory : ProjectViewModelFactoryBase<NoteProjectViewModel>
		{
			public override string ProjectTypeId => NoteProject.ProjectTypeId;
		}
	}

	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class NoteItemViewModel : ProjectItemViewModelBase<NoteItem, NoteProject>
	{
		protected override IDocumentViewModel CreateDocumentViewModel()
		{
			return CreateDocumentViewModel<NoteDocumentViewModel>();
		}

		[Export(typeof(IProjectItemViewModelFactory))]
		public class Factory : ProjectItemViewModelFactoryBase<NoteItemViewModel>
		{
			public Factory()
				: base(NoteItem.TypeIdentifier)
			{
			}
		}
	}

	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class NoteDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<NoteItem>
	{
		protected override void OnInitialized()
		{
			base.OnInitialized();
			AddSectionViewModels(CreateSectionViewModel<NoteSectionViewModel>());
		}
	}

	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class NoteSectionViewModel : SectionViewModelBase<NoteItem>
	{
		public NoteSectionViewModel()
			: base(null, null, "Text")
		{
		}
	}
}
