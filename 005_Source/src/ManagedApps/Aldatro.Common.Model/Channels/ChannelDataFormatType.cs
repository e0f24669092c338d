using System;

namespace Aldatro.Common.Model.Channels
{
    [Flags]
    public enum ChannelDataFormatType : byte
    {
        Unknown = 0,

        Signals = 0x01,

        Detection = 0x02,

        Gestures = 0x03,

        SignalsFormat = Signals,
    }
}
