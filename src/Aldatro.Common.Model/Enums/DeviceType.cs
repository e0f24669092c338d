using System;

namespace Aldatro.Common.Model.Enums
{
    /// <summary>
    /// Defines type of the device.
    /// </summary>
    [Obsolete("Use Aldatro.Common.Model.DeviceModel's descendants instead.")]
    public enum DeviceType
    {
        /// <summary>
        /// Unknown device.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// zForce Core.
        /// </summary>
        Core,

        /// <summary>
        /// zForce Plus.
        /// </summary>
        Plus,

        /// <summary>
        /// zForce AIR.
        /// </summary>
        Air,

        /// <summary>
        /// Lighting.
        /// </summary>
        Lighting,

        /// <summary>
        /// The platform of a gadget.
        /// </summary>
        Platform,

        Blob,

        Radius,

        /// <summary>
        /// Any device (for what all devices support).
        /// </summary>
        AllDevices,

        /// <summary>
        /// An alias of AllDevices (8).
        /// </summary>
        All = AllDevices,

        /// <summary>
        /// Implicit numbering continues after the alias, so None is 9. Inserting a member earlier
        /// renumbers every member after it.
        /// </summary>
        None,

        /// <summary>
        /// Zforce, ZforceTc, GestureDevice and Duo all equal Core (1) and cannot be told apart by
        /// value.
        /// </summary>
        Zforce = Core,

        ZforceTc = Core,

        ZforceAir = Air,

        Hover = Air,

        GestureDevice = Core,

        Duo = Core,
    }
}
