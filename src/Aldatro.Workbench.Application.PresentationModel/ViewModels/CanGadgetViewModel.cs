/*
 * Holds one registered CAN gadget for display. It keeps a back reference to the adapter view model
 * that created it. Its remove command hands the gadget back to that owner, which deregisters it,
 * drops the row and updates the saved list. The description is fixed when the gadget is
 * constructed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Gadget.Can;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    public class CanGadgetViewModel
    {
        private readonly CanAdapterViewModel canAdapterViewModel;

        public CanGadgetViewModel(string name, string description, CanAdapterViewModel canAdapterViewModel, GadgetDescriptor gadgetDescriptor)
        {
            this.canAdapterViewModel = canAdapterViewModel;
            Name = name;
            Description = description;
            GadgetDescriptor = gadgetDescriptor;
            RemoveGadgetCommand = DelegateCommand.CreateAsync(OnRemoveGadget);
        }
        
        public Uri RemoveIcon => StandardIcons.RemoveUri;

        public ICommand RemoveGadgetCommand { get; private set; }

        public string Name { get; set; }
        public string Description { get; }
        public GadgetDescriptor GadgetDescriptor { get; set; }

        /// <summary>
        /// All removal work is done by the owner, using this instance and its GadgetDescriptor.
        /// </summary>
        async Task OnRemoveGadget()
        {
            await canAdapterViewModel.RemoveGadget(this);
        }
    }
}
