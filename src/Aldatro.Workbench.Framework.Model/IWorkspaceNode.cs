namespace Aldatro.Workbench.Framework.Model
{
    using System.Collections.Generic;


    /// <summary>
    /// Building block of the workspace tree and service container.
    /// </summary>
    public interface IWorkspaceNode
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets all child nodes.
        /// </summary>
        IEnumerable<IWorkspaceNode> ChildNodes { get; }
    }
}
