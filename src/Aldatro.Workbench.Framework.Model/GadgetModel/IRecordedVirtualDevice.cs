namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System.Collections.Generic;

    /// <summary>
    /// A virtual device decorated with recorded channels.
    /// </summary>
    public interface IRecordedVirtualDevice : IVirtualDevice
    {
        /// <summary>
        /// Exposes this device's channels typed as recorded channels.
        /// </summary>
        new IEnumerable<IRecordedVirtualChannel> Channels {get; }
    }
}
