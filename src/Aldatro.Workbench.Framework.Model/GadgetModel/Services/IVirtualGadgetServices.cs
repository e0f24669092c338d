namespace Aldatro.Workbench.Framework.Model.GadgetModel.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Models connecting to physical gadgets.
    /// </summary>
    public interface IVirtualGadgetServices
    {
        /// <summary>
        /// Gets all virtual gadgets for all providers with support.
        /// Default value: null.
        /// </summary>
        IEnumerable<IVirtualGadget> VirtualGadgets { get; }

        /// <summary>
        /// Occurs when a gadget has been added by a provider.
        /// </summary>
        event EventHandler<IVirtualGadget> GadgetAdded;

        /// <summary>
        /// Occurs when a gadget is requested by a provider.
        /// </summary>
        event EventHandler<string> CreateGadgetRequested;

        /// <summary>
        /// Occurs when the caller has completed processing the CreateGadgetRequest that was received
        /// and returned the result of the processing to the service.
        /// </summary>
        event EventHandler<CreateGadgetRequestCompletedEventArgs> CreateGadgetRequestCompleted;

        /// <summary>
        /// Finds the virtual gadget with specified identifier.
        /// </summary>
        /// <param name="gadgetId">
        /// The gadget identifier.
        /// </param>
        /// <returns>
        /// The <see cref="IVirtualGadget"/>.
        /// </returns>
        IVirtualGadget FindVirtualGadgetById(string gadgetId);

        /// <summary>
        /// Finds the virtual device with specified identifier.
        /// </summary>
        /// <param name="deviceId">
        /// The device identifier.
        /// </param>
        /// <returns>
        /// The <see cref="IVirtualDevice"/>.
        /// </returns>
        IVirtualDevice FindVirtualDeviceById(string deviceId);

        /// <summary>
        /// Finds the virtual gadget provider with specified provider.
        /// </summary>
        /// <param name="providerName">
        /// The provider name.
        /// </param>
        /// <returns>
        /// The <see cref="IVirtualGadgetProvider"/>.
        /// </returns>
        IVirtualGadgetProvider FindVirtualGadgetProviderByName(string providerName);

        /// <summary>
        /// Registering a provider lets its gadgets appear in VirtualGadgets and lets its
        /// GadgetAdded and CreateGadgetRequested events surface through this service.
        /// </summary>
        void RegisterVirtualGadgetProvider(IVirtualGadgetProvider provider);

        /// <summary>
        /// Unregistration is by provider id, matching IVirtualGadgetProvider.Id, not by instance,
        /// and not by name as in FindVirtualGadgetProviderByName.
        /// </summary>
        void UnregisterVirtualGadgetProvider(string providerId);

        /// <summary>
        /// Completes a CreateGadget process.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="connectionDescription">
        /// The connection description.
        /// </param>
        void CompleteCreateGadgetRequest(string name, string connectionDescription);
    }
}
