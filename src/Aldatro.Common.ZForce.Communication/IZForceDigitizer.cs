/*
 * A digitizer device whose data stream, mode and LED level are read and set through properties,
 * with two change events and an asynchronous query for modes.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Aldatro.Common.Model;

namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceDigitizer : IZForceDevice
    {
        bool                                    IsDataStreamEnabled { get; set; }
        DigitizerMode                           Mode                { get; set; }
        /// <summary>
        /// Nullable, so a level can be absent. No change event is declared for it, unlike the other
        /// two settable properties.
        /// </summary>
        byte?                                   FixedLedLevel       { get; set; }

        /// <summary>
        /// Supported modes arrive asynchronously as a Task, while Mode itself is read and set
        /// synchronously.
        /// </summary>
        Task<IEnumerable<DigitizerMode>>        GetSupportedModesAsync();
        event EventHandler                      IsDataStreamEnabledChanged;
        event EventHandler                      ModeChanged;
    }
}
