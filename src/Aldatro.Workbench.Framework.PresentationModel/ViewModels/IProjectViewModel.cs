/*
 * Describes a project's view model as a workspace tree node over an IProject model. TModel is
 * covariant, so a view model over a derived project type can be used where
 * IProjectViewModel<IProject> is expected.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model;

    public interface IProjectViewModel<out TModel>
        : IWorkspaceNodeViewModel<TModel>
        , INodeViewModel
        , IHierarchicalViewModel<TModel>
        where TModel : class, IProject
    {
        /// <summary>
        /// The flag selects whether the project is also removed from disk.
        /// </summary>
        void            Remove( bool shouldRemoveFromDisk );
    }
}
