using System;
using System.IO;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Hotspot descriptors class.
    /// </summary>
    public class HotspotDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotDescriptor"/> class.
        /// </summary>
        internal HotspotDescriptor() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotDescriptor"/> class.
        /// </summary>
        /// <param name="hotspotInfo">The hotspot information.</param>
        internal HotspotDescriptor(HotspotInfo hotspotInfo)
        {
            // Throws for any direction that ConvertPdDirection does not map.
            PdDirection = ConvertPdDirection(hotspotInfo.PdDirection);
            SignalIndexForward = hotspotInfo.SignalIndexForward;
            SignalIndexBack = hotspotInfo.SignalIndexBack;
            X = hotspotInfo.X;
            Y = hotspotInfo.Y;
        }

        /// <summary>
        /// Gets or sets the format descriptor.
        /// </summary>
        /// <value>
        /// The format descriptor.
        /// </value>
        internal HotspotsSignalsFormatDescriptor FormatDescriptor { get; set; }

        /// <summary>
        /// Returns hotspot's forward - back direction.
        /// </summary>
        public HotspotPdDirection PdDirection { get; private set; }

        /// <summary>
        /// Returns forward sampled signal index.
        /// </summary>
        public int SignalIndexForward { get; private set; }

        /// <summary>
        /// Returns back sampled signal index.
        /// </summary>
        public int SignalIndexBack { get; private set; }

        /// <summary>
        /// Returns X (horizontal) coordinate.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Returns Y (vertical) coordinate.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// Returns linear index from forward signals to represent hotspot's position.
        /// </summary>
        /// <value>
        /// The led index forward.
        /// </value>
        public int? LedIndexForward {
            // FormatDescriptor must be set before this is read.
            get {
                // Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
                var xI = (int)Math.Round(X);
                var yI = (int)Math.Round(Y);
                // For example, X = 5.2 and Y = 1.7 round to 5 and 2, giving 5 - 2 - 1 = 2.
                var result = xI - yI - 1;

                // Null when the index falls outside 0..Width-1.
                return result >= 0 && result < FormatDescriptor.Width ? result : (int?)null;
            }
        }

        /// <summary>
        /// Returns linear index from back signals to represent hotspot's position.
        /// </summary>
        /// <value>
        /// The led index back.
        /// </value>
        public int? LedIndexBack {
            get {
                var xI = (int)Math.Round(X);
                var yI = (int)Math.Round(Y);
                // With X = 5.2 and Y = 1.7 this gives 5 + 2 + 1 = 8, kept only if Width > 8.
                var result = xI + yI + 1;

                return result >= 0 && result < FormatDescriptor.Width ? result : (int?)null;
            }
        }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteContent(BinaryWriter writer)
        {
            // Layout is a 1-byte direction, two 4-byte ints and two 8-byte doubles, 25 bytes in
            // all. ReadContent must keep the same order.
            writer.Write((byte)PdDirection);
            writer.Write(SignalIndexForward);
            writer.Write(SignalIndexBack);
            writer.Write(X);
            writer.Write(Y);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal void ReadContent(BinaryReader reader)
        {
            // The byte is cast without checking it against the defined directions.
            PdDirection = (HotspotPdDirection)reader.ReadByte();
            SignalIndexForward = reader.ReadInt32();
            SignalIndexBack = reader.ReadInt32();
            X = reader.ReadDouble();
            Y = reader.ReadDouble();
        }

        /// <summary>Determines whether the specified <see cref="System.Object" />, is equal to this instance.</summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Objects that are not HotspotDescriptor compare as not equal.
            return Equals(obj as HotspotDescriptor);
        }

        /// <summary>Determines whether the specified <see cref="System.Object" />, is equal to this instance.</summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        protected virtual bool Equals(HotspotDescriptor other)
        {
            if (other == null) { return false; }
            if (other == this) { return true; }
            if (PdDirection != other.PdDirection) { return false; }
            if (SignalIndexForward != other.SignalIndexForward) { return false; }
            if (SignalIndexBack != other.SignalIndexBack) { return false; }
            // Coordinates are compared exactly. FormatDescriptor is not compared.
            if (X != other.X) { return false; }
            if (Y != other.Y) { return false; }
            return true;
        }

        /// <summary>
        /// Converts the pd direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        private static HotspotPdDirection ConvertPdDirection(PdDirection direction)
        {
            switch (direction)
            {
                case Aldatro.DeviceInterface.Api.Payloads.PdDirection.None: return HotspotPdDirection.None;
                case Aldatro.DeviceInterface.Api.Payloads.PdDirection.Forward: return HotspotPdDirection.Forward;
                case Aldatro.DeviceInterface.Api.Payloads.PdDirection.Back: return HotspotPdDirection.Back;
                // Forward | Back maps to Both. Any other value throws.
                case Aldatro.DeviceInterface.Api.Payloads.PdDirection.Forward | Aldatro.DeviceInterface.Api.Payloads.PdDirection.Back: return HotspotPdDirection.Both;
                default: throw new Exception(string.Format("Unexpected PD Direction {0}.", direction));
            }
        }
    }
}
