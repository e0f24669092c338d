// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;
using System.Buffers.Binary;
using System.IO;

namespace SharpDX.Direct3D9
{
    public class Texture : IDisposable
    {
        private readonly SurfaceDescription description;

        public Texture(DeviceEx device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        {
            description = new SurfaceDescription(width, height, format);
        }

        /// <summary>Reads only the size from a PNG header; the pixels are not decoded, since nothing is drawn.</summary>
        public static Texture FromStream(DeviceEx device, Stream stream)
        {
            var header = new byte[24];
            var isPng = stream.ReadAtLeast(header, header.Length, false) == header.Length && header[1] == 'P' && header[2] == 'N' && header[3] == 'G';
            var width = isPng ? BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)) : 0;
            var height = isPng ? BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)) : 0;
            return new Texture(device, width, height, 1, Usage.None, Format.A8R8G8B8, Pool.Default);
        }

        public static void ToFile(Texture texture, string fileName, ImageFileFormat format)
        {
            throw new NotSupportedException("The SharpDX.Direct3D9 stand-in draws nothing, so it has no image to save.");
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            return description;
        }

        public void Dispose()
        {
        }
    }
}
