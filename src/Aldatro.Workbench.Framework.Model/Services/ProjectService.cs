/*
 * Creates, loads, saves and deletes workbench projects as JSON files on disk, choosing a project
 * implementation through factories imported by MEF and matched by type id. Create and load both
 * find a factory, require the project it produces to implement IProjectInternalOperations, then
 * drive it through setters and lifecycle notifications. Create ends with a save, so a new project
 * exists on disk before it is returned. Each save writes a main file, a sibling file with the
 * ".userstate" suffix, and whatever custom data the project writes itself. Failures are logged and
 * returned as null or false rather than thrown.
 */
namespace Aldatro.Workbench.Framework.Model.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using Aldatro.Common.IO.Json;
    using Aldatro.Common.Logging;
    using Aldatro.Workbench.Framework.Model.Contracts;

    [Export(typeof(IProjectServices))]
    public class ProjectServices : IProjectServices, ILoggable
    {
        /// <summary>
        /// Filled when the container composes this export; the empty-array default means a lookup
        /// finds no factory instead of failing on null when nothing is composed.
        /// </summary>
        [ImportMany]
        private IEnumerable<IProjectFactory> projectFactories = new IProjectFactory[0];

        public IProject CreateProject(string projectTypeId, string location, string name)
        {
            try
            {
                var factory = this.FindProjectFactoryForProjectTypeId(projectTypeId);

                if (factory == null)
                {
                    this.LogWarning("Unable to find project factory for type id: \"{0}\"", projectTypeId);
                    return null;
                }

                var project = factory.CreateProject();

                if (project == null)
                {
                    this.LogError("The factory failed to produce a project for type id: \"{0}\"", projectTypeId);
                    return null;
                }

                var projectImpl = project as IProjectInternalOperations;

                if (projectImpl == null)
                {
                    this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                    return null;
                }

                // Each new project gets a fresh id in the "D" format: 32 hex digits grouped by
                // hyphens.
                projectImpl.SetId(Guid.NewGuid().ToString("D"));
                projectImpl.SetName(name);

                // Example: location "C:\Work" and name "Demo" give "C:\Work\Demo\Demo.nwp", a file
                // inside a folder named after the project.
                var projectPath = MakeProjectFilePath(location, name, true);

                projectImpl.SetFilePath(projectPath);

                // NotifyCreated runs before the first save, so anything it sets on the project is
                // included in the initial files.
                projectImpl.NotifyCreated();

                // If the first save fails, the caller gets null even though the project was built;
                // a main file written before the failure is not removed.
                if (!this.SaveProject(project, project.FileInfo.FullName))
                {
                    return null;
                }

                return project;
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to create project of type: {0}", projectTypeId);
                return null;
            }
        }

        public IProject LoadProject(string filePath)
        {
            try
            { 
                var projectContract = JsonHelper.Load<ProjectContract>(filePath);

                var factory = this.FindProjectFactoryForProjectTypeId(projectContract.TypeId);

                if (factory == null)
                {
                    this.LogWarning("Unable to find project factory for type id: \"{0}\"", projectContract.TypeId);
                    return null;
                }

                var project = factory.CreateProject();

                if (project == null)
                {
                    this.LogError("The factory failed to produce a project for type id: \"{0}\"", projectContract.TypeId);
                    return null;
                }

                var projectImpl = project as IProjectInternalOperations;

                if (projectImpl == null)
                {
                    this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                    return null;
                }

                // The path is set before the contract is applied, so it is already available to
                // InitializeFromContract and LoadCustomData.
                projectImpl.SetFilePath(filePath);
                projectImpl.InitializeFromContract(projectContract);

                // User state is optional: a missing or unreadable ".userstate" file only logs a
                // warning, and loading continues.
                try
                {
                    var projectUserStateContract = JsonHelper.Load<ProjectUserStateContract>(filePath + ".userstate");
                    projectImpl.InitializeUserStateFromContract(projectUserStateContract);
                }
                catch (Exception)
                {
                    this.LogWarning("Failed to initialize project user state for project {0}", project.Name);
                }

                projectImpl.LoadCustomData();
                projectImpl.NotifyLoaded();

                return project;
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to load project from file: \"{0}\"", filePath);
                return null;
            }
        }

        /// <summary>
        /// The bool result of the private save is dropped, so a failed save shows only in the log.
        /// </summary>
        public void SaveProject(IProject project)
        {
            this.SaveProject(project, project.FileInfo.FullName);
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file, which the save then overwrites; the
        /// project's own FileInfo is unchanged, and the user state goes to
        /// "&lt;temp&gt;.userstate". The FileInfo is returned even if the save failed.
        /// </summary>
        public FileInfo SaveProjectTemporary(IProject project)
        {
            var tempFilePath = Path.GetTempFileName();
            this.SaveProject(project, tempFilePath);

            return new FileInfo(tempFilePath);
        }

        private bool SaveProject(IProject project, string fullFileName)
        {
            try
            { 
                var projectImpl = project as IProjectInternalOperations;

                if (projectImpl == null)
                {
                    this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                    return false;
                }

                // NotifySaving comes before ToContract, so changes the project makes in response
                // to it are included in the saved contract.
                projectImpl.NotifySaving();

                var projectContract = projectImpl.ToContract();

                var projectPath = fullFileName;

                JsonHelper.Save(projectContract, projectPath, true);

                var projectUserstateContract = projectImpl.GetUserStateContract();
                var projectUserstatePath = projectPath + ".userstate";

                JsonHelper.Save(projectUserstateContract, projectUserstatePath, true);

                projectImpl.SaveCustomData();

                projectImpl.NotifySaved();
                return true;
            }
            catch (Exception e)
            {
                // The logged path is the project's own file, not fullFileName, so a failed
                // temporary save is reported under the project path.
                this.LogError(e, "Failed to save project to file: \"{0}\"", project.FileInfo.FullName);
                return false;
            }
        }

        public void DeleteProject(IProject project)
        {
            try
            {
                // Recursively deletes the whole folder that holds the project file, including any
                // other files in it, which matches the per-project folder CreateProject makes.
                project.FileInfo.Directory.Delete(true);
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to delete project from disk");
            }
        }

        public void NotifyReady(IProject project)
        {
            var projectImpl = project as IProjectInternalOperations;

            if (projectImpl == null)
            {
                this.LogError("Project impl: {0} does not implement interface: {1} which is a requirement", project.GetType(), typeof(IProjectInternalOperations));
                return;
            }

            projectImpl.NotifyReady();
        }

        private IProjectFactory FindProjectFactoryForProjectTypeId(string projectTypeId)
        {
            // string.Equals compares ordinally and case-sensitively; if factories share an id, the
            // first in import order wins.
            return this.projectFactories.FirstOrDefault(f => string.Equals(f.ProjectTypeId, projectTypeId));
        }

        /// <summary>
        /// With shouldCreateFolder set, a subfolder named after the project is inserted before the
        /// file name; otherwise the file goes directly into location. Only the path string is built
        /// here; no folder is created.
        /// </summary>
        private static string MakeProjectFilePath(string location, string name, bool shouldCreateFolder)
        {
            var projectPath = location;

            if (shouldCreateFolder)
            {
                projectPath = Path.Combine(projectPath, name);
            }

            projectPath = Path.Combine(projectPath, name + ".nwp");

            return projectPath;
        }
    }
}
