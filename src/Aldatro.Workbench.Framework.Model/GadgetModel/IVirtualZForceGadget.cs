namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using System;

    using Aldatro.Common.ZForce.Communication;


    /// <summary>
    /// Contains the service call available from a virtual ZForce gadget.
    /// </summary>
    public interface IVirtualZForceGadget : IVirtualGadget
    {
        /// <summary>
        /// The ZForceGadgetConnected and ZForceGadgetDisconnected events report changes to this
        /// connection state.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gives access to the underlying ZForce gadget that this virtual gadget represents.
        /// </summary>
        IZForceGadget GetZForceGadget();
        
        /// <summary>
        /// Occurs when the gadget has been connected.
        /// </summary>
        event EventHandler ZForceGadgetConnected;

        /// <summary>
        /// Occurs when the gadget has been disconnected.
        /// </summary>
        event EventHandler ZForceGadgetDisconnected;

        /// <summary>
        /// Occurs when the gadget changed.
        /// If not connected, this means, that it is no longer ID or name compatible with current gadget.
        /// If connected, this means, that it is no longer ID or name compatible with currently connected object.
        /// </summary>
        event EventHandler  ZForceGadgetChanged;

        /// <summary>
        /// Occurs when the gadget is changing.
        /// </summary>
        event EventHandler  ZForceGadgetChanging;
    }
}
