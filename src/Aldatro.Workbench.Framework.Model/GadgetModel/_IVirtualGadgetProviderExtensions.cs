/*
 * Search helpers over an IVirtualGadgetProvider's gadgets by id, using ordinal, case-sensitive
 * comparison and returning null when nothing matches.
 */
using System.ComponentModel;
using System.Linq;

namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class _IVirtualGadgetProviderExtensions
    {
        public static IVirtualGadget FindVirtualGadgetById(this IVirtualGadgetProvider self, string gadgetId)
        {
            return self.VirtualGadgets.FirstOrDefault(g => string.Equals(g.Id, gadgetId));
        }

        public static IVirtualDevice FindVirtualDeviceById(this IVirtualGadgetProvider self, string deviceId)
        {
            // Flattens the devices of every gadget and returns the first device with the id, so a
            // duplicate id resolves to the device in the earliest gadget.
            return self.VirtualGadgets.SelectMany(g => g.Devices).FirstOrDefault(d => string.Equals(d.Id, deviceId));
        }

    }
}
