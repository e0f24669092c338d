/*
 * Gives view models built on ViewModelBase an imported IViewModelFactory, so subclasses can create
 * further view models once composition has set the field.
 */
using System.ComponentModel.Composition;

using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public class ComposableViewModelBase <TModel> : ViewModelBase <TModel>
	{
		#region Imports

		/// <summary>
		/// Filled by composition after construction, so the factory is not available inside the
		/// constructors of this class or its subclasses.
		/// </summary>
		[Import]
		private IViewModelFactory viewModelFactory;

		#endregion

		protected ComposableViewModelBase (TModel model) : base (model)
		{
		}

		protected IViewModelFactory ViewModelFactory => viewModelFactory;
	}
}
