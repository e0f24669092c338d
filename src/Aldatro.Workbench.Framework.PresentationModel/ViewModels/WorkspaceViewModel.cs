/*
 * The workspace root of the tree view is built here and its context menu is served. The
 * constructor first builds the whole folder view-model tree from the model's sub folders, then
 * hangs each project under the view model of its folder. The same callbacks object is shared with
 * every folder view model, so their Add menus invoke the same actions. Each read of
 * ContextMenuItemViewModels starts a fresh builder, fills it only when configuration allows, and
 * flattens it into item view models. Menu actions either forward to the callbacks or start
 * external processes.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Common;
    using Common.Configuration;
    using Common.PresentationModel.ViewModels;
    using ContextMenu;
    using Model;

    /// <summary>
    ///     View model for workspace, root of workspace tree view.
    /// </summary>
    public class WorkspaceViewModel : WorkspaceNodeViewModelBase<IWorkspace>, IWorkspaceFolderViewModel
    {
        /// <summary>
        /// Read on every access of ContextMenuItemViewModels, so it must be non-null by then.
        /// </summary>
        private IConfigurationServices configurationServices;
        private readonly IEnumerable<IProjectViewModelFactory> projectViewModelFactories;
        private readonly WorkspaceViewModelCallbacks callbacks;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WorkspaceViewModel" /> class.
        /// </summary>
        /// <param name="workspace">Workspace model (must not be <c>null</c>).</param>
        /// <param name="projectViewModelFactories">
        ///     Factories for project view models (must not be <c>null</c>).
        /// </param>
        /// <param name="callbacks">
        ///     Callbacks to be invoked by workspace view model.
        /// </param>
        /// <param name="configurationServices">
        ///     Configuration settings (must not be <c>null</c>).
        /// </param>
        public WorkspaceViewModel(
            IWorkspace workspace,
            IEnumerable<IProjectViewModelFactory> projectViewModelFactories,
            WorkspaceViewModelCallbacks callbacks,
            IConfigurationServices configurationServices)
            : base(null, workspace, $"Workspace '{workspace.Name}'")
        {
            // The factories must be assigned before the project loop below, which looks them up
            // through FindProjectViewModelFactory.
            this.projectViewModelFactories = projectViewModelFactories;
            this.callbacks = callbacks;
            this.configurationServices = configurationServices;
            // Folders are built before projects so that the project loop can find each project's
            // folder view model by path.
            foreach (var workspaceFolder in this.Model.SubFolders)
            {
                // Each call adds the new folder view model to this root and recurses into its sub
                // folders. The callbacks are passed as their base type, so folders get this same
                // instance without OnClose.
                WorkspaceFolderViewModel.CreateWorkspaceFolderViewModelTree(this, workspaceFolder, callbacks);
            }

            foreach (var project in workspace.Projects)
            {
                // A project whose type id matches no factory gets no view model and is skipped
                // without notice.
                var projectViewModelFactory = this.FindProjectViewModelFactory(project.TypeId);
                if (projectViewModelFactory == null)
                {
                    continue;
                }

                // If no folder view model matches the project's folder path, the project is
                // attached directly to the workspace root.
                var folderViewModel = this.FindFolderViewModel(project.WorkspaceFolder.Path) ?? this;
                var projectViewModel = projectViewModelFactory.CreateProjectViewModel(project, folderViewModel);
                // A factory may decline a project by returning null; that project is then left out
                // of the tree.
                if (projectViewModel == null)
                {
                    continue;
                }

                // The factory only receives the parent; attaching the project view model to it
                // happens here.
                folderViewModel.AddProjectViewModel(projectViewModel);
            }
        }

        /// <summary>
        ///     Gets workspace name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Model.Name;
            }
        }

        /// <summary>
        ///     Gets URI to small (16x16) icon.
        /// </summary>
        public override Uri SmallIconUri
        {
            get
            {
                return this.CreatePackUri("Assets/Images/workspace.png");
            }
        }

        /// <summary>
        ///     Gets parent folder view model.
        /// </summary>
        public IWorkspaceFolderViewModel ParentFolderViewModel
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        ///     Gets sub folder view models.
        /// </summary>
        public IWorkspaceFolderViewModel[] SubFolderViewModels
        {
            get
            {
                // Only direct children are examined, so nested folders are reached through each
                // folder's own SubFolderViewModels.
                return this.ChildNodeViewModels.OfType<IWorkspaceFolderViewModel>().ToArray();
            }
        }

        /// <summary>
        ///     Gets projects.
        /// </summary>
        public IProjectViewModel<IProject>[] ProjectViewModels
        {
            get
            {
                return this.FindDescendantsOfType<IProjectViewModel<IProject>>(true)
                    .ToArray();
            }
        }

        /// <summary>
        /// Lets the workspace stand in wherever an IWorkspaceFolder model is expected, so it can
        /// act as the parent folder for top-level folders and projects.
        /// </summary>
        IWorkspaceFolder IViewModel<IWorkspaceFolder>.Model
        {
            get
            {
                return base.Model;
            }
        }

        public void BeginRename()
        {
        }

        public void AddWorkspaceFolderViewModel(IWorkspaceFolderViewModel workspaceFolderViewModel)
        {
            this.AddChildNodeViewModels(workspaceFolderViewModel);
        }

        public void AddProjectViewModel(IProjectViewModel<IProject> projectViewModel)
        {
            this.AddChildNodeViewModels(projectViewModel);
        }

        /// <summary>
        /// Gets context menu item view models.
        /// </summary>
        public IEnumerable<IContextMenuItemViewModel> ContextMenuItemViewModels
        {
            get {
                // A new builder is made on every read, so no menu state carries over and developer
                // mode is re-checked each time. When the menu is disabled the builder stays empty
                // and an empty list is returned.
                var builder = new ContextMenuBuilder();
                if (this.configurationServices.GetModule<FrameworkConfiguration>().ContextMenuEnabled)
                {
                    this.OnPopulateContextMenu(builder);
                }

                // Generation orders categories by Area and drops separators at the ends and
                // duplicated ones. For example, if only the developer category existed, its items
                // [separator, Developer] would become [Developer].
                return builder.GenerateContextMenuItemViewModels();
            }
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            // Base items are registered first; within one area, categories keep the order in which
            // they were created, since OrderBy is stable.
            base.OnPopulateContextMenu(contextMenu);

            contextMenu
                .ForCategory(
                    "add", ContextMenuCategoryArea.Top, addCategory =>
                        addCategory.AddMenuItem(
                            "Add",
                            builder => builder
                                .AddMenuItem("New Project", this.OnCreateProject)
                                .AddMenuItem("Existing Project", this.OnAddExistingProject)
                                .AddSeparator()
                                .AddMenuItem("New Workspace Folder", this.OnCreateWorkspaceFolder)))
                .AddMenuItem("Close", this.OnClose)
                .ForCategory(
                    "custom", customCategory => customCategory
                        .AddSeparator()
                        .AddMenuItem("Open Folder in File Explorer", this.OnOpenInFileExplorer));

            // This category's Bottom area decides where it sorts among the other categories,
            // whatever the order of these calls.
            if (WorkbenchSettings.IsDeveloperMode)
            {
                contextMenu.ForCategory(
                    "developer", ContextMenuCategoryArea.Bottom, category =>
                        category
                            .AddSeparator()
                            .AddMenuItem(
                                "Developer", subMenu =>
                                    subMenu.AddMenuItem(
                                        "View Content (.nww)", this.OnViewContent)));
            }
        }

        private void OnCreateProject()
        {
            // The callbacks object is used without a null check here, so the constructor must
            // receive a non-null one for these menu actions to run.
            if (this.callbacks.OnCreateProject != null)
            {
                this.callbacks.OnCreateProject();
            }
        }

        private void OnAddExistingProject()
        {
            if (this.callbacks.OnAddExistingProject != null)
            {
                this.callbacks.OnAddExistingProject();
            }
        }

        private void OnCreateWorkspaceFolder()
        {
            if (this.callbacks.OnCreateWorkspaceFolder != null)
            {
                this.callbacks.OnCreateWorkspaceFolder();
            }
        }

        private void OnClose()
        {
            if (this.callbacks.OnClose != null)
            {
                this.callbacks.OnClose();
            }
        }

        private void OnOpenInFileExplorer()
        {
            // Opens the directory that contains the workspace file, not the file itself.
            Process.Start("explorer.exe", this.Model.FileInfo.Directory.FullName);
        }

        private void OnViewContent()
        {
            // UseShellExecute lets the operating system open the workspace file with whatever
            // application is associated with it.
            Process.Start(new ProcessStartInfo(this.Model.FileInfo.FullName) { UseShellExecute = true });
        }

        private IProjectViewModelFactory FindProjectViewModelFactory(string projectTypeId)
        {
            // The comparison is ordinal and case-sensitive; if several factories share a type id,
            // the first one in the sequence wins.
            return this.projectViewModelFactories.FirstOrDefault(p => string.Equals(p.ProjectTypeId, projectTypeId));
        }
    }
}
