/*
 * Wraps a frame of touch gestures as channel data. The internal constructor copies device payload
 * gestures into the model Gesture type. ToCsv and ToCsvTitle render the gestures as
 * semicolon-separated text. WriteContent and ReadContent store them in a binary stream as a count
 * followed by each gesture, and reading expects the same count-then-items order that writing
 * produces.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.ZForce.Communication.Channels.Data
{
    using System.IO;
    using System.Linq;

    using Model;
    using Model.Channels.Data;

    [Serialization("1.0", "B1DB3A67-1793-4DCE-B105-49DC261C200E")]
    public class ZForceGestureData : ChannelDataBase, IGestureData
    {
        /// <summary>
        /// Leaves Gestures unset; ReadContent fills it when the object is rebuilt from a stream.
        /// </summary>
        public ZForceGestureData()
        {
        }

        internal ZForceGestureData(DeviceInterface.Api.Payloads.GesturesData gestureData)
        {
            // Each payload gesture becomes a new model Gesture, in payload order.
            this.Gestures = gestureData.Gestures.Select(gesture => ConvertToInternalGesture(gesture)).ToArray();
        }

        public Gesture[] Gestures { get; private set; }

        public override string ToCsv(string timestamp)
        {
            var str = string.Empty;

            // Rows are joined by a newline, with none after the last. For two gestures the result
            // is "ts;id1;..." then a newline then "ts;id2;...", and no gestures gives an empty
            // string. DeltaX and DeltaY are not written here.
            for (var i = 0; i < Gestures.Length; i++)
            {
                str +=
                    $"{timestamp};{Gestures[i].Id};{Gestures[i].Status};{Gestures[i].Type};{Gestures[i].OriginX};{Gestures[i].OriginY};{Gestures[i].SizeX};{Gestures[i].SizeY}";

                if (i < Gestures.Length-1)
                {
                    str += global::System.Environment.NewLine;
                }
            }

            return str;
        }

        public override string ToCsvTitle()
        {
            return "Id;Status;Type;OriginX;OriginY;SizeX;SizeY;";
        }

        protected override void WriteContent(BinaryWriter writer)
        {
            // The count goes first so ReadContent knows how many gestures follow; both methods
            // must keep this order.
            writer.Write(Gestures.Length);
            foreach (var g in Gestures)
            {
                g.WriteContent(writer);
            }
        }

        protected override void ReadContent(BinaryReader reader)
        {
            var numGestures = reader.ReadInt32();

            // A count of zero yields an empty array.
            Gestures = new Gesture[numGestures];

            for (var i = 0; i < numGestures; i++)
            {
                var g = new Gesture();
                g.ReadContent(reader);
                Gestures[i] = g;
            }
        }

        private static Gesture ConvertToInternalGesture(Aldatro.DeviceInterface.Api.Payloads.Gesture gesture)
        {
            return new Gesture
                       {
                           Id = gesture.Id,
                           Status = gesture.Status,
                           Type = gesture.Type,
                           OriginX = gesture.OriginX,
                           OriginY = gesture.OriginY,
                           DeltaX = gesture.DeltaX,
                           DeltaY = gesture.DeltaY,
                           SizeX = gesture.SizeX,
                           SizeY = gesture.SizeY
                       };
        }
    }
}
