using Aldatro.Common.PresentationModel.ViewModels;

// ReSharper disable once CheckNamespace
namespace Aldatro.Workbench.Framework.PresentationModel
{
    /// <summary>
    /// Defines a role for a component that is responsible for creating viewmodels and supports Depdency Injection
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Create a View Model of an specified type, which optionally is initialized by generic means
        /// </summary>
        /// <typeparam name="TViewModel">Any class implementing IViewModel</typeparam>
        /// <param name="initializeViewModel">A callback to initialize the viewmodel</param>
        /// <returns></returns>
        TViewModel CreateViewModel<TViewModel>(System.Action<TViewModel> initializeViewModel = null)
          where TViewModel : class, IViewModel;

        /// <summary>
        /// Create a View Model of an specified type, which optionally is initialized by generic means
        /// </summary>
        /// <typeparam name="TModel">Model exposed by the view model</typeparam>
        /// <typeparam name="TViewModel">Any class implementing IViewModel and exposing model</typeparam>
        /// <param name="parentViewModel"></param>
        /// <param name="model">Model exposed by the view model</param>
        /// <param name="caption"></param>
        /// <param name="initializeViewModel">A callback to initialize the viewmodel</param>
        /// <returns>AN instance of the viewmodel of type TViewModel</returns>
        TViewModel CreateViewModel<TViewModel, TModel>(
          IHierarchicalViewModel parentViewModel, TModel model, string caption = null, System.Action<TViewModel> initializeViewModel = null)
          where TViewModel : class, IViewModel, IViewModelInitialization<TModel>;
    }
}
