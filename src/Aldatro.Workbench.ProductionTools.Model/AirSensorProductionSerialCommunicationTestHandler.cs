/*
 * Runs a serial self-test on a device reached through a USB hub that an external executable
 * switches. TestI2CConnection sets the hub with ControlUsbHub and polls for a matching serial
 * port. It then sends "START" over the private SerialTransport, judges the reply text, switches
 * the hub again and waits in AwaitDeviceToReconnect. A running test shares the canceled flag and
 * testTokenSource with CancelTestToken, which another caller uses to end that wait. FailTest is
 * the common exit for failures before or during the exchange.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aldatro.Common.IO;

namespace Aldatro.Workbench.ProductionTools.Model
{
    public class AirSensorProductionSerialCommunicationTestHandler
    {
        private bool canceled;
        /// <summary>
        /// One Process object is reused for every hub command, and only its Arguments change
        /// between runs.
        /// </summary>
        private Process controlUSBHubProcess;
        private CancellationTokenSource testTokenSource;

        private const int maxNumberOfControlUsbHubTries = 30;

        public AirSensorProductionSerialCommunicationTestHandler(DirectoryInfo directoryInfo)
        {
            var usbHubControlFile = directoryInfo.GetFile("USBHubControl.exe");

            if (!usbHubControlFile.Exists)
            {
                throw new Exception("Could not find USBHubControl.exe in workspace");
            }

            controlUSBHubProcess = new Process();
            controlUSBHubProcess.StartInfo.FileName = usbHubControlFile.FullName;

            controlUSBHubProcess.StartInfo.Arguments = "0";
            controlUSBHubProcess.StartInfo.UseShellExecute = false;
            // Output must be redirected because ControlUsbHub reads StandardOutput to decide
            // whether a run succeeded.
            controlUSBHubProcess.StartInfo.RedirectStandardOutput = true;
        }

        public async Task<bool> TestI2CConnection()
        {
            // These are reset for each test so that a cancel from an earlier run does not carry
            // over; AwaitDeviceToReconnect waits on the new token source.
            canceled = false;
            testTokenSource = new CancellationTokenSource();

            ControlUsbHub("000011");

            var watch = new Stopwatch();
            watch.Start();

            var ports = new System.Collections.Generic.List<SerialPortInfo>();
            // Busy-polls for up to 3 seconds with no pause; enumeration errors are ignored and the
            // next pass retries.
            while (watch.ElapsedMilliseconds < 3000)
            {
                try
                {
                    ports = SerialPortHelper.GetSerialPorts(new[] {new[] {"1536", "0007"}}).ToList();
                }
                catch (Exception)
                {
                }

                if (ports.Any())
                {
                    break;
                }
            }

            if (!ports.Any())
            {
                await FailTest("No serial port");
                return false;
            }

            bool success = false;
            var serial = new SerialTransport(ports.First().Name);

            try
            {
                serial.Connect();

                var readBuffer = new byte[256];

                int numBytes = 0;

                // The pauses around the write give the opened port time to settle before "START"
                // is sent, and give the device time to answer.
                await Task.Delay(500);
                serial.Write(Encoding.UTF8.GetBytes("START"), 5);
                await Task.Delay(100);
                
                watch.Restart();
                // Each Read blocks for up to the 250 ms read timeout, so this loop makes about
                // four reads. numBytes changes only when a read returns, so it stays 0 if every
                // read fails.
                while (watch.ElapsedMilliseconds < 1000)
                {
                    try
                    {
                        numBytes = serial.Read(readBuffer);
                    }
                    catch (Exception)
                    {
                    }

                    if (numBytes > 0)
                    {
                        break;
                    }
                }

                var stringAnswer = Encoding.UTF8.GetString(readBuffer);

                // For example, "PASS" passes, while "PASS" together with "FAIL", or an empty read,
                // fails.
                success = numBytes > 0 && stringAnswer.Contains("PASS") && !stringAnswer.Contains("FAIL");

            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception during serial port: e{e}");

                await FailTest(e.ToString());
                return false;
            }
            finally
            {
                try
                {
                    serial.Disconnect();
                }
                catch (Exception)
                {
                }
            }

            // Runs even when success is false; if the reconnect wait throws, the result is false
            // whatever the reply said.
            ControlUsbHub("100000");
            try
            {
                await AwaitDeviceToReconnect();
            }
            catch (Exception)
            {
                return false;
            }

            return success;
        }

        public void CancelTestToken()
        {
            canceled = true;
            // Cancelling ends the four-second delay early, and the canceled flag is what lets
            // AwaitDeviceToReconnect return without throwing.
            testTokenSource?.Cancel();
        }

        /// <summary>
        /// Errors here are swallowed so that reporting a failure never raises a second exception to
        /// the caller.
        /// </summary>
        private async Task FailTest(string reason)
        {
            try
            {
                Console.WriteLine("Serial test failed. Reason: " + reason);

                ControlUsbHub("100000");

                await AwaitDeviceToReconnect();
            }
            catch (Exception)
            {
            }
        }

        private void ControlUsbHub(string ports)
        {
            controlUSBHubProcess.StartInfo.Arguments = ports;

            var result = "error";

            int numberOfTries = 0;
            // Reruns the tool until its output lacks "error"; Thread.Sleep blocks the calling
            // thread, even when the caller is async.
            while (result.Contains("error"))
            {
                controlUSBHubProcess.Start();
                controlUSBHubProcess.WaitForExit();

                Thread.Sleep(100);

                result = controlUSBHubProcess.StandardOutput.ReadToEnd();

                numberOfTries++;

                // The counter is checked after each run, so the 31st run throws whatever its
                // output was.
                if (numberOfTries > maxNumberOfControlUsbHubTries)
                {
                    throw new Exception("Exceeded number of tries for setting USB on/off");
                }
            }
        }

        private async Task AwaitDeviceToReconnect()
        {
            try
            {
                await Task.Delay(4000, testTokenSource.Token);
            }
            catch (Exception)
            {
            }

            // Returns normally only when CancelTestToken has run; after a full four-second wait it
            // always throws.
            if (!canceled)
            {
                throw new Exception("No new device connected");
            }
        }

        private class SerialTransport
        {
            private readonly string url;
            private SerialPort serialPort;
            private bool disposing;

            public SerialTransport(string url)
            {
                this.url = url;
            }

            public void Connect()
            {
                if (serialPort != null)
                {
                    throw new Exception("Serial channel already connected!");
                }

                serialPort = new SerialPort(url);
                // The timeouts and baud rate are set after Open and apply to the already open
                // port; the discards drop stale bytes left from before the connection.
                serialPort.Open();

                serialPort.WriteTimeout = 500;
                serialPort.ReadTimeout = 250;
                serialPort.BaudRate = 115_200;

                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }

            public void Write(byte[] data, int length)
            {
                serialPort.Write(data, 0, length);
            }

            public int Read(byte[] buffer)
            {
                try
                {
                    // Always asks for 256 bytes, the size of the buffer TestI2CConnection passes.
                    int numBytes = serialPort.Read(buffer, 0, 256);
                    if (numBytes > 0)
                    {
                        return numBytes;
                    }
                }
                catch (Exception e)
                {
                    // A timeout means no data yet and is reported as 0 so callers can keep
                    // polling. Other errors close the port and rethrow, unless Disconnect has
                    // already set disposing, in which case 0 is returned.
                    if (e is TimeoutException)
                    {
                        return 0;
                    }

                    if (!disposing)
                    {
                        serialPort?.Close();

                        throw;
                    }
                }

                return 0;
            }

            public void Disconnect()
            {
                // Setting disposing first makes a Read that fails while the port closes return 0
                // instead of throwing.
                disposing = true;
                serialPort?.Close();
                serialPort = null;
            }
        }
    }
}
