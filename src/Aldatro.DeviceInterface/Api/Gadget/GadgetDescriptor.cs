/*
 * Describes a gadget on offer: a label, whether it is busy, and how to connect to it.
 */
using System;
namespace Aldatro.DeviceInterface.Api.Gadget
{
    public class GadgetDescriptor
    {
        internal GadgetDescriptor(string description, bool isBusy, GadgetConnectionDescriptor connectionDescriptor)
        {
            this.Description = description;
            this.IsBusy = isBusy;
            this.GadgetConnectionDescriptor = connectionDescriptor;
        }

        public string Description { get; private set; }

        public bool IsBusy { get; private set; }

        public GadgetConnectionDescriptor GadgetConnectionDescriptor { get; private set; }

        /// <summary>
        /// Two descriptors are equal when they have the same exact type, the same Connector string
        /// and the same busy flag; Description plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            var other = (GadgetDescriptor) obj;
            return other.GadgetConnectionDescriptor.Connector == this.GadgetConnectionDescriptor.Connector &&
                   other.IsBusy == this.IsBusy;
        }

        /// <summary>
        /// Combines the description's hash with the busy flag taken as 0 or 1.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Description.GetHashCode() ^ Convert.ToInt32(this.IsBusy);
        }
    }
}
