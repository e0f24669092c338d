/*
 * Pairs an ASIC error identifier with a qualified flag, both fixed at construction.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
	public class AsicError
	{
		public AsicErrors Identifier { get; }
		public bool Qualified { get; }

		public AsicError(AsicErrors identifier, bool qualified)
		{
			Identifier = identifier;
			Qualified = qualified;
		}
	}
}
