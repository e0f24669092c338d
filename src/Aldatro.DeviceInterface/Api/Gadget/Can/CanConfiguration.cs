/*
 * Enumerates CAN adapters through the Lawicel CANUSB library, returning at most the first one
 * found.
 */
using System.Collections.Generic;
using System.Text;
using Lawicel;
using Aldatro.DeviceInterface.Transport.Can;

namespace Aldatro.DeviceInterface.Api.Gadget.Can
{
    public class CanConfiguration
    {
        private readonly CanManager canManager;

        internal CanConfiguration(CanManager canManager)
        {
            this.canManager = canManager;
        }

        public IEnumerable<CanAdapter> GetCanAdapters()
        {
            var canAdapterList = new List<CanAdapter>();
            var adapter = new StringBuilder();
            // A result of 1 or more means an adapter id was written into the builder; 0 yields an
            // empty list and a negative value throws.
            int ret = CANUSB.canusb_getFirstAdapter(adapter, adapter.MaxCapacity);

            if (ret >= 1)
            {
                canAdapterList.Add(new LawicelCanAdapter(adapter.ToString(), this.canManager));
            }
            else if (ret < 0)
            {
                throw new DeviceInterfaceException("Failed enumerating can adapter");
            }

            return canAdapterList;
        }
    }
}
