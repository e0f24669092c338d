using Aldatro.Common.PresentationModel.ViewModels;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.Validation
{
	/// <summary>
	/// specifies the result of validating a property
	/// </summary>
	public class ValidationItem
	{
		/// <summary>
		/// Private so that instances come only from the Create overloads; with private setters, an
		/// item cannot change after it is created.
		/// </summary>
		private ValidationItem(IViewModel viewModel, string propertyName, ValidationStatus status, string message)
		{
			ViewModel = viewModel;
			PropertyName = propertyName;
			Status = status;
			Message = message;
		}

		/// <summary>
		/// Creates a validation item that accused a constraint violation of a view model.
		/// </summary>
		/// <param name="viewModel">A view model.</param>
		/// <param name="status">The error level.</param>
		/// <returns>A validation item.</returns>
		public static ValidationItem Create(IViewModel viewModel, ValidationStatus status)
		{
			// Both PropertyName and Message are null here, so consumers must not assume either is
			// set.
			return new ValidationItem(viewModel, null, status, null);
		}

		/// <summary>
		/// Creates a validation item that accused a constraint violation in one property of a view model.
		/// </summary>
		/// <param name="viewModel">A view model.</param>
		/// <param name="propertyName">The name of a view model property.</param>
		/// <param name="status">The error level.</param>
		/// <param name="message">A user-friendly message explaining the constraint violation.</param>
		/// <returns>A validation item.</returns>
		public static ValidationItem Create(IViewModel viewModel, string propertyName, ValidationStatus status, string message)
		{
			return new ValidationItem(viewModel, propertyName, status, message);
		}

		/// <summary>
		/// Creates a validation item that accused a constraint violation in one property of a view model.
		/// </summary>
		/// <param name="viewModel">A view model.</param>
		/// <param name="status">The error level.</param>
		/// <param name="message">A user-friendly message explaining the constraint violation.</param>
		/// <returns>A validation item.</returns>
		public static ValidationItem Create(IViewModel viewModel, ValidationStatus status, string message)
		{
			// PropertyName is null, so this item applies to the view model as a whole rather than
			// to one property, despite carrying a message.
			return Create(viewModel, null, status, message);
		}

		/// <summary>
		/// The view model with the violated constraint.
		/// </summary>
		public IViewModel ViewModel { get; private set; }

		/// <summary>
		/// The name of a view model property with a violated constraint.
		/// </summary>
		public string PropertyName { get; private set; } 

		/// <summary>
		/// Describes the severeness of the situation.
		/// </summary>
		public ValidationStatus Status { get; private set; }

		/// <summary>
		/// A user-friendly message explaining the constraint violation.
		/// </summary>
		public string Message { get; private set; }
	}
}
