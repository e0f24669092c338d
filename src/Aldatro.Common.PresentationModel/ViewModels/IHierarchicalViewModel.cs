using System;
using System.Collections.Generic;
using System.ComponentModel;

using Aldatro.Common.PresentationModel.Validation;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// Represents a view model in a hierarchical structure.
	/// Implement this interface to provide structure support for a concretive view model.
	/// </summary>
	public interface IHierarchicalViewModel : IViewModel, INotifyPropertyChanged, IDisposable
	{
		IHierarchicalViewModel ParentViewModel { get; }

		IEnumerable<IViewModel> ChildViewModels { get; }

		/// <summary>
		/// Adds a child view model to this one.
		/// </summary>
		/// <param name="childViewModel">A child view model.</param>
		void AddChildViewModel(IViewModel childViewModel);

		/// <summary>
		/// Removes a child view model from this one.
		/// </summary>
		/// <param name="childViewModel">A child view model.</param>
		void RemoveChildViewModel(IViewModel childViewModel);

		/// <summary>
		/// Removes all child view models from this one.
		/// </summary>
		void ClearChildViewModels();

		/// <summary>
		/// Notifies this view model that a descendant view model has changed.
		/// </summary>
		void NotifyChildViewModelChanged();

		/// <summary>
		/// Finds the nearest ancestor view model that satisfies specific conditions.
		/// </summary>
		/// <param name="condition">The condition that the ancestor should fulfil (optional).</param>
		/// <param name="includeCurrent">Indicates whether the search should start with this inclusive or exclusive view.</param>
		/// <returns>The found ancestor view model</returns>
		IHierarchicalViewModel FindAncestor(Func<IHierarchicalViewModel, bool> condition, bool includeCurrent = false);

		/// <summary>
		/// Gets an enumeration of all descendants depth-first of this view model in the forrm of a flattened hierarchy.
		/// </summary>
		/// <param name="includeCurrent">Indicates whether this view model should be part of the enumeration.</param>
		/// <returns>An enumeration of view models.</returns>
		IEnumerable<IViewModel> FlattenHierarchy(bool includeCurrent = true);
	}
}

namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// A hierarchical view model over a model of the given type.
	/// </summary>
	public interface IHierarchicalViewModel<out TModel> : IHierarchicalViewModel, IViewModel<TModel>
	{
	}
}
