/*
 * Base for factories that build one kind of project item view model, keyed by ProjectItemTypeId so
 * ProjectItemViewModelServices can route to it. CreateProjectItemViewModel gets an instance from
 * the inherited CreatePlugin and checks that it implements
 * IProjectItemViewModelInternalOperations. Only then does it initialize the instance with its
 * model and parent node. An instance lacking that interface is logged and dropped, so callers must
 * handle a null result.
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using Aldatro.Common.Extensibility;
    using Aldatro.Common.Logging;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    public abstract class ProjectItemViewModelFactoryBase<TProjectItemViewModel> : ComposingPluginFactoryBase<TProjectItemViewModel>, IProjectItemViewModelFactory, ILoggable
        where TProjectItemViewModel : class, IProjectItemViewModel<IProjectItem>
    {
        /// <summary>
        /// projectItemInfo is optional; when omitted, Info stays null for every caller.
        /// </summary>
        protected ProjectItemViewModelFactoryBase(string projectItemTypeId, ProjectItemInfo projectItemInfo = null)
        {
            this.ProjectItemTypeId = projectItemTypeId;
            this.Info = projectItemInfo;
        }

        public string ProjectItemTypeId
        {
            get; private set;
        }

        public ProjectItemInfo Info
        {
            get; private set;
        }

        public IProjectItemViewModel<IProjectItem> CreateProjectItemViewModel(IProjectItem projectItem, IWorkspaceNodeViewModel parentViewModel)
        {
            var projectItemViewModel = this.CreatePlugin();

            // The as-cast yields null instead of throwing, and the check below turns that into a
            // logged null return.
            var projectItemViewModelOperations = projectItemViewModel as IProjectItemViewModelInternalOperations;

            if (projectItemViewModelOperations == null)
            {
                this.LogError("Project item view model impl: {0} does not implement interface: {1} which is a requirement", projectItemViewModel.GetType(), typeof(IProjectItemViewModelInternalOperations));
                return null;
            }

            // Initialization runs before returning, so callers receive a view model already bound
            // to projectItem and parentViewModel.
            projectItemViewModelOperations.Initialize(projectItem, parentViewModel);

            return projectItemViewModel;
        }
    }
}
