using System;
using System.ComponentModel;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// Provides a standard interface for editing an aspect of an application using a user interface dialog.
	/// </summary>
	public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// A command for "OK", "Yes", or similar confirmation of the result of the dialog.
		/// </summary>
		ICommand OkCommand { get; }

		/// <summary>
		/// A command for "Cancel", "No", or similar rejection of the result of the dialog.
		/// </summary>
		ICommand CancelCommand { get; }

		/// <summary>
		/// Invoked after a call of any of the result commands, where <see cref="CloseDialogEventArgs"/> indicates what the result was and holds the result.
		/// </summary>
		event EventHandler<CloseDialogEventArgs> Close;
	}
}
