namespace Aldatro.Workbench.Framework.Model
{
    /// <summary>
    /// Building block of the project tree.
    /// </summary>
    public interface IProjectNode : IWorkspaceNode
    {
        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the project.
        /// </summary>
        IProject Project { get; }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        IProjectNode Parent { get; }

        /// <summary>
        /// Gets all sub project items.
        /// </summary>
        IProjectItem[] Children { get; }
    }
}
