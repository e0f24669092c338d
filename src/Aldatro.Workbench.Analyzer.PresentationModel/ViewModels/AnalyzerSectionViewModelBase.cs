using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// Base of the sections of the analyzer's documents.
    /// </summary>
    public abstract class AnalyzerSectionViewModelBase<TModel> : SectionViewModelBase<TModel>
        where TModel : class
    {
        protected AnalyzerSectionViewModelBase(IHierarchicalViewModel parentViewModel, TModel model, string caption)
            : base(parentViewModel, model, caption)
        {
        }

        /// <summary>
        /// The zForce gadget behind a virtual device, if it has one, whose connection the control panels follow.
        /// </summary>
        protected static IVirtualZForceGadget GetZForceGadget(IVirtualDevice virtualDevice)
        {
            // Null when the device is not an IVirtualZForceDevice, has no gadget, or its gadget is
            // not an IVirtualZForceGadget.
            return (virtualDevice as IVirtualZForceDevice)?.Gadget as IVirtualZForceGadget;
        }
    }
}
