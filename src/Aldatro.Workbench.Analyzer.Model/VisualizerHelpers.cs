using System;
using System.Threading.Tasks;

using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;

using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Analyzer.Model
{
    static class VisualizerHelpers
    {
        #region Device Settings Helpers

        /// <summary>
        /// Gets the device resolution of the current device that the <see cref="VirtualChannelComponent"/> is paired to.
        /// </summary>
        /// <param name="virtualChannel">The virtual channel.</param>
        /// <result>
        /// Vector3D that contains the 3 device resolution values, if those doesn't exist it will return vector with three zeros.
        /// </result>
        public static async Task<System.Windows.Media.Media3D.Vector3D> GetDeviceResolution(VirtualChannelComponent virtualChannel)
        {
            // Any source that is not a zForce digitizer gets the zero vector, the same result as a
            // failed request.
            ZForceDigitizer digitizer = (virtualChannel.GetVirtualSourceDevice() as IVirtualZForceDevice)
                ?.GetZForceDevice() as ZForceDigitizer;
            if (digitizer == null)
            {
                return new System.Windows.Media.Media3D.Vector3D();
            }

            // Exceptions from the request are caught and produce the zero vector. Callers cannot
            // tell a failure apart from a zero resolution.
            try
            {
                ResolutionData resolutionData = await digitizer.GetDeviceResolutionAsyncSafe();
                if (resolutionData != null)
                {
                    // Each missing axis becomes 0 on its own, so a partial reply mixes real values
                    // with zeros.
                    double x = resolutionData.X ?? 0;
                    double y = resolutionData.Y ?? 0;
                    double z = resolutionData.Z ?? 0;

                    return new System.Windows.Media.Media3D.Vector3D(x, y, z);
                }
            }
            catch (Exception)
            {
            }
            return new System.Windows.Media.Media3D.Vector3D();
        }

        #endregion
    }
}
