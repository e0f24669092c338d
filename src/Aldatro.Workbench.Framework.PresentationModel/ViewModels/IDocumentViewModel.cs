/*
 * Describes a view model shown as a document, with an id, caption, small icon, a settable active
 * flag, a close command and Close and Update methods. Closing is an async event that carries a
 * bool, Closed and Activated are plain events, and disposal is announced through
 * IDisposedNotification.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Windows.Input;
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;

    public interface IDocumentViewModel : IViewModel, IDisposedNotification, IDisposable
    {
        string                      DocumentId { get; }
        string                      Caption { get; }
        Uri                         SmallIconUri { get; }
        bool                        IsActive { get; set; }
        ICommand                    CloseCommand { get; }
        void                        Close();
        void                        Update();

        event AsyncEventHandler<bool>   Closing;
        event EventHandler              Closed;
        event EventHandler              Activated;
    }
}
