/*
 * Code-behind for a dialog view; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class CreateVisualizerDialogView : UserControl
    {
          public CreateVisualizerDialogView()
        {
            InitializeComponent();
        }

    }
}
