/*
 * Drives a physical robot over a serial port. Each operation builds a RobotRequest, writes its
 * bytes, reads on a worker thread until the reply's length byte is satisfied, and wraps the reply
 * in a RobotResponse. Connection state comes from the port itself, so Connect must succeed before
 * any request is sent.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using Aldatro.Common.IO;
using Aldatro.Common.Logging;

namespace Aldatro.Domain.Robot.Model
{
    public class Robot : RobotBase, ILoggable
    {
        private SerialPort serialPort;

        public override bool IsConnected
        {
            get { return serialPort != null && serialPort.IsOpen; }
            // Connection state is derived only from the open port, so the base class may not set
            // it here.
            protected set { throw new InvalidOperationException("Is connected can not be set on real robot"); }
        }

        public override bool Connect(string port)
        {
            // Any existing port object, open or not, blocks a new connection until Disconnect
            // clears it.
            if (serialPort != null)
            {
                return false;
            }

            serialPort = new SerialPort(port)
            {
                BaudRate = 115200,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                WriteTimeout = 1000
            };

            serialPort.Open();
            serialPort.ErrorReceived += OnSerialPortError;
            Thread.Sleep(100);
            this.LogInfo("Connected to robot on port: {0}", port);
            return true;
        }

        public override void Disconnect()
        {
            if (serialPort == null)
            {
                return;
            }
            // Clearing the field after disposal lets Connect open a new port later.
            serialPort.Dispose();
            serialPort = null;
            this.LogInfo("Disconnnected from robot");
        }

        private void OnSerialPortError(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        protected override async Task InternalSetPositionAsync(Vector3D position)
        {
            await Task.Delay(5);
            var request = new RobotRequest(RobotRequestType.SetPosition);
            request.Write(position);
            await PerformRequestAsync(request);
            await Task.Delay(10);
        }

        protected override async Task<Vector3D> InternalGetPositionAsync()
        {
            var request = new RobotRequest(RobotRequestType.GetPosition);
            var vector3D = (await PerformRequestAsync(request)).ReadVector3D();
            await Task.Delay(10);
            return vector3D;
        }

        protected override async Task InternalReleaseServoAsync()
        {
            var request = new RobotRequest(RobotRequestType.ReleaseServo);
            await PerformRequestAsync(request);
        }

        /// <summary>
        /// A reply starts with two bytes, and the second gives how many bytes follow. Reading
        /// continues until exactly that many bytes have arrived after those two. For example, a
        /// GetPosition reply with 7 at index 1 ends after 9 bytes: the type byte plus six position
        /// bytes.
        /// </summary>
        private async Task<RobotResponse> PerformRequestAsync(RobotRequest request)
        {
            var inputBuffer = new byte[1024];
            var requestBytes = request.GetBytes();
            serialPort.Write(requestBytes, 0, requestBytes.Length);
            var length = await Task.Run(() =>
            {
                byte? expectedBytes = null;
                var totalBytesRead = 0;
                do
                {
                    // Each read appends at the current count. The blocking read runs inside
                    // Task.Run so the caller's thread is not held while waiting.
                    totalBytesRead += serialPort.Read(inputBuffer, totalBytesRead, inputBuffer.Length - totalBytesRead);
                    if (expectedBytes == null && totalBytesRead >= 2)
                    {
                        expectedBytes = inputBuffer[1];
                    }
                }
                while (expectedBytes == null || (totalBytesRead - 2 != expectedBytes.Value));
                return totalBytesRead;
            });
            return new RobotResponse(inputBuffer, length);
        }

        /// <summary>
        /// Disposal closes the port before the base class cleanup runs.
        /// </summary>
        protected override void DisposeManaged()
        {
            Disconnect();
            base.DisposeManaged();
        }
    }
}
