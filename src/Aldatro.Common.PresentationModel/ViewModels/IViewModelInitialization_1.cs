// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    /// <summary>
    /// Hands a view model its parent, model and caption; IViewModelFactory's model overload
    /// requires it.
    /// </summary>
    public interface IViewModelInitialization<in TModel>
    {
        void Initialize(IHierarchicalViewModel parentViewModel, TModel model, string caption);
    }
}
