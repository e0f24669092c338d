/*
 * Wraps a ToolRecentItem for display and exposes an open action, supplied by the creator, as a
 * command, so the item holds no logic of its own for opening.
 */
namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    using System;
    using System.Windows.Input;
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model;

    public class ToolRecentItemViewModel : ViewModelBase<ToolRecentItem>
    {
        public ToolRecentItemViewModel(ToolRecentItem recentItem, Action open)
            : base(recentItem)
        {
            this.OpenCommand = DelegateCommand.Create(open);
        }

        public ICommand OpenCommand { get; private set; }
    }
}
