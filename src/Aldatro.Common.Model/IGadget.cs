/*
 * Gadget node listing its devices and exposing an IsEnabledChanged event.
 */
using System;
using System.Collections.Generic;

namespace Aldatro.Common.Model
{
    public interface IGadget : INode
    {
        IEnumerable<IDevice> Devices { get; }

        event EventHandler IsEnabledChanged;
    }
}
