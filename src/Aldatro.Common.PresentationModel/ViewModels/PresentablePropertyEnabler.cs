/*
 * Behaviour bases that let a property row be shown or enabled depending on its view model. Derived
 * classes compute IsVisible or IsEnabled. These bases raise the matching changed event when a view
 * model is assigned and after every property change on it, so listeners re-read the value. The
 * value is not compared with its previous state, so the event fires on each change even when the
 * result is unchanged. The two classes differ only in the flag and event they expose.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
    using System;

    public abstract class PresentablePropertyVisibilityEnabler<TViewModel>
        : PresentablePropertyBehavior<TViewModel>, IPresentablePropertyVisibilityEnabler
        where TViewModel : IViewModel
    {
        public abstract bool IsVisible { get; }

        public event EventHandler IsVisibleChanged;

        protected void RaiseIsVisibleChanged()
        {
            this.IsVisibleChanged.Raise(this);
        }

        protected override void OnViewModelChanged(TViewModel oldViewModel)
        {
            // The event is raised before the base subscribes, so listeners already attached see
            // the state for the new view model straight away.
            this.RaiseIsVisibleChanged();

            base.OnViewModelChanged(oldViewModel);
        }

        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            this.RaiseIsVisibleChanged();

            base.OnPropertyChanged(propertyName);
        }
    }

    public abstract class PresentablePropertyEnabler<TViewModel>
        : PresentablePropertyBehavior<TViewModel>, IPresentablePropertyEnabler
        where TViewModel : IViewModel
    {
        public abstract bool IsEnabled { get; }

        public event EventHandler IsEnabledChanged;

        protected void RaiseIsEnabledChanged()
        {
            this.IsEnabledChanged.Raise(this);
        }

        protected override void OnViewModelChanged(TViewModel oldViewModel)
        {
            // The event is raised before the base subscribes, so listeners already attached see
            // the state for the new view model straight away.
            this.RaiseIsEnabledChanged();

            base.OnViewModelChanged(oldViewModel);
        }

        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            this.RaiseIsEnabledChanged();

            base.OnPropertyChanged(propertyName);
        }
    }
}
