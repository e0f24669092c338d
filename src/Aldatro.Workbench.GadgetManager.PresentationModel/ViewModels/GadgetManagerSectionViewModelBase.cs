using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// Base of the sections of the Gadget Manager's documents.
    /// </summary>
    public abstract class GadgetManagerSectionViewModelBase<TModel> : SectionViewModelBase<TModel>
    {
        /// <summary>
        /// Forwards directly to the framework base. Subclasses supply the caption shown for the
        /// section.
        /// </summary>
        protected GadgetManagerSectionViewModelBase(IHierarchicalViewModel parentViewModel, TModel model, string caption)
            : base(parentViewModel, model, caption)
        {
        }
    }
}
