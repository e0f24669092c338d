namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceGadgetInternalOperations
    {
    }
}
