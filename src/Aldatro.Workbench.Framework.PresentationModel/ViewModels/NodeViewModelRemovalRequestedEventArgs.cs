/*
 * Tells the parent that detaches a node whether it should also dispose that node once it is
 * detached.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;

    public class NodeViewModelRemovalRequestedEventArgs : EventArgs
    {
        public NodeViewModelRemovalRequestedEventArgs(bool shouldDispose)
        {
            this.ShouldDispose = shouldDispose;
        }

        public bool ShouldDispose { get; private set; }
    }
}
