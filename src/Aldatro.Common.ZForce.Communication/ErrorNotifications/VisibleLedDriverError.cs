/*
 * Immutable pair of a visible LED driver error identifier and its qualified bit, both set once by
 * the constructor.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    public class VisibleLedDriverError
    {
        public VisibleLedDriverErrors Identifier { get; }
        public bool Qualified { get; }

        public VisibleLedDriverError(VisibleLedDriverErrors identifier, bool qualified)
        {
            this.Identifier = identifier;
            this.Qualified = qualified;
        }
    }
}
