/*
 * Dialog view model titled "Create Recorder" that collects one required Name, shown as its first
 * field. Because of the NonShared creation policy, each request gets a new instance.
 */
using System.ComponentModel.Composition;

using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateRecorderDialogViewModel :
        DialogViewModelBase
    {
        public CreateRecorderDialogViewModel()
            : base("Create Recorder")
        {
        }

        [PresentableProperty("Name", 0, IsRequired = true)]
        public string Name
        {
            get => name;

            set => SetPropertyBackingField(ref name, value);
        }

        private string name;
    }
}
