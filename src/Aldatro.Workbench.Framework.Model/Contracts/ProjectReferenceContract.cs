namespace Aldatro.Workbench.Framework.Model.Contracts
{
    /// <summary>
    /// The saved reference from a workspace to one of its projects.
    /// </summary>
    public class ProjectReferenceContract
    {
        /// <summary>
        /// Ties this reference to the Id inside the project's own file.
        /// </summary>
        public string ProjectId { get; set; }

        public string RelativeFilePath { get; set; }

        /// <summary>
        /// Places the project inside one of the workspace folders.
        /// </summary>
        public string WorkspaceFolderPath { get; set; }
    }
}
