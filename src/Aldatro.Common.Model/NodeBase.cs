using System;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Base class of gadgets, devices and channels.
    /// </summary>
    public abstract class NodeBase : ObservableBase, INode
    {
        private string name;
        /// <summary>
        /// Nodes start enabled.
        /// </summary>
        private bool isEnabled = true;

        /// <summary>Occurs when [is enabled changed].</summary>
        public event EventHandler IsEnabledChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeBase"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="name">The name.</param>
        protected NodeBase(INode parent, string name)
        {
            // Parent is fixed at construction; gadgets pass null.
            Parent = parent;
            Name = name;
        }

        /// <summary>Gets the parent node.</summary>
        public INode Parent { get; private set; }

        /// <summary>Gets the identifier.</summary>
        public string Id { get; private set; }

        /// <summary>Gets the name.</summary>
        public string Name { get { return name; } protected set { SetPropertyBackingField(ref name, value); } }

        /// <summary>Gets or sets whether this node is enabled.</summary>
        public bool IsEnabled { get { return isEnabled; } set { SetPropertyBackingField(ref isEnabled, value, OnIsEnabledChanged); } }

        /// <summary>Called when IsEnabled changed.</summary>
        protected virtual void OnIsEnabledChanged()
        {
            // Device and Gadget overrides call this first, then propagate the state to their
            // children.
            RaiseIsEnabledChanged();
        }

        /// <summary>Raises the <see cref="E:IsEnabledChanged" /> event.</summary>
        private void RaiseIsEnabledChanged()
        {
            IsEnabledChanged.Raise(this);
        }
    }
}
