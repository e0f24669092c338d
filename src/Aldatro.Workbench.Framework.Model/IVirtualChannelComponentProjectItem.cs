namespace Aldatro.Workbench.Framework.Model
{
    using Aldatro.Workbench.Framework.Model.Components;

    /// <summary>
    /// Built-in IVirtualChannelComponentProjectItem component model used when interacting with the framework.
    /// </summary>
    public interface IVirtualChannelComponentProjectItem : IVirtualSourcesProjectItem
    {
        VirtualChannelComponent VirtualChannelComponent { get; }

        bool IsChannelInCorrectMode { get; }

        /// <summary>
        /// Takes no enable flag, unlike the one on IVirtualChannelsComponentProjectItem.
        /// </summary>
        void SetDeviceModeToChannelModeExclusive();
    }
}
