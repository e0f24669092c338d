namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using Aldatro.Workbench.Analyzer.Model;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    /// <summary>
    /// Base of the view models of the analyzer project's visualizer items.
    /// </summary>
    public abstract class VisualizerProjectItemViewModelBase<TModel> : ProjectItemViewModelBase<TModel, AnalyzerProject>
        where TModel : class, IProjectItem
    {
    }
}
