/*
 * Builds project items from factories collected by MEF, keyed by type id, and attaches them to a
 * project and a parent node. Creating and loading both follow the same steps. They look up the
 * factory, check that its product implements IProjectItemInternalOperations, and set the project
 * and parent. They then add the item to the project and tell the parent, if the parent also
 * implements that interface. Creation also assigns a fresh id and the given name and raises
 * created and added-to-parent notifications, while loading takes its state from a metadata
 * contract. A missing factory, a null product or a product without the interface logs an error and
 * returns null.
 */
namespace Aldatro.Workbench.Framework.Model.Services
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Aldatro.Common.Logging;
    using Aldatro.Common.Utils;
    using Aldatro.Workbench.Framework.Model.Contracts;

    [Export(typeof(IProjectItemServices))]
    public class ProjectItemServices : IProjectItemServices, ILoggable
    {
        /// <summary>
        /// Holds one factory per type id; ToDictionary throws on a duplicate id, so two factories
        /// sharing an id make construction fail.
        /// </summary>
        private readonly Dictionary<string, IProjectItemFactory> projectItemFactories;

        [ImportingConstructor]
        public ProjectItemServices([ImportMany] IEnumerable<IProjectItemFactory> projectItemFactories)
        {
            this.projectItemFactories = projectItemFactories.ToDictionary(p => p.ProjectItemTypeId);
        }

        public IProjectItem CreateProjectItem(string projectItemTypeId, string name, IProject project, IProjectNode parent)
        {
            IProjectItemFactory factory;

            if (!this.projectItemFactories.TryGetValue(projectItemTypeId, out factory))
            {
                this.LogError("Unable to find project item factory for type id: \"{0}\"", projectItemTypeId);
                return null;
            }

            var projectItem = factory.CreateProjectItem();

            if (projectItem == null)
            {
                this.LogError("The factory failed to produce a project item for type id: \"{0}\"", projectItemTypeId);
                return null;
            }

            var projectItemImpl = projectItem as IProjectItemInternalOperations;

            if (projectItemImpl == null)
            {
                this.LogError("Project Item impl: {0} does not implement interface: {1} which is a requirement", projectItem.GetType(), typeof(IProjectItemInternalOperations));
                return null;
            }

            // Id, name, project and parent are all set before AddItem and the notifications, so
            // every handler sees a fully wired item.
            projectItemImpl.SetId(UniqueIdHelper.GenerateUniqueId());
            projectItemImpl.SetName(name);
            projectItemImpl.SetProject(project);
            projectItemImpl.SetParent(parent);

            project.AddItem(projectItem);

            projectItemImpl.NotifyCreated();

            (parent as IProjectItemInternalOperations)?.NotifyItemAdded(projectItem);

            // Raised last, after the parent has already been told through NotifyItemAdded.
            projectItemImpl.NotifyAddedToParent();

            return projectItem;
        }

        public IProjectItem LoadProjectItem(ProjectItemMetadataContract itemContract, IProject project, IProjectNode parent)
        {
            IProjectItemFactory factory;

            if (!this.projectItemFactories.TryGetValue(itemContract.TypeId, out factory))
            {
                this.LogError("Unable to find project item factory for type id: \"{0}\"", itemContract.TypeId);
                return null;
            }

            var projectItem = factory.CreateProjectItem();

            if (projectItem == null)
            {
                this.LogError("The factory failed to produce a project item for type id: \"{0}\"", itemContract.TypeId);
                return null;
            }

            var projectItemImpl = projectItem as IProjectItemInternalOperations;

            if (projectItemImpl == null)
            {
                this.LogError("Project Item impl: {0} does not implement interface: {1} which is a requirement", projectItem.GetType(), typeof(IProjectItemInternalOperations));
                return null;
            }

            // Unlike creation, no id or name is set here and neither NotifyCreated nor
            // NotifyAddedToParent is raised; project and parent are set before
            // InitializeFromMetadataContract runs.
            projectItemImpl.SetProject(project);
            projectItemImpl.SetParent(parent);
            projectItemImpl.InitializeFromMetadataContract(itemContract);

            project.AddItem(projectItem);

            (parent as IProjectItemInternalOperations)?.NotifyItemAdded(projectItem);

            return projectItem;
        }
    }
}
