/*
 * Lets a dialog pick one virtual gadget, or none, from the gadgets listed by the imported gadget
 * services, optionally narrowed by a caller-supplied filter. When view services become available,
 * the list gets a null entry shown as "(None)", then the gadgets, and then the view model matching
 * the current SelectedVirtualGadget is selected. SelectedVirtualGadget and SelectedGadgetViewModel
 * are kept in step by the change handlers passed to SetPropertyBackingField. Changes to the list
 * and to SelectedGadgetViewModel go through InvokeOnUIThread.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so each dialog gets its own list
    /// and selection.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SelectVirtualGadgetDialogViewModel : DialogViewModelBase
    {
        private IVirtualGadget                      selectedVirtualGadget;
        private SelectableVirtualGadgetViewModel    selectedGadgetViewModel;
        /// <summary>
        /// Filled by MEF composition and read only in UpdateSelectableGadgets.
        /// </summary>
        [Import]
        private IVirtualGadgetServices              virtualGadgetServices;
        /// <summary>
        /// After OnViewServicesAvailable, index 0 holds the null "(None)" entry and the gadgets
        /// follow it.
        /// </summary>
        private readonly ObservableCollection<SelectVirtualGadgetDialogViewModel.SelectableVirtualGadgetViewModel>
                                                    selectableGadgetViewModels = new ObservableCollection<SelectableVirtualGadgetViewModel>();


        public SelectVirtualGadgetDialogViewModel()
            : base( "Select Virtual Gadget" )
        {
        }

        public IVirtualGadget                                                   SelectedVirtualGadget
        {
            get { return this.selectedVirtualGadget; }
            set { SetPropertyBackingField( ref this.selectedVirtualGadget, value, OnSelectedGadgetChanged ); }
        }

        /// <summary>
        /// Null lists every gadget; otherwise only gadgets for which it returns true are listed. It
        /// is read only while the list is built in OnViewServicesAvailable, so set it before then.
        /// </summary>
        public Func<IVirtualGadget, bool>                                       SelectableGadgetFilter { get; set; }
        public SelectableVirtualGadgetViewModel                                 SelectedGadgetViewModel
        {
            get { return this.selectedGadgetViewModel; }
            set { SetPropertyBackingField( ref this.selectedGadgetViewModel, value, OnSelectedGadgetViewModelChanged ); }
        }
        public IEnumerable<SelectableVirtualGadgetViewModel>                    SelectableGadgetViewModels => this.selectableGadgetViewModels;


        /// <summary>
        /// The order matters: the None entry must be added first to sit at index 0, and matching
        /// the selection needs the filled list. With SelectedVirtualGadget still null, the "(None)"
        /// entry matches, because its Model is also null.
        /// </summary>
        protected override async void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();
            await CreateAndAddSelectableGadget( null );
            await UpdateSelectableGadgets();
            await UpdateSelectedGadgetViewModel();
        }

        private Task CreateAndAddSelectableGadget( IVirtualGadget gadget )
        {
            return InvokeOnUIThread( () => this.selectableGadgetViewModels.Add( new SelectableVirtualGadgetViewModel( gadget ) ) );
        }

        private Task UpdateSelectableGadgets()
        {
            return InvokeOnUIThread( () =>
            {
                // Clears everything but the "(None)" entry, so rebuilding never duplicates it;
                // with a count of 4, index 1 is removed three times.
                while ( this.selectableGadgetViewModels.Count > 1 )
                    this.selectableGadgetViewModels.RemoveAt( 1 );

                foreach ( var gadget in this.virtualGadgetServices.VirtualGadgets )
                {
                    // With no filter, the null-conditional call gives null, which is treated as
                    // "include".
                    var filter = SelectableGadgetFilter?.Invoke( gadget );
                    if ( !filter.HasValue )
                    {
                        CreateAndAddSelectableGadget( gadget );
                    }
                    else
                    {
                        if ( filter.Value )
                            CreateAndAddSelectableGadget( gadget );
                    }
                }

            } );
        }

        private void OnSelectedGadgetViewModelChanged()
        {
            // Clearing the view-model selection also sets the selected gadget to null.
            SelectedVirtualGadget = SelectedGadgetViewModel?.Model;
        }

        private void OnSelectedGadgetChanged()
        {
            UpdateSelectedGadgetViewModel();
        }

        private Task UpdateSelectedGadgetViewModel()
        {
            // Matches by reference, since == on an interface type compares references; a gadget
            // not in the list yields null from FirstOrDefault.
            return InvokeOnUIThread( () => SelectedGadgetViewModel =
                                           this.selectableGadgetViewModels.FirstOrDefault( vm => vm.Model == SelectedVirtualGadget ) );
        }

        public class SelectableVirtualGadgetViewModel : ViewModelBase<IVirtualGadget>
        {
            public SelectableVirtualGadgetViewModel( IVirtualGadget gadget )
                : base( gadget )
            {
            }

            /// <summary>
            /// The null-model entry shows "(None)" so that choosing no gadget appears as a list
            /// item.
            /// </summary>
            public string Name => Model == null ? "(None)" : Model.Name;
        }
    }
}
