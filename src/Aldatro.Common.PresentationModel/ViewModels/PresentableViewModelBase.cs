/*
 * Builds, on first request, property view models for every public instance property that
 * PresentablePropertyViewModelFactory accepts, and groups them by category. Once built, the groups
 * are kept for the life of the instance. When the model is replaced, each property view model is
 * told its value changed before the base handling runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Aldatro.Common.Serialization;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public abstract class PresentableViewModelBase <TModel> : HierarchicalViewModelBase <TModel>
	{
		private Dictionary <string, PresentablePropertyViewModel []> presentableProperties;

		protected PresentableViewModelBase (IHierarchicalViewModel parentViewModel = null, TModel model = default (TModel))
			: base (parentViewModel, model)
		{
		}

		/// <summary>
		/// Creates a root view model with no parent and a default model.
		/// </summary>
		protected PresentableViewModelBase ()
			: base (null)
		{
		}

		/// <summary>
		/// The "" category is the default for PresentablePropertyAttribute, so Fields lists the
		/// properties that have no category set.
		/// </summary>
		public virtual IEnumerable <PresentablePropertyViewModel> Fields => GetPresentablePropertyViewModels ("");

		public IEnumerable <PresentablePropertyViewModel> GetPresentablePropertyViewModels (string category)
		{
			// Reflection runs only once, on the first lookup. The result covers the runtime type's
			// properties, including those of subclasses.
			if (presentableProperties == null) {
				InitializePresentableProperties ();
			}
			PresentablePropertyViewModel [] models;
			// An unknown category gives an empty array rather than null or an exception.
			return !presentableProperties.TryGetValue (category, out models) ? new PresentablePropertyViewModel [0] : models;
		}

		protected override void OnModelChanged (TModel oldModel)
		{
			if (presentableProperties != null) {
				// The values are copied to an array before notifying, so the dictionary is not
				// being enumerated while the notifications run.
				foreach (var p in presentableProperties.SelectMany (kvp => kvp.Value).ToArray ()) {
					p.NotifyValueChanged ();
				}
			}

			base.OnModelChanged (oldModel);
		}

		private void InitializePresentableProperties ()
		{
			presentableProperties = new Dictionary <string, PresentablePropertyViewModel []> ();
			var list = new List <PresentablePropertyViewModel> ();
			foreach (var propertyInfo in GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
				PresentablePropertyViewModel presentablePropertyViewModel;
				if (PresentablePropertyViewModelFactory.TryCreate (out presentablePropertyViewModel, propertyInfo, this)) {
					list.Add (presentablePropertyViewModel);
				}
			}
			foreach (var g in list.GroupBy (p => p.Category)) {
				// Within a category the properties are sorted by Index, and ties are broken by
				// GetInheritanceDepth of each declaring type. For example, two properties with
				// Index 0 are placed by that depth value.
				presentableProperties.Add (g.Key, g.OrderBy (p => p.Index).ThenBy (p => p.DeclarationType.GetInheritanceDepth ()).ToArray ());
			}
		}
	}
}
