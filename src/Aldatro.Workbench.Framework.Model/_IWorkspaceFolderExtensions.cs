/*
 * Navigation helpers for workspace folder trees. They resolve a slash-separated path one segment
 * at a time and find sub-folders and siblings by case-insensitive name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Framework.Model
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class _IWorkspaceFolderExtensions
    {
        /// <summary>
        /// A null or empty path returns self, and leading and trailing slashes are trimmed. For
        /// example, "a/b/" becomes "a/b", splits into "a" and "b", finds sub-folder a and recurses
        /// with "b"; any missing segment returns null.
        /// </summary>
        public static IWorkspaceFolder FindFolder(this IWorkspaceFolder self, string path)
        {
            if (path == null) 
                return self;
            path = path.Trim('/');
            // Limiting the split to two parts keeps the rest of the path intact for the recursive
            // call.
            var path1 = path.Split(new[] {'/'}, 2);
            var rootName = path1.First();
            if (string.IsNullOrWhiteSpace(rootName))
                return self;
            var folder = self.GetSubFolderByName(rootName);
            if (folder == null)
                return null;
            // For the last segment, rest is null, and the recursive call then returns that folder
            // itself.
            var rest = path1.Skip(1).FirstOrDefault();
            folder = folder.FindFolder(rest);
            return folder;
        }

        public static IWorkspaceFolder GetSubFolderByName(this IWorkspaceFolder self, string name)
        {
            return self.SubFolders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Yields nothing for a root folder. Exclusion of the current folder compares by reference.
        /// </summary>
        public static IEnumerable<IWorkspaceFolder> GetSiblingFolders(this IWorkspaceFolder self, bool includeCurrent = false)
        {
            if (self.Parent == null)
                yield break;
            foreach (var folder in self.Parent.SubFolders)
            {
                if (includeCurrent || folder != self)
                {
                    yield return folder;
                }
            }
        }

        public static bool HasSiblingWithName(this IWorkspaceFolder self, string name)
        {
            return self.GetSiblingFolders().Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool HasSubFolderWithName(this IWorkspaceFolder self, string name)
        {
            return self.SubFolders.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

    }
}
