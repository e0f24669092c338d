/*
 * Adds and removes the ZForceGadgetConnected handler on the zForce gadget behind the model's
 * virtual source device. Nothing happens when that device has no such gadget. Both methods look
 * the gadget up again, so the source device must be the same between the two calls for the handler
 * to be removed from the gadget it was added to.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public abstract partial class VisualizerControlPanelSectionViewModelBase<TModel>
    {
        #region Gadget states

        private void SubscribeToZForceGadgetEvents()
        {
            var gadget = GetZForceGadget(Model.VirtualChannelComponent.GetVirtualSourceDevice());
            if (gadget != null)
                gadget.ZForceGadgetConnected += OnZForceGadgetConnected;
        }

        private void UnsubscribeToZForceGadgetEvents()
        {
            var gadget = GetZForceGadget(Model.VirtualChannelComponent.GetVirtualSourceDevice());
            if (gadget != null)
                gadget.ZForceGadgetConnected -= OnZForceGadgetConnected;
        }

        #endregion Gadget states
    }
}
