/*
 * Base for wrappers tied to one GraphicsDevice. D3DDevice reads through to the device's native
 * DeviceEx on every access.
 */
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    public class GraphicsResource : ObservableBase
    {
        protected GraphicsResource(GraphicsDevice device)
        {
            this.Device = device;
        }

        public GraphicsDevice Device { get; private set; }
        public DeviceEx D3DDevice { get { return this.Device.D3DDevice; } }
    }
}
