// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;

namespace SharpDX.Direct3D9
{
    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(DeviceEx device, VertexElement[] elements)
        {
        }

        public void Dispose()
        {
        }
    }

    public struct VertexElement
    {
        /// <summary>Closes a list of elements.</summary>
        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Type = type;
            Method = method;
            Usage = usage;
            UsageIndex = usageIndex;
        }

        public short Stream;
        public short Offset;
        public DeclarationType Type;
        public DeclarationMethod Method;
        public DeclarationUsage Usage;
        public byte UsageIndex;
    }
}
