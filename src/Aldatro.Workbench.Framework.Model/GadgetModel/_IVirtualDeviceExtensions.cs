/*
 * Helpers for IVirtualDevice that find an output channel by exact id and build a readable display
 * name.
 */
using System.ComponentModel;
using System.Linq;

namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class _IVirtualDeviceExtensions
    {
        public static IVirtualChannel GetOutput(this IVirtualDevice self, string channelId)
        {
            return self.Outputs.FirstOrDefault(c => c.Id == channelId);
        }

        public static string GetDisplayName(this IVirtualDevice self)
        {
            // For example, gadget "G", device "D" and description "x" give "G.D (x)". A null
            // description gives just "G.D".
            var name = self.Gadget.Name + '.' + self.Name;
            if (self.Description != null)
                name += " (" + self.Description + ")";
            return name;
        }
    }
}
