/*
 * Dialog view model titled "Create Recorder Channel" that collects one required Name.
 * RecorderProjectItemViewModel.OnCreateChannel prefills Name and reads it back after OK. NonShared
 * gives each dialog a fresh instance.
 */
using System.ComponentModel.Composition;

using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateRecorderChannelDialogViewModel :
        DialogViewModelBase
    {
        public CreateRecorderChannelDialogViewModel()
            : base("Create Recorder Channel")
        {
        }

        /// <summary>
        /// Shown as the first field (order 0) and marked required.
        /// </summary>
        [PresentableProperty("Name", 0, IsRequired = true)]
        public string Name
        {
            get => name;

            set => SetPropertyBackingField(ref name, value);
        }

        private string name;
    }
}
