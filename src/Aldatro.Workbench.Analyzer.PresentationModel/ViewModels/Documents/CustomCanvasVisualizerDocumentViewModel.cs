/*
 * Sets up the custom canvas visualizer document: after base initialization it creates a control
 * panel section and a plugin section through the base class and adds both in a single call.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CustomCanvasVisualizerDocumentViewModel :
        AnalyzerDocumentViewModelBase
            <CustomCanvasVisualizerProjectItem>
    {
        protected override void OnInitialized()
        {
            // Base initialization runs first, before the base class is used to create any
            // sections.
            base.OnInitialized();
            base.AddSectionViewModels(new ISectionViewModel[]
            {
                base.CreateSectionViewModel
                    <CustomCanvasVisualizerControlPanelSectionViewModel>(),
                base.CreateSectionViewModel
                    <CustomCanvasVisualizerPluginSectionViewModel>()
            });
        }
    }
}
