/*
 * Base view model that caches validation results until the next change, re-raises notifications
 * for dependent properties, refreshes registered commands and routes work to a dispatcher when one
 * exists. Every property change except ValidationStatus notifies its registered dependents and,
 * unless IsPropertyCausingChange returns false, calls NotifyChange, which advances a counter so
 * the next Validate reruns OnValidate. View services come in through the explicit
 * IViewServicesTarget setter; until a provider is set, GetViewServices returns null and the
 * InvokeOnUIThread helpers run operations synchronously on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Logging;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.PresentationModel.Validation;
using Aldatro.Common.Utils;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public abstract class ViewModelBase : ObservableBase, IViewModel, IPartImportsSatisfiedNotification, INotifiableCommandManager, IViewServicesTarget, ILoggable
	{
		private IViewServicesProvider viewServicesProvider;

		private readonly List<ValidationItem> cachedValidationItems = new List<ValidationItem>();
		/// <summary>
		/// Keyed by the independent property name; duplicates are not filtered, so registering the
		/// same pair twice notifies the dependent twice.
		/// </summary>
		private readonly Dictionary<string, List<string>> propertyDependencies = new Dictionary<string, List<string>>();
		private readonly List<INotifiableCommand> notifiableCommands = new List<INotifiableCommand>();

		/// <summary>
		/// changeFrame counts NotifyChange calls and validationFrame holds the count at the last
		/// validation; starting at -1 makes the very first Validate run OnValidate even with no
		/// change (0 &gt; -1).
		/// </summary>
		private int changeFrame;
		private int validationFrame = -1;

		public event EventHandler SelectionRequested;

		/// <summary>
		/// Makes OnViewServicesInitialized run only on the first availability; later ones call only
		/// OnViewServicesAvailable.
		/// </summary>
		private bool isFirstTimeViewServicesGetsAvailable = true;

		protected ViewModelBase()
		{
		}

		#region Protected properties

		protected bool HasViewServices
		{
			get { return viewServicesProvider != null; }
		}

		protected IWindowServices WindowServices
		{
			get { return GetViewServices<IWindowServices>(); }
		}

		protected IDialogServices DialogServices
		{
			get { return GetViewServices<IDialogServices>(); }
		}

		private IDispatcherServices DispatcherServices
		{
			get { return GetViewServices<IDispatcherServices>(); }
		}

		#endregion

		#region Public properties

		public IEnumerable<ValidationItem> ValidationItems
		{
			get { return this.Validate(); }
		}

		/// <summary>
		/// Checks Error, then Warning, then Info and falls back to Ok, so items with Info and
		/// Warning yield Warning; the enum's declaration order is not used, since Ok is declared
		/// last.
		/// </summary>
		public virtual ValidationStatus ValidationStatus
		{
			get
			{
				var validationItems = this.Validate();

                var statuses = new[] { ValidationStatus.Error, ValidationStatus.Warning, ValidationStatus.Info };
				foreach (var status in statuses)
				{
                    if (validationItems.Any(i => i.Status == status))
						return status;
				}
                return ValidationStatus.Ok;
			}
		}

        public virtual bool IsValidatable
        {
            get
            {
                return true;
            }
        }

		#endregion

		#region Public methods

		public TViewService GetViewServices<TViewService>() where TViewService : class
		{
			if (!HasViewServices)
				return default(TViewService);
			return viewServicesProvider.GetViewServices<TViewService>();
		}

		public void RequestSelection()
		{
			OnSelectionRequested();
		}

		/// <summary>
		/// After AddPropertyDependency("FullName", "FirstName"), a FirstName change also notifies
		/// FullName; dependents are raised through base.OnPropertyChanged, bypassing this class's
		/// override, so their own dependents are not notified.
		/// </summary>
		public void AddPropertyDependency(string dependentPropertyName, string independentPropertyName)
		{
			List<string> dependentPropertyNames;
			if (!propertyDependencies.TryGetValue(independentPropertyName, out dependentPropertyNames))
			{
				dependentPropertyNames = new List<string>();
				propertyDependencies.Add(independentPropertyName, dependentPropertyNames);
			}
			dependentPropertyNames.Add(dependentPropertyName);
		}

		/// <summary>
		/// Advancing changeFrame invalidates the validation cache; ValidationStatus is raised
		/// through the dispatcher when present, otherwise at once, and OnChange runs last.
		/// </summary>
		public void NotifyChange()
		{
			changeFrame++;

			Action action = () => NotifyPropertyChanged("ValidationStatus");
			if (DispatcherServices != null)
				DispatcherServices.InvokeAsync(action);
			else
				action();

			OnChange();
		}

		/// <summary>
		/// Appends to the list without clearing it, so calling twice with no change in between adds
		/// the same items twice.
		/// </summary>
		public void Validate(IList<ValidationItem> items)
		{
			if (changeFrame > validationFrame)
			{
				cachedValidationItems.Clear();
				OnValidate(cachedValidationItems);
				validationFrame = changeFrame;
			}

			foreach (var item in cachedValidationItems)
				items.Add(item);
		}

        public override string ToString()
        {
            return GetType().Name;
        }
		#endregion

		#region Protected methods

		protected Uri CreatePackUri(string localPath)
		{
			return PackUriHelper.CreateUri(localPath, GetType().Assembly);
		}

		protected DelegateCommand CreateCommand(Action execute, Func<bool> canExecute = null)
		{
			return DelegateCommand.Create(this, execute, canExecute);
		}

		protected DelegateCommand<TCommandParam> CreateCommand<TCommandParam>(Action<TCommandParam> execute, Predicate<TCommandParam> canExecute = null)
		{
			return DelegateCommand.Create(this, execute, canExecute);
		}

		protected DelegateCommand CreateAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
		{
            return DelegateCommand.CreateAsync(this, execute, canExecute);
		}

        protected DelegateCommand<TCommandParam> CreateAsyncCommand<TCommandParam>(Func<TCommandParam, Task> execute, Predicate<TCommandParam> canExecute = null)
		{
			return DelegateCommand.CreateAsync(this, execute, canExecute);
		}

		/// <summary>
		/// Iterates a snapshot so commands may add or remove themselves while being notified.
		/// </summary>
		protected void UpdateCommands()
		{
			InvokeOnUIThread(() =>
			{
				foreach (var command in notifiableCommands.ToArray())
					command.NotifyCanExecuteChanged();
			});
		}       

        /// <summary>
        /// Without a dispatcher the operation runs synchronously and exceptions propagate directly
        /// instead of faulting the returned task.
        /// </summary>
        protected Task<TResult> InvokeOnUIThread<TResult>(Func<TResult> operation)
        {
            if (DispatcherServices == null)
                return Task.FromResult(operation());
            return DispatcherServices.InvokeAsync(operation);
        }

        protected Task<TResult> InvokeOnUIThread<TResult>(Func<Task<TResult>> operation)
        {
            if (DispatcherServices == null)
                return operation();
            return DispatcherServices.InvokeAsync(operation);
        }

        protected Task InvokeOnUIThread(Action operation)
		{
			if (DispatcherServices == null)
			{
				operation();
                return Task.FromResult<object>(null);
			}
			return DispatcherServices.InvokeAsync(operation);
		}

        protected Task InvokeOnUIThread(Func<Task> operation)
        {
            if (DispatcherServices == null)
                return operation();
            return DispatcherServices.InvokeAsync(operation);
        }

		protected virtual void OnCompositionCompleted()
		{
		}

		protected virtual void OnViewServicesInitialized()
		{
		}

		protected virtual void OnViewServicesAvailable()
		{
		}

		protected virtual void OnViewServicesUnavailable()
		{
		}

		protected virtual void OnChange()
		{
		}

		protected virtual void OnValidate(IList<ValidationItem> items)
		{
		}

		protected virtual void OnSelectionRequested()
		{
			SelectionRequested.Raise(this);
		} 

		#endregion

		#region Private/protected methods
		#region Commands (INotifiableCommandManager)

        void INotifiableCommandManager.AddCommand(INotifiableCommand command)
		{
			notifiableCommands.Add(command);
		}

        void INotifiableCommandManager.RemoveCommand(INotifiableCommand command)
		{
			notifiableCommands.Remove(command);
		}

		#endregion

		#region Implementation of ObservableObjectBase

		/// <summary>
		/// ValidationStatus returns early because NotifyChange raises it, and handling it here
		/// would recurse without end.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == "ValidationStatus")
				return;

			List<string> dependentPropertyNames;
			if (propertyDependencies.TryGetValue(propertyName, out dependentPropertyNames))
			{
				foreach (var dependentPropertyName in dependentPropertyNames)
					base.OnPropertyChanged(dependentPropertyName);
			}

			if (!IsPropertyCausingChange(propertyName))
				return;

			NotifyChange();
		}

		/// <summary>
		/// Override to return false for properties that should notify without invalidating
		/// validation or calling OnChange.
		/// </summary>
		protected virtual bool IsPropertyCausingChange(string propertyName)
		{
			return true;
		}

		#endregion

		#region Implementation of IViewServicesTarget

		IViewServicesProvider IViewServicesTarget.ViewServicesProvider
		{
			get { return viewServicesProvider; }
			set { SetPropertyBackingField(ref viewServicesProvider, value, OnViewServicesChanged); }
		}

		/// <summary>
		/// Moves the handlers from the old provider to the new one and, if the new one is already
		/// available, runs the availability handler at once, since that event has already been
		/// raised; setting null only detaches and calls no unavailability hook.
		/// </summary>
		protected virtual void OnViewServicesChanged(IViewServicesProvider oldProvider)
		{
			if (oldProvider != null)
			{
				oldProvider.ViewServicesAvailable -= HandleViewServicesAvailable;
				oldProvider.ViewServicesUnavailable -= HandleViewServicesUnavailable;
			}

			if (viewServicesProvider != null)
			{
				viewServicesProvider.ViewServicesAvailable += HandleViewServicesAvailable;
				viewServicesProvider.ViewServicesUnavailable += HandleViewServicesUnavailable;

				if (viewServicesProvider.IsViewServicesAvailable)
					HandleViewServicesAvailable(viewServicesProvider, EventArgs.Empty);
			}
		}

		private void HandleViewServicesAvailable(object sender, EventArgs e)
		{
			if (isFirstTimeViewServicesGetsAvailable)
			{
				isFirstTimeViewServicesGetsAvailable = false;
				OnViewServicesInitialized();
			}

			OnViewServicesAvailable();
		}

		private void HandleViewServicesUnavailable(object sender, EventArgs e)
		{
			OnViewServicesUnavailable();
		}

		#endregion

		#region Implementation of IPartImportsSatisfiedNotification

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			OnCompositionCompleted();
		}

		#endregion

		#endregion
	}
}
