namespace Aldatro.Workbench.Framework.Model.Services
{
    using System.IO;

    /// <summary>
    /// Services for projects.
    /// </summary>
    public interface IProjectServices
    {
        /// <summary>
        /// Creates a new project.
        /// </summary>
        /// <param name="projectTypeId">
        /// The project type id.
        /// </param>
        /// <param name="location">
        /// The location.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="IProject"/>.
        /// </returns>
        IProject CreateProject(string projectTypeId, string location, string name);

        /// <summary>
        /// Loads a project.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// The <see cref="IProject"/>.
        /// </returns>
        IProject LoadProject(string filePath);

        /// <summary>
        /// Saves a project.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        void SaveProject(IProject project);

        /// <summary>
        /// Saves a project to a temporary location.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <returns>
        /// The <see cref="FileInfo"/>.
        /// </returns>
        FileInfo SaveProjectTemporary(IProject project);

        /// <summary>
        /// Deletes a project.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        void DeleteProject(IProject project);

        /// <summary>
        /// Notify that a project is ready.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        void NotifyReady(IProject project);
    }
}
