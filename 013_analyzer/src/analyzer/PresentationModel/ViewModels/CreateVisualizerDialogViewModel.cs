using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// Asks for the name of a visualizer about to be created, showing which visualizer it is.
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

        public IVisualizerProjectItemViewModelFactory Visualizer { get; private set; }

        public string Name
        {
            get { return name; }
            set { SetPropertyBackingField(ref name, value, NotifyCanOkChanged); }
        }

        public void Setup(IVisualizerProjectItemViewModelFactory visualizer)
        {
            Visualizer = visualizer;
            Name = visualizer.Info.Caption;
        }

        protected override bool OnCanOk()
        {
            return !string.IsNullOrWhiteSpace(Name);
        }
    }
}
