namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A capability that a gadget may have (IZForceGadget.HasCapability); no caller names one yet.
    /// </summary>
    public enum GadgetCapability
    {
    }
}
