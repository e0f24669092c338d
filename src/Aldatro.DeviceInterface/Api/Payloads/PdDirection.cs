/*
 * Flags for a PD's direction; both set together make ForwardAndBack.
 */
using System;

namespace Aldatro.DeviceInterface.Api.Payloads {

    [Flags]
    public enum PdDirection {
        None = 0,
        Forward = 1,
        Back = 2,
        ForwardAndBack = Forward | Back
    }
}
