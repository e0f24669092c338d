/*
 * Describes a utility view model with an id, caption, small icon, settable visible and active
 * flags, an Update method and a close command. Its Closing, Closed and Activated events have the
 * same types as in IDocumentViewModel, yet it is not a document view model, and it announces
 * disposal through IDisposedNotification.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using System;
    using System.Windows.Input;

    public interface IUtilityViewModel : IViewModel, IDisposedNotification
    {
        string                          UtilityId { get; }
        string                          Caption { get; }
        Uri                             SmallIconUri { get; }
        bool                            IsVisible { get; set; }
        bool                            IsActive { get; set; }
        void                            Update();
        ICommand                        CloseCommand { get; }

        event AsyncEventHandler<bool>   Closing;
        event EventHandler              Closed;
        event EventHandler              Activated;
    }
}
