namespace Aldatro.Workbench.Framework.Model
{
    using System;

    using Aldatro.Workbench.Framework.Model.Services;
    using Aldatro.Workbench.Framework.Model.Contracts;

    /// <summary>
    /// The project item model.
    /// </summary>
    public interface IProjectItem : IProjectNode, IDisposable
    {
        /// <summary>
        /// Gets the type identifier.
        /// </summary>
        string TypeId { get; }

        /// <summary>
        /// Gets the path relative to the project.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the parent item.
        /// </summary>
        IProjectItem ParentItem { get; }

        /// <summary>
        /// Gets a value indicating whether item is private (hidden but only partly enforced).
        /// </summary>
        bool IsPrivate { get; }

        /// <summary>
        /// Gets a value indicating whether item may be renamed.
        /// </summary>
        bool CanBeRenamed { get; }

        /// <summary>
        /// Gets a value indicating whether item is part of the contract,
        /// or just volatile data.
        /// </summary>
        bool IsPartOfContract { get; }

        /// <summary>
        /// Occurs before item is removed.
        /// </summary>
        event EventHandler Removing;

        /// <summary>
        /// Occurs after item has been removed.
        /// </summary>
        event EventHandler Removed;
    }

    /// <summary>
    /// Project item internals exposed for the <see cref="IProjectItemServices"/>.
    /// </summary>
    internal interface IProjectItemInternalOperations
    {
        /// <summary>
        /// These setters are used by IProjectItemServices when creating or loading an item;
        /// IProjectItem exposes the same values read-only.
        /// </summary>
        void SetTypeId(string typeId);

        void SetId(string id);

        void SetVersion(string version);

        void SetName(string name);

        /// <summary>
        /// Project and parent are set separately, because the parent may be the project itself or
        /// another item, since both are IProjectNode.
        /// </summary>
        void SetProject(IProject project);

        void SetParent(IProjectNode parent);

        /// <summary>
        /// Metadata and per-user state are separate contracts, each read back by its matching
        /// Initialize method.
        /// </summary>
        ProjectItemMetadataContract GetMetadataContract();

        ProjectItemUserStateContract GetUserStateContract();

        void InitializeFromMetadataContract(ProjectItemMetadataContract contract);

        void InitializeUserStateFromContract(ProjectItemUserStateContract contract);

        void LoadCustomData();

        void SaveCustomData();

        void NotifyCreated();

        void NotifyLoaded();

        void NotifySaving();

        void NotifySaved();

        void NotifyAddedToParent();

        /// <summary>
        /// RemoveContent, NotifyRemoving and NotifyRemoved handle removal; IProjectItem raises
        /// Removing before an item is removed and Removed after it.
        /// </summary>
        void RemoveContent();

        void NotifyRemoving();

        void NotifyRemoved();

        /// <summary>
        /// Notifies the parent that an item has been added somewhere in the tree.
        /// </summary>
        /// <param name="projectItem">
        /// The added item.
        /// </param>
        void NotifyItemAdded(IProjectItem projectItem);

        /// <summary>
        /// Notifies the parent that an item has been removed in the tree,
        /// irregardless if it still may be in the tree via a detour.
        /// </summary>
        /// <param name="projectItem">
        /// The removed item.
        /// </param>
        void NotifyItemRemoved(IProjectItem projectItem);
    }
}
