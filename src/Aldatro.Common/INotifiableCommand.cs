/*
 * Contracts for commands that can be told to raise CanExecuteChanged, and for a manager that
 * tracks such commands.
 */
using System.Windows.Input;

namespace Aldatro.Common
{
	public interface INotifiableCommandManager
	{
		#region Methods

		void AddCommand(INotifiableCommand command);

		void RemoveCommand(INotifiableCommand command);

		#endregion Methods
	}

	public interface INotifiableCommand : ICommand
	{
		#region Methods

		void NotifyCanExecuteChanged();

		#endregion Methods
	}
}
