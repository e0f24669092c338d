/*
 * Marks workspace node view models whose model is a project item. The interface is covariant in
 * the model type.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Workbench.Framework.Model;

    public interface IProjectItemViewModel<out TModel> : IWorkspaceNodeViewModel<TModel>
        where TModel : class, IProjectItem
    {
    }
}
