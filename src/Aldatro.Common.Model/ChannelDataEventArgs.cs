using System;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Event arguments carrying channel data.
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    public class ChannelDataEventArgs<TData> : EventArgs where TData : class, IChannelData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelDataEventArgs{TData}"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ChannelDataEventArgs(TData data)
        {
            // Stored as given; a null value is not rejected, and the value cannot be replaced
            // afterwards.
            Data = data;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public TData Data { get; private set; }
    }
}
