/*
 * Workspace-level project lookups by id, type id or name. Each lookup is case-insensitive and
 * returns the first match or null, and the Has predicates are built on them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Framework.Model
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class _IWorkspaceExtensions
    {
        public static IProject GetProjectById(this IWorkspace self, string id)
        {
            // Ordinal ignore-case comparison, so "ABC" and "abc" match.
            return self.Projects.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public static IProject GetProjectByTypeId(this IWorkspace self, string typeId)
        {
            return self.Projects.FirstOrDefault(p => string.Equals(p.TypeId, typeId, StringComparison.OrdinalIgnoreCase));
        }

        public static IProject GetProjectByName(this IWorkspace self, string name)
        {
            return self.Projects.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool HasProjectWithId(this IWorkspace self, string id)
        {
            return self.GetProjectById(id) != null;
        }

        public static bool HasProjectWithTypeId(this IWorkspace self, string id)
        {
            return self.GetProjectByTypeId(id) != null;
        }

        public static bool IsProjectWithTypeIdUnique(this IWorkspace self, string id)
        {
            // True only when a project with the type id exists and that first match has
            // UniqueTypeId set. The lookup runs twice.
            return self.GetProjectByTypeId(id) != null && self.GetProjectByTypeId(id).UniqueTypeId;
        }

        public static bool HasProjectWithName(this IWorkspace self, string name)
        {
            return self.GetProjectByName(name) != null;
        }

    }
}
