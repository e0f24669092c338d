/*
 * Adds a small icon and document access to workspace tree nodes; GetDocumentViewModel takes a
 * createIfNotExists flag that defaults to true. The generic form ties a node to a covariant model
 * type through IHierarchicalViewModel<TModel>.
 */
using System;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    public interface IWorkspaceNodeViewModel : INodeViewModel
    {
        Uri                             SmallIconUri { get; }
        IDocumentViewModel              GetDocumentViewModel( bool createIfNotExists = true );
    }

    public interface IWorkspaceNodeViewModel<out TModel> : IWorkspaceNodeViewModel, IHierarchicalViewModel<TModel>
    {
    }
}
