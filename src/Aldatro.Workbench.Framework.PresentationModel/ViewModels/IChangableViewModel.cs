/*
 * Reports through a single HasChanges flag whether a view model holds changes.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    public interface IChangableViewModel
    {
        bool    HasChanges { get; }
    }
}
