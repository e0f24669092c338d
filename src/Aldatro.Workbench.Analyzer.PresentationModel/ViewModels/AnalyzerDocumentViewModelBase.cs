using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// Base of the documents that the analyzer's visualizer items open: a control panel and a visualizer section over the item.
    /// </summary>
    public abstract class AnalyzerDocumentViewModelBase<TModel> : SectionBasedWorkspaceNodeDocumentViewModelBase<TModel>
        where TModel : class
    {
    }
}
