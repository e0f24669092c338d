/*
 * Contract for objects with a settable X and Y position in doubles.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public interface IPositionable
    {
        double X { get; set; }
        double Y { get; set; }
    }
}
