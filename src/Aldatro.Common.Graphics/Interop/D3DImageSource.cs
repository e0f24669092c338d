/*
 * Wraps a GraphicsDevice render target as a WPF D3DImage. The constructor creates an A8R8G8B8
 * render target and binds its Direct3D 9 surface as the image's back buffer. BeginRender and
 * EndRender bracket each frame: the first activates the target and locks the image, and the second
 * marks the whole image dirty and unlocks it. Resize replaces the target, and Dispose releases it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Aldatro.Common.Graphics.Interop;
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics.Interop
{
    public class D3DImageSource : D3DImage, IDisposable
    {
        private RenderTarget renderTarget;

        private int backbufferWidth;

        private int backbufferHeight;

        public D3DImageSource(GraphicsDevice graphicsDevice, int backbufferWidth, int backbufferHeight)
        {
            GraphicsDevice = graphicsDevice;

            SetupRenderTarget(backbufferWidth, backbufferHeight);
        }

        public GraphicsDevice GraphicsDevice { get; }

        public RenderTarget RenderTarget
        {
            get { return renderTarget; }
        }

        /// <summary>
        /// Format and IsActive read the render target, so they throw once Dispose has cleared it.
        /// </summary>
        public Format Format
        {
            get { return renderTarget.Format; }
        }

        public bool IsActive
        {
            get { return renderTarget.IsActive; }
        }

        public void Dispose()
        {
            DeleteRenderTarget();
        }

        public void Resize(int backbufferWidth, int backbufferHeight)
        {
            SetupRenderTarget(backbufferWidth, backbufferHeight);
        }

        public void BeginRender()
        {
            renderTarget.Activate();

            Lock();
        }

        public void EndRender()
        {
            // The dirty rectangle is added while the image is still locked and covers the full
            // back buffer, so WPF refreshes every pixel.
            AddDirtyRect(new Int32Rect(0, 0, PixelWidth, PixelHeight));

            Unlock();
        }

        public BitmapSource GetBitmap()
        {
            return CopyBackBuffer();
        }

        private void SetupRenderTarget(int backbufferWidth, int backbufferHeight)
        {
            if (renderTarget != null)
            {
                DeleteRenderTarget();
            }

            this.backbufferWidth = backbufferWidth;
            this.backbufferHeight = backbufferHeight;

            // If creation fails for any reason, the size is rounded up to a square power of two
            // and creation is retried once; a second failure propagates.
            try
            {
                renderTarget = GraphicsDevice.CreateRenderTarget(this.backbufferWidth, this.backbufferHeight, Format.A8R8G8B8);
            }
            catch
            {
                AdjustBackbufferSize();

                renderTarget = GraphicsDevice.CreateRenderTarget(this.backbufferWidth, this.backbufferHeight, Format.A8R8G8B8);
            }

            // SetBackBuffer is only allowed while the D3DImage is locked.
            Lock();
            SetBackBuffer(D3DResourceType.IDirect3DSurface9, RenderTarget.D3DSurface.NativePointer);
            Unlock();
        }

        private void AdjustBackbufferSize()
        {
            // For example, 300 by 200 gives a largest side of 300, which is doubled from 1 up to
            // 512, so the target becomes 512 by 512; 0 by 0 becomes 1 by 1.
            int largestSide = Math.Max(backbufferWidth, backbufferHeight);

            int newSide = 1;

            while (largestSide > newSide)
            {
                newSide *= 2;
            }

            backbufferWidth = newSide;
            backbufferHeight = newSide;
        }

        private void DeleteRenderTarget()
        {
            if (renderTarget == null) return;

            renderTarget.Dispose();
            renderTarget = null;
        }
    }
}
