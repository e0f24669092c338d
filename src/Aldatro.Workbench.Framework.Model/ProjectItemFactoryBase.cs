/*
 * Builds project items of one type. It resolves TProjectItem from the MEF-imported container and
 * sets this factory's type id and a version on the instance. Unlike the project factory, it has no
 * uniqueness flag.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Ioc;
using Aldatro.Common.Logging;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class ProjectItemFactoryBase<TProjectItem> : IProjectItemFactory, ILoggable where TProjectItem : class, IProjectItem
    {
        [Import]
        IContainer container;

        protected ProjectItemFactoryBase(string projectItemTypeId, string currentVersion)
        {
            ProjectItemTypeId = projectItemTypeId;
            CurrentVersion = currentVersion;
        }

        public string ProjectItemTypeId { get; private set; }

        public string CurrentVersion { get; private set; }

        /// <summary>
        /// A null version means CurrentVersion is used. An item that lacks
        /// IProjectItemInternalOperations is logged and null is returned, so the result must be
        /// checked for null.
        /// </summary>
        public IProjectItem CreateProjectItem(string version)
        {
            version = version ?? CurrentVersion;

            // Resolve needs the imported container, so composition must have satisfied the import
            // before this call.
            var projectItem = container.Resolve<TProjectItem>();
            var internalProjectItem = projectItem as IProjectItemInternalOperations;
            if (internalProjectItem == null)
            {
                this.LogError("Project item impl: {0} does not implement interface: {1} which is a requirement", projectItem.GetType(), typeof(IProjectItemInternalOperations));
                return null;
            }

            internalProjectItem.SetTypeId(ProjectItemTypeId);
            internalProjectItem.SetVersion(version);

            return projectItem;
        }
    }
}
