/*
 * Navigation helpers for the workspace folder tree. FindFolderViewModel resolves a slash-separated
 * path one segment at a time, recursing into the matching subfolder. Names are matched with
 * ordinal, case-insensitive comparison throughout. The sibling helpers lazily enumerate the
 * parent's subfolders and yield nothing for a folder without a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

public static class _IWorkspaceFolderViewModelExtensions
{
    public static IWorkspaceFolderViewModel FindFolderViewModel(
        this IWorkspaceFolderViewModel self,
        string path)
    {
        // A null path means this folder; the recursion depends on this, because the last segment
        // leaves the remainder null.
        if (path == null)
        {
            return self;
        }

        // Trimming outer slashes makes "/a/b/" and "a/b" resolve the same way.
        path = path.Trim('/');

        // Splits at most once: "a/b/c" gives "a" and "b/c", and the recursive call handles the
        // rest. For "a//b" the remainder "/b" is trimmed to "b".
        var tokens = path.Split(new[] { '/' }, 2);

        var firstToken = tokens.First();

        // An empty or all-slash path resolves to this folder, and so does a whitespace first
        // segment such as " /b".
        if (string.IsNullOrWhiteSpace(firstToken))
        {
            return self;
        }

        var subFolderViewModel = self.GetSubFolderViewModelByName(firstToken);

        if (subFolderViewModel == null)
        {
            // Any segment without a match makes the whole lookup return null.
            return null;
        }

        var remainder = tokens.Skip(1).FirstOrDefault();

        subFolderViewModel = subFolderViewModel.FindFolderViewModel(remainder);

        return subFolderViewModel;
    }

    public static IWorkspaceFolderViewModel GetSubFolderViewModelByName(
        this IWorkspaceFolderViewModel self,
        string name)
    {
        // If several subfolders differ only by case, the first one in SubFolderViewModels wins.
        return self.SubFolderViewModels.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static IEnumerable<IWorkspaceFolderViewModel> GetSiblingFolderViewModel(
        this IWorkspaceFolderViewModel self,
        bool includeCurrent = false)
    {
        if (self.ParentFolderViewModel == null)
        {
            yield break;
        }

        foreach (var f in self.ParentFolderViewModel.SubFolderViewModels)
        {
            // != on an interface type compares references, so includeCurrent decides whether self
            // itself is yielded.
            if (includeCurrent || f != self)
            {
                yield return f;
            }
        }
    }

    public static bool HasSiblingViewModelWithName(this IWorkspaceFolderViewModel self, string name)
    {
        // Excludes self, so a folder's own name never counts as a sibling clash.
        return self.GetSiblingFolderViewModel().Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static bool HasSubFolderViewModelWithName(this IWorkspaceFolderViewModel self, string name)
    {
        return self.SubFolderViewModels.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
