/*
 * Derives vertex layouts by reflecting over a vertex struct's public instance fields, and packs
 * vertex arrays into byte buffers. The static constructor fills three tables: usage names for the
 * naming conventions, byte sizes of the supported field types, and per-type serializers.
 * GetComponents walks the fields in turn. It maps each field type to a component type, takes the
 * usage and index from a VertexComponentAttribute or else from the field name, and assigns offsets
 * from the accumulated sizes. GetSizeFromType reads and extends the shared size table, so a
 * struct's size is computed once and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SharpDX;

namespace Aldatro.Common.Graphics
{
    public class VertexHelper
    {
        private static readonly Dictionary<string, VertexComponentUsage> usageConventions;

        private static readonly Dictionary<Type, int> typeSizes;

        private static readonly Dictionary<Type, IVertexSerializer> serializers;

        static VertexHelper()
        {
            usageConventions = new Dictionary<string, VertexComponentUsage>();

            typeSizes = new Dictionary<Type, int>();

            serializers = new Dictionary<Type, IVertexSerializer>();

            // Every usage except None becomes a name prefix, so fields named Position, Color,
            // Normal or TexCoord, optionally followed by digits, need no attribute.
            foreach (VertexComponentUsage usage in EnumHelper.GetValues<VertexComponentUsage>())
            {
                if (usage != VertexComponentUsage.None)
                {
                    usageConventions.Add(usage.ToString(), usage);
                }
            }

            typeSizes.Add(typeof(byte),    sizeof(byte));
            typeSizes.Add(typeof(short),   sizeof(short));
            typeSizes.Add(typeof(int),     sizeof(int));
            typeSizes.Add(typeof(float),   sizeof(float));
            typeSizes.Add(typeof(Vector2), Vector2.SizeInBytes);
            typeSizes.Add(typeof(Vector3), Vector3.SizeInBytes);
            typeSizes.Add(typeof(Vector4), Vector4.SizeInBytes);
            typeSizes.Add(typeof(Color),   Marshal.SizeOf(typeof(Color)));

            // Each serializer writes the value's parts in order through BinaryWriter: X, Y, Z, W
            // for vectors and R, G, B, A for colors.
            serializers.Add(typeof(byte),    new DelegateVertexSerializer<byte>((v, w) => w.Write(v)));
            serializers.Add(typeof(short),   new DelegateVertexSerializer<short>((v, w) => w.Write(v)));
            serializers.Add(typeof(int),     new DelegateVertexSerializer<int>((v, w) => w.Write(v)));
            serializers.Add(typeof(float),   new DelegateVertexSerializer<float>((v, w) => w.Write(v)));
            serializers.Add(typeof(Vector2), new DelegateVertexSerializer<Vector2>((v, w) => { w.Write(v.X); w.Write(v.Y); }));
            serializers.Add(typeof(Vector3), new DelegateVertexSerializer<Vector3>((v, w) => { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }));
            serializers.Add(typeof(Vector4), new DelegateVertexSerializer<Vector4>((v, w) => { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); w.Write(v.W); }));
            serializers.Add(typeof(Color),   new DelegateVertexSerializer<Color>((v, w) => { w.Write(v.R); w.Write(v.G); w.Write(v.B); w.Write(v.A); }));
        }

        public static int GetSizeInBytes<TVertex>()
            where TVertex : struct
        {
            return GetSizeInBytes(typeof(TVertex));
        }

        public static int GetSizeInBytes(Type vertexType)
        {
            return GetSizeFromType(vertexType);
        }

        public static int GetSizeInBytes(IEnumerable<VertexComponent> vertexComponents)
        {
            // The total is the end of the last component, so the components must be ordered by
            // offset; an empty sequence makes Last throw InvalidOperationException.
            VertexComponent last = vertexComponents.Last();

            return last.Offset + last.ValueType.GetSizeInBytes();
        }

        public static VertexComponent[] GetComponents<TVertex>()
            where TVertex : struct
        {
            return GetComponents(typeof(TVertex));
        }

        public static VertexComponent[] GetComponents(Type vertexType)
        {
            // Offsets pack fields with no alignment padding: a struct with a Vector3 Position, a
            // Vector2 TexCoord0 and a Color gets offsets 0, 12 and 20.
            int offset = 0;

            var components = new List<VertexComponent>();

            foreach (FieldInfo fieldInfo in vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // Only float, vector and Color fields are accepted; a byte, short or int field can
                // be sized but makes GetValueTypeFromClrType throw.
                VertexComponentType valueType  = GetValueTypeFromClrType(fieldInfo.FieldType);
                VertexComponentUsage usage     = GetUsage(fieldInfo);
                int                  usageIndex = GetUsageIndex(fieldInfo);

                components.Add(new VertexComponent(offset, valueType, usage, usageIndex));

                offset += GetSizeFromType(fieldInfo.FieldType);
            }

            return components.ToArray();
        }

        public static byte[] ToByteArray<TVertex>(TVertex[] vertices, int? stride = null)
            where TVertex : struct
        {
            // Without a stride, vertices are laid out back to back at their packed size.
            int vertexSize = GetSizeInBytes<TVertex>();
            if (!stride.HasValue)
            {
                stride = vertexSize;
            }

            var bytes = new byte[vertices.Length * stride.Value];

            using (var pin = new ScopedPin(vertices))
            {
                // When the sizes match, one bulk copy from the pinned array is enough.
                if (vertexSize == stride.Value)
                {
                    Marshal.Copy(pin.Address, bytes, 0, bytes.Length);
                }
                else
                {
                    // A wider stride pads each vertex. With a 20-byte vertex, stride 32 and 3
                    // vertices, the 96-byte result holds vertex i at i * 32 followed by 12 zero
                    // bytes, since tempBytes is never written past vertexSize.
                    var tempBytes = new byte[stride.Value];

                    for (int i = 0; i < vertices.Length; i++)
                    {
                        // Reads vertex i from i * vertexSize bytes into the pinned array, using
                        // the packed size from GetSizeInBytes.
                        Marshal.Copy(pin.Address.Offset(i * vertexSize), tempBytes, 0, vertexSize);

                        Array.Copy(tempBytes, 0, bytes, i * stride.Value, tempBytes.Length);
                    }
                }
            }

            return bytes;
        }

        private static Type[] GetVertexMemberTypes(Type vertexType)
        {
            var memberTypes = new List<Type>();

            foreach (FieldInfo fieldInfo in vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                memberTypes.Add(fieldInfo.FieldType);
            }

            return memberTypes.ToArray();
        }

        private static VertexComponentType GetValueTypeFromClrType(Type type)
        {
            if (type == typeof(float)) return VertexComponentType.Float;
            if (type == typeof(Vector2)) return VertexComponentType.Vec2;
            if (type == typeof(Vector3)) return VertexComponentType.Vec3;
            if (type == typeof(Vector4)) return VertexComponentType.Vec4;
            if (type == typeof(Color)) return VertexComponentType.Color;

            throw new Exception(string.Format("Unknown type: {0}, can not convert to vertex component type.", type));
        }

        private static VertexComponentUsage GetUsage(FieldInfo fieldInfo)
        {
            VertexComponentUsage usage;

            // An attribute takes precedence over the name, even when its Usage is None; a field
            // matched by neither makes GetComponents throw.
            if (TryGetUsageFromAttribute(out usage, fieldInfo)) return usage;
            if (TryGetUsageByConvention(out usage, fieldInfo)) return usage;

            throw new Exception("Unable to determine usage from vertex component: " + fieldInfo.FieldType.Name + " " + fieldInfo.Name);
        }

        private static bool TryGetUsageFromAttribute(out VertexComponentUsage usage, FieldInfo fieldInfo)
        {
            VertexComponentAttribute attribute;

            if (fieldInfo.TryGetAttribute<VertexComponentAttribute>(out attribute, true))
            {
                usage = attribute.Usage;
                return true;
            }

            usage = VertexComponentUsage.None;
            return false;
        }

        private static bool TryGetUsageByConvention(out VertexComponentUsage usage, FieldInfo fieldInfo)
        {
            foreach (KeyValuePair<string, VertexComponentUsage> kvp in usageConventions)
            {
                // The remainder after the prefix must be empty or all digits: TexCoord1 and
                // Position match, but TexCoordA does not.
                if (fieldInfo.Name.StartsWith(kvp.Key))
                {
                    if (!fieldInfo.Name.Substring(kvp.Key.Length).Any(ch => !char.IsDigit(ch)))
                    {
                        usage = kvp.Value;
                        return true;
                    }
                }
            }

            usage = VertexComponentUsage.None;
            return false;
        }

        private static int GetUsageIndex(FieldInfo fieldInfo)
        {
            int usageIndex;

            // When an attribute is present, its UsageIndex is used, which is 0 unless set.
            if (TryGetUsageIndexFromAttribute(out usageIndex, fieldInfo)) return usageIndex;

            return GetUsageIndexByConvention(fieldInfo);
        }

        private static bool TryGetUsageIndexFromAttribute(out int usageIndex, FieldInfo fieldInfo)
        {
            VertexComponentAttribute attribute;

            if (fieldInfo.TryGetAttribute<VertexComponentAttribute>(out attribute, true))
            {
                usageIndex = attribute.UsageIndex;
                return true;
            }

            usageIndex = -1;
            return false;
        }

        private static int GetUsageIndexByConvention(FieldInfo fieldInfo)
        {
            string name = fieldInfo.Name;
            int length = name.Length;
            int index = 0;

            // Counts trailing digits from the end of the name: TexCoord12 yields 2 digits and
            // parses 12, while Position has none and yields 0.
            for (; index < length; index++)
            {
                if (!Char.IsDigit(name[length - index - 1])) break;
            }

            if (index == 0) return 0;

            // A run of digits too long for an int makes int.Parse throw OverflowException.
            return int.Parse(name.Substring(length - index));
        }

        private static int GetSizeFromType(Type type)
        {
            int size = 0;

            // An unknown type is sized as the sum of its public instance field sizes, found
            // recursively, and the result is cached; a type with no such fields gets 0.
            if (!typeSizes.TryGetValue(type, out size))
            {
                foreach (var memberType in GetVertexMemberTypes(type))
                {
                    size += GetSizeFromType(memberType);
                }

                typeSizes.Add(type, size);
            }

            return size;
        }
    }
}
