// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;

namespace SharpDX.Direct3D9
{
    /// <summary>
    /// These members count up from zero (flags from 1), unlike SharpDX, whose members carry
    /// Direct3D 9 values, such as 21 for Format.A8R8G8B8.
    /// </summary>
    public enum Format { A8R8G8B8, D24S8, Index16, Index32 }

    public enum DeviceType { Hardware }

    [Flags]
    public enum CreateFlags { None = 0, HardwareVertexProcessing = 1, Multithreaded = 2, FpuPreserve = 4 }

    public enum PresentInterval { Immediate }

    public enum SwapEffect { Discard, Copy }

    [Flags]
    public enum PresentFlags { None = 0, LockableBackBuffer = 1 }

    public enum RenderState { ZEnable, ColorVertex, AlphaBlendEnable, SourceBlend, DestinationBlend, CullMode }

    public enum Blend { SourceAlpha, InverseSourceAlpha }

    public enum Cull { None }

    public enum TransformState { World, View, Projection }

    public enum Pool { Default }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 1, Dynamic = 2 }

    [Flags]
    public enum LockFlags { None = 0 }

    [Flags]
    public enum VertexFormat { None = 0 }

    public enum MultisampleType { None }

    [Flags]
    public enum ClearFlags { None = 0, Target = 1, ZBuffer = 2, Stencil = 4 }

    public enum PrimitiveType { TriangleList }

    public enum DeclarationType { Float1, Float2, Float3, Float4, Color, Unused }

    public enum DeclarationMethod { Default }

    public enum DeclarationUsage { Position, TextureCoordinate, Normal, Color }

    public enum ImageFileFormat { Png }

    [Flags]
    public enum ShaderFlags { None = 0 }
}
