/*
 * Event data carrying one IChannelData item; the constructor stores it without a null check.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;
    using Aldatro.Common.Model;

    public class OnDataEventArgs : EventArgs
    {
        public OnDataEventArgs(IChannelData data)
        {
            Data = data;
        }

        public IChannelData Data { get; private set; }
    }
}
