/*
 * Declares a separate Initialize step that gives a project view model its project and its
 * workspace folder view model.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Workbench.Framework.Model;

    public interface IProjectViewModelInternalOperations
    {
        void Initialize( IProject project, IWorkspaceFolderViewModel workspaceFolderViewModel );
    }
}
