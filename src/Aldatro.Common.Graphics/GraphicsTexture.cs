/*
 * Wraps a native Direct3D 9 texture, which is either created empty with one level in the default
 * pool or loaded from a stream. It can save the texture to a PNG file. Width, Height and Format
 * read the level 0 description on every call.
 */
using SharpDX.Direct3D9;
using System.IO;

namespace Aldatro.Common.Graphics
{
    public class Texture : GraphicsResource
    {
        internal Texture(GraphicsDevice device, Format format, Usage usage, int width, int height)
            : this(device, new global::SharpDX.Direct3D9.Texture(device.D3DDevice, width, height, 1, Usage.Dynamic, format, device.DefaultPool))
        { }

        /// <summary>
        /// SharpDX loads the image data from the stream, so the size and format come from that
        /// image.
        /// </summary>
        public static Texture FromStream(GraphicsDevice device, Stream stream)
        {
            return new Texture(device, global::SharpDX.Direct3D9.Texture.FromStream(device.D3DDevice, stream));
        }

        internal Texture(GraphicsDevice device, global::SharpDX.Direct3D9.Texture d3dTexture)
            : base(device)
        {
            this.D3DTexture = d3dTexture;
        }

        public global::SharpDX.Direct3D9.Texture D3DTexture { get; private set; }

        public int Width { get { return this.D3DTexture.GetLevelDescription(0).Width; } }
        public int Height { get { return this.D3DTexture.GetLevelDescription(0).Height; } }
        public Format Format { get { return this.D3DTexture.GetLevelDescription(0).Format; } }

        /// <summary>
        /// Writes the texture in PNG format whatever extension filename has.
        /// </summary>
        public void ToFile(string filename)
        {
            global::SharpDX.Direct3D9.Texture.ToFile(this.D3DTexture, filename, ImageFileFormat.Png);
        }

        /// <summary>
        /// Disposes only the native texture.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DTexture.Dispose();
        }
    }
}
