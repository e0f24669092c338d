/*
 * Declares a factory for one project type, keyed by ProjectTypeId, that creates the view model for
 * a project placed in a given workspace folder view model.
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    public interface IProjectViewModelFactory
    {
        string                              ProjectTypeId { get; }
        ProjectInfo                         Info { get; }
        IProjectViewModel<IProject>         CreateProjectViewModel( IProject project, IWorkspaceFolderViewModel workspaceFolderViewModel );
    }
}
