namespace Aldatro.DeviceInterface.Api.Payloads {

    /// <summary>
    /// Shape and Data are returned as stored, so callers can modify their contents.
    /// </summary>
    public class Vector {

        internal Vector() {}

        public VectorDataType DataType { get; internal set; }

        public int[] Shape { get; internal set; }

        // Data types are uint16, thus represented here as a C# ushort
        public ushort[] Data { get; internal set; }
    }
}
