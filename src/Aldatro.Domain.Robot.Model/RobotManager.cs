/*
 * Lists the ports that can be connected to and creates a connected robot for a chosen port. The
 * port name "fake" selects the simulated robot instead of serial hardware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldatro.Common.IO;
using Aldatro.Common.Logging;

namespace Aldatro.Domain.Robot.Model
{
    public class RobotManager : ILoggable
    {
        public IEnumerable<SerialPortInfo> GetRobotPortInfos()
        {
            var portInfos = SerialPortHelper.GetSerialPorts().ToList();
            // The added entry carries the port name that TryConnectRobot maps to the simulated
            // robot.
            portInfos.Add(new SerialPortInfo("Fake Robot", "fake"));
            return portInfos;
        }

        public bool TryConnectRobot(out IRobot robot, string port)
        {
            if (port == "fake")
            {
                robot = new FakeRobot();
            }
            else
            {
                robot = new Robot();
            }

            try
            {
                if (robot.Connect(port))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                this.LogError(e);
            }
            // Both a refused connection and a logged exception leave robot null.
            robot = null;
            return false;
        }
    }
}
