/*
 * Builds one outgoing serial frame: a fixed five-byte prefix, a length byte, the request type
 * byte, then an optional body.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;
using Aldatro.Common;

namespace Aldatro.Domain.Robot.Model
{
    class RobotRequest : ObservableBase
    {
        private readonly MemoryStream bodyStream = new MemoryStream();

        public RobotRequest(RobotRequestType requestType)
        {
            RequestType = requestType;
        }

        public RobotRequestType RequestType { get; private set; }

        /// <summary>
        /// Encodes each coordinate as tenths in a big-endian 16-bit value, so X 12.34 becomes 123
        /// and is written as 0x00 0x7B. X and Y may reach 400.0 and Z may reach 100.0.
        /// </summary>
        public void Write(Vector3D position)
        {
            var x = (ushort)Math.Round(position.X * 10);
            var y = (ushort)Math.Round(position.Y * 10);
            var z = (ushort)Math.Round(position.Z * 10);
            if (x > 4000 || y > 4000 || z > 1000)
            {
                throw new ArgumentOutOfRangeException("Position is outside expected range");
            }
            bodyStream.Write(new[] {(byte) (x >> 8), (byte) x, (byte) (y >> 8), (byte) y, (byte) (z >> 8), (byte) z});
        }

        public byte[] GetBytes()
        {
            // The length byte counts the type byte plus the body, giving 7 for SetPosition and 1
            // for GetPosition.
            var result = new byte[] { 0xCC, 0x96, 0xC3, 0xA4, 0x87, (byte)(bodyStream.Length + 1), (byte)RequestType };
            using (var finalStream = new MemoryStream())
            {
                new BinaryWriter(finalStream).Write(result);
                // Rewinding is needed because writing left the stream at its end.
                bodyStream.Position = 0;
                bodyStream.CopyTo(finalStream);
                return finalStream.ToArray();
            }
        }
    }
}
