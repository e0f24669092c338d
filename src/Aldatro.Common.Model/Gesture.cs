using System;
using Aldatro.DeviceInterface.Api.Payloads;


namespace Aldatro.Common.Model
{
    /// <summary>
    /// Represents raw gesture data.
    /// </summary>
    public class Gesture
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public GestureStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public GestureType Type { get; set; }

        /// <summary>
        /// Gets or sets the origin x.
        /// </summary>
        /// <value>The origin x.</value>
        public int OriginX { get; set; }

        /// <summary>
        /// Gets or sets the origin y.
        /// </summary>
        /// <value>The origin y.</value>
        public int OriginY { get; set; }

        /// <summary>
        /// Gets or sets the size x.
        /// </summary>
        /// <value>The size x.</value>
        public int SizeX { get; set; }

        /// <summary>
        /// Gets or sets the size y.
        /// </summary>
        /// <value>The size y.</value>
        public int SizeY { get; set; }

        /// <summary>
        /// Gets or sets the delta x.
        /// </summary>
        /// <value>The delta x.</value>
        public int DeltaX { get; set; }

        /// <summary>
        /// Gets or sets the delta y.
        /// </summary>
        /// <value>The delta y.</value>
        public int DeltaY { get; set; }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteContent(System.IO.BinaryWriter writer)
        {
            // Layout: nine Int32 values, 36 bytes in all. Id comes before Status and Type, unlike
            // the declaration order, and ReadContent must keep the same order.
            writer.Write(Id);
            writer.Write((int)Status);
            writer.Write((int)Type);
            writer.Write(OriginX);
            writer.Write(OriginY);
            writer.Write(SizeX);
            writer.Write(SizeY);
            writer.Write(DeltaX);
            writer.Write(DeltaY);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadContent(System.IO.BinaryReader reader)
        {
            // Fields are read in exactly the order WriteContent writes them.
            Id = reader.ReadInt32();
            // The enum casts are unchecked, so any Int32 is accepted.
            Status = (GestureStatus)reader.ReadInt32();
            Type = (GestureType)reader.ReadInt32();
            OriginX = reader.ReadInt32();
            OriginY = reader.ReadInt32();
            SizeX = reader.ReadInt32();
            SizeY = reader.ReadInt32();
            DeltaX = reader.ReadInt32();
            DeltaY = reader.ReadInt32();
        }
    }
}
