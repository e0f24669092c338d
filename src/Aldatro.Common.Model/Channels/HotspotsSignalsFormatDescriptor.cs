using System;
using System.IO;
using System.Linq;
using Aldatro.Common.Serialization;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Hotspots signals channel data format descriptor class.
    /// </summary>
    /// <seealso cref="Aldatro.Common.Model.Channels.SignalsFormatDescriptor" />
    [Serialization("1.0", "CC45E2C2-5548-46FE-90D1-C37F54A93E50")]
    public class HotspotsSignalsFormatDescriptor : SignalsFormatDescriptor
    {
        /// <summary>
        /// Gets the empty.
        /// </summary>
        public static HotspotsSignalsFormatDescriptor Empty { get { return new HotspotsSignalsFormatDescriptor(); } }

        /// <summary>
        /// Returns a set of hotspot descriptors.
        /// </summary>
        public HotspotDescriptor[] HotspotDescriptors { get; private set; } = new HotspotDescriptor[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotsSignalsFormatDescriptor"/> class.
        /// </summary>
        public HotspotsSignalsFormatDescriptor() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotsSignalsFormatDescriptor"/> class.
        /// </summary>
        /// <param name="signalsLayout">The signals layout.</param>
        public HotspotsSignalsFormatDescriptor(SignalsLayout signalsLayout) : base(SignalsFormat.Hotspots)
        {
            // This constructor always uses 12-bit precision, whatever the layout holds.
            SamplePrecision = SamplePrecision.Precision12Bits;
            Width = signalsLayout.Width;
            Height = signalsLayout.Height;

            var hotspotInfos = new System.Collections.Generic.List<HotspotDescriptor>();
            var hotspots = signalsLayout.Hotspots;
            // The bounds are read from the array itself, so non-zero-based arrays are walked
            // correctly.
            var dim0 = hotspots.GetUpperBound(0);
            var dim1 = hotspots.GetUpperBound(1);

            // Row-major order, with the second dimension varying fastest. A 2x3 layout yields
            // [0,0],[0,1],[0,2],[1,0],... This order drives serialization and Equals.
            for (var i = hotspots.GetLowerBound(0); i <= dim0; i++)
            {
                for (var j = hotspots.GetLowerBound(1); j <= dim1; j++)
                {
                    var signalsInfo = hotspots[i, j];
                    // Each hotspot holds a back-reference to this descriptor.
                    hotspotInfos.Add(new HotspotDescriptor(signalsInfo) { FormatDescriptor = this });
                }
            }

            HotspotDescriptors = hotspotInfos.ToArray();
        }

        /// <summary>
        /// Gets the sample bit precision.
        /// </summary>
        /// <value>
        /// The sample precision.
        /// </value>
        public SamplePrecision SamplePrecision { get; private set; }

        /// <summary>
        /// Gets the number of signals in X dimension.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the number of signals in Y dimension.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Writes serialization content to given writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteContent(BinaryWriter writer)
        {
            base.WriteContent(writer);
            // Precision is written as a single byte, so only values 0 to 255 round-trip. Then come
            // Int32 width, Int32 height, Int32 count, and the descriptors.
            writer.Write((byte)SamplePrecision);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(HotspotDescriptors.Length);

            foreach (var descriptor in HotspotDescriptors)
            {
                descriptor.WriteContent(writer);
            }
        }

        /// <summary>
        /// Reads the serialized content from given reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadContent(BinaryReader reader)
        {
            // The read order mirrors WriteContent exactly.
            base.ReadContent(reader);

            SamplePrecision = (SamplePrecision)reader.ReadByte();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            var count = reader.ReadInt32();
            var descriptors = new System.Collections.Generic.List<HotspotDescriptor>();

            // A negative count reads no descriptors instead of throwing.
            for (var i = 0; i < count; i++)
            {
                // The back-reference is set before reading, matching the layout constructor.
                var hotspot = new HotspotDescriptor { FormatDescriptor = this };
                hotspot.ReadContent(reader);
                descriptors.Add(hotspot);
            }

            HotspotDescriptors = descriptors.ToArray();
        }

        /// <summary>
        /// Internal implementation of <see cref="Equals(object)"/>.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        protected override bool Equals(ChannelDataFormatDescriptor other)
        {
            // After the base check, Width, Height and the descriptors are compared, the
            // descriptors pairwise in order.
            if (!base.Equals(other)) { return false; }
            {
                var that = other as HotspotsSignalsFormatDescriptor;

                if (that == null) { return false; }
                if (Width != that.Width) { return false; }
                if (Height != that.Height) { return false; }
                if (HotspotDescriptors.Length != that.HotspotDescriptors.Length) { return false; }

                for (var i = 0; i < HotspotDescriptors.Length; i++)
                {
                    if (!HotspotDescriptors[i].Equals(that.HotspotDescriptors[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
