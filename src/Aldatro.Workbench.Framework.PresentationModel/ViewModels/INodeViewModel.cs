/*
 * Describes a node in a view model tree, with an id, a caption, expansion and leaf state, rename
 * flags, child nodes and sections. FindNodeViewModel looks nodes up by id, and
 * AddChildNodeViewModel attaches children. The two Notify methods are the calls that tell a node
 * it was attached to or detached from a parent. RemovalRequested passes
 * NodeViewModelRemovalRequestedEventArgs when a node asks to be removed.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Aldatro.Common.PresentationModel.ViewModels;

    public interface INodeViewModel : IHierarchicalViewModel
    {
        string                                  Id { get; }
        string                                  Caption { get; }
        bool                                    IsViewable { get; }
        bool                                    IsExpanded { get; set; }
        bool                                    IsLeaf { get; }
        bool                                    CanBeRenamed { get; }
        bool                                    IsBeingRenamed { get; }
        IEnumerable<INodeViewModel>             ChildNodeViewModels { get; }
        IEnumerable<ISectionViewModel>          SectionViewModels { get; }
        event EventHandler<NodeViewModelRemovalRequestedEventArgs>       RemovalRequested;
        INodeViewModel                          FindNodeViewModel( string nodeId );
        void                                    AddChildNodeViewModel( INodeViewModel nodeViewModel );
        void                                    NotifyAddedToParentViewModel();
        void                                    NotifyRemovedFromParentViewModel();
    }
}
