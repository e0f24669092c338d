/*
 * Event data that carries the gadget a connection or disconnection event concerns.
 */
using System;

namespace Aldatro.Common.ZForce.Communication
{
	public class ZForceGadgetConnectionEventArgs : EventArgs
	{

		public ZForceGadgetConnectionEventArgs(IZForceGadget gadget)
		{
			Gadget = gadget;
		}

		public IZForceGadget Gadget { get; private set; }
	}
}
