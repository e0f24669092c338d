/*
 * Adapts a typed option source to the untyped IPresentableOptionsProvider. Subclasses supply
 * GetOptions and call RaiseOptionsChanged when the list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public abstract class PresentableOptionsProviderBase <TViewModel, TOption> : PresentablePropertyBehavior <TViewModel>, IPresentableOptionsProvider
		where TViewModel : IViewModel
	{
		IEnumerable <object> IPresentableOptionsProvider.GetOptions ()
		{
			// The explicit interface member boxes each typed option through Cast, so callers see
			// plain objects.
			return GetOptions ().Cast <object> ();
		}

		protected abstract IEnumerable <TOption> GetOptions ();

		public event EventHandler OptionsChanged;

		protected void RaiseOptionsChanged ()
		{
			OptionsChanged.Raise (this);
		}
	}

	/// <summary>
	/// Shorthand for providers whose options are already untyped objects.
	/// </summary>
	public abstract class PresentableOptionsProviderBase <TViewModel> : PresentableOptionsProviderBase <TViewModel, object>
		where TViewModel : IViewModel
	{
	}
}
