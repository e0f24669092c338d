/*
 * A dialog view model holding one name. Setup fills the name with the visualizer's caption, and OK
 * is allowed only while the name has some non-whitespace text.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// Asks for the name of a visualizer about to be created, offering the visualizer's caption.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateVisualizerDialogViewModel : DialogViewModelBase
    {
        private string name;

        public CreateVisualizerDialogViewModel()
            : base("Create Visualizer")
        {
        }

        public string Name
        {
            get { return name; }
            // Each change triggers NotifyCanOkChanged, so the OK state follows the text as it is
            // typed.
            set { SetPropertyBackingField(ref name, value, NotifyCanOkChanged); }
        }

        public void Setup(IVisualizerProjectItemViewModelFactory visualizer)
        {
            // For example, the custom canvas factory prefills "Custom Canvas Visualizer".
            Name = visualizer.Info.Caption;
        }

        protected override bool OnCanOk()
        {
            // Null, "" and "   " all disable OK.
            return !string.IsNullOrWhiteSpace(Name);
        }
    }
}
