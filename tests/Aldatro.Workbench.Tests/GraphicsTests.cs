/*
 * Checks that VertexHelper derives a vertex layout from a struct's fields by reflection and writes
 * vertices as bytes in that layout. It also checks that GraphicsDevice builds a declaration of the
 * same size.
 */
using System.Linq;

using Aldatro.Common.Graphics;
using SharpDX;
using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class GraphicsTests
	{
		// Laid out like the air visualizer's hotspot vertex.
		private struct Vertex
		{
			/// <summary>
			/// Three floats, 12 bytes, at offset 0.
			/// </summary>
			public Vector3 Position;
			/// <summary>
			/// Two floats, 8 bytes, at offset 12.
			/// </summary>
			public Vector2 TexCoord;
			/// <summary>
			/// Four bytes at offset 20, bringing the total to 24.
			/// </summary>
			public Color Color;
		}

		[Fact]
		public void VertexDeclarationIsBuiltByReflectionFromTheVertexFields()
		{
			var components = VertexHelper.GetComponents<Vertex>();

			Assert.Equal(new[] { 0, 12, 20 }, components.Select(c => c.Offset));
			Assert.Equal(new[] { VertexComponentType.Vec3, VertexComponentType.Vec2, VertexComponentType.Color }, components.Select(c => c.ValueType));
			Assert.Equal(new[] { VertexComponentUsage.Position, VertexComponentUsage.TexCoord, VertexComponentUsage.Color }, components.Select(c => c.Usage));
			Assert.Equal(24, VertexHelper.GetSizeInBytes<Vertex>());
			Assert.Equal(24, new GraphicsDevice().CreateVertexDeclaration<Vertex>().VertexSizeInBytes);

			var bytes = VertexHelper.ToByteArray(new[] { new Vertex { Position = new Vector3(1, 2, 3), TexCoord = new Vector2(8, 9), Color = new Color(4, 5, 6, 7) } });
			Assert.Equal(24, bytes.Length);
			// Offset 4 is Position.Y, which is 2.
			Assert.Equal(2f, System.BitConverter.ToSingle(bytes, 4));
			// Offset 16 is 12 plus 4, that is TexCoord.Y, which is 9.
			Assert.Equal(9f, System.BitConverter.ToSingle(bytes, 16));
			// The color's four channel bytes are stored in constructor order.
			Assert.Equal(new byte[] { 4, 5, 6, 7 }, bytes.Skip(20));
		}
	}
}
