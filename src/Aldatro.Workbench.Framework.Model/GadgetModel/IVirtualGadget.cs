namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines a virtual gadget that can be connected to a provider that supports it.
    /// </summary>
    public interface IVirtualGadget
    {
        /// <summary>
        /// Gets the gadget id.
        /// </summary>
        string  Id { get; }

        /// <summary>
        /// Gets the gadget name.
        /// </summary>
        string  Name { get; }   

        /// <summary>
        /// Gets virtual devices with its output properties.
        /// </summary>
        IEnumerable<IVirtualDevice> Devices { get; }

        /// <summary>
        /// Occurs before gadget is removed.
        /// </summary>
        event EventHandler Removing;

        /// <summary>
        /// Occurs after gadget has been removed.
        /// </summary>
        event EventHandler Removed;
    }
}
