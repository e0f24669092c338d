/*
 * Sets up the air visualizer document: after base initialization it creates a control panel
 * section and a visualizer section through the base class and adds both in a single call.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents
{
    /// <summary>
    /// NonShared tells MEF to create a new instance for each import rather than sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirVisualizerDocumentViewModel :
        AnalyzerDocumentViewModelBase
            <AirVisualizerProjectItem>
    {
        protected override void OnInitialized()
        {
            base.OnInitialized();
            base.AddSectionViewModels(new ISectionViewModel[]
            {
                base.CreateSectionViewModel
                    <AirVisualizerControlPanelSectionViewModel>(),
                base.CreateSectionViewModel
                    <AirVisualizerSectionViewModel>()
            });
        }
    }
}
