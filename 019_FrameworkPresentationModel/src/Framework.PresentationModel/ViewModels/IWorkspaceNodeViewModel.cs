using System;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    public interface IWorkspaceNodeViewModel : INodeViewModel
    {
        Uri                             SmallIconUri { get; }
        IDocumentViewModel              GetDocumentViewModel( bool createIfNotExists = true );
    }
}
