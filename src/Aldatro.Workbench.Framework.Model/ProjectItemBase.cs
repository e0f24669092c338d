/*
 * Base classes for project items that are composed by MEF, loaded from and saved to contracts, and
 * driven through their lifecycle by the project via IProjectItemInternalOperations. The project
 * side sets identity and placement through the explicit Set methods and feeds metadata and
 * user-state contracts in. It then calls the Notify, LoadCustomData, SaveCustomData and
 * RemoveContent operations, which forward to protected virtual hooks that subclasses override.
 * Contract content travels as JObject in the first class; the three-parameter subclass maps it to
 * typed content objects, and the four-parameter subclass adds a typed custom-data contract
 * serialized as JSON. Custom data is staged in a MemoryStream and, for the File stream type,
 * stored in a per-item file located from the project file's directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.IO.Json;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Framework.Model.Contracts;
using Aldatro.Workbench.Framework.Model.Services;
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class ProjectItemBase<TParentItem> 
        : ObservableBase, IProjectItem, IProjectItemInternalOperations, IPartImportsSatisfiedNotification
        where TParentItem : class, IProjectItem
    {
        /// <summary>
        /// Filled by MEF after construction, so these services and their protected accessors are
        /// null inside the constructor.
        /// </summary>
        [Import] private IProjectItemServices projectItemServices;

        [Import] private IWorkspaceSchedulingServices schedulingServices;

        [Import] private Notifications.INotificationServices notificationServices;

        public virtual bool IsPartOfContract { get; set; } = true;

        protected ProjectItemBase()
        {
            // Each new item gets a fresh id. Items loaded from a contract have it replaced in
            // InitializeFromMetadataContract or through SetId.
            this.Id = UniqueIdHelper.GenerateUniqueId();
        }

        public string TypeId { get; private set; }

        public string Version { get; private set; }

        public string UserVersion { get; private set; }

        public string Id { get; private set; }

        public string Name { get; protected set; }

        public IProject Project { get; private set; }

        public IProjectNode Parent { get; private set; }

        /// <summary>
        /// Null whenever the parent node is not a TParentItem, which also makes Path empty.
        /// </summary>
        public TParentItem ParentItem => this.Parent as TParentItem;

        IProjectItem IProjectItem.ParentItem => this.ParentItem;

        public virtual bool IsPrivate => false;

        public virtual bool CanBeRenamed => true;

        public virtual CustomDataStreamType CustomDataStreamType => CustomDataStreamType.None;
        
        /// <summary>
        /// Built recursively from parent items. For example, an item "C" under "B" under a
        /// top-level "A" gives "/B/C", because A's Path is empty.
        /// </summary>
        public string Path => this.ParentItem == null ? string.Empty : this.ParentItem.Path + '/' + this.Name;

        /// <summary>
        /// Scans all project items on every access and compares by reference, so Project must
        /// already be set.
        /// </summary>
        public IProjectItem[] Children => this.Project.Items.Where(i => i.ParentItem == this).ToArray();

        public virtual IEnumerable<IWorkspaceNode> ChildNodes => this.Children;
        
        protected IProjectItemServices ProjectItemServices => this.projectItemServices;

        protected IWorkspaceSchedulingServices SchedulingServices => this.schedulingServices;

        protected Notifications.INotificationServices NotificationServices => this.notificationServices;

        /// <summary>
        /// Set when unpacking reports failure; OnSaveCustomData then skips writing.
        /// </summary>
        protected bool FailedToLoadCustomData { get; set; }

        public event EventHandler Removing;

        public event EventHandler Removed;

        public event EventHandler Saving;

        public event EventHandler Saved;

        /// <summary>
        /// Requires Parent to be set, since ParentId is read from it.
        /// </summary>
        public ProjectItemMetadataContract GetMetadataContract()
        {
            return new ProjectItemMetadataContract
                   {
                       TypeId = this.TypeId,
                       Version = this.Version,
                       Id = this.Id,
                       ParentId = this.Parent.Id,
                       Name = this.Name,
                       Content = this.GetMetadataContractContent()
                   };
        }

        public ProjectItemUserStateContract GetUserStateContract()
        {
            return new ProjectItemUserStateContract
                   {
                       Id = this.Id,
                       Version = this.UserVersion,
                       Content = this.GetUserStateContractContent()
                   };
        }

        protected IProjectItem CreateProjectItem(string projectItemTypeId, string name)
        {
            return this.ProjectItemServices.CreateProjectItem(projectItemTypeId, name, this.Project, this);
        }

        /// <summary>
        /// Reached through IProjectItemInternalOperations on load. TypeId is not read from the
        /// contract; it is set separately through SetTypeId.
        /// </summary>
        protected virtual void InitializeFromMetadataContract(ProjectItemMetadataContract contract)
        {
            this.Version = contract.Version;
            this.Id = contract.Id;
            this.Name = contract.Name;
            this.InitializeFromMetadataContractContent(contract.Content);
        }

        protected virtual void InitializeUserStateFromContract(ProjectItemUserStateContract contract)
        {
            this.UserVersion = contract.Version;
            this.InitializeUserStateFromContractContent(contract.Content);
        }
    
        protected virtual void InitializeFromMetadataContractContent(JObject jContent)
        {
        }

        protected virtual void InitializeUserStateFromContractContent(JObject jContent)
        {
        }

        protected virtual JObject GetMetadataContractContent()
        {
            return null;
        }

        protected virtual JObject GetUserStateContractContent()
        {
            return null;
        }
        
        /// <summary>
        /// The default name is the item id plus the extension, so an id "abc" gives "abc.json".
        /// </summary>
        protected virtual string GetCustomDataFileName()
        {
            var extension = this.GetCustomDataFileExtension();
            return this.Id + '.' + extension;
        }

        protected virtual string GetCustomDataFileExtension()
        {
            return "json";
        }

        /// <summary>
        /// Copies the stored file into the staging stream for File-typed items. Other stream types
        /// read nothing here unless a subclass overrides this, and a missing file leaves the stream
        /// empty.
        /// </summary>
        protected virtual void ReadCustomData(Stream stream)
        {
            if (this.CustomDataStreamType != CustomDataStreamType.File)
                return;
            var fileInfo = this.GetCustomDataFileInfo();
            if (!fileInfo.Exists)
                return;
            using (var inputStream = fileInfo.OpenRead())
            {
                inputStream.CopyTo(stream);
            }
        }

        /// <summary>
        /// Creates the directory on first write and overwrites any existing file with the staged
        /// bytes.
        /// </summary>
        protected virtual void WriteCustomData(Stream stream)
        {
            if (this.CustomDataStreamType != CustomDataStreamType.File)
                return;
            var fileInfo = this.GetCustomDataFileInfo();
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();
            using (var outputStream = fileInfo.Create())
            {
                stream.CopyTo(outputStream);
            }
        }

        private FileInfo GetCustomDataFileInfo()
        {
            var fileName = this.GetCustomDataFileName();
            return this.Project.FileInfo.Directory.GetFile("Items", fileName);
        }

        /// <summary>
        /// Returns whether unpacking succeeded; this base version has nothing to unpack and reports
        /// failure.
        /// </summary>
        protected virtual bool UnpackCustomData(Stream stream)
        {
            return false;
        }

        protected virtual void PackCustomData(Stream stream)
        {
        }

        /// <summary>
        /// An empty staging stream means no data was stored and is not treated as a failure. A
        /// non-empty stream that cannot be unpacked sets FailedToLoadCustomData.
        /// </summary>
        protected virtual void OnLoadCustomData()
        {
            if (this.CustomDataStreamType == CustomDataStreamType.None)
                return;
            using (var stream = new MemoryStream())
            {
                this.ReadCustomData(stream);

                if (stream.Length == 0)
                    return;
                // Rewinds after ReadCustomData has written, otherwise unpacking would start
                // reading at the end of the stream.
                stream.Position = 0;
                if (!this.UnpackCustomData(stream))
                    this.FailedToLoadCustomData = true;
            }
        }

        protected virtual void OnSaveCustomData()
        {
            if (this.CustomDataStreamType == CustomDataStreamType.None)
                return;
            if (this.FailedToLoadCustomData)
                return; // to avoid overriding custom data that failed to load, refuse to save it
            using (var stream = new MemoryStream())
            {
                this.PackCustomData(stream);

                // Rewinds so WriteCustomData copies from the start of what PackCustomData wrote.
                // If nothing was packed, File items still get an empty file, which loads back as
                // "no data" rather than as a failure.
                stream.Position = 0;
                this.WriteCustomData(stream);
            }
        }

        protected virtual void OnCompositionCompleted()
        {
        }

        /// <summary>
        /// MEF calls this once all imports are set, the first point at which the injected services
        /// are available.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            this.OnCompositionCompleted();
        }

        protected virtual void OnCreated()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnSaving()
        {
            this.RaiseSaving();
        }

        protected virtual void OnSaved()
        {
            this.RaiseSaved();
        }

        protected virtual void OnReady()
        {
        }

        protected virtual void OnAddedToParent()
        {
        }

        /// <summary>
        /// Deletes the stored custom-data file if it exists; other stream types have no file to
        /// remove here.
        /// </summary>
        protected virtual void OnRemoveContent()
        {
            if (this.CustomDataStreamType == CustomDataStreamType.File)
            {
                var customDataFileInfo = this.GetCustomDataFileInfo();
                if (customDataFileInfo == null || !customDataFileInfo.Exists)
                    return;
                customDataFileInfo.Delete();
            }
        }

        protected virtual void OnRemoving()
        {
            this.RaiseRemoving();
        }

        protected virtual void OnRemoved()
        {
            this.RaiseRemoved();
        }
        
        protected virtual void OnItemAdded(IProjectItem projectItem)
        {
        }

        protected virtual void OnItemRemoved(IProjectItem projectItem)
        {
        }

        private void RaiseRemoving()
        {
            this.Removing.Raise(this);
        }

        private void RaiseRemoved()
        {
            this.Removed.Raise(this);
        }

        private void RaiseSaving()
        {
            this.Saving.Raise(this);
        }

        private void RaiseSaved()
        {
            this.Saved.Raise(this);
        }

        void IProjectItemInternalOperations.SetTypeId(string typeId)
        {
            this.TypeId = typeId;
        }

        void IProjectItemInternalOperations.SetId(string id)
        {
            this.Id = id;
        }

        void IProjectItemInternalOperations.SetName(string name)
        {
            this.Name = name;
        }

        void IProjectItemInternalOperations.SetVersion(string version)
        {
            this.Version = version;
        }

        void IProjectItemInternalOperations.SetProject(IProject project)
        {
            this.Project = project;
        }

        void IProjectItemInternalOperations.SetParent(IProjectNode parent)
        {
            this.Parent = parent;
        }

        void IProjectItemInternalOperations.InitializeFromMetadataContract(ProjectItemMetadataContract contract)
        {
            this.InitializeFromMetadataContract(contract);
        }

        void IProjectItemInternalOperations.InitializeUserStateFromContract(ProjectItemUserStateContract contract)
        {
            this.InitializeUserStateFromContract(contract);
        }

        /// <summary>
        /// New items get OnCreated and then OnReady, while loaded items get OnLoaded and then
        /// OnReady, so OnReady runs on both paths.
        /// </summary>
        void IProjectItemInternalOperations.NotifyCreated()
        {
            this.OnCreated();
            this.OnReady();
        }

        void IProjectItemInternalOperations.LoadCustomData()
        {
            this.OnLoadCustomData();
        }

        void IProjectItemInternalOperations.SaveCustomData()
        {
            this.OnSaveCustomData();
        }

        void IProjectItemInternalOperations.NotifyLoaded()
        {
            this.OnLoaded();
            this.OnReady();
        }

        void IProjectItemInternalOperations.NotifySaving()
        {
            OnSaving();
        }

        void IProjectItemInternalOperations.NotifySaved()
        {
            OnSaved();
        }

        void IProjectItemInternalOperations.RemoveContent()
        {
            this.OnRemoveContent();
        }

        void IProjectItemInternalOperations.NotifyRemoving()
        {
            OnRemoving();
        }

        void IProjectItemInternalOperations.NotifyRemoved()
        {
            OnRemoved();
        }

        void IProjectItemInternalOperations.NotifyAddedToParent()
        {
            OnAddedToParent();
        }

        void IProjectItemInternalOperations.NotifyItemAdded(IProjectItem projectItem)
        {
            this.OnItemAdded(projectItem);
        }

        void IProjectItemInternalOperations.NotifyItemRemoved(IProjectItem projectItem)
        {
            this.OnItemRemoved(projectItem);
        }
    }


    /// <summary>
    /// Maps JObject contract content to typed objects with Newtonsoft's ToObject and FromObject,
    /// skipping null content in both directions. The last deserialized content is kept in the
    /// Original properties.
    /// </summary>
    public class ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent> 
        : ProjectItemBase<TParent> where TParent : class, IProjectItem where TMetadataContractContent : class where TUserStateContractContent : class
    {
        protected TMetadataContractContent OriginalMetadataContractContent { get; private set; }

        protected TUserStateContractContent OriginalUserStateContractContent { get; private set; }

        protected override void InitializeFromMetadataContractContent(JObject jContent)
        {
            if (jContent == null)
                return;
            // Stored so subclasses can read the content exactly as it was loaded.
            this.OriginalMetadataContractContent = jContent.ToObject<TMetadataContractContent>();
            this.InitializeFromTypedContractContent(this.OriginalMetadataContractContent);
        }

        protected virtual void InitializeFromTypedContractContent(TMetadataContractContent content)
        {
        }

        protected override void InitializeUserStateFromContractContent(JObject jContent)
        {
            if (jContent == null)
                return;
            this.OriginalUserStateContractContent = jContent.ToObject<TUserStateContractContent>();
            this.InitializeFromTypedUserStateContractContent(this.OriginalUserStateContractContent);
        }

        protected virtual void InitializeFromTypedUserStateContractContent(TUserStateContractContent contract)
        {
        }
        
        /// <summary>
        /// A null typed content yields null, so the contract then carries no Content.
        /// </summary>
        protected override JObject GetMetadataContractContent()
        {
            var content = this.GetTypedMetadataContractContent();
            if (content == null)
                return null;
            return JObject.FromObject(content);
        }

        protected virtual TMetadataContractContent GetTypedMetadataContractContent()
        {
            return null;
        }

        protected override JObject GetUserStateContractContent()
        {
            var content = this.GetTypedUserStateContractContent();
            if (content == null)
                return null;
            return JObject.FromObject(content);
        }

        protected virtual TUserStateContractContent GetTypedUserStateContractContent()
        {
            return null;
        }
    }

    /// <summary>
    /// Adds a typed custom-data contract serialized as JSON through JsonHelper, plugged into the
    /// staged-stream pack and unpack flow of the base class.
    /// </summary>
    public class ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent, TCustomDataContract> 
        : ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent> 
        where TParent : class, IProjectItem
        where TMetadataContractContent : class
        where TUserStateContractContent : class
        where TCustomDataContract : class
    {
        protected virtual void InitializeFromCustomDataContract(TCustomDataContract contract)
        {            
        }

        protected virtual TCustomDataContract GetCustomDataContract()
        {
            return null;
        }

        protected virtual TCustomDataContract DeserializeCustomDataContract(Stream stream)
        {
            return JsonHelper.Deserialize<TCustomDataContract>(stream);
        }

        private void SerializeCustomDataContract(Stream stream, TCustomDataContract contract)
        {
            JsonHelper.Serialize(contract, stream);
        }

        /// <summary>
        /// Any exception or a null result counts as failure, which makes OnLoadCustomData mark the
        /// item and block later saves.
        /// </summary>
        protected override bool UnpackCustomData(Stream stream)
        {
            try
            {
                var customDataContract = this.DeserializeCustomDataContract(stream);
                if (customDataContract == null)
                    return false;
                this.InitializeFromCustomDataContract(customDataContract);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void PackCustomData(Stream stream)
        {
            // With no contract nothing is written to the stream, which for File items still
            // produces an empty file.
            var contract = this.GetCustomDataContract();
            if (contract == null)
                return;
            this.SerializeCustomDataContract(stream, contract);
        }
    }
}
