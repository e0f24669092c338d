/*
 * Parses a reply frame read by Robot, taking the type from index 2 and the body from index 3 up to
 * the received length.
 */
using System.IO;
using System.Windows.Media.Media3D;
using Aldatro.Common;

namespace Aldatro.Domain.Robot.Model
{
    class RobotResponse : ObservableBase
    {
        private readonly MemoryStream bodyStream;

        public RobotResponse(byte[] bytes, int length)
        {
            RequestType = (RobotRequestType)bytes[2];
            bodyStream = new MemoryStream(bytes, 3, length - 3);
        }

        public RobotRequestType RequestType { get; private set; }

        /// <summary>
        /// Reverses the request encoding: bytes 0x01 0x2C give 300, which becomes 30.0.
        /// </summary>
        public Vector3D ReadVector3D()
        {
            var bodyBytes = new BinaryReader(bodyStream).ReadBytes(6);
            var x = (double)(bodyBytes[1] + (bodyBytes[0] << 8)) / 10;
            var y = (double)(bodyBytes[3] + (bodyBytes[2] << 8)) / 10;
            var z = (double)(bodyBytes[5] + (bodyBytes[4] << 8)) / 10;
            var result = new Vector3D(x, y, z);
            return result;
        }
    }
}
