namespace Aldatro.Workbench.Framework.Model.Services
{
    /// <summary>
    /// Services for project items.
    /// </summary>
    public interface IProjectItemServices
    {
        /// <summary>
        /// Creates a new project item.
        /// </summary>
        /// <param name="projectItemTypeId">
        /// The project item type id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <returns>
        /// The new instance.
        /// </returns>
        IProjectItem CreateProjectItem(
            string projectItemTypeId,
            string name,
            IProject project,
            IProjectNode parent);

        /// <summary>
        /// Loads a project item based on a contract.
        /// </summary>
        /// <param name="itemContract">
        /// The item contract.
        /// </param>
        /// <param name="projectBase">
        /// The project.
        /// </param>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <returns>
        /// The <see cref="IProjectItem"/>.
        /// </returns>
        IProjectItem LoadProjectItem(
            Contracts.ProjectItemMetadataContract itemContract,
            IProject projectBase,
            IProjectNode parent);
    }
}
