namespace Aldatro.Workbench.Framework.Model.Contracts
{
    /// <summary>
    /// The saved form of a workspace (the .nww file).
    /// </summary>
    public class WorkspaceContract
    {
        public string Version { get; set; }

        public string Name { get; set; }

        public ProjectReferenceContract[] ProjectReferences { get; set; }

        /// <summary>
        /// Folders nest through their own WorkspaceFolderContracts; projects refer to them by path.
        /// </summary>
        public WorkspaceFolderContract[] WorkspaceFolderContracts { get; set; }
    }
}
