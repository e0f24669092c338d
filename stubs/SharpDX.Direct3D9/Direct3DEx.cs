// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpDX.Direct3D9
{
    public class Direct3DEx : IDisposable
    {
        /// <summary>One adapter for each screen, showing that screen's size.</summary>
        public IList<AdapterInformation> Adapters
        {
            get { return Screen.AllScreens.Select(screen => new AdapterInformation(new DisplayMode(screen.Bounds.Width, screen.Bounds.Height))).ToList(); }
        }

        /// <summary>
        /// Releases nothing here, unlike SharpDX, which releases the Direct3D object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AdapterInformation
    {
        internal AdapterInformation(DisplayMode currentDisplayMode)
        {
            CurrentDisplayMode = currentDisplayMode;
        }

        public DisplayMode CurrentDisplayMode { get; }
    }

    public struct DisplayMode
    {
        internal DisplayMode(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
