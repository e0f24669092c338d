// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    /// <remarks>
    /// Provides a standard interface for view models that expose an underlying oiddel, enabling automatic binding of user interface controls to it.
    /// </remarks>
    /// <typeparam name="TModel">The type of the modle instance exposed by this view model.</typeparam>
    public interface IViewModel<out TModel> : IViewModel
    {
        /// <summary>
        /// Gets the modle instance exposed by this view model.
        /// </summary>
        TModel Model { get; }
    }
}
