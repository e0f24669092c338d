/*
 * Base view model that draws indexed, optionally textured triangles from vertices supplied by a
 * subclass. OnInitialize compiles an embedded effect. Each render calls UpdatePolygons and uploads
 * any changed vertex and index data into buffers that are reused while they are large enough. It
 * then binds the buffers, picks the Textured or Default technique by whether Texture is set, and
 * draws a triangle list in one pass.
 */
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

namespace Aldatro.Common.Graphics.ViewModels
{
    public abstract class BasicD3DViewModelBase<TVertex, TModel> : D3DViewModelBase<TModel>
        where TVertex : struct
    {
        public Vector2 ViewSize { get; set; }

        public Texture Texture { get; set; }

        private VertexBuffer vertexBuffer;

        private IndexBuffer indexBuffer;

        private SharpDX.Direct3D9.Effect effect;

        /// <summary>
        /// The vertex shader maps a position p to (p - g_Size) / g_Size with y flipped, so g_Size
        /// is half the target extent. With g_Size (400, 300), (0, 0) lands at the top-left corner
        /// (-1, 1) and (800, 600) at the bottom-right (1, -1). The textured pixel shader multiplies
        /// the vertex color by the texture's alpha only.
        /// </summary>
        private string fxSource = @"

float2 g_Size;
texture g_Texture;
sampler g_Sampler = sampler_state
{
	Texture = <g_Texture>;
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VSINPUT
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 Color : COLOR0;
};

struct VSOUTPUT
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 Color : COLOR0;
};

VSOUTPUT VS(VSINPUT input)
{
    VSOUTPUT output;

    float x = input.Position.x;
    float y = input.Position.y;

    x -= g_Size.x;
    y -= g_Size.y;

    x /= g_Size.x;
    y /= g_Size.y;

    y *= -1;

    output.Position = float4(x, y, 0, 1);
    output.TexCoord = input.TexCoord;
    output.Color = input.Color;

    return output;
}

float4 PS_Default(VSOUTPUT input) : COLOR0
{
    return float4(input.Color);
}

float4 PS_Textured(VSOUTPUT input) : COLOR0
{
    return tex2D(g_Sampler, input.TexCoord).a * input.Color;
}

technique Default
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Default();
    }
}

technique Textured
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS_Textured();
    }
}
";

        private int primitiveCount;

        private int vertexCount;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            effect = SharpDX.Direct3D9.Effect.FromString(GraphicsDevice.D3DDevice, fxSource, ShaderFlags.None);
        }

        protected override void OnRenderCustom()
        {
            TVertex[] vertices = null;
            int[] indices = null;
            bool verticesChanged = false;
            bool indicesChanged = false;

            // A subclass fills the arrays and sets each flag only when data changed; unchanged
            // data keeps the previous buffers and counts.
            UpdatePolygons(ref vertices, ref verticesChanged, ref indices, ref indicesChanged);

            if (verticesChanged)
            {
                // A buffer is replaced only when it is too small; a larger one is rewritten in
                // place, and vertexCount limits the draw to the new data.
                if (vertexBuffer != null && vertexBuffer.ElementCount < vertices.Length)
                {
                    vertexBuffer.Dispose();
                    vertexBuffer = null;
                }

                if (vertexBuffer == null)
                {
                    vertexBuffer = GraphicsDevice.CreateVertexBuffer(vertices);
                }
                else
                {
                    vertexBuffer.Write(vertices);
                }

                vertexCount = vertices.Length;
            }

            if (indicesChanged)
            {
                if (indexBuffer != null && indexBuffer.ElementCount < indices.Length)
                {
                    indexBuffer.Dispose();
                    indexBuffer = null;
                }

                if (indexBuffer == null)
                {
                    indexBuffer = GraphicsDevice.CreateIndexBuffer(indices);
                }
                else
                {
                    indexBuffer.Write(indices);
                }

                // There are three indices per triangle, so 6 indices draw 2 triangles; integer
                // division drops any leftover indices beyond a multiple of 3.
                primitiveCount = indices.Length / 3;
            }

            GraphicsDevice.Vertices = vertexBuffer;
            GraphicsDevice.Indices = indexBuffer;

            if (Texture != null)
            {
                effect.Technique = "Textured";
            }
            else
            {
                effect.Technique = "Default";
            }

            effect.Begin();
            // Parameters are set before BeginPass so that the pass applies them.
            effect.SetValue("g_Size", ViewSize);

            if (Texture != null)
            {
                effect.SetTexture("g_Texture", Texture.D3DTexture);
            }

            effect.BeginPass(0);
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, primitiveCount);
            effect.EndPass();

            effect.End();
        }

        /// <summary>
        /// The default leaves both flags false, so nothing is uploaded.
        /// </summary>
        protected virtual void UpdatePolygons(ref TVertex[] vertices, ref bool verticesChanged, ref int[] indices, ref bool indicesChanged)
        {
        }

        protected override void DisposeManaged()
        {
            if (vertexBuffer != null) vertexBuffer.Dispose();
            if (effect != null) effect.Dispose();

            base.DisposeManaged();
        }
    }
}
