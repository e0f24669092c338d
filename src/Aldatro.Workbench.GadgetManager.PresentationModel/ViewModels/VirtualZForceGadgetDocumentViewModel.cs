/*
 * Assembles a virtual gadget's document in order. The control panel section is added only when the
 * Gadget Manager configuration enables it, and the information section is always added. With the
 * switch off, the document has a single section.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Configuration;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// The document of a virtual gadget: its control panel (if configured) and information.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceGadgetDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<VirtualZForceGadgetProjectItem>
    {
        /// <summary>
        /// Filled by MEF. OnInitialized dereferences it, so composition must have set it first.
        /// </summary>
        [Import]
        private IConfigurationServices configurationServices;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The switch is read once, at initialization, so the section list is fixed for this
            // document.
            if (configurationServices.GetModule<GadgetManagerConfiguration>().GadgetControlPanelSectionEnabled)
            {
                AddSectionViewModels(CreateSectionViewModel<VirtualZForceGadgetControlPanelSectionViewModel>());
            }

            AddSectionViewModels(CreateSectionViewModel<VirtualZForceGadgetInformationSectionViewModel>());
        }
    }
}
