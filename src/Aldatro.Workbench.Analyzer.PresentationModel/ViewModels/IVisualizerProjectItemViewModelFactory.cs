using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// A visualizer that the analyzer project offers to create.
    /// </summary>
    public interface IVisualizerProjectItemViewModelFactory : IProjectItemViewModelFactory
    {
    }
}
