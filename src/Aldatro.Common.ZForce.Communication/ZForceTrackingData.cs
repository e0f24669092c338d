/*
 * Carries the touches of one tracking frame. In binary it is a 32-bit count followed by each
 * touch's own content, read back in the same order. In CSV it is one semicolon-separated line per
 * touch.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.ZForce.Communication
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Model;
    using Model.Channels.Data;

    [Serialization("1.0", "2E3C0314-2C35-4C1D-BB14-B9645736129D")]
    public class ZForceTrackingData : ChannelDataBase, ITrackingData
    {
        public ZForceTrackingData()
        {
        }

        /// <summary>
        /// ToArray copies the touches, so later changes to the source sequence don't reach this
        /// data.
        /// </summary>
        public ZForceTrackingData(IEnumerable<Touch> touches)
        {
            this.Touches = touches.ToArray();
        }

        public Touch[] Touches { get; private set; }

        public override string ToCsv(string timestamp)
        {
            // Each touch becomes a line that starts with the given timestamp, and lines are joined
            // with the platform newline. An empty Touches array gives an empty string.
            return string.Join(
                global::System.Environment.NewLine,
                Touches.Select(t => $"{timestamp};{t.Id};{t.Event};{t.Location.X};{t.Location.Y};{t.Location.Z};{t.Size.X};{t.Size.Y};{t.Size.Z}"));
        }

        public override string ToCsvTitle()
        {
            return "Id;Event;X;Y;Z;SizeX;SizeY;SizeZ;";
        }

        protected override void WriteContent(BinaryWriter writer)
        {
            writer.Write(Touches.Length);
            foreach (var t in Touches)
            {
                t.WriteContent(writer);
            }
        }

        protected override void ReadContent(BinaryReader reader)
        {
            // The count read here sizes the array, so it must match the count WriteContent wrote;
            // each Touch then reads its own fields.
            var numTouches = reader.ReadInt32();

            Touches = new Touch[numTouches];

            for (var i = 0; i < numTouches; i++)
            {
                var t = new Touch();
                t.ReadContent(reader);
                Touches[i] = t;
            }
        }
    }
}
