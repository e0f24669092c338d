using System.Windows.Controls;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public class TrackingVisualizerSectionView : UserControl
    {
        /// <summary>
        /// The line of the information panel that describes a touch or a gesture.
        /// </summary>
        public static string InformationViewString(InformationViewModel item)
        {
            return $"{item.InteractionType} {item.Id} {item.Type}: x {item.Location.X:0}, y {item.Location.Y:0}, z {item.Location.Z:0}; size {item.Size.X:0} x {item.Size.Y:0}";
        }
    }
}
