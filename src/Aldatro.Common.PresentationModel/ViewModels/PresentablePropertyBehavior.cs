/*
 * Base for objects that attach behaviour to a view model. Assigning ViewModel subscribes to that
 * view model's PropertyChanged and forwards each change, by property name, to
 * OnViewModelPropertyChanged for derived classes. Disposing removes the subscription from the
 * current ViewModel.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
    using System.ComponentModel;

    public abstract class PresentablePropertyBehavior<TViewModel> : ObservableBase, IPresentablePropertyBehavior
        where TViewModel : IViewModel
    {
        private TViewModel viewModel;

        public TViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }

            set
            {
                // The callback receives the previous view model.
                this.SetPropertyBackingField(ref this.viewModel, value, this.OnViewModelChanged);
            }
        }

        protected override void DisposeManaged()
        {
            this.ViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;

            base.DisposeManaged();
        }

        /// <summary>
        /// Overrides must call this base method, or the PropertyChanged subscription is never made.
        /// </summary>
        protected virtual void OnViewModelChanged(TViewModel oldViewModel)
        {
            this.ViewModel.PropertyChanged += this.OnViewModelPropertyChanged;
        }

        protected virtual void OnViewModelPropertyChanged(string propertyName)
        {
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnViewModelPropertyChanged(e.PropertyName);
        }

        IViewModel IPresentablePropertyBehavior.ViewModel
        {
            get
            {
                return this.ViewModel;
            }

            set
            {
                // The untyped setter casts, so assigning a view model of another type throws
                // InvalidCastException.
                this.ViewModel = (TViewModel)value;
            }
        }
    }
}
