/*
 * Builds a slash-joined path for a project item by appending its Name to its Path.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aldatro.Workbench.Framework.Model
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class _IProjectItemExtensions
    {
        public static string GetFullPath(this IProjectItem self)
        {
            return self.Path + '/' + self.Name;
        }
    }
}
