/*
 * Typed channel whose Data event hides IChannel's, delivering TData instead.
 */
using System;

namespace Aldatro.Common.Model
{
    public interface IChannel<TData> : IChannel where TData : class, IChannelData
    {
        new event EventHandler<ChannelDataEventArgs<TData>> Data;
    }
}
