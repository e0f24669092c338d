/*
 * Base for control-panel sections over an IDiagnosticsProjectItem that refers to a gadget. The
 * gadget is exposed as a browsable property. When the view reports a browse with the parameter
 * "gadget", a selection dialog opens, the chosen id is passed to the model and a change is raised
 * for the descriptor.
 */
using System;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    public abstract class DiagnosticsControlPanelGadgetSectionViewModel<TModel> : SectionViewModelBase<TModel>, IPresentableBrowseCallback
        where TModel : class, IDiagnosticsProjectItem
    {
        protected DiagnosticsControlPanelGadgetSectionViewModel(string caption) : 
            base(null, model: default(TModel), caption: caption)
        {
        }

        [PresentableProperty("Gadget", Usage = PresentableUsage.Category | PresentableUsage.Browse, BrowseParameter = "gadget")]
        public string VirtualGadgetDescriptor
        {
            get
            {
                // Three outcomes: a resolved gadget shows its name; an id that is set while Gadget
                // is null shows a not-available message containing that id; no id shows the
                // no-selection text.
                var virtualGadget = Model.Gadget;
                if (virtualGadget != null)
                {
                    return virtualGadget.Name;
                }
                else if (Model.VirtualGadgetId != null)
                {
                    return "Selected gadget not available (" + Model.VirtualGadgetId + ")";
                }
                else
                {
                    return "(No gadget selected)";
                }
            }
        }

        protected virtual void OnBrowse(object parameter)
        {
            // The cast means a non-string parameter throws; only "gadget", the BrowseParameter
            // declared above, is acted on.
            var browseName = (string)parameter;
            if (browseName == "gadget")
            {
                OnSelectVirtualGadget();
            }
        }

        private async void OnSelectVirtualGadget()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualGadgetDialogViewModel>())
            {
                dialogViewModel.SelectedVirtualGadget = Model.Gadget;
                // A dialog that is not confirmed returns here and leaves the model untouched.
                if (!await DialogServices.ShowDialog(dialogViewModel))
                {
                    return;
                }

                Model.SelectVirtualSourceGadget(dialogViewModel.SelectedVirtualGadget?.Id);
                // The descriptor is computed on each read, so its change has to be raised by hand.
                NotifyPropertyChanged("VirtualGadgetDescriptor");
            }
        }

        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            OnBrowse(parameter);
        }
    } 
}
