/*
 * Links view models into a parent/child tree that carries change notices upward, validation
 * downward and disposal in both directions. Setting ParentViewModel registers the instance in the
 * parent's child list. OnChange forwards each change to the parent through
 * NotifyChildViewModelChanged, and the parent raises its own change unless OnChildViewModelChanged
 * returns false. OnValidate runs ValidateLocal and then validates every child into the same list.
 * DisposeManaged detaches from the parent and then disposes the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Aldatro.Common.PresentationModel.Validation;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public abstract class HierarchicalViewModelBase <TModel> : ComposableViewModelBase <TModel>, IHierarchicalViewModel <TModel>
	{
		private IHierarchicalViewModel parentViewModel;

		private readonly ObservableCollection <IViewModel> childViewModels = new ObservableCollection <IViewModel> ();

		protected HierarchicalViewModelBase (IHierarchicalViewModel parentViewModel = null, TModel model = default (TModel))
			: base (model)
		{
			ParentViewModel = parentViewModel;
		}

		public IHierarchicalViewModel ParentViewModel {
			get { return parentViewModel; }
			// The old parent drops this instance before the new one adds it, so the setter never
			// leaves it in two parents' lists. Assigning the same parent again removes it and adds
			// it back at the end of that parent's list.
			protected set
			{
				if (parentViewModel != null) {
					parentViewModel.RemoveChildViewModel (this);
				}
				parentViewModel = value;
				if (ParentViewModel != null) {
					ParentViewModel.AddChildViewModel (this);
				}
			}
		}

		public IEnumerable <IViewModel> ChildViewModels => childViewModels;

		public void AddChildViewModel (IViewModel childViewModel)
		{
			childViewModels.Add (childViewModel);
			NotifyChange ();
		}

		public void RemoveChildViewModel (IViewModel childViewModel)
		{
			childViewModels.Remove (childViewModel);
			NotifyChange ();
		}

		public void ClearChildViewModels ()
		{
			childViewModels.Clear ();
			NotifyChange ();
		}

		public void NotifyChildViewModelChanged ()
		{
			// A subclass can return false here to stop a child's change at this level. This level
			// then raises no change of its own, and nothing goes further up.
			if (!OnChildViewModelChanged ()) {
				return;
			}
			NotifyChange ();
		}

		/// <summary>
		/// Returns collection containing self (if included) and all child view models plus any child view models of the
		/// child view models, recursively.
		/// </summary>
		public IEnumerable <IViewModel> FlattenHierarchy (bool includeCurrent = true)
		{
			if (includeCurrent) {
				yield return this;
			}
			foreach (var childViewModel in ChildViewModels) {
				var hierarchicalViewModel = childViewModel as IHierarchicalViewModel;
				if (hierarchicalViewModel != null) {
					// The nested call takes the default includeCurrent of true, so each
					// hierarchical child is yielded before its own descendants. Children that are
					// not hierarchical are yielded as leaves.
					foreach (var flattenedViewModel in hierarchicalViewModel.FlattenHierarchy ()) {
						yield return flattenedViewModel;
					}
				} else {
					yield return childViewModel;
				}
			}
		}

		protected virtual string GetStateId ()
		{
			return null;
		}

		public IHierarchicalViewModel FindAncestor (Func <IHierarchicalViewModel, bool> condition, bool includeCurrent = false)
		{
			// The condition is tested on this instance only when includeCurrent is set. Each
			// parent is then called with true, so every ancestor is tested up to the root, and
			// null is returned if none matches.
			if (includeCurrent && condition (this)) {
				return this;
			}
			if (ParentViewModel == null) {
				return null;
			}
			return ParentViewModel.FindAncestor (condition, true);
		}

		protected virtual void OnLoadLocalState (State state)
		{
		}

		protected virtual bool OnSaveLocalState (State state)
		{
			return false;
		}

		protected override void OnValidate (IList <ValidationItem> items)
		{
			ValidateLocal (items);
			// Children append to the same list after the local items, so a tree's items come out
			// parent first, depth first.
			foreach (var vm in ChildViewModels) {
				vm.Validate (items);
			}
		}

		protected virtual void ValidateLocal (IList <ValidationItem> items)
		{
		}

		protected override void OnChange ()
		{
			if (ParentViewModel != null) {
				ParentViewModel.NotifyChildViewModelChanged ();
			}
		}

		protected virtual bool OnChildViewModelChanged ()
		{
			return true;
		}

		protected override void DisposeManaged ()
		{
			if (ParentViewModel != null) {
				ParentViewModel.RemoveChildViewModel (this);
			}
			// The children are copied to an array first, because a disposed hierarchical child
			// removes itself from this collection in its own DisposeManaged, and that would change
			// the collection while it is being enumerated.
			foreach (var childViewModel in ChildViewModels.ToArray ()) {
				childViewModel.As <IDisposable> (d => d.Dispose ());
			}
			base.DisposeManaged ();
		}
	}
}
