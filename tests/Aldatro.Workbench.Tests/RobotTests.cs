/*
 * Checks that the last port RobotManager lists is the fake robot, named "fake" and captioned "Fake
 * Robot".
 */
using System.Linq;

using Aldatro.Domain.Robot.Model;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class RobotTests
	{
		[Fact]
		public void RobotPortListEndsWithTheFakeRobot()
		{
			var port = new RobotManager().GetRobotPortInfos().Last();

			Assert.Equal("fake", port.Name);
			Assert.Equal("Fake Robot", port.Caption);
		}
	}
}
