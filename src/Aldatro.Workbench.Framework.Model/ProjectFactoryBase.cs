/*
 * Builds projects of one type. It resolves a TProject instance from the container, then sets that
 * instance's type id, uniqueness flag and version before handing it back. The container field is
 * filled by MEF import, so CreateProject relies on composition having run first.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Ioc;
using Aldatro.Common.Logging;
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class ProjectFactoryBase<TProject> : IProjectFactory, ILoggable where TProject : class, IProject
    {
        [Import]
        IContainer container;

        protected ProjectFactoryBase(string projectTypeId, string currentVersion, bool uniqueProjectTypeId = false)
        {
            ProjectTypeId = projectTypeId;
            CurrentVersion = currentVersion;
            UniqueProjectTypeId = uniqueProjectTypeId;
        }

        public string ProjectTypeId { get; private set; }

        public string CurrentVersion { get; private set; }

        public bool UniqueProjectTypeId { get; private set; }

        /// <summary>
        /// A null version falls back to CurrentVersion, while any other value is used as given. For
        /// example, "0.9" stays "0.9". When the resolved instance does not implement
        /// IProjectInternalOperations, the error is logged and null is returned. Callers must
        /// therefore handle a null project.
        /// </summary>
        public virtual IProject CreateProject(string version)
        {
            version = version ?? CurrentVersion;

            var project = container.Resolve<TProject>();
            var internalProject = project as IProjectInternalOperations;
            if (internalProject == null)
            {
                this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                return null;
            }

            // These setters run on the resolved instance before it is returned.
            internalProject.SetTypeId(ProjectTypeId);
            internalProject.SetUniqueTypeId(UniqueProjectTypeId);
            internalProject.SetVersion(version);

            return project;
        }
    }
}
