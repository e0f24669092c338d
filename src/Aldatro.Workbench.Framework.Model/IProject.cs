namespace Aldatro.Workbench.Framework.Model
{
    using System.IO;

    using Aldatro.Workbench.Framework.Model.Contracts;
    using Aldatro.Workbench.Framework.Model.Services;

    /// <summary>
    /// The project model.
    /// </summary>
    public interface IProject : IProjectNode
    {
        /// <summary>
        /// Gets the type identifier.
        /// </summary>
        string TypeId { get; }

        /// <summary>
        /// Gets a value indicating whether project only supports a single project of its <see cref="TypeId"/>.
        /// </summary>
        bool UniqueTypeId { get; }

        /// <summary>
        /// Gets the file info.
        /// </summary>
        FileInfo FileInfo { get; }

        /// <summary>
        /// Gets all project items.
        /// </summary>
        IProjectItem[] Items { get; }

        /// <summary>
        /// Gets the workspace.
        /// </summary>
        IWorkspace Workspace { get; }

        /// <summary>
        /// Gets the parent workspace folder.
        /// </summary>
        IWorkspaceFolder WorkspaceFolder { get; }

        /// <summary>
        /// Adds <paramref name="item"/> to the project.
        /// That is, it will be persisted in the project once saved.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        void AddItem(IProjectItem item);

        /// <summary>
        /// Removed <paramref name="item"/> from the project.
        /// That is, it will not be persisted in the project once saved.
        /// </summary>
        /// <param name="itemId">
        /// The item identifier.
        /// </param>
        void RemoveItem(string itemId);
    }

    /// <summary>
    /// Project internals exposed for <see cref="IProjectServices"/>.
    /// </summary>
    internal interface IProjectInternalOperations
    {
        /// <summary>
        /// These setters are used by the project services while creating or loading a project;
        /// IProject exposes the same values read-only.
        /// </summary>
        void SetTypeId(string typeId);

        void SetUniqueTypeId(bool uniqueTypeId);

        void SetId(string id);

        void SetVersion(string version);

        void SetName(string name);

        void SetFilePath(string filePath);

        void SetWorkspace(IWorkspace workspace);

        void SetWorkspaceFolder(IWorkspaceFolder workspaceFolder);
        
        /// <summary>
        /// The project and its per-user state are persisted as separate contracts, and the matching
        /// Initialize methods read each one back.
        /// </summary>
        ProjectContract ToContract();

        ProjectUserStateContract GetUserStateContract();

        void InitializeFromContract(ProjectContract contract);

        void InitializeUserStateFromContract(ProjectUserStateContract contract);

        /// <summary>
        /// Custom data is loaded and saved separately from the contracts.
        /// </summary>
        void LoadCustomData();

        void SaveCustomData();

        /// <summary>
        /// Lifecycle hooks called by the project services; NotifyReady pairs with
        /// IProjectServices.NotifyReady.
        /// </summary>
        void NotifyCreated();

        void NotifyReady();

        void NotifyLoaded();

        void NotifySaving();

        void NotifySaved();
    }
}
