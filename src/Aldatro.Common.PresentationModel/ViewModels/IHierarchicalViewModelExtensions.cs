/*
 * Extension methods for searching a view model tree. Ancestor lookup delegates to FindAncestor.
 * Descendant searches run a recursive pre-order walk in which a classifier decides, for each node,
 * whether to include it and whether to go on into its children, stop below it, or abort the whole
 * search. An aborted search returns an empty sequence instead of partial results. The default for
 * visiting the starting node differs: false for the classification overload and true for the bool
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aldatro.Common.PresentationModel.ViewModels;

public static class _IHierarchicalViewModelExtensions
{
    public static TViewModel FindAncestorOfType<TViewModel>(
        this IHierarchicalViewModel self,
        bool includeCurrent = false)
        where TViewModel : IHierarchicalViewModel
    {
        // A node matches when it is assignable to TViewModel. includeCurrent lets the starting
        // node itself match.
        return (TViewModel)self.FindAncestor(vm => vm is TViewModel, includeCurrent);
    }

    public static IEnumerable<IViewModel> FindDescendants(
        this IHierarchicalViewModel self,
        Func<IViewModel, HierarchyVisitationClassification> classify,
        bool visitCurrent = false)
    {
        var includedViewModels = new List<IViewModel>();
        var visitation = FindDescendants(includedViewModels, self, classify, visitCurrent);
        // On abort, any items already collected are discarded and an empty sequence is returned.
        return visitation ? includedViewModels : Enumerable.Empty<IViewModel>();
    }

    public static IEnumerable<IViewModel> FindDescendants(
        this IHierarchicalViewModel self,
        Func<IViewModel, bool> classify,
        bool visitCurrent = true)
    {
        var includedViewModels = new List<IViewModel>();
        // The bool classifier is mapped to include-and-continue or exclude-and-continue, so this
        // overload always walks the whole subtree.
        var visitation = FindDescendants(
            includedViewModels,
            self,
            vm => classify(vm) ? HierarchyVisitationClassification.IncludeAndContinue : HierarchyVisitationClassification.ExcludeAndContinue,
            visitCurrent);
        return visitation ? includedViewModels : Enumerable.Empty<IViewModel>();
    }

    public static IEnumerable<TViewModel> FindDescendantsOfType<TViewModel>(
        this IHierarchicalViewModel self,
        bool visitCurrent = true)
        where TViewModel : IViewModel
    {
        // ToArray takes a snapshot, so later changes to the tree do not alter the returned
        // sequence.
        return self.FindDescendants(vm => vm is TViewModel, visitCurrent).Cast<TViewModel>().ToArray();
    }

    /// <summary>
    /// Returns false only when some node is classified as Abort, and that false propagates up
    /// through every recursive call. Children are visited in ChildViewModels order, each with
    /// visitCurrent set to true.
    /// </summary>
    public static bool FindDescendants(
        List<IViewModel> includedViewModels,
        IViewModel viewModel,
        Func<IViewModel, HierarchyVisitationClassification> classify,
        bool visitCurrent)
    {
        if (visitCurrent)
        {
            switch (classify(viewModel))
            {
                case HierarchyVisitationClassification.Abort:
                    return false;

                case HierarchyVisitationClassification.ExcludeAndContinue:
                    break;

                // The break variants return true without descending into the node's children, but
                // the node's siblings are still visited. Example: in a tree A→{B→{C}, D},
                // classifying B as IncludeAndBreak includes B, skips C and still visits D.
                case HierarchyVisitationClassification.ExlcudeAndBreak:
                    return true;

                case HierarchyVisitationClassification.IncludeAndBreak:
                    includedViewModels.Add(viewModel);
                    return true;

                case HierarchyVisitationClassification.IncludeAndContinue:
                    includedViewModels.Add(viewModel);
                    break;
            }
        }

        // A node that is not an IHierarchicalViewModel is treated as a leaf.
        var parent = viewModel as IHierarchicalViewModel;
        if (parent != null)
        {
            foreach (var child in parent.ChildViewModels)
            {
                if (!FindDescendants(includedViewModels, child, classify, true))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
