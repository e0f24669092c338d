/*
 * Base classes for dialog view models. The OK and Cancel commands close the dialog by raising
 * Close with true or false, and OK can run only while the validation status is Ok. Every change
 * that reaches OnChange re-queries whether OK can run, so validation results reach the button. The
 * non-generic variant is for dialogs without a model and passes null as the model.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Result is true for OK and false for Cancel.
    /// </summary>
    public class CloseDialogEventArgs : EventArgs
    {
        public CloseDialogEventArgs(bool result)
        {
            this.Result = result;
        }

        public bool Result { get; private set; }
    }

    public abstract class DialogViewModelBase<TModel> : PresentableViewModelBase<TModel>, IDialogViewModel
    {
        private readonly DelegateCommand okCommand;

        private readonly DelegateCommand cancelCommand;

        protected DialogViewModelBase(TModel model, string title)
            : base(null, model)
        {
            this.Title = title;
            this.okCommand = DelegateCommand.Create(this.OnOk, this.OnCanOk);
            this.cancelCommand = DelegateCommand.Create(this.OnCancel, this.OnCanCancel);
        }

        public string Title { get; private set; }

        public ICommand OkCommand
        {
            get
            {
                return this.okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.cancelCommand;
            }
        }

        public event EventHandler<CloseDialogEventArgs> Close;

        /// <summary>
        /// The command update is marshalled to the UI thread, so this can be called from change
        /// notifications raised on other threads.
        /// </summary>
        protected void NotifyCanOkChanged()
        {
            this.InvokeOnUIThread(() => this.okCommand.NotifyCanExecuteChanged());
        }

        protected void NotifyCanCancelChanged()
        {
            this.InvokeOnUIThread(() => this.cancelCommand.NotifyCanExecuteChanged());
        }

        protected virtual void OnOk()
        {
            this.RaiseClose(true);
        }

        /// <summary>
        /// By default OK is blocked while the validation status is anything other than Ok.
        /// Overrides can add further conditions.
        /// </summary>
        protected virtual bool OnCanOk()
        {
            return this.ValidationStatus == Validation.ValidationStatus.Ok;
        }

        protected virtual void OnCancel()
        {
            this.RaiseClose(false);
        }

        /// <summary>
        /// Cancel is always allowed unless a subclass overrides this.
        /// </summary>
        protected virtual bool OnCanCancel()
        {
            return true;
        }

        protected void RaiseClose(bool result)
        {
            this.Close.Raise(this, new CloseDialogEventArgs(result));
        }

        protected override void OnChange()
        {
            // Any change may alter the validation status, so OK availability is re-queried before
            // base handling runs.
            this.NotifyCanOkChanged();
            base.OnChange();
        }
    }

    public abstract class DialogViewModelBase : DialogViewModelBase<object>
    {
        protected DialogViewModelBase(string title)
            : base(null, title)
        {
        }
    }
}
