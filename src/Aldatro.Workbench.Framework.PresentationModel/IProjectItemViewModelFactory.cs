/*
 * Declares a factory for one kind of project item, keyed by ProjectItemTypeId and described by
 * Info, that creates a view model for a model item under a given parent workspace node view model.
 */
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Framework.PresentationModel
{
    public interface IProjectItemViewModelFactory
    {
        string                                  ProjectItemTypeId { get; }
        ProjectItemInfo                         Info { get; }
        IProjectItemViewModel<IProjectItem>     CreateProjectItemViewModel( IProjectItem projectItem,
                                                                            IWorkspaceNodeViewModel parentViewModel );
    }
}
