namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;

    /// <summary>
    /// A virtual channel decorated with the ability to talk with a player for pausing and resuming.
    /// </summary>
    public interface IRecordedVirtualChannel : IVirtualChannel
    {
        bool IsPlaying { get; }
        IVirtualDevice SourceDevice { get; }
        /// <summary>
        /// These give the underlying device and channel that this recorded channel decorates.
        /// </summary>
        IVirtualChannel SourceChannel { get; }
        event EventHandler PlayingChanged;
    }
}
