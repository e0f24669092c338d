/*
 * Exposes a context menu item to the view as a caption, an icon and a SelectCommand; it also
 * implements non-generic IEnumerable, so a view can enumerate it directly.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System;
    using System.Collections;
    using System.Windows.Input;
    using Aldatro.Common.PresentationModel.ViewModels;

    public interface IContextMenuItemViewModel : IViewModel, IEnumerable
    {
        ICommand                    SelectCommand { get; }
        string                      Caption { get; }
        Uri                         IconUri { get; }
    }
}
