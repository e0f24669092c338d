namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;
    using System.Collections.Generic;

    using Aldatro.Common.Model.Enums;

    /// <summary>
    /// Defines a virtual device.
    /// </summary>
    public interface IVirtualDevice
    {                           
        /// <summary>
        /// Gets the device id.
        /// </summary>
        string  Id { get; }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        string  Name { get; }

        /// <summary>
        /// Gets the device description.
        /// </summary>
        string  Description { get; }

        /// <summary>
        /// Gets the owner virtual gadget.
        /// </summary>
        IVirtualGadget Gadget { get; }   //Polymorphism up to gadget implementation is allowed

        /// <summary>
        /// Gets all properties for this device. They are actually channels.
        /// </summary>
        IEnumerable<IVirtualChannel> Outputs  { get; }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        DeviceType? Type { get; }   

        /// <summary>
        /// Occurs before device is removed.
        /// </summary>
        event EventHandler Removing;

        /// <summary>
        /// Occurs after device has been removed.
        /// </summary>
        event EventHandler Removed;
    }
}
