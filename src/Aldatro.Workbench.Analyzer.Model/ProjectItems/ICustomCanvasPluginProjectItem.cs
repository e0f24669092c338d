/*
 * Contract for a virtual-channel component item that is told, through two notify calls, of a
 * channel's data format descriptor and its data.
 */
using Aldatro.Common.Model.Channels;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems     
{
    public interface ICustomCanvasPluginProjectItem : IVirtualChannelComponentProjectItem
    {
        void NotifyDataFormatDescriptorChanged(ChannelDataFormatDescriptor dataFormatDescriptor);
        void NotifyData(Aldatro.Common.Model.IChannelData data);
    }
}
