/*
 * Factory contract for custom canvas plugins: a plugin project item id, a caption, and creation of
 * a view model from a parent and a project item.
 */
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public interface ICustomCanvasPluginViewModelFactory
    {
        string PluginProjectItemId { get; }
        string Caption { get; }
        ICustomCanvasPluginViewModel CreateViewModel(
            IHierarchicalViewModel parentViewmodel,
            ICustomCanvasPluginProjectItem projectItem);
    }
}
