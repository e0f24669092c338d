/*
 * Root of the workspace tree: a folder that has no parent and also keeps projects keyed by id.
 * AddProject points a project at this workspace and a folder, then registers it. RemoveProject
 * unregisters a project and clears its workspace link. ChildNodes combines subfolders with the
 * projects placed directly in this root. ToContract turns the tree into a contract and stores each
 * project's file path relative to the workspace file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aldatro.Common.IO;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Framework.Model.Contracts;

namespace Aldatro.Workbench.Framework.Model
{
    class Workspace : WorkspaceFolder, IWorkspace, IWorkspaceInternalOperations
    {
        /// <summary>
        /// Accessed under a lock on this dictionary in Projects, AddProject and RemoveProject.
        /// </summary>
        readonly Dictionary<string, IProject> projects = new Dictionary<string, IProject>();

        Workspace(string name, string filePath, string version) : base(name)
        {
            Version = version;
            FileInfo = new FileInfo(filePath);
        }

        public const string CurrentVersion = "1.0";

        internal Workspace(string name, string filePath) : this(name, filePath, CurrentVersion)
        {
        }

        /// <summary>
        /// A workspace loaded from a contract keeps the contract's version rather than
        /// CurrentVersion.
        /// </summary>
        internal Workspace(WorkspaceContract contract, string filePath) : this(contract.Name, filePath, contract.Version)
        {
        }

        public string Version { get; private set; }

        public FileInfo FileInfo { get; private set; }

        public override IWorkspaceFolder Parent
        {
            get { return null; }
            set { throw new InvalidOperationException("The parent of the workspace cannot be set"); }
        }

        public IEnumerable<IProject> Projects
        {
            get
            {
                lock (projects)
                {
                    // The values are copied to an array under the lock, so callers enumerate a
                    // snapshot that later adds or removals do not change.
                    return projects.Values.ToArray();
                }
            }
        }

        public override IEnumerable<IWorkspaceNode> ChildNodes
        {
            // Only projects whose folder is this workspace itself are added here. Union also drops
            // any entry that is already among the subfolders.
            get { return base.ChildNodes.Union(Projects.Where(p => p.WorkspaceFolder == this)).ToArray(); }
        }

        public void AddProject(IProject project, IWorkspaceFolder workspaceFolder)
        {
            project.As<IProjectInternalOperations>(p =>
            {
                p.SetWorkspace(this);
                p.SetWorkspaceFolder(workspaceFolder);
            });

            lock (projects)
            {
                // Dictionary.Add throws ArgumentException when the id is already present. By that
                // point the project's workspace and folder have already been set.
                projects.Add(project.Id, project);
            }
        }

        public bool RemoveProject(string projectId)
        {
            lock (projects)
            {
                IProject project;
                if (!projects.TryGetValue(projectId, out project))
                    return false;
                projects.Remove(projectId);
                // The workspace link is cleared only for a project that was found. An unknown id
                // returns false without any change.
                project.As<IProjectInternalOperations>(p => p.SetWorkspace(null));
            }
            return true;
        }

        public WorkspaceContract ToContract()
        {
            return new WorkspaceContract
            {
                Version = Version,
                Name = Name,
                ProjectReferences = projects.Values.Select(p => new ProjectReferenceContract
                {
                    ProjectId = p.Id,
                    RelativeFilePath = PathHelper.GetPathRelativeTo(FileInfo.FullName, p.FileInfo.FullName),
                    WorkspaceFolderPath = p.WorkspaceFolder.Path,
                }).ToArray(),
                WorkspaceFolderContracts = SubFolders.Cast<IWorkspaceFolderInternalOperations>().Select(f => f.ToContract()).ToArray()
            };
        }
    }
}
