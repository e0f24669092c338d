/*
 * Document view model for an IrPdTestProjectItem, exported through MEF as non-shared so every
 * import gets a new instance, with a single section.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Documents
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IrPdTestDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<IrPdTestProjectItem>
    {
        public IrPdTestDocumentViewModel()
            : base(null)
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // After base initialization, only the control panel section is created and added.
            AddSectionViewModels(
                CreateSectionViewModel<IrPdTestControlPanelSectionViewModel>());
        }
    }
}
