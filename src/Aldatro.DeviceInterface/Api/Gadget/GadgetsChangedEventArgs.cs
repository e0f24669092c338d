/*
 * Carries the gadget descriptors of a change; ToArray copies them so later changes to the source
 * sequence do not alter the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.DeviceInterface.Api.Gadget
{
    public class GadgetsChangedEventArgs : EventArgs
    {
        public GadgetsChangedEventArgs(IEnumerable<GadgetDescriptor> gadgetDescriptors)
        {
            GadgetDescriptors = gadgetDescriptors.ToArray();
        }

        public GadgetDescriptor[] GadgetDescriptors { get; private set; }
    }
}
