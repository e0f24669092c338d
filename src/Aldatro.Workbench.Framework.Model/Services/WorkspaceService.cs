/*
 * Creates, loads and saves workspaces, their window layout files and the list of recently opened
 * workspaces. Creation and loading run as jobs on the workspace scheduler. Loading rebuilds the
 * folder tree from the contract, loads each referenced project through the project services,
 * places it in its folder and marks it ready. A workspace is a JSON file ending in ".nww", with a
 * ".userlayout" file beside it and an optional .gitignore that excludes the per-user files. The
 * recent list lives in the application store under "recent-workspaces" and is refreshed on every
 * create and load.
 */
namespace Aldatro.Workbench.Framework.Model.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Aldatro.Common;
    using Aldatro.Common.IO.Json;
    using Aldatro.Common.Logging;
    using Aldatro.Common.Storage;
    using Aldatro.Workbench.Framework.Model.Contracts;
    using Aldatro.Workbench.Framework.Model.Notifications;

    [Export(typeof(IWorkspaceServices))]
    public class WorkspaceServices : DisposableBase, IWorkspaceServices, ILoggable
    {
        [Import]
        private IApplicationStoreServices applicationStoreServices;
        [Import]
        private IProjectServices projectServices;
        [Import]
        private IWorkspaceSchedulingServices schedulingServices;
        [Import]
        private INotificationServices notificationServices;

        public Task<IWorkspace> CreateWorkspace(string directoryPath, string name, bool shouldCreateFolder, bool shouldCreateGitIgnoreFile)
        {
            // Order matters: the file is saved first, which also publishes a saved notification,
            // then the .gitignore is written and the recent list is updated.
            return this.schedulingServices.RunJob<IWorkspace>(async () =>
            {
                string workspacePath = MakeWorkspaceFilePath(directoryPath, name, shouldCreateFolder);

                var workspace = new Workspace(name, workspacePath);

                this.SaveWorkspace(workspace);

                if (shouldCreateGitIgnoreFile)
                {
                    this.CreateGitIgnoreFile(workspace);
                }

                this.SaveRecentWorkspaceInfoForWorkspace(workspace);

                return workspace;
            });
        }

        public Task<IWorkspace> LoadWorkspace(string filePath)
        {
            return this.schedulingServices.RunJob<IWorkspace>(async () =>
            {
                try
                { 
                    // The contract supplies the workspace state, and filePath becomes its
                    // location, against which project paths are resolved.
                    var workspaceContract = JsonHelper.Load<WorkspaceContract>(filePath);
                    var workspace = new Workspace(workspaceContract, filePath);

                    // Declared as null first so the lambda can call itself for nested folders.
                    Action<IWorkspaceFolder, WorkspaceFolderContract> addWorkspaceFolder = null;

                    addWorkspaceFolder = (currentWorkspaceFolder, workspaceFolderContract) =>
                    {
                        // The new folder is not stored anywhere else here, so assigning Parent is
                        // its only link into the tree.
                        var workspaceFolder = new WorkspaceFolder(workspaceFolderContract.Name)
                        {
                            Parent = currentWorkspaceFolder
                        };

                        if (workspaceFolderContract.WorkspaceFolderContracts != null)
                        {
                            foreach (var childWorkspaceFolderContract in workspaceFolderContract.WorkspaceFolderContracts)
                            {
                                addWorkspaceFolder(workspaceFolder, childWorkspaceFolderContract);
                            }
                        }
                    };

                    if (workspaceContract.WorkspaceFolderContracts != null)
                    {
                        foreach (var workspaceFolderContract in workspaceContract.WorkspaceFolderContracts)
                        {
                            addWorkspaceFolder(workspace, workspaceFolderContract);
                        }
                    }

                    // A project that fails to load, duplicates a unique type already in the
                    // workspace, or lacks the internal interface is skipped with a log entry; the
                    // rest of the workspace still loads.
                    foreach (var projectReferenceContract in workspaceContract.ProjectReferences)
                    {
                        // Reference paths are relative to the workspace file's directory, e.g.
                        // "App\App.nwp" beside "C:\Work\Demo.nww" gives "C:\Work\App\App.nwp".
                        var projectFilePath = Path.Combine(workspace.FileInfo.Directory.FullName, projectReferenceContract.RelativeFilePath);

                        var project = this.projectServices.LoadProject(projectFilePath);

                        if (project == null)
                        {
                            this.LogWarning("Unable to load project for path: {0}", projectFilePath);
                            continue;
                        }

                        // For unique types, the first reference in file order wins and later ones
                        // are dropped.
                        if (project.UniqueTypeId && workspace.HasProjectWithTypeId(project.TypeId))
                        {
                            this.LogWarning("Not loading project for path: {0} since it is unique and already exists.", projectFilePath);
                            continue;
                        }

                        var projectImpl = project as IProjectInternalOperations;

                        if (projectImpl == null)
                        {
                            this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                            continue;
                        }

                        // The project is placed in the folder looked up by its stored folder path.
                        var workspaceFolder = workspace.FindFolder(projectReferenceContract.WorkspaceFolderPath);

                        // The project is marked ready before it is added to the workspace.
                        projectImpl.NotifyReady();

                        workspace.AddProject(project, workspaceFolder);
                    }

                    this.SaveRecentWorkspaceInfoForWorkspace(workspace);

                    return workspace;
                }
                catch (Exception e)
                {
                    // Any exception aborts the whole load and completes the job with null.
                    this.LogError(e, "Failed to load project from file: \"{0}\"", filePath);
                    return null;
                }
            });
        }

        public FileInfo SaveWorkspaceTemporary(IWorkspace workspace)
        {
            var tempFilePath = Path.GetTempFileName();
            // Passes notify as false, so a temporary save publishes no notification.
            this.SaveWorkspace(workspace, tempFilePath, false);

            return new FileInfo(tempFilePath);
        }

        public void SaveWorkspace(IWorkspace workspace)
        {
            // Saves to the workspace's own file and publishes the saved notification.
            this.SaveWorkspace(workspace, workspace.FileInfo.FullName);
        }

        public void SaveWorkspaceLayout(IWorkspace workspace, Stream layoutStream)
        {
            try
            {
                // Create overwrites any existing layout file; copying starts at the stream's
                // current position.
                using (var writeStream = GetWorkspaceLayoutFileInfo(workspace).Create())
                {
                    layoutStream.CopyTo(writeStream);
                }
            }
            catch (Exception e)
            {
                this.LogError(e);
            }
        }

        public Stream LoadWorkspaceLayout(IWorkspace workspace)
        {
            try
            {
                var fileInfo = GetWorkspaceLayoutFileInfo(workspace);

                if (!fileInfo.Exists)
                {
                    // Thrown to reach the shared catch, so a missing layout logs an error and
                    // returns null.
                    throw new FileNotFoundException("Could not find workspace file");
                }

                // The file is copied into memory so its handle is closed before returning, and
                // resetting the position lets callers read from the start.
                var layoutMemoryStream = new MemoryStream();

                using (var readStream = fileInfo.OpenRead())
                {
                    readStream.CopyTo(layoutMemoryStream);
                }

                layoutMemoryStream.Position = 0;

                return layoutMemoryStream;
            }
            catch (Exception e)
            {
                this.LogError(e);
                return null;
            }
        }

        public Stream LoadDefaultWorkspaceLayout()
        {
            try
            {
                // An embedded resource of this assembly; a null stream means it is not embedded.
                var layoutResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Aldatro.Workbench.Framework.Model.Assets.Layouts.defaultLayout.xml");

                if (layoutResourceStream == null)
                {
                    throw new FileNotFoundException("Could not find workspace file");
                }

                var layoutMemoryStream = new MemoryStream();

                using (layoutResourceStream)
                {
                    layoutResourceStream.CopyTo(layoutMemoryStream);
                }

                layoutMemoryStream.Position = 0;

                return layoutMemoryStream;
            }
            catch (Exception e)
            {
                this.LogError(e);
                return null;
            }
        }

        public IEnumerable<RecentWorkspaceInfo> GetRecentWorkspaceInfos()
        {
            try
            {
                if (!this.applicationStoreServices.TryGetValue(out RecentWorkspaceInfo[] recentWorkspaceInfos, "recent-workspaces"))
                {
                    return Enumerable.Empty<RecentWorkspaceInfo>();
                }

                // Sorted newest first and materialized; a missing key or a store error yields an
                // empty sequence.
                return recentWorkspaceInfos.OrderByDescending(r => r.Timestamp).ToArray();
            }
            catch (Exception e)
            {
                this.LogError(e);
            }

            return Enumerable.Empty<RecentWorkspaceInfo>();
        }

        /// <summary>
        /// Removes a workspace from the list of recent workspaces.
        /// Note: This does NOT physically delete the workspace from anywhere.
        /// </summary>
        public void RemoveRecentWorkspace(RecentWorkspaceInfo recentWorkspaceInfo)
        {
            var recentWorkspaceInfos = this.GetRecentWorkspaceInfos();

            // Matches by exact path string, so every entry with that path is removed and the other
            // fields are ignored.
            recentWorkspaceInfos = recentWorkspaceInfos.Where(w => w.Path != recentWorkspaceInfo.Path).ToArray(); // remove from array

            // Writes the filtered list back, replacing the stored array.
            this.applicationStoreServices.SetValue("recent-workspaces", recentWorkspaceInfos);
        }

        private void SaveWorkspace(IWorkspace workspace, string fullFileName, bool notify = true)
        {
            if (!(workspace is IWorkspaceInternalOperations workspaceImpl))
            {
                this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", workspace.GetType(), typeof(IProjectInternalOperations));
                return;
            }

            var workspaceContract = workspaceImpl.ToContract();
            var workspacePath = fullFileName;

            JsonHelper.Save(workspaceContract, workspacePath, true);

            if (!notify)
            {
                return;
            }

            var notification = this.notificationServices.CreateBasicNotification(NotificationCategory.Info, "Workspace Saved", "The workspace was successfully saved.");
            notification.Duration = TimeSpan.FromSeconds(3);

            this.notificationServices.PublishNotification(notification);
        }

        private void SaveRecentWorkspaceInfoForWorkspace(IWorkspace workspace)
        {
            try
            { 
                // The UTC timestamp is what orders the list when it is read back.
                var newRecentWorkspaceInfo = new RecentWorkspaceInfo
                {
                    Id = workspace.Id,
                    Name = workspace.Name,
                    Path = workspace.FileInfo.FullName,
                    Timestamp = DateTime.UtcNow
                };

                // The existing list comes newest first. Dropping this path and keeping nine leaves
                // at most ten entries after the add; e.g. ten stored entries for other paths lose
                // their oldest one.
                var recentWorkspaceInfos = this.GetRecentWorkspaceInfos()
                    .Where(r => r.Path != newRecentWorkspaceInfo.Path) // Remove workspaces with same path (as this workspace) if already exists
                    .Take(9) // Only take a maximum of 10 (with this one)
                    .ToList();

                // Appended at the end, but readers re-sort by Timestamp, so it still comes first.
                recentWorkspaceInfos.Add(newRecentWorkspaceInfo);

                this.applicationStoreServices.SetValue("recent-workspaces", recentWorkspaceInfos.ToArray());
            }
            catch (Exception e)
            {
                this.LogError(e);
            }
        }

        private static FileInfo GetWorkspaceLayoutFileInfo(IWorkspace workspace)
        {
            // E.g. "C:\Work\Demo.nww" gives "C:\Work\Demo.userlayout".
            var workspaceLayoutFilePath = Path.GetFileNameWithoutExtension(workspace.FileInfo.Name) + ".userlayout";
            var workspaceLayoutFileInfo = new FileInfo(Path.Combine(workspace.FileInfo.Directory.FullName, workspaceLayoutFilePath));

            return workspaceLayoutFileInfo;
        }

        private void CreateGitIgnoreFile(Workspace workspace)
        {
            try
            {
                // Overwrites any existing .gitignore; the patterns match the per-user ".userstate"
                // and ".userlayout" files written by the project and layout saves. A failure is
                // only logged and creation continues.
                File.WriteAllLines(Path.Combine(workspace.FileInfo.Directory.FullName, ".gitignore"), new[] { "*.userstate", "*.userlayout", "temp", "user" });
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to create .gitignore file for workspace {0}.", workspace.Name);
            }
        }

        private static string MakeWorkspaceFilePath(string location, string name, bool shouldCreateFolder)
        {
            var workspacePath = location;

            // E.g. location "C:\Work" and name "Demo" give "C:\Work\Demo\Demo.nww" with a folder
            // and "C:\Work\Demo.nww" without one.
            if (shouldCreateFolder)
            {
                workspacePath = Path.Combine(workspacePath, name);
            }

            workspacePath = Path.Combine(workspacePath, name + ".nww");

            return workspacePath;
        }
    }
}
