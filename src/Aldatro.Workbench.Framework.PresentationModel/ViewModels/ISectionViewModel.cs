/*
 * Describes a captioned section of a node view model, with open and foreground flags that callers
 * can set.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common.PresentationModel.ViewModels;

    public interface ISectionViewModel : IHierarchicalViewModel
    {
        string  Caption { get; }
        bool    IsOpen { get; set; }
        bool    IsInForeground { get; set; }
    }
}
