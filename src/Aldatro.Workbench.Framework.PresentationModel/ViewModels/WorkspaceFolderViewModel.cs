namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Common;
    using Common.Model;
    using Common.PresentationModel.Assets;
    using Common.PresentationModel.ViewModels;
    using Model;
    using ContextMenu;

    /// <summary>
    ///     View model for workspace folder.
    /// </summary>
    public class WorkspaceFolderViewModel : WorkspaceNodeViewModelBase<IWorkspaceFolder>, IWorkspaceFolderViewModel
    {
        /// <summary>
        /// Remembered so that the Name setter can tell whether the callbacks delegates may be
        /// called; it may be null, and so may each delegate in it.
        /// </summary>
        private readonly WorkspaceFolderViewModelCallbacks callbacks;
        /// <summary>
        /// While true, the Name setter drops every incoming value. It is set only in
        /// OnCancelRename, so any Name write caused by IsBeingRenamed turning false leaves the
        /// model unchanged.
        /// </summary>
        private bool ignoreNameChanges;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WorkspaceFolderViewModel" /> class.
        /// </summary>
        /// <param name="parentViewModel">Parent view model (must not be <c>null</c>).</param>
        /// <param name="workspaceFolder">Workspace folder model object (must not be <c>null</c>).</param>
        /// <param name="callbacks">
        ///     Callbacks to be invoked by view model (allowed to be <c>null</c>).
        /// </param>
        private WorkspaceFolderViewModel(IWorkspaceNodeViewModel parentViewModel,
            IWorkspaceFolder workspaceFolder,
            WorkspaceFolderViewModelCallbacks callbacks)
            : base(parentViewModel, workspaceFolder, workspaceFolder.Name)
        {
            this.CanBeRenamed = true;
            this.callbacks = callbacks;
            this.BeginRenameCommand = DelegateCommand.Create(this.OnBeginRename);
            this.EndRenameCommand = DelegateCommand.Create(this.OnEndRename);
            this.CancelRenameCommand = DelegateCommand.Create(this.OnCancelRename);
        }

        /// <summary>
        ///     Create workspace folder view model tree.
        /// </summary>
        /// <param name="targetWorkspaceFolderViewModel">
        ///     Target workspace folder view model where the new folder should be created(must not be <c>null</c>).
        /// </param>
        /// <param name="workspaceFolder">workspace folder model (must not be <c>null</c>).</param>
        /// <param name="callbacks">
        ///     Callbacks to be invoked by workspace folder view model (allowed to be <c>null</c>).
        /// </param>
        /// <returns>Root view model.</returns>
        public static IWorkspaceFolderViewModel CreateWorkspaceFolderViewModelTree(
            IWorkspaceFolderViewModel targetWorkspaceFolderViewModel,
            IWorkspaceFolder workspaceFolder,
            WorkspaceFolderViewModelCallbacks callbacks)
        {
            // The node is attached to its parent before the recursion, so every subfolder is added
            // under a node that is already in the tree. The return value is this new node, not the
            // target.
            var workspaceFolderViewModel = new WorkspaceFolderViewModel(targetWorkspaceFolderViewModel, workspaceFolder, callbacks);
            targetWorkspaceFolderViewModel.AddWorkspaceFolderViewModel(workspaceFolderViewModel);

            // Recursion depth follows folder nesting; a folder with no subfolders ends the
            // recursion.
            foreach (var folder in workspaceFolder.SubFolders)
            {
                CreateWorkspaceFolderViewModelTree(workspaceFolderViewModel, folder, callbacks);
            }

            return workspaceFolderViewModel;
        }

        /// <summary>
        ///     Gets or sets name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Model.Name;
            }

            set
            {
                if (this.ignoreNameChanges)
                {
                    return;
                }

                // A name already used by a sibling is ignored without error or change
                // notification, so the previous name stays.
                if (this.Model.HasSiblingWithName(value))
                {
                    return;
                }

                this.Model.As<IRenamableModel>(r => r.SetName(value));

                this.NotifyPropertyChanged("Name");
                // Caption is read back from the model rather than from value, so it shows whatever
                // name the model stored.
                this.Caption = this.Model.Name;
            }
        }

        /// <summary>
        ///     Gets parent folder view model.
        /// </summary>
        public IWorkspaceFolderViewModel ParentFolderViewModel
        {
            get
            {
                return (IWorkspaceFolderViewModel)this.ParentViewModel;
            }
        }

        /// <summary>
        ///     Gets sub folder view models.
        /// </summary>
        public IWorkspaceFolderViewModel[] SubFolderViewModels
        {
            get
            {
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
        ///     Gets command for begin rename operation.
        /// </summary>
        public ICommand BeginRenameCommand { get; private set; }

        /// <summary>
        ///     Gets command for end rename operation.
        /// </summary>
        public ICommand EndRenameCommand { get; private set; }

        /// <summary>
        ///     Gets command for cancel rename operation.
        /// </summary>
        public ICommand CancelRenameCommand { get; private set; }

        /// <summary>
        ///     Gets URI to small (16x16) icon.
        /// </summary>
        public override Uri SmallIconUri
        {
            get
            {
                // The icon depends on IsExpanded, so OnIsExpandedChanged has to raise a change for
                // SmallIconUri as well.
                return this.IsExpanded
                    ? StandardIcons.FolderOpen
                    : StandardIcons.FolderClosed;
            }
        }

        protected override bool ShouldDisposeModel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///     Remove workspace folder in view model tree and model
        /// </summary>
        public void Remove()
        {
            // remove projects
            foreach (var projectViewModel in this.ProjectViewModels.ToArray())
            {
                // ProjectViewModels searches all descendants, so projects in nested subfolders are
                // removed here too, before the folder itself.
                projectViewModel.Remove(false);
            }

            // The model is detached first. The parent then handles RequestRemoval(true), takes
            // this node out of the tree and disposes it.
            this.Model.Parent = null;
            this.RequestRemoval(true);
        }

        /// <summary>
        ///     Begins renaming the folder.
        /// </summary>
        public void BeginRename()
        {
            this.OnBeginRename();
        }

        public void AddWorkspaceFolderViewModel(IWorkspaceFolderViewModel workspaceFolderViewModel)
        {
            this.AddChildNodeViewModels(workspaceFolderViewModel);
        }

        public void AddProjectViewModel(IProjectViewModel<IProject> projectViewModel)
        {
            this.AddChildNodeViewModels(projectViewModel);
        }

        protected override void OnIsExpandedChanged()
        {
            // notify icon
            this.NotifyPropertyChanged("SmallIconUri");

            base.OnIsExpandedChanged();
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            // Add items go in the top area, then a separator, then Remove and Rename in the custom
            // category.
            base.OnPopulateContextMenu(contextMenu);

            contextMenu
                .ForCategory("add", ContextMenuCategoryArea.Top, addCategory =>
                    addCategory.AddMenuItem("Add", builder =>
                        builder.AddMenuItem("New Project", this.OnCreateProject)
                            .AddMenuItem("Existing Project", this.OnAddExistingProject)
                            .AddSeparator()
                            .AddMenuItem("New Workspace Folder", this.OnCreateWorkspaceFolder)))
                .AddSeparator()
                .ForCategory("custom", customCategory =>
                    customCategory.AddMenuItem("Remove", this.OnRemove).AddMenuItem("Rename", this.OnBeginRename));
        }

        private void OnCreateProject()
        {
            // A missing callbacks object or a missing delegate makes the menu item do nothing.
            if (this.callbacks != null && this.callbacks.OnCreateProject != null)
            {
                this.callbacks.OnCreateProject();
            }
        }

        private void OnAddExistingProject()
        {
            if (this.callbacks != null && this.callbacks.OnAddExistingProject != null)
            {
                this.callbacks.OnAddExistingProject();
            }
        }

        private void OnCreateWorkspaceFolder()
        {
            if (this.callbacks != null && this.callbacks.OnCreateWorkspaceFolder != null)
            {
                this.callbacks.OnCreateWorkspaceFolder();
            }
        }

        /// <summary>
        /// The folder is removed only after the user answers yes; answering no leaves both the tree
        /// and the model unchanged.
        /// </summary>
        private async void OnRemove()
        {
            var confirmed = await this.DialogServices.ShowYesNoMessageBox(
                "Remove Workspace Folder",
                $"Are you sure that you want to remove the workspace folder \"{this.Name}\".",
                MessageBoxImage.Warning);

            if (!confirmed)
            {
                return;
            }

            this.Remove();
        }

        private void OnBeginRename()
        {
            this.IsBeingRenamed = true;
        }

        /// <summary>
        /// Ending a rename only leaves edit mode. Any new name has already been applied through the
        /// Name setter.
        /// </summary>
        private void OnEndRename()
        {
            this.IsBeingRenamed = false;
        }

        private void OnCancelRename()
        {
            // The finally clears the flag even if a change handler throws, so later renames are
            // not silently dropped.
            try
            {
                this.ignoreNameChanges = true;
                this.IsBeingRenamed = false;
            }
            finally
            {
                this.ignoreNameChanges = false;
            }
        }
    }
}
