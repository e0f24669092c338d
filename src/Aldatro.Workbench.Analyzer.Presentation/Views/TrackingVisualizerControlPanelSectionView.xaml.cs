/*
 * Code-behind for a control panel section view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class TrackingVisualizerControlPanelSectionView : UserControl
    {
        public TrackingVisualizerControlPanelSectionView()
        {
            InitializeComponent();
        }
    }
}
