/*
 * Validator base class that turns the untyped validation call into typed hooks. The entry point
 * casts its arguments, takes the property's Value, and then calls a hook that checks the view
 * model and a hook that checks the value, both empty by default.
 */
using System.Collections.Generic;

using Aldatro.Common.PresentationModel.Validation;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public class PresentablePropertyValidatorBase <TValue, TViewModel> : IPresentablePropertyValidator
		where TViewModel : IViewModel
	{
		public void Validate (PresentablePropertyViewModel presentablePropertyViewModel, IViewModel viewModel, IList <ValidationItem> items)
		{
			// The casts throw InvalidCastException when the property's value type or the view
			// model does not match TValue or TViewModel.
			Validate ((PresentablePropertyViewModel <TValue>) presentablePropertyViewModel, (TViewModel) viewModel, items);
		}

		protected virtual void Validate (PresentablePropertyViewModel <TValue> presentablePropertyViewModel, TViewModel viewModel, IList <ValidationItem> items)
		{
			Validate (presentablePropertyViewModel.Value, viewModel, items);
		}

		protected virtual void Validate (TValue value, TViewModel viewModel, IList <ValidationItem> items)
		{
			// The view-model hook runs before the value hook, so items from the view-model check
			// come first in the list.
			Validate (viewModel, items);
			Validate (value, items);
		}

		protected virtual void Validate (TViewModel viewModel, IList <ValidationItem> items)
		{
		}

		protected virtual void Validate (TValue value, IList <ValidationItem> items)
		{
		}
	}
}
