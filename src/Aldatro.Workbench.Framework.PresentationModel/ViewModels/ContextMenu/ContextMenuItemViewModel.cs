/*
 * Represents one context-menu entry with a caption, an optional icon and an asynchronous select
 * command. It also holds child entries, so menus can nest. The generic form carries a model; the
 * non-generic form passes a null model for entries that have none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    public class ContextMenuItemViewModel<TModel> 
        : ViewModelBase<TModel>, IContextMenuItemViewModel
    {
        private readonly ObservableCollection<IContextMenuItemViewModel> 
            childItemViewModels = new ObservableCollection<IContextMenuItemViewModel>();

        public ContextMenuItemViewModel(
            TModel model, 
            string caption, 
            Uri iconUri = null, 
            Func<Task> onSelected = null, 
            Func<bool> canExecute = null)
            : base(model)
        {
            this.Caption = caption;
            this.IconUri = iconUri;
            // A missing handler becomes an already-completed task and a missing predicate always
            // allows execution, so SelectCommand is never built from null delegates.
            onSelected = onSelected ?? (() => Task.FromResult((object)null));
            canExecute = canExecute ?? (() => true);
            this.SelectCommand = DelegateCommand.CreateAsync(onSelected, canExecute);
        }

        public ICommand SelectCommand { get; private set; }

        public string Caption { get; private set; }

        public Uri IconUri { get; private set; }

        /// <summary>
        /// Duplicates are allowed, and Remove takes out only the first matching occurrence.
        /// </summary>
        public void Add(IContextMenuItemViewModel childItemViewModel)
        {
            this.childItemViewModels.Add(childItemViewModel);
        }

        public void Remove(IContextMenuItemViewModel childItemViewModel)
        {
            this.childItemViewModels.Remove(childItemViewModel);
        }

        public IEnumerable<IContextMenuItemViewModel> ChildItemViewModels
        {
            get { return this.childItemViewModels; }
        }

        /// <summary>
        /// Enumerating the item through the non-generic interface yields its direct children.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.ChildItemViewModels.GetEnumerator();
        }
    }

    public class ContextMenuItemViewModel 
        : ContextMenuItemViewModel<object>
    {
        /// <summary>
        /// For entries with no model: Model stays null and only the caption, icon and command
        /// matter.
        /// </summary>
        public ContextMenuItemViewModel(
            string caption, 
            Uri iconUri = null, 
            Func<Task> onSelected = null,
            Func<bool> canExecute = null) 
            : base(null, caption, iconUri, onSelected, canExecute)
        {            
        }
    }
}
