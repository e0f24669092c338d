namespace Aldatro.Workbench.Framework.Model
{
    using System.Collections.Generic;

    using Aldatro.Workbench.Framework.Model.Services;

    /// <summary>
    /// The workspace folder model.
    /// </summary>
    public interface IWorkspaceFolder : IWorkspaceNode
    {
        /// <summary>
        /// Gets the path relative to parent folder.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets or sets the parent workspace folder.
        /// </summary>
        IWorkspaceFolder Parent { get; set; }

        /// <summary>
        /// Gets a collection of direct sub workspace folders.
        /// </summary>
        IEnumerable<IWorkspaceFolder> SubFolders { get; }
    }

    /// <summary>
    /// Workspace folder internals exposed for <see cref="IWorkspaceServices"/>.
    /// </summary>
    internal interface IWorkspaceFolderInternalOperations
    {
        /// <summary>
        /// The public IWorkspaceFolder exposes SubFolders read-only, so sub-folder changes go
        /// through these operations.
        /// </summary>
        void AddSubFolder(IWorkspaceFolder workspaceFolder);

        void RemoveSubFolder(IWorkspaceFolder workspaceFolder);

        /// <summary>
        /// The Contracts type is qualified here because this file does not import that namespace.
        /// </summary>
        Contracts.WorkspaceFolderContract ToContract();
    }
}
