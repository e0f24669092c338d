namespace Aldatro.Workbench.Framework.Model
{
    /// <summary>
    /// The factory for a project item.
    /// </summary>
    public interface IProjectItemFactory
    {
        /// <summary>
        /// Gets the project item type identifier.
        /// </summary>
        string ProjectItemTypeId { get; }

        /// <summary>
        /// Creates a new project item of type <see cref="ProjectItemTypeId"/>.
        /// </summary>
        /// <param name="version">
        /// The version. If null, use latest.
        /// </param>
        /// <returns>
        /// The <see cref="IProjectItem"/>.
        /// </returns>
        IProjectItem CreateProjectItem(string version = null);
    }
}
