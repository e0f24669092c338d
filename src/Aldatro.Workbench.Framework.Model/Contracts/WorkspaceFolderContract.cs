namespace Aldatro.Workbench.Framework.Model.Contracts
{
    /// <summary>
    /// The saved form of a workspace folder.
    /// </summary>
    public class WorkspaceFolderContract
    {
        public string Name { get; set; }

        /// <summary>
        /// Recursive, so the saved folder tree can be any depth.
        /// </summary>
        public WorkspaceFolderContract[] WorkspaceFolderContracts { get; set; }
    }
}
