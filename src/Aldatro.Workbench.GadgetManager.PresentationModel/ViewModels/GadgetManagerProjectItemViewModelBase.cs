using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// Base of the view models of the Gadget Manager's project items.
    /// </summary>
    public abstract class GadgetManagerProjectItemViewModelBase<TModel> : ProjectItemViewModelBase<TModel, GadgetManagerProject>
        where TModel : class, IProjectItem
    {
    }
}
