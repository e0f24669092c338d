namespace Aldatro.Workbench.Framework.Model
{
    using System.Collections.Generic;
    using System.IO;

    using Aldatro.Workbench.Framework.Model.Services;
    using Aldatro.Workbench.Framework.Model.Contracts;

    /// <summary>
    /// The workspace model.
    /// </summary>
    /// <remarks>
    /// The workspace has its own identity and is more or less a root folder.
    /// As such, it inherits <see cref="IWorkspaceFolder"/>.
    /// The only thing a workspace folder would not have, is a version.
    /// </remarks>
    public interface IWorkspace : IWorkspaceFolder
    {
        /// <summary>
        /// Gets version of workspace.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the file info.
        /// </summary>
        FileInfo FileInfo { get; }

        /// <summary>
        /// Gets collection of projects in the workspace.
        /// </summary>
        IEnumerable<IProject> Projects { get; }

        /// <summary>
        /// Adds <paramref name="project">project</paramref> to <paramref name="workspaceFolder"/>.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="workspaceFolder">
        /// The workspace folder.
        /// </param>
        void AddProject(IProject project, IWorkspaceFolder workspaceFolder);

        /// <summary>
        /// Removes a project based on project identifier.
        /// </summary>
        /// <param name="projectId">
        /// The project identifier.
        /// </param>
        /// <returns>
        /// True if removed, otherwise false.
        /// </returns>
        bool RemoveProject(string projectId);
    }

    /// <summary>
    /// Workspace internals exposed for <see cref="IWorkspaceServices"/>.
    /// </summary>
    internal interface IWorkspaceInternalOperations
    {
        /// <summary>
        /// Produces the contract form of the workspace for IWorkspaceServices; project membership
        /// changes go through the public AddProject and RemoveProject instead.
        /// </summary>
        WorkspaceContract ToContract();
    }
}
