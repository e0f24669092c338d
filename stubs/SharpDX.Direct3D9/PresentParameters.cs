// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;

namespace SharpDX.Direct3D9
{
    public class PresentParameters
    {
        public Format AutoDepthStencilFormat { get; set; }
        public int BackBufferCount { get; set; }
        public Format BackBufferFormat { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public bool Windowed { get; set; }
        public PresentFlags PresentFlags { get; set; }
    }
}
