/*
 * Contract for diagnostics project items bound to a virtual source: the channel component, the
 * resolved gadget, its id, and selection of a source gadget by id.
 */
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    public interface IDiagnosticsProjectItem : IProjectItem
    {
        VirtualChannelComponent VirtualChannelComponent { get; }
        IVirtualGadget Gadget { get; }
        string VirtualGadgetId { get; }

        void SelectVirtualSourceGadget(string gadgetId);
    }
}
