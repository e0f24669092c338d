namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;

    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;


    /// <summary>
    /// Defines a virtual channel.
    /// </summary>
    public interface IVirtualChannel
    {
        /// <summary>
        /// Gets the channel id.
        /// </summary>
        string  Id                      { get; }

        /// <summary>
        /// Gets the channel name.
        /// </summary>
        string  Name                    { get; }

        /// <summary>
        /// Gets a value indicating whether the channel is active.
        /// </summary>
        bool    IsActive                { get; }

        /// <summary>
        /// Gets the owner virtual device.
        /// </summary>
        IVirtualDevice Device           { get; }

        /// <summary>
        /// Gets the channel data type.
        /// </summary>
        ChannelDataType? DataType       { get; }

        /// <summary>
        /// Gets the channel data format descriptor.
        /// </summary>
        ChannelDataFormatDescriptor DataFormatDescriptor { get; }

        /// <summary>
        /// Occurs when the channel returns a data.
        /// </summary>
        event EventHandler<ChannelDataEventArgs<IChannelData>> Data;

        /// <summary>
        /// Occurs when the data format description is changed.
        /// </summary>
        event EventHandler DataFormatDescriptorChanged;

        /// <summary>
        /// Occurs when the channel is being removed from device.
        /// </summary>
        event EventHandler Removing;

        /// <summary>
        /// Occurs when the channel has been removed from device.
        /// </summary>
        event EventHandler Removed;

        /// <summary>
        /// Occurs when the channel state has changed or an request to change the state has been performed successfully.
        /// </summary>
        event EventHandler IsActiveChanged;
    }
}
