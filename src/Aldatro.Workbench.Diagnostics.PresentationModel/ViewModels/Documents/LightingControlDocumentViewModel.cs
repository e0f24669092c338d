/*
 * Document view model for a LightingControlProjectItem, exported through MEF as non-shared so
 * every import gets a new instance, and made up of two sections.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Documents
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LightingControlDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<LightingControlProjectItem>
    {
        public LightingControlDocumentViewModel()
            : base(null)
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // After base initialization, the control panel and LED sections are created and added
            // together, control panel first.
            AddSectionViewModels(
                CreateSectionViewModel<LightingControlPanelSectionViewModel>(),
                CreateSectionViewModel<LightingLedsSectionViewModel>());
        }
    }
}
