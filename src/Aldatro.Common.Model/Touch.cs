using System.IO;
using System.Windows.Media.Media3D;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// /// Represents single raw touch object.
    /// </summary>
    public class Touch
    {
        /// <summary>
        /// Used before ReadContent fills the properties.
        /// </summary>
        public Touch() { }

        public Touch(int id, TouchEvent @event, Vector3D location, Vector3D size)
        {
            Id = id;
            Event = @event;
            Location = location;
            Size = size;
        }

        /// <summary>
        /// Gets the raw touch object id.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the event that describes touch type.
        /// See <see cref="TouchEvent"/>.
        /// </summary>
        /// <value>The event type.</value>
        public TouchEvent Event { get; private set; }

        /// <summary>
        /// Gets the touch location.
        /// </summary>
        /// <value>The location.</value>
        public Vector3D Location { get; private set; }

        /// <summary>
        /// Gets the touch size.
        /// </summary>
        /// <value>The size.</value>
        public Vector3D Size { get; private set; }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteContent(BinaryWriter writer)
        {
            // Layout: Int32 id, Int32 event, then six doubles for location and size, 56 bytes in
            // all.
            writer.Write(Id);
            writer.Write((int)Event);
            writer.Write(Location.X);
            writer.Write(Location.Y);
            writer.Write(Location.Z);
            writer.Write(Size.X);
            writer.Write(Size.Y);
            writer.Write(Size.Z);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadContent(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            // The cast is unchecked, so any Int32 becomes a TouchEvent.
            Event = (TouchEvent)reader.ReadInt32();
            // Components are read into locals because Vector3D is a struct; the property returns a
            // copy, so its fields cannot be set in place.
            var locationX = reader.ReadDouble();
            var locationY = reader.ReadDouble();
            var locationZ = reader.ReadDouble();
            var sizeX = reader.ReadDouble();
            var sizeY = reader.ReadDouble();
            var sizeZ = reader.ReadDouble();

            Location = new Vector3D(locationX, locationY, locationZ);
            Size = new Vector3D(sizeX, sizeY, sizeZ);
        }
    }
}
