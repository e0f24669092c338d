namespace Aldatro.Workbench.Framework.Model.Services
{
    /// <summary>
    /// Provides services that apply to the general workbench.
    /// </summary>
    public interface IWorkbenchServices
    {
        /// <summary>
        /// Selects a current workspace node.
        /// </summary>
        /// <param name="nodeId">
        /// The node identifier.
        /// </param>
        void SelectWorkspaceNode(string nodeId);
    }
}
