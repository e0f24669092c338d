/*
 * A node in the workspace folder tree that holds its own list of subfolders and a link to its
 * parent. Its path is built from the chain of parent names. Assigning Parent moves the folder: it
 * is taken off the old parent's list and added to the new parent's list. ToContract writes out
 * names and nesting recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldatro.Workbench.Framework.Model.Contracts;
using Aldatro.Common.Model;

namespace Aldatro.Workbench.Framework.Model
{
    public class WorkspaceFolder : IWorkspaceFolder, IWorkspaceFolderInternalOperations, IRenamableModel
    {
        readonly List<IWorkspaceFolder> subFolders = new List<IWorkspaceFolder>();
        IWorkspaceFolder parent;

        public WorkspaceFolder(string name)
        {
            Name = name;
        }

        public string Id
        {
            get { return Path; }
        }

        public string Name { get; set; }

        public string Path
        {
            // The parentless root has an empty path. A folder "B" under "A", which sits under the
            // root, gets "/A/B". Id returns this path, so it changes when a folder on the chain is
            // renamed or moved.
            get { return Parent == null ? string.Empty : Parent.Path + "/" + Name; }
        }

        public virtual IWorkspaceFolder Parent
        {
            get { return parent; }
            set
            {
                // The folder leaves the old parent's list before the field changes, so it never
                // stays listed under two parents.
                parent.As<IWorkspaceFolderInternalOperations>(p => p.RemoveSubFolder(this));
                parent = value;
                parent.As<IWorkspaceFolderInternalOperations>(p => p.AddSubFolder(this));
            }
        }

        public IEnumerable<IWorkspaceFolder> SubFolders
        {
            // Returns a copy, so callers cannot change the internal list through it.
            get { return subFolders.ToArray(); }
        }

        public virtual IEnumerable<IWorkspaceNode> ChildNodes
        {
            get { return SubFolders; }
        }

        public void AddSubFolder(IWorkspaceFolder workspaceFolder)
        {
            subFolders.Add(workspaceFolder);
        }

        public void RemoveSubFolder(IWorkspaceFolder workspaceFolder)
        {
            subFolders.Remove(workspaceFolder);
        }

        public WorkspaceFolderContract ToContract()
        {
            // Only folder names and nesting are written. Projects are not part of this contract.
            return new WorkspaceFolderContract
            {
                Name = Name,
                WorkspaceFolderContracts = SubFolders.Cast<IWorkspaceFolderInternalOperations>().Select(f => f.ToContract()).ToArray()
            };
        }

        void IRenamableModel.SetName(string name)
        {
            Name = name;
        }
    }
}
