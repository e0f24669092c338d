/*
 * Serializes a workspace node tree into a JObject, recursing through ChildNodes so that each child
 * appears nested in its parent's Children array.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class IWorkspaceNodeExtensions
    {
        public static JObject ToJson(this IWorkspaceNode self)
        {
            // Type records the runtime class name rather than an interface name, so each subclass
            // shows its own name.
            var json = new JObject
                       {
                           { "Type", self.GetType().Name },
                           { "Id", self.Id },
                           { "Name", self.Name },
                           { "Children", new JArray(self.ChildNodes.Select(c => ToJson(c))) }
                       };
            return json;
        }
    }
}
