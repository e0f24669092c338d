/*
 * Creates view models by resolving them from the injected IoC container and then running an
 * optional caller initializer. The model-based overload calls Initialize with the parent, model
 * and caption first and the caller's initializer second, so the caller always works on an already
 * initialized view model.
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using System;
    using System.ComponentModel.Composition;

    using Aldatro.Common.Ioc;
    using Aldatro.Common.PresentationModel.ViewModels;

    [Export(typeof(IViewModelFactory))]
    public class ViewModelFactory : IViewModelFactory
    {
        [Import]
        private IContainer container;

        /// <summary>
        /// A null initializer is skipped, and the resolved instance is returned unchanged.
        /// </summary>
        public TViewModel CreateViewModel<TViewModel>(Action<TViewModel> initializeViewModel = null) where TViewModel : class, IViewModel
        {
            var viewModel = this.container.Resolve<TViewModel>();
            if (initializeViewModel != null)
            {
                initializeViewModel(viewModel);
            }
            return viewModel;
        }

        public TViewModel CreateViewModel<TViewModel, TModel>(IHierarchicalViewModel parentViewModel, TModel model, string caption, Action<TViewModel> initializeViewModel = null)
            where TViewModel : class, IViewModel, IViewModelInitialization<TModel>
        {
            // Initialize runs inside the initializer passed to the simpler overload, so it happens
            // right after resolution and before the caller's own step.
            return this.CreateViewModel<TViewModel>(
                viewModel =>
                    {
                        viewModel.Initialize(parentViewModel, model, caption);
                        if (initializeViewModel != null)
                        {
                            initializeViewModel(viewModel);
                        }
                    });
        }
    }
}
