using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// The view model of a custom canvas plugin, a child of the custom canvas visualizer's plugin section.
    /// </summary>
    public interface ICustomCanvasPluginViewModel : IViewModel
    {
    }
}
