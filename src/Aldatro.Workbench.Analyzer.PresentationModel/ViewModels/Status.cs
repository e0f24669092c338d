/*
 * Lifecycle states: start, update and stop, plus invalid and lost.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public enum Status
    {
        Start,
        Update,
        Stop,
        Invalid,
        Lost
    }
}
