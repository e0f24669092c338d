using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// The document of a recorder channel: the source device and channel it records.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecorderChannelDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<RecorderChannelProjectItem>
    {
        /// <summary>
        /// A recorder channel document has a single section: its control panel.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            AddSectionViewModels(CreateSectionViewModel<RecorderChannelControlPanelSectionViewModel>());
        }
    }
}
