/*
 * Names the two kinds of interaction: touch and gesture.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public enum InteractionType
    {
        Touch,
        Gesture
    }
}
