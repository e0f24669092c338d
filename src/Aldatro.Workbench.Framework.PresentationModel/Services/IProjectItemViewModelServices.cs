/*
 * Creates a project item view model from a type id, the model item and the workspace node view
 * model that becomes its parent.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Services
{
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    public interface IProjectItemViewModelServices
    {
        IProjectItemViewModel<IProjectItem>     CreateProjectItemViewModel( string projectItemTypeId, IProjectItem model,
            IWorkspaceNodeViewModel parentViewModel );
    }
}
