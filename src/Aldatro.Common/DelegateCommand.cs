/*
 * Wraps delegates as commands, in one form with no parameter and one typed on T. The static Create
 * and CreateAsync factories build them. When given an owner, the factories register the command
 * with it, so the owner can later ask it to raise CanExecuteChanged through
 * NotifyCanExecuteChanged. Execute runs the delegate only when CanExecute holds, and a missing
 * canExecute predicate counts as always executable.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Aldatro.Common
{
	/// <summary>
	/// A command that runs a delegate; registered with its owner so that the owner can refresh its executability.
	/// </summary>
	public class DelegateCommand : INotifiableCommand
	{
		#region Fields

		private readonly Action execute;
		private readonly Func<bool> canExecute;

		#endregion Fields

		#region Constructors

		protected DelegateCommand(Action execute, Func<bool> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		#endregion Constructors

		public event EventHandler CanExecuteChanged;

		#region Methods

		public static DelegateCommand Create(Action execute, Func<bool> canExecute = null)
		{
			return new DelegateCommand(execute, canExecute);
		}

		public static DelegateCommand Create(INotifiableCommandManager owner, Action execute, Func<bool> canExecute = null)
		{
			return Register(owner, Create(execute, canExecute));
		}

		public static DelegateCommand CreateAsync(Func<Task> execute, Func<bool> canExecute = null)
		{
			// The returned task is not awaited: Execute starts it and returns at once.
			return new DelegateCommand(() => execute(), canExecute);
		}

		public static DelegateCommand CreateAsync(INotifiableCommandManager owner, Func<Task> execute, Func<bool> canExecute = null)
		{
			return Register(owner, CreateAsync(execute, canExecute));
		}

		public static DelegateCommand<T> Create<T>(Action<T> execute, Predicate<T> canExecute = null)
		{
			return new DelegateCommand<T>(execute, canExecute);
		}

		public static DelegateCommand<T> Create<T>(INotifiableCommandManager owner, Action<T> execute, Predicate<T> canExecute = null)
		{
			return Register(owner, Create(execute, canExecute));
		}

		public static DelegateCommand<T> CreateAsync<T>(Func<T, Task> execute, Predicate<T> canExecute = null)
		{
			return new DelegateCommand<T>(p => execute(p), canExecute);
		}

		public static DelegateCommand<T> CreateAsync<T>(INotifiableCommandManager owner, Func<T, Task> execute, Predicate<T> canExecute = null)
		{
			return Register(owner, CreateAsync(execute, canExecute));
		}

		public bool CanExecute(object parameter = null)
		{
			// The parameter is ignored; only the parameterless predicate decides, and a null
			// predicate means always true.
			return canExecute == null || canExecute();
		}

		public void Execute(object parameter = null)
		{
			// CanExecute is checked again, so a call that skipped the check still does nothing
			// while the command is disabled.
			if (CanExecute(parameter))
				execute();
		}

		public void NotifyCanExecuteChanged()
		{
			CanExecuteChanged.Raise(this);
		}

		/// <summary>
		/// A null owner leaves the command unregistered. The command is returned either way, so
		/// each factory can return the result directly.
		/// </summary>
		private static TCommand Register<TCommand>(INotifiableCommandManager owner, TCommand command) where TCommand : INotifiableCommand
		{
			if (owner != null)
				owner.AddCommand(command);
			return command;
		}

		#endregion Methods
	}

	public class DelegateCommand<T> : INotifiableCommand
	{
		#region Fields

		private readonly Action<T> execute;
		private readonly Predicate<T> canExecute;

		#endregion Fields

		#region Constructors

		internal DelegateCommand(Action<T> execute, Predicate<T> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		#endregion Constructors

		public event EventHandler CanExecuteChanged;

		#region Methods

		public bool CanExecute(object parameter)
		{
			// The parameter goes through Cast, so a parameter of another type reaches the
			// predicate as default(T).
			return canExecute == null || canExecute(Cast(parameter));
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				execute(Cast(parameter));
		}

		public void NotifyCanExecuteChanged()
		{
			CanExecuteChanged.Raise(this);
		}

		private static T Cast(object parameter)
		{
			// For DelegateCommand<int>, a null or a string parameter gives 0; for a reference type
			// T, they give null.
			return parameter is T ? (T)parameter : default(T);
		}

		#endregion Methods
	}
}
