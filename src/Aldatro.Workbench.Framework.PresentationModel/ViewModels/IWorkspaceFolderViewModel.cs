/*
 * Describes a workspace folder node with a name, a parent folder view model, and arrays of
 * subfolder and project view models. Subfolders and projects are attached through the two Add
 * methods, and BeginRename starts renaming the folder.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Workbench.Framework.Model;

    public interface IWorkspaceFolderViewModel :
        IWorkspaceNodeViewModel<IWorkspaceFolder>
    {
        string                  Name { get; }
        IWorkspaceFolderViewModel ParentFolderViewModel { get; }
        IWorkspaceFolderViewModel[] SubFolderViewModels { get; }
        IProjectViewModel<IProject>[]          ProjectViewModels { get; }

        void                    BeginRename();
        void                    AddWorkspaceFolderViewModel( IWorkspaceFolderViewModel workspaceFolderViewModel );
        void                    AddProjectViewModel( IProjectViewModel<IProject> projectViewModel );
    }
}
