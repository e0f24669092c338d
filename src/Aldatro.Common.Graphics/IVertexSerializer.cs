/*
 * Contract for writing one vertex value, passed as object, to a BinaryWriter.
 */
using System.IO;

namespace Aldatro.Common.Graphics
{
    public interface IVertexSerializer
    {
        void Write(object vertex, BinaryWriter writer);
    }
}
