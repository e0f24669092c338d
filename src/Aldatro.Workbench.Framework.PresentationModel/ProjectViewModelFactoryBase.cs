/*
 * Base for factories that build one kind of project view model. The constructor fills Info by
 * reading ProjectIdAttribute, an optional ProjectTitleAttribute and an optional
 * ToolAssetRootAttribute off TProjectViewModel through ProjectViewModelServices. A view model type
 * without ProjectIdAttribute therefore makes the factory's construction throw.
 * CreateProjectViewModel gets an instance from CreatePlugin and requires
 * IProjectViewModelInternalOperations. If the instance has it, the method initializes it with the
 * project and its workspace folder before returning it; otherwise it logs an error and returns
 * null.
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using Aldatro.Common.Extensibility;
    using Aldatro.Common.Logging;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.PresentationModel.Services;

    public abstract class ProjectViewModelFactoryBase<TProjectViewModel> : ComposingPluginFactoryBase<TProjectViewModel>, IProjectViewModelFactory, ILoggable
        where TProjectViewModel : class, IProjectViewModel<IProject>
    {
        /// <summary>
        /// Supplied by each subclass; it is a separate value from Info.ProjectTypeId, which comes
        /// from the attribute.
        /// </summary>
        public abstract string ProjectTypeId { get; }

        protected ProjectViewModelFactoryBase()
        {
            var projectViewModelType = typeof(TProjectViewModel);

            // Arguments are evaluated left to right, so a missing ProjectIdAttribute throws from
            // the first call before any title or icon lookup.
            this.Info = new ProjectInfo(
                ProjectViewModelServices.GetProjectId(projectViewModelType),
                ProjectViewModelServices.GetProjectTitle(projectViewModelType),
                ProjectViewModelServices.GetSmallIconUri(projectViewModelType),
                ProjectViewModelServices.GetLargeIconUri(projectViewModelType));
        }

        public ProjectInfo Info
        {
            get; private set;
        }

        public IProjectViewModel<IProject> CreateProjectViewModel(IProject project, IWorkspaceFolderViewModel workspaceFolderViewModel)
        {
            var projectViewModel = this.CreatePlugin();

            var projectViewModelOperations = projectViewModel as IProjectViewModelInternalOperations;

            if (projectViewModelOperations == null)
            {
                this.LogError("Project view model impl: {0} does not implement interface: {1} which is a requirement", projectViewModel.GetType(), typeof(IProjectViewModelInternalOperations));
                return null;
            }

            // The project and folder are bound before the view model is handed back to the caller.
            projectViewModelOperations.Initialize(project, workspaceFolderViewModel);

            return projectViewModel;
        }
    }
}
