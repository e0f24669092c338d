/*
 * Base view model for a project node in the workspace tree. Initialize, called through the
 * internal operations interface, sets the model, parent folder and caption, builds the item view
 * models, and then calls the OnInitialized hook. The context menu offers saving, closing all
 * documents, removal when Removable allows it, and opening the project folder, plus a raw content
 * viewer in developer mode. Removal closes every open document in the project, optionally deletes
 * the project from disk through project services, removes it from its workspace, and then asks the
 * parent to drop the node.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Aldatro.Common;
using Aldatro.Common.Extensions;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel.Services;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public abstract class ProjectViewModelBase<TModel> : ProjectNodeViewModelBase<TModel>, IProjectViewModel<TModel>, IProjectViewModelInternalOperations where TModel : class, IProject
    {
        /// <summary>
        /// Supplied by MEF composition; it is null until composition has run.
        /// </summary>
        [Import]
        private IProjectServices projectServices;

        public override Uri SmallIconUri
        {
            get { return ProjectViewModelServices.GetSmallIconUri(GetType()); }
        }

        protected IProjectServices ProjectServices
        {
            get { return projectServices; }
        }

        protected override bool ShouldDisposeModel
        {
            get { return true; }
        }

        protected virtual bool Removable
        {
            get { return true; }
        }

        public void CloseAllDocumentsInProject()
        {
            // ToArray collects all documents before any is closed, so closing cannot disturb the
            // lazily evaluated descendant sequence.
            foreach (var documentViewModel in this.FindDescendantsOfType<IWorkspaceNodeViewModel>(true).Select(vm => vm.GetDocumentViewModel(false)).WhereNotNull().ToArray())
            {
                documentViewModel.Close();
            }
        }

        public void Remove(bool shouldDeleteFromDisk)
        {
            // Documents are closed before any deletion from disk or removal from the workspace.
            CloseAllDocumentsInProject();
            if (shouldDeleteFromDisk)
            {
                projectServices.DeleteProject(Model);
            }
            Model.Workspace.RemoveProject(Model.Id);
            RequestRemoval(true);
        }

        protected virtual void OnInitialized()
        {
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            base.OnPopulateContextMenu(contextMenu);
            if (WorkbenchSettings.IsDeveloperMode)
            {
                contextMenu.ForCategory("developer", ContextMenuCategoryArea.Bottom, category =>
                {
                    category.AddSeparator().AddMenuItem("Developer", subMenu =>
                    {
                        subMenu.AddMenuItem("View Content (.nwp)", OnViewContent);
                    });
                });
            }

            contextMenu.ForCategory("project", ContextMenuCategoryArea.Bottom, category =>
            {
                category.AddMenuItem("Save", OnSave).AddMenuItem("Close All Documents", OnCloseAllDocuments);
            });

            if (Removable)
            {
                contextMenu.ForCategory("project", ContextMenuCategoryArea.Bottom, category =>
                {
                    category.AddMenuItem("Remove", OnRemove);
                });
            }

            contextMenu.ForCategory("project", ContextMenuCategoryArea.Bottom, category =>
            {
                category.AddSeparator().AddMenuItem("Open Folder in File Explorer", OnOpenInFileExplorer);
            });
        }

        private void OnSave()
        {
            projectServices.SaveProject(Model);
        }

        private void OnCloseAllDocuments()
        {
            CloseAllDocumentsInProject();
        }

        private async void OnRemove()
        {
            // The result is null for Cancel, true to delete from disk, and false to remove the
            // project from the workspace only.
            var yesNoCancel = await DialogServices.ShowYesNoCancelMessageBox(String.Format("Removing Project '{0}'", Model.Name), "Do you wish to permanently delete it from disk?", MessageBoxImage.Exclamation);
            if (yesNoCancel != null)
            {
                if (yesNoCancel.Value)
                {
                    // The comparison is ordinal and case-sensitive; for example, a project named
                    // "Pump" stored in a folder named "Pumps" triggers a second confirmation.
                    if (!string.Equals(Model.Name, Model.FileInfo.Directory.Name))
                    {
                        yesNoCancel = await DialogServices.ShowYesNoCancelMessageBox(String.Format("Removing Project '{0}'", Model.Name), "The project name does not match its location. Do you still wish to permanently delete it from disk?", MessageBoxImage.Exclamation);
                        // Cancel here aborts the removal; No changes it to removal without
                        // deleting from disk, and Yes keeps the deletion.
                        if (yesNoCancel == null)
                        {
                            return;
                        }
                    }
                }

                Remove(yesNoCancel.Value);
            }
        }

        private void OnOpenInFileExplorer()
        {
            // Opens File Explorer on the directory that contains the project file.
            Process.Start("explorer.exe", Model.FileInfo.Directory.FullName);
        }

        private void OnViewContent()
        {
            // UseShellExecute lets the operating system open the project file with whatever
            // application is associated with it.
            Process.Start(new ProcessStartInfo(Model.FileInfo.FullName) { UseShellExecute = true });
        }

        void IProjectViewModelInternalOperations.Initialize(IProject project, IWorkspaceFolderViewModel workspaceFolderViewModel)
        {
            Model = (TModel)project;

            ParentViewModel = workspaceFolderViewModel;
            Caption = Model.Name;

            InitializeProjectItemViewModels();
            // Runs after the item view models exist, so overrides can rely on the child nodes.
            OnInitialized();
        }
    }
}
