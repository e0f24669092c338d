/*
 * An off-screen colour surface paired with its own D24S8 depth-stencil surface of the same size,
 * both created on the GraphicsDevice's native device. Activate binds both, and
 * GraphicsDevice.SetRenderTarget calls it for any non-null target.
 */
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    public class RenderTarget : GraphicsResource
    {
        internal RenderTarget(GraphicsDevice device, int width, int height, Format format)
            : this(device, CreateD3DSurface(device, width, height, format), CreateD3DDepthStenilSurface(device, width, height))
        { }

        internal RenderTarget(GraphicsDevice device, Surface d3dSurface, Surface d3dDepthStencilSurface)
            : base(device)
        {
            this.D3DSurface = d3dSurface;
            this.D3DDepthStencilSurface = d3dDepthStencilSurface;
        }

        public Surface D3DSurface { get; private set; }
        public Surface D3DDepthStencilSurface { get; private set; }
        public int Width { get { return this.D3DSurface.Description.Width; } }
        public int Height { get { return this.D3DSurface.Description.Height; } }
        public Format Format { get { return this.D3DSurface.Description.Format; } }

        /// <summary>
        /// The casts to object compare references: the wrapper returned for slot 0 against
        /// D3DSurface.
        /// </summary>
        public bool IsActive { get { return (object)Device.D3DDevice.GetRenderTarget(0) == (object)D3DSurface; } }

        /// <summary>
        /// The depth surface is bound together with the colour surface, so depth testing uses a
        /// buffer the same size as this target instead of the back buffer's.
        /// </summary>
        public void Activate()
        {
            this.D3DDevice.SetRenderTarget(0, this.D3DSurface);
            this.D3DDevice.DepthStencilSurface = this.D3DDepthStencilSurface;
        }

        /// <summary>
        /// Disposes both surfaces this target owns and leaves the device alone.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DSurface?.Dispose();
            this.D3DDepthStencilSurface?.Dispose();
        }

        /// <summary>
        /// Both surfaces use no multisampling and pass true for lockable, which allows them to be
        /// locked for CPU access.
        /// </summary>
        private static Surface CreateD3DSurface(GraphicsDevice device, int width, int height, Format format)
        {
            return Surface.CreateRenderTargetEx(device.D3DDevice, width, height, format, MultisampleType.None, 0, true, Usage.None);
        }

        private static Surface CreateD3DDepthStenilSurface(GraphicsDevice device, int width, int height)
        {
            return Surface.CreateDepthStencil(device.D3DDevice, width, height, Format.D24S8, MultisampleType.None, 0, true);
        }
    }
}
