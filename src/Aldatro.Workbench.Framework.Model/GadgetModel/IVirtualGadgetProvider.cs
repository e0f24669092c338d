namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;


    /// <summary>
    /// Defines the public interface of a gadget provider.
    /// </summary>
    public interface IVirtualGadgetProvider
    {
        /// <summary>
        /// Gets the provider id.
        /// The name must correspond with the roll/export name of the implementing POCO class.
        /// </summary>
        string  Id { get; }

        /// <summary>
        /// Gets the provider name.
        /// </summary>
        string  Name { get; }

        /// <summary>
        /// Gets or sets a value indicating whether new gadgets should automatically replace old gadgets.
        /// If a user adds a new device of type already encountered, the provider itself should decide whether to replace an old similar gadget or add the device to its list of gadgets.
        /// This setting is applied by the provider implementation, not the client code.
        /// </summary>
        bool    AutoReassociateSimilarGadgets { get; set; }

        /// <summary>
        /// Gets virtual gadgets associated with this provider.
        /// </summary>
        IEnumerable<IVirtualGadget> VirtualGadgets { get; }

        /// <summary>
        /// Occurs when a new <see cref="IVirtualGadget"> gadget</see> has been added by the provider.
        /// </summary>
        event EventHandler<IVirtualGadget>  GadgetAdded;

        /// <summary>
        /// Occurs when a gadget is requested by the provider via <see cref="IVirtualGadgetServices"/>.
        /// </summary>
        event EventHandler<string>          CreateGadgetRequested;
    }
}
