namespace Aldatro.Workbench.Framework.Model.Services
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides services for <see cref="IWorkspace"/>.
    /// </summary>
    public interface IWorkspaceServices
    {
        /// <summary>
        /// Creates a new workspace.
        /// </summary>
        /// <param name="directoryPath">
        /// The directory path.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="shouldCreateFolder">
        /// True if a workspace folder shall be created, otherwise false.
        /// </param>
        /// <param name="shouldCreateGitIgnoreFile">
        /// True if .gitignore shall be created, otherwise false.
        /// </param>
        /// <returns>
        /// The new workspace.
        /// </returns>
        Task<IWorkspace> CreateWorkspace(
            string directoryPath,
            string name,
            bool shouldCreateFolder,
            bool shouldCreateGitIgnoreFile);

        /// <summary>
        /// Loads a workspace.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// The loaded workspace.
        /// </returns>
        Task<IWorkspace> LoadWorkspace(string filePath);

        /// <summary>
        /// Saves a workspace.
        /// </summary>
        /// <param name="workspace">
        /// The workspace.
        /// </param>
        void SaveWorkspace(IWorkspace workspace);

        /// <summary>
        /// Saves a workspace to temporary location.
        /// </summary>
        /// <param name="workspace">
        /// The workspace.
        /// </param>
        /// <returns>
        /// The temporary location.
        /// </returns>
        FileInfo SaveWorkspaceTemporary(IWorkspace workspace);

        /// <summary>
        /// Saves workspace layout.
        /// </summary>
        /// <param name="workspace">
        /// The workspace.
        /// </param>
        /// <param name="layoutStream">
        /// The layout stream.
        /// </param>
        void SaveWorkspaceLayout(IWorkspace workspace, Stream layoutStream);

        /// <summary>
        /// Loads workspace layout.
        /// </summary>
        /// <param name="workspace">
        /// The workspace.
        /// </param>
        /// <returns>
        /// The layout stream.
        /// </returns>
        Stream LoadWorkspaceLayout(IWorkspace workspace);

        /// <summary>
        /// Loads default workspace layout.
        /// </summary>
        /// <returns>
        /// The layout stream.
        /// </returns>
        Stream LoadDefaultWorkspaceLayout();

        /// <summary>
        /// Gets recent workspaces.
        /// </summary>
        /// <returns>
        /// List of workspace info.
        /// </returns>
        IEnumerable<RecentWorkspaceInfo> GetRecentWorkspaceInfos();

        /// <summary>
        /// Removes a workspace from recent workspaces.
        /// </summary>
        /// <param name="recentWorkspaceInfo">
        /// The recent workspace info.
        /// </param>
        void RemoveRecentWorkspace(RecentWorkspaceInfo recentWorkspaceInfo);
    }
}
