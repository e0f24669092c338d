/*
 * Declares a separate Initialize step that gives a project item view model its model and its
 * parent node view model.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Workbench.Framework.Model;

    public interface IProjectItemViewModelInternalOperations
    {
        void Initialize( IProjectItem model, IWorkspaceNodeViewModel parentViewModel );
    }
}
