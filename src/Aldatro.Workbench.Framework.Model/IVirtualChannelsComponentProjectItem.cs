namespace Aldatro.Workbench.Framework.Model
{
    using Aldatro.Workbench.Framework.Model.Components;

    /// <summary>
    /// Built-in IVirtualChannelsComponentProjectItem component model used when interacting with the framework.
    /// </summary>
    public interface IVirtualChannelsComponentProjectItem : IVirtualSourcesProjectItem
    {
        VirtualChannelsComponent VirtualChannelsComponent { get; }

        bool IsChannelInCorrectMode { get; }

        /// <summary>
        /// The enable flag defaults to true, so a call with no argument requests enabling.
        /// </summary>
        void SetDeviceModeToChannelModeExclusive(bool enable = true);
    }
}
