// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;

namespace SharpDX.Direct3D9
{
    public class Surface : IDisposable
    {
        internal Surface(int width, int height, Format format)
        {
            Description = new SurfaceDescription(width, height, format);
        }

        public SurfaceDescription Description { get; }

        /// <summary>No native surface stands behind the stand-in.</summary>
        public IntPtr NativePointer
        {
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// Both factories ignore the multisample, lockable, usage and discard arguments and
        /// allocate no memory, keeping only size and format, unlike Direct3D 9.
        /// </summary>
        public static Surface CreateRenderTargetEx(DeviceEx device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable, Usage usage)
        {
            return new Surface(width, height, format);
        }

        public static Surface CreateDepthStencil(DeviceEx device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool discard)
        {
            return new Surface(width, height, format);
        }

        public void Dispose()
        {
        }
    }

    public struct SurfaceDescription
    {
        internal SurfaceDescription(int width, int height, Format format)
        {
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; }
        public int Height { get; }
        public Format Format { get; }
    }
}
