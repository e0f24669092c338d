/*
 * Adapts a typed write delegate to the untyped IVertexSerializer interface, casting each incoming
 * vertex object to TValue before passing it and the writer on.
 */
using System;
using System.IO;

namespace Aldatro.Common.Graphics
{
    public class DelegateVertexSerializer<TValue> : IVertexSerializer
    {
        private readonly Action<TValue, BinaryWriter> writeValue;

        public DelegateVertexSerializer(Action<TValue, BinaryWriter> writeValue)
        {
            this.writeValue = writeValue;
        }

        public void Write(object vertex, BinaryWriter writer)
        {
            writeValue((TValue)vertex, writer);
        }
    }
}
