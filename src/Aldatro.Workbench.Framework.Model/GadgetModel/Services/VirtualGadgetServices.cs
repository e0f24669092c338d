/*
 * Providers are registered and unregistered at runtime. Every lookup walks a fresh copy of all
 * providers' gadgets, in registration order. Provider events are raised again with this service as
 * the sender, and CompleteCreateGadgetRequest raises its completion event directly.
 */
namespace Aldatro.Workbench.Framework.Model.GadgetModel.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Gathers the virtual gadgets of the registered providers and passes the create-gadget requests on.
    /// </summary>
    [Export(typeof(IVirtualGadgetServices))]
    public class VirtualGadgetServices : IVirtualGadgetServices
    {
        #region Fields

        /// <summary>
        /// Not locked; readers copy it with ToArray before walking it.
        /// </summary>
        private readonly List<IVirtualGadgetProvider> providers = new List<IVirtualGadgetProvider>();

        #endregion
        #region Properties

        public IEnumerable<IVirtualGadget> VirtualGadgets
        {
            // Each call builds a new array, so an array already returned does not change when
            // providers are added or removed later.
            get { return this.providers.ToArray().SelectMany(p => p.VirtualGadgets).ToArray(); }
        }

        #endregion
        #region Events

        public event EventHandler<IVirtualGadget> GadgetAdded;

        public event EventHandler<string> CreateGadgetRequested;

        public event EventHandler<CreateGadgetRequestCompletedEventArgs> CreateGadgetRequestCompleted;

        #endregion

        public IVirtualGadget FindVirtualGadgetById(string gadgetId)
        {
            // The first gadget whose Id equals gadgetId by ordinal comparison.
            return this.VirtualGadgets.FirstOrDefault(g => string.Equals(g.Id, gadgetId));
        }

        public IVirtualDevice FindVirtualDeviceById(string deviceId)
        {
            // Searches the devices of every gadget and returns the first one whose id matches.
            return this.VirtualGadgets.SelectMany(g => g.Devices).FirstOrDefault(d => string.Equals(d.Id, deviceId));
        }

        public IVirtualGadgetProvider FindVirtualGadgetProviderByName(string providerName)
        {
            return this.providers.ToArray().FirstOrDefault(p => string.Equals(p.Name, providerName));
        }

        /// <summary>
        /// There is no duplicate check: adding the same instance twice subscribes it twice, so its
        /// events are raised again twice.
        /// </summary>
        public void RegisterVirtualGadgetProvider(IVirtualGadgetProvider provider)
        {
            this.providers.Add(provider);
            provider.GadgetAdded += this.OnGadgetAdded;
            provider.CreateGadgetRequested += this.OnCreateGadgetRequested;
        }

        public void UnregisterVirtualGadgetProvider(string providerId)
        {
            // Removes every provider with that id; ToArray lets the list be changed inside the
            // loop.
            foreach (var provider in this.providers.Where(p => string.Equals(p.Id, providerId)).ToArray())
            {
                provider.GadgetAdded -= this.OnGadgetAdded;
                provider.CreateGadgetRequested -= this.OnCreateGadgetRequested;
                this.providers.Remove(provider);
            }
        }

        public void CompleteCreateGadgetRequest(string name, string connectionDescription)
        {
            this.CreateGadgetRequestCompleted.Raise(this, new CreateGadgetRequestCompletedEventArgs(name, connectionDescription));
        }

        private void OnGadgetAdded(object sender, IVirtualGadget gadget)
        {
            this.GadgetAdded.Raise(this, gadget);
        }

        private void OnCreateGadgetRequested(object sender, string connectionDescriptor)
        {
            this.CreateGadgetRequested.Raise(this, connectionDescriptor);
        }
    }
}
