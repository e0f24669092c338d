/*
 * Base view model for nodes inside a project that hold child project items. Its MEF-imported
 * services create project item models and their view models. InitializeProjectItemViewModels
 * builds view models for the model's existing non-private children. CreateProjectItemAndViewModel
 * creates a new item, attaches its view model as a child node and can select it in the workbench.
 * The services are field-injected, so these members only work after composition has filled the
 * imports. Private items never get a view model, and view models the services fail to create are
 * skipped.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.Services;
    using Aldatro.Workbench.Framework.PresentationModel.Services;

    public abstract class ProjectNodeViewModelBase<TModel> : WorkspaceNodeViewModelBase<TModel>
        where TModel : class, IProjectNode
    {
        /// <summary>
        /// Null until MEF satisfies the import; used through ProjectItemServices to create model
        /// items.
        /// </summary>
        [Import]
        private IProjectItemServices projectItemServices = null;

        [Import]
        private IProjectItemViewModelServices projectItemViewModelServices = null;

        /// <summary>
        /// Used only to select a newly created node by its item id.
        /// </summary>
        [Import]
        private IWorkbenchServices workbenchServices = null;

        protected ProjectNodeViewModelBase()
            : base(null, null, null)
        {
        }

        /// <summary>
        /// Computed on every access by walking up the ancestors for the nearest project view model.
        /// </summary>
        public IProjectViewModel<IProject> ProjectViewModel
        {
            get
            {
                return this.FindAncestorOfType<IProjectViewModel<IProject>>();
            }
        }

        public IProject Project
        {
            get
            {
                // Read from the model, so it needs Model to be set.
                return this.Model.Project;
            }
        }

        protected IProjectItemServices ProjectItemServices
        {
            get
            {
                return this.projectItemServices;
            }
        }

        protected IProjectItemViewModelServices ProjectItemViewModelServices
        {
            get
            {
                return this.projectItemViewModelServices;
            }
        }

        /// <summary>
        /// Fixed to true for every project node; WorkspaceNodeViewModelBase decides how this
        /// affects disposal.
        /// </summary>
        protected override bool ShouldDisposeModel
        {
            get
            {
                return true;
            }
        }

        protected virtual void InitializeProjectItemViewModels()
        {
            foreach (var projectItem in this.Model.Children)
            {
                // Private children stay in the model but are not added as child nodes.
                if (projectItem.IsPrivate)
                {
                    continue;
                }

                this.CreateProjectItemViewModel(projectItem);
            }
        }

        protected IProjectItemViewModel<IProjectItem> CreateProjectItemAndViewModel(
            string projectItemTypeId,
            string name,
            bool select = true)
        {
            // The model item is created under this node's model within the same project, before
            // any view model exists.
            var projectItem = this.ProjectItemServices.CreateProjectItem(
                projectItemTypeId,
                name,
                this.Project,
                this.Model);

            // The item already exists in the model here; a private one gets no view model, no
            // selection, and null is returned.
            if (projectItem.IsPrivate)
            {
                return null;
            }

            var result = this.CreateProjectItemViewModel(projectItem);

            if (select)
            {
                // The await on a 10 ms delay makes the selection finish asynchronously, after this
                // method has returned its result.
                this.InvokeOnUIThread(async () =>
                    {
                        await Task.Delay(10);
                        this.workbenchServices.SelectWorkspaceNode(projectItem.Id);
                    });
            }

            return result;
        }

        private IProjectItemViewModel<IProjectItem> CreateProjectItemViewModel(IProjectItem projectItem)
        {
            // This node is passed as the parent, so the new view model is initialized under it.
            var projectItemViewModel = this.ProjectItemViewModelServices.CreateProjectItemViewModel(projectItem.TypeId, projectItem, this);

            if (projectItemViewModel == null)
            {
                return null;
            }

            // Only a successfully created view model is attached as a child node.
            this.AddChildNodeViewModels(projectItemViewModel);

            return projectItemViewModel;
        }
    }
}
