namespace Aldatro.Workbench.Framework.Model.GadgetModel
{
    using Aldatro.Common.ZForce.Communication;


    /// <summary>
    /// Contains the service calls available on a virtual ZForce device.
    /// </summary>
    public interface IVirtualZForceDevice : IVirtualDevice
    {
        /// <summary>
        /// These service calls reach the underlying ZForce digitizer and device objects.
        /// </summary>
        IZForceDigitizer GetZForceDigitizer();

        IZForceDevice GetZForceDevice();
    }
}
