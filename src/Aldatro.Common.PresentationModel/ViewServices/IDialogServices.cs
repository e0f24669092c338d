/*
 * Async user interactions a view model can request: file and folder pickers, message boxes and
 * hosted dialogs for IDialogViewModel instances. Each method returns a Task, so callers await the
 * user's answer.
 */
using System.Threading.Tasks;
using System.Windows;

using Aldatro.Common.PresentationModel.ViewModels;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
	public interface IDialogServices
	{
		Task<string> ShowSaveFileDialog(string filter, string key, string initialDirectoryPath = null, string extension = null);
		Task<string> ShowOpenFileDialog(string filter, string key, string initialDirectoryPath = null, string extension = null);
		Task<string> ShowFolderBrowserDialog(string key, string initialDirectoryPath = null);

		Task<bool> ShowYesNoMessageBox(string title, string message, MessageBoxImage messageBoxImage = MessageBoxImage.Warning);
		/// <summary>
		/// The nullable result leaves room for a third outcome besides yes and no.
		/// </summary>
		Task<bool?> ShowYesNoCancelMessageBox(string title, string message, MessageBoxImage messageBoxImage = MessageBoxImage.Warning);
		Task ShowOkMessageBox(string title, string message, MessageBoxImage messageBoxImage = MessageBoxImage.Warning);

        Task<bool> ShowDialog(IDialogViewModel viewModel, string groupBoxTitle = null, bool hasCancelButton = true, bool canResize = false, string okButtonTitle = "OK");
        Task<bool> ShowFullScreenDialog(IDialogViewModel viewModel, string groupBoxTitle = null);
	}
}
