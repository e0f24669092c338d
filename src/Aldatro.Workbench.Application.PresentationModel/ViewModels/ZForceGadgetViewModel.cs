/*
 * Exposes a zForce gadget's name as read-only and its enabled flag as read-write, both going
 * straight through to the model. ZForceExplorerViewModel restores its selection by comparing Model
 * references.
 */
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    public class ZForceGadgetViewModel
        : ComposableViewModelBase<IZForceGadget>
    {
        public ZForceGadgetViewModel(IZForceGadget model)
            : base(model)
        {
        }

        #region INode properties

        public string Name => Model.Name;

        public bool IsEnabled
        {
            get { return Model.IsEnabled; }
            set { Model.IsEnabled = value; }
        }

        #endregion
    }
}
