/*
 * Builds a recorder's document from two sections, control panel then recordings, added in the
 * order they are shown. With the NonShared policy, MEF gives every import its own instance.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// The document of a recorder: its control panel and saved recordings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecorderDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<RecorderProjectItem>
    {
        protected override void OnInitialized()
        {
            // Base initialization runs first, before any section is created or added.
            base.OnInitialized();
            AddSectionViewModels(
                CreateSectionViewModel<RecorderControlPanelSectionViewModel>(),
                CreateSectionViewModel<RecordingsSectionViewModel>());
        }
    }
}
