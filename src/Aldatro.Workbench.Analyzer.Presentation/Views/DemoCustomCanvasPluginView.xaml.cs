/*
 * Code-behind for a canvas plugin view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class DemoCustomCanvasPluginView : UserControl
    {
        public DemoCustomCanvasPluginView()
        {
            InitializeComponent();
        }

    }
}
