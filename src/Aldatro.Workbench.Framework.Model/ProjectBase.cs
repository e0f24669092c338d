/*
 * Base of a workspace project: it keeps a flat, lock-guarded list of all its items and implements
 * the internal operations that set its identity, load it from contracts and turn it back into
 * contracts. InitializeFromContract reads the project's own content through a virtual hook and
 * asks the imported item services to load each listed item under its parent. ToContract and
 * GetUserStateContract write only items marked as part of the contract. The lifecycle
 * notifications call the protected hooks and pass the same notification on to every item that
 * implements the internal item operations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.Logging;
using Aldatro.Workbench.Framework.Model.Contracts;
using Aldatro.Workbench.Framework.Model.Services;
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class ProjectBase : ObservableBase, IProject, IProjectInternalOperations, ILoggable
    {
        /// <summary>
        /// Holds items at every depth, including items whose parent is another item, not just
        /// direct children. Every access locks on the list itself.
        /// </summary>
        readonly List<IProjectItem> items = new List<IProjectItem>();

        /// <summary>
        /// Filled in by MEF composition. InitializeFromContract needs it to load the items.
        /// </summary>
        [Import]
        IProjectItemServices projectItemServices;

        public string TypeId { get; private set; }

        public bool UniqueTypeId { get; private set; }

        public string Id { get; private set; }

        public string Version { get; private set; }

        public string Name { get; private set; }

        public FileInfo FileInfo { get; private set; }

        public IWorkspace Workspace { get; private set; }

        public IWorkspaceFolder WorkspaceFolder { get; private set; }

        public IProject Project
        {
            get { return this; }
        }

        public IProjectNode Parent
        {
            get { return null; }
        }

        public IProjectItem[] Items
        {
            get
            {
                lock (items)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while other
                    // threads add or remove items.
                    return items.ToArray();
                }
            }
        }

        public IProjectItem[] Children
        {
            // Keeps only the items whose parent is the project itself. Deeper items are reached
            // through their own parent item.
            get { return Items.Where(i => i.Parent == this).ToArray(); }
        }

        public virtual IEnumerable<IWorkspaceNode> ChildNodes
        {
            get { return Children; }
        }

        public void AddItem(IProjectItem item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// An unknown id is ignored. The item is looked up under the lock but notified outside it,
        /// so item code never runs while the lock is held.
        /// </summary>
        public void RemoveItem(string itemId)
        {
            IProjectItem item;
            lock (items)
            {
                item = items.FirstOrDefault(i => i.Id == itemId);
            }
            if (item == null)
                return;

            var itemImpl = item as IProjectItemInternalOperations;
            // The item is told it is being removed and drops its content while it is still in the
            // list. It is told it was removed only after it has left the list.
            itemImpl?.NotifyRemoving();
            itemImpl?.RemoveContent();
            lock (items)
            {
                items.Remove(item);
            }
            itemImpl?.NotifyRemoved();
            (item.Parent as IProjectItemInternalOperations)?.NotifyItemRemoved(item);
        }

        protected virtual void InitializeFromContractContent(JObject jContent)
        {
        }

        protected virtual void InitializeUserStateFromContractContent(JObject jContent)
        {
        }

        /// <summary>
        /// The default null means the project writes no content of its own into the contract.
        /// </summary>
        protected virtual JObject GetContractContent()
        {
            return null;
        }

        protected virtual JObject GetUserStateContractContent()
        {
            return null;
        }

        protected virtual void OnCreated()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnReady()
        {
        }

        protected virtual void OnSaving()
        {
        }

        protected virtual void OnSaved()
        {
        }

        protected override void DisposeManaged()
        {
            // Items are disposed from a snapshot, before the base disposal runs.
            foreach (var item in Items)
                item.SafeDispose();
            base.DisposeManaged();
        }

        IEnumerable<IProjectItemInternalOperations> ItemImpls
        {
            // Items that don't implement the internal operations are skipped by every custom-data
            // and lifecycle pass below.
            get { return Items.OfType<IProjectItemInternalOperations>(); }
        }

        void IProjectInternalOperations.SetTypeId(string typeId)
        {
            TypeId = typeId;
        }

        void IProjectInternalOperations.SetUniqueTypeId(bool uniqueTypeId)
        {
            UniqueTypeId = uniqueTypeId;
        }

        void IProjectInternalOperations.SetId(string id)
        {
            Id = id;
        }

        void IProjectInternalOperations.SetVersion(string version)
        {
            Version = version;
        }

        void IProjectInternalOperations.SetName(string name)
        {
            Name = name;
        }

        void IProjectInternalOperations.SetFilePath(string filePath)
        {
            // The FileInfo constructor throws on a null or empty path.
            FileInfo = new FileInfo(filePath);
        }

        void IProjectInternalOperations.SetWorkspace(IWorkspace workspace)
        {
            Workspace = workspace;
        }

        void IProjectInternalOperations.SetWorkspaceFolder(IWorkspaceFolder workspaceFolder)
        {
            WorkspaceFolder = workspaceFolder;
        }

        ProjectContract IProjectInternalOperations.ToContract()
        {
            return new ProjectContract
            {
                TypeId = TypeId,
                Version = Version,
                Id = Id,
                Name = Name,
                Items = Items.Where(i => i.IsPartOfContract).OfType<IProjectItemInternalOperations>().Select(i => i.GetMetadataContract()).ToArray(),
                Content = GetContractContent()
            };
        }

        ProjectUserStateContract IProjectInternalOperations.GetUserStateContract()
        {
            return new ProjectUserStateContract
            {
                Items = Items.Where(i => i.IsPartOfContract).OfType<IProjectItemInternalOperations>().Select(i => i.GetUserStateContract()).ToArray(),
                Content = GetUserStateContractContent()
            };
        }

        void IProjectInternalOperations.InitializeFromContract(ProjectContract contract)
        {
            // Id and Name are overwritten even when the contract holds null.
            Id = contract.Id;
            Name = contract.Name;
            // A contract without a version keeps the version already set, for example through
            // SetVersion.
            Version = contract.Version ?? Version;
            InitializeFromContractContent(contract.Content);

            // A missing item list counts as empty.
            foreach (var itemContract in contract.Items ?? new ProjectItemMetadataContract[0])
            {
                // Items are loaded in a single pass, in contract order. An item whose parent can't
                // be found is logged and skipped, and it is not retried after later items load.
                var parent = this.GetNodeById(itemContract.ParentId);
                if (parent == null)
                {
                    this.LogWarning("Not loading project item {0}: its parent {1} is missing", itemContract.Id, itemContract.ParentId);
                    continue;
                }
                projectItemServices.LoadProjectItem(itemContract, this, parent);
            }
        }

        void IProjectInternalOperations.InitializeUserStateFromContract(ProjectUserStateContract contract)
        {
            // The project's own user state is applied before the user state of its items.
            InitializeUserStateFromContractContent(contract.Content);

            foreach (var itemContract in contract.Items ?? new ProjectItemUserStateContract[0])
            {
                this.GetNodeById(itemContract.Id).As<IProjectItemInternalOperations>(i => i.InitializeUserStateFromContract(itemContract));
            }
        }

        void IProjectInternalOperations.LoadCustomData()
        {
            foreach (var item in ItemImpls)
                item.LoadCustomData();
        }

        void IProjectInternalOperations.SaveCustomData()
        {
            foreach (var item in ItemImpls)
                item.SaveCustomData();
        }

        void IProjectInternalOperations.NotifyCreated()
        {
            OnCreated();
        }

        void IProjectInternalOperations.NotifyReady()
        {
            OnReady();
        }

        void IProjectInternalOperations.NotifyLoaded()
        {
            // The project's hook runs before its items are told.
            OnLoaded();
            foreach (var item in ItemImpls)
                item.NotifyLoaded();
        }

        void IProjectInternalOperations.NotifySaving()
        {
            // The project prepares before its items do.
            OnSaving();
            foreach (var item in ItemImpls)
                item.NotifySaving();
        }

        void IProjectInternalOperations.NotifySaved()
        {
            // Items are told first and the project's hook runs last, the reverse of NotifySaving,
            // so OnSaved runs after every item has finished.
            foreach (var item in ItemImpls)
                item.NotifySaved();
            OnSaved();
        }
    }
}
