/*
 * Shared behaviour of the items in the workbench window's layout. Close asks every Closing handler
 * and closes only when none of them answers false. Setting IsActive to true raises Activated, and
 * disposal raises Disposed. IsClosed changes only through SetIsClosed, which Close calls once the
 * handlers agree.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;

    /// <summary>
    ///     What documents and utilities, the items of the workbench window's layout, have in common.
    /// </summary>
    public abstract class LayoutItemViewModelBase<TModel> : PresentableViewModelBase<TModel>, IDisposedNotification
    {
        private bool isActive;
        private bool isClosed;

        protected LayoutItemViewModelBase(IHierarchicalViewModel parentViewModel, TModel model)
            : base(parentViewModel, model)
        {
            // Bound once here, so the command goes through the same Closing vote as a direct call
            // to Close.
            this.CloseCommand = DelegateCommand.Create(this.Close);
        }

        public event AsyncEventHandler<bool> Closing;

        public event EventHandler Closed;

        public event EventHandler Activated;

        public event EventHandler Disposed;

        public abstract string Caption { get; }

        public abstract Uri SmallIconUri { get; }

        public bool IsActive
        {
            get { return this.isActive; }
            set
            {
                // Activated fires only when the value actually changes to true. Deactivating
                // raises nothing.
                if (this.SetPropertyBackingField(ref this.isActive, value) && value)
                {
                    this.Activated.Raise(this);
                }
            }
        }

        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        ///     Closes the item unless a <see cref="Closing" /> handler answers <c>false</c>.
        /// </summary>
        public async void Close()
        {
            var args = new AsyncEventArgs<bool>();
            // Each task in args.Values is one handler's answer, and answers given asynchronously
            // are awaited before the decision is made.
            this.Closing?.Invoke(this, args);
            var answers = await Task.WhenAll(args.Values);
            // For example, answers of true and false keep the item open. An empty set of answers
            // lets it close.
            if (answers.Any(a => !a))
            {
                return;
            }

            this.SetIsClosed(true);
            this.Closed.Raise(this);
        }

        /// <summary>
        ///     Refreshes every binding to the item.
        /// </summary>
        public void Update()
        {
            // An empty property name tells bindings that every property changed.
            this.NotifyPropertyChanged(string.Empty);
        }

        protected void SetIsClosed(bool value)
        {
            // The property name is passed explicitly because this method is not the property's own
            // setter.
            this.SetPropertyBackingField(ref this.isClosed, value, nameof(this.IsClosed));
        }

        protected override void DisposeManaged()
        {
            // Disposed is raised after the base disposal, so handlers see an item that is already
            // disposed.
            base.DisposeManaged();
            this.Disposed.Raise(this);
        }
    }
}
