namespace Aldatro.Workbench.Framework.Model
{
    /// <summary>
    /// Built-in IVirtualSourcesProjectItem component model used when interacting with the framework.
    /// </summary>
    public interface IVirtualSourcesProjectItem : IProjectItem
    {
        /// <summary>
        /// Selects the source device and channel together, by their virtual ids.
        /// </summary>
        void SetupVirtualSources(string virtualDeviceId, string virtualChannelId);
    }
}
