/*
 * Owns one Direct3D 9Ex device, which is created when MEF finishes composing this exported part,
 * and wraps it with render-state properties, resource factories and draw calls. The device renders
 * into a window that is never shown. Its back buffer takes the largest current display width and
 * the largest height found across all adapters. Assigning Vertices or Indices binds them to the
 * device at once. Every other graphics resource reaches the native device through this class, so
 * OnImportsSatisfied must have run before any of them is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    [Export]
    public class GraphicsDevice : ObservableBase, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Runs once MEF has satisfied the imports. Until then D3DDevice is null, and any member
        /// that touches it throws.
        /// </summary>
        public void OnImportsSatisfied()
        {
            Direct3DEx direct3d = null;
            var windowHandle = GetDummyWindowHandle();
            // The Direct3DEx factory is disposed as soon as the device exists. The device itself
            // is kept in D3DDevice.
            using (direct3d = new Direct3DEx())
            {
                // Adapter 0 is the default display adapter.
                var adapter = 0;
                var deviceType = DeviceType.Hardware;
                // Multithreaded lets the device be called from more than one thread. FpuPreserve
                // stops Direct3D from switching the FPU to single precision, which would affect
                // double arithmetic elsewhere in the process.
                var createFlags = CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve;
                // Width and height are maximised separately. With a 1920x1200 monitor and a
                // 2560x1080 monitor, the back buffer is 2560x1200. D24S8 gives an automatic 24-bit
                // depth and 8-bit stencil surface, and LockableBackBuffer allows the back buffer
                // to be locked.
                var parameters = new PresentParameters
                {
                    AutoDepthStencilFormat = Format.D24S8,
                    BackBufferCount = 1,
                    BackBufferFormat = Format.A8R8G8B8,
                    BackBufferWidth = direct3d.Adapters.Select(adapter2 => adapter2.CurrentDisplayMode.Width).Max(),
                    BackBufferHeight = direct3d.Adapters.Select(adapter2 => adapter2.CurrentDisplayMode.Height).Max(),
                    DeviceWindowHandle = windowHandle,
                    EnableAutoDepthStencil = true,
                    PresentationInterval = PresentInterval.Immediate,
                    SwapEffect = SwapEffect.Copy,
                    Windowed = true,
                    PresentFlags = PresentFlags.LockableBackBuffer
                };

                this.D3DDevice = new DeviceEx(direct3d, adapter, deviceType, windowHandle, createFlags, parameters);
            }

            // The device's own back buffer is kept so that SetRenderTarget(null) can restore it
            // after an off-screen target has been active.
            this.D3DBackBuffer = this.D3DDevice.GetRenderTarget(0);

            // Default states: depth testing is on, per-vertex colour is used, blending is standard
            // alpha (source alpha over inverse source alpha), and there is no face culling, so
            // triangles draw whatever their winding.
            D3DDevice.SetRenderState(RenderState.ZEnable, true);
            D3DDevice.SetRenderState(RenderState.ColorVertex, true);
            this.SourceBlend = Blend.SourceAlpha;
            this.TargetBlend = Blend.InverseSourceAlpha;
            this.IsZBufferEnabled = true;
            this.IsBlendingEnabled = true;
            this.CullMode = Cull.None;

            // Identity world, view and projection pass positions through the fixed-function
            // transforms unchanged.
            D3DDevice.SetTransform(TransformState.World, Matrix.Identity);
            D3DDevice.SetTransform(TransformState.View, Matrix.Identity);
            D3DDevice.SetTransform(TransformState.Projection, Matrix.Identity);
        }

        public SharpDX.Direct3D9.DeviceEx D3DDevice { get; private set; }
        public SharpDX.Direct3D9.Surface D3DBackBuffer { get; private set; }

        /// <summary>
        /// Every resource in this library that takes a pool uses the default pool.
        /// </summary>
        internal Pool DefaultPool { get { return Pool.Default; } }


        /// <summary>
        /// The setter goes through SetPropertyBackingField with OnVerticesChanged as its callback,
        /// which binds the buffer to stream 0 together with its declaration.
        /// </summary>
        public VertexBuffer Vertices
        {
            get
            {
                return vertices;
            }
            set
            {
                SetPropertyBackingField(ref vertices, value, OnVerticesChanged);
            }
        }

        /// <summary>
        /// The setter goes through SetPropertyBackingField with OnIndicesChanged, which makes this
        /// buffer the device's index buffer.
        /// </summary>
        public IndexBuffer Indices
        {
            get
            {
                return indices;
            }
            set
            {
                SetPropertyBackingField(ref indices, value, OnIndicesChanged);
            }
        }

        private VertexBuffer vertices;
        private IndexBuffer indices;
        
        /// <summary>
        /// These render-state properties read and write the device directly and keep no cached
        /// copy, so they also reflect changes made through D3DDevice.
        /// </summary>
        public bool IsZBufferEnabled
        {
            get
            {
                return this.D3DDevice.GetRenderState<bool>(RenderState.ZEnable);
            }
            set
            {
                this.D3DDevice.SetRenderState(RenderState.ZEnable, value);
            }
        }

        public bool IsBlendingEnabled
        {
            get
            {
                return this.D3DDevice.GetRenderState<bool>(RenderState.AlphaBlendEnable);
            }
            set
            {
                this.D3DDevice.SetRenderState(RenderState.AlphaBlendEnable, value);
            }
        }

        public SharpDX.Direct3D9.Blend SourceBlend
        {
            get
            {
                return this.D3DDevice.GetRenderState<SharpDX.Direct3D9.Blend>(RenderState.SourceBlend);
            }
            set
            {
                this.D3DDevice.SetRenderState(RenderState.SourceBlend, value);
            }
        }

        public SharpDX.Direct3D9.Blend TargetBlend
        {
            get
            {
                return this.D3DDevice.GetRenderState<SharpDX.Direct3D9.Blend>(RenderState.DestinationBlend);
            }
            set
            {
                this.D3DDevice.SetRenderState(RenderState.DestinationBlend, value);
            }
        }

        public SharpDX.Direct3D9.Cull CullMode
        {
            get
            {
                return this.D3DDevice.GetRenderState<SharpDX.Direct3D9.Cull>(RenderState.CullMode);
            }
            set
            {
                this.D3DDevice.SetRenderState(RenderState.CullMode, value);
            }
        }

        /// <summary>
        /// The getter keeps only X, Y, Width and Height. The setter always sets the depth range to
        /// 0 through 1.
        /// </summary>
        public SharpDX.Viewport Viewport
        {
            get
            {
                return new SharpDX.Viewport(this.D3DDevice.Viewport.X, this.D3DDevice.Viewport.Y, this.D3DDevice.Viewport.Width, this.D3DDevice.Viewport.Height);
            }
            set
            {
                this.D3DDevice.Viewport = new global::SharpDX.Viewport(value.X, value.Y, value.Width, value.Height, 0, 1);
            }
        }

        /// <summary>
        /// Each factory passes this device to the resource constructor, and the resource reaches
        /// the native device through it.
        /// </summary>
        public VertexBuffer CreateVertexBuffer(int sizeInBytes, int stride, VertexDeclaration vertexDeclaration)
        {
            return new VertexBuffer(this, sizeInBytes, stride, vertexDeclaration);
        }

        public IndexBuffer CreateIndexBuffer(int sizeInBytes, Format format)
        {
            return new IndexBuffer(this, sizeInBytes, format);
        }

        public VertexDeclaration CreateVertexDeclaration(IEnumerable<VertexComponent> components)
        {
            return new VertexDeclaration(this, components);
        }

        public RenderTarget CreateRenderTarget(int width, int height, SharpDX.Direct3D9.Format format)
        {
            return new RenderTarget(this, width, height, format);
        }

        public VertexBuffer CreateVertexBuffer<TVertex>(TVertex[] vertices)
            where TVertex : struct
        {
            return CreateVertexBuffer(vertices, vertices.Length);
        }

        /// <summary>
        /// The stride is the declaration's vertex size. For example, a Vec3 position at 0 and a
        /// Color at 12 give 16 bytes, so a vertexCount of 10 allocates 160 bytes. A vertexCount
        /// smaller than the array length uploads only the leading vertices.
        /// </summary>
        public VertexBuffer CreateVertexBuffer<TVertex>(TVertex[] vertices, int vertexCount)
            where TVertex : struct
        {
            var vertexDeclaration = CreateVertexDeclaration<TVertex>();
            var vertexBuffer = CreateVertexBuffer(vertexDeclaration.VertexSizeInBytes * vertexCount, vertexDeclaration.VertexSizeInBytes, vertexDeclaration);
            vertexBuffer.Write(vertices, 0, 0, vertexCount);
            return vertexBuffer;
        }

        public IndexBuffer CreateIndexBuffer(int[] indices)
        {
            return CreateIndexBuffer(indices, indices.Length);
        }

        public IndexBuffer CreateIndexBuffer(int[] indices, int indexCount)
        {
            // Format.Index32 matches the 32-bit int elements, and the byte size is element size
            // times indexCount.
            var indexBuffer = CreateIndexBuffer(VertexHelper.GetSizeInBytes<int>() * indexCount, SharpDX.Direct3D9.Format.Index32);
            indexBuffer.Write(indices, 0, indexCount);
            return indexBuffer;
        }

        public IndexBuffer CreateIndexBuffer(short[] indices)
        {
            return CreateIndexBuffer(indices, indices.Length);
        }

        public IndexBuffer CreateIndexBuffer(short[] indices, int indexCount)
        {
            // Short indices use Format.Index16, which makes each index half the size of the int
            // overload's.
            var indexBuffer = CreateIndexBuffer(VertexHelper.GetSizeInBytes<short>() * indexCount, SharpDX.Direct3D9.Format.Index16);
            indexBuffer.Write(indices, 0, indexCount);
            return indexBuffer;
        }

        public VertexDeclaration CreateVertexDeclaration<TVertex>()
            where TVertex : struct
        {
            return CreateVertexDeclaration(VertexHelper.GetComponents<TVertex>());
        }

        /// <summary>
        /// A null target puts the device's back buffer back into slot 0. Only the colour target
        /// changes here, so the depth-stencil surface stays whatever was last bound.
        /// </summary>
        public void SetRenderTarget(RenderTarget renderTarget)
        {
            if (renderTarget == null)
            {
                this.D3DDevice.SetRenderTarget(0, this.D3DBackBuffer);
            }
            else
            {
                renderTarget.Activate();
            }
        }

        /// <summary>
        /// The source and destination rectangles both equal the current viewport, so only that
        /// region of the back buffer is copied to the window, at the same position.
        /// </summary>
        public void Present(IntPtr focusWindowHandle)
        {
            var srcRect = new Rectangle(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height);
            var dstRect = new Rectangle(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height);

            this.D3DDevice.Present(srcRect, dstRect, focusWindowHandle);
        }

        /// <summary>
        /// Returns the native surface pointer of the back buffer that was kept at creation.
        /// </summary>
        public IntPtr GetBackbufferHandle()
        {
            return this.D3DBackBuffer.NativePointer;
        }

        /// <summary>
        /// The back buffer and depth-stencil references are released before the device itself.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DBackBuffer?.Dispose();
            this.D3DDevice?.DepthStencilSurface?.Dispose();
            this.D3DDevice?.Dispose();
        }

        /// <summary>
        /// A frame runs BeginRender, then draws, then EndRender, and then one of the Present
        /// overloads.
        /// </summary>
        public void BeginRender()
        {
            this.D3DDevice.BeginScene();
        }

        public void EndRender()
        {
            this.D3DDevice.EndScene();
        }

        /// <summary>
        /// Presents the whole back buffer, unlike the overload that limits the copy to the
        /// viewport.
        /// </summary>
        public void Present()
        {
            this.D3DDevice.Present();
        }

        public void Clear(ClearFlags target, Color color, float depth, int stencil)
        {
            this.D3DDevice.Clear(target, color, depth, stencil);
        }

        public void DrawPrimitives(PrimitiveType kind, int vertexOffset, int primitiveCount)
        {
            this.D3DDevice.DrawPrimitives(kind, vertexOffset, primitiveCount);
        }

        /// <summary>
        /// The arguments go straight to DrawIndexedPrimitive. baseIndex is added to every index
        /// read, minIndex and vertexCount bound the vertices that are referenced, indexOffset is
        /// the first index used, and primitiveCount is the number of primitives.
        /// </summary>
        public void DrawIndexedPrimitives(PrimitiveType kind, int baseIndex, int minIndex, int vertexCount, int indexOffset, int primitiveCount)
        {
            this.D3DDevice.DrawIndexedPrimitive(kind, baseIndex, minIndex, vertexCount, indexOffset, primitiveCount);
        }

        /// <summary>
        /// Binds stream 0 from byte 0 with the buffer's stride and replaces the device's vertex
        /// declaration with the buffer's own, so the layout and the data stay paired.
        /// </summary>
        private void OnVerticesChanged()
        {
            this.D3DDevice.SetStreamSource(0, Vertices.D3DVertexBuffer, 0, Vertices.Stride);
            this.D3DDevice.VertexDeclaration = this.Vertices.VertexDeclaration.D3DVertexDeclaration;
        }

        private void OnIndicesChanged()
        {
            this.D3DDevice.Indices = this.Indices.D3DIndexBuffer;
        }

        /// <summary>
        /// Each call creates a new form and stores it by its handle in this static dictionary. The
        /// dictionary holds every form for the life of the process, so each window handle stays
        /// backed by a live object.
        /// </summary>
        private static readonly Dictionary<IntPtr, System.Windows.Forms.Form> dummyWindows = new Dictionary<IntPtr, System.Windows.Forms.Form>();
        private static IntPtr GetDummyWindowHandle()
        {
            var form = new System.Windows.Forms.Form();
            dummyWindows.Add(form.Handle, form);
            return form.Handle;
        }
    }
}
