/*
 * Assembles a virtual device's document from up to three sections in a fixed order: control panel,
 * then information, then configuration. The information section appears only when the Gadget
 * Manager configuration module enables it. That setting is read once, when the document
 * initializes.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Configuration;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// The document of a virtual device: its control panel, information (if configured) and configuration.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceDeviceDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<VirtualZForceDeviceProjectItem>
    {
        /// <summary>
        /// Filled by MEF. OnInitialized uses it without a null check, so the document must be
        /// composed before it is initialized.
        /// </summary>
        [Import]
        private IConfigurationServices configurationServices;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            AddSectionViewModels(CreateSectionViewModel<VirtualZForceDeviceControlPanelSectionViewModel>());
            // The check sits between the other two adds. When the information section is present,
            // it therefore lands between the control panel and the configuration.
            if (configurationServices.GetModule<GadgetManagerConfiguration>().DeviceInformationSectionEnabled)
            {
                AddSectionViewModels(CreateSectionViewModel<VirtualZForceDeviceInformationSectionViewModel>());
            }

            AddSectionViewModels(CreateSectionViewModel<VirtualZForceDeviceConfigurationSectionViewModel>());
        }
    }
}
