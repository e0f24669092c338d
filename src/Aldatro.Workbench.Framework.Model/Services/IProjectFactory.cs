namespace Aldatro.Workbench.Framework.Model.Services
{
    /// <summary>
    /// The factory for a <see cref="IProject"/>.
    /// </summary>
    public interface IProjectFactory
    {
        string ProjectTypeId { get; }

        /// <summary>
        /// Same shape as IProjectItemFactory.CreateProjectItem, where a null version means the
        /// latest.
        /// </summary>
        IProject CreateProject(string version = null);
    }
}
