/*
 * Chooses how signals are shown: as intensity or as bars.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public enum SignalVisualizationMode
    {
        Intensity,
        Bar
    }
}
