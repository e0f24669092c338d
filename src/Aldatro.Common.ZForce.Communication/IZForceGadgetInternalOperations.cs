/*
 * A contract with a single NotifyDisconnected call, kept separate from IZForceGadget.
 */
namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceGadgetInternalOperations
    {
        void NotifyDisconnected();
    }
}
