/*
 * Simulates a robot without hardware: connecting only flips a flag, and a move advances the stored
 * position toward the target in 25 ms steps until it arrives, so callers see the position change
 * gradually.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;

namespace Aldatro.Domain.Robot.Model
{
    public class FakeRobot : RobotBase
    {
        private const double UnitsPerSecond = 100;
        private Vector3D absolutePosition;

        public override bool Connect(string port)
        {
            if (IsConnected)
            {
                return false;
            }
            IsConnected = true;
            return true;
        }

        public override void Disconnect()
        {
            IsConnected = false;
        }

        /// <summary>
        /// Interpolates linearly from the start position at 100 units per second of elapsed time,
        /// so a 50-unit move takes about half a second. A zero-length move ends at the first tick,
        /// because the arrival check runs before the division by the move length.
        /// </summary>
        protected override async Task InternalSetPositionAsync(Vector3D position)
        {
            var startPosition = absolutePosition;
            var move = position - absolutePosition;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(25);
                    var distance = UnitsPerSecond * stopwatch.Elapsed.TotalSeconds;
                    if (distance >= move.Length)
                    {
                        absolutePosition = position;
                        return;
                    }
                    absolutePosition = startPosition + move * distance / move.Length;
                }
            });
        }

        protected override async Task<Vector3D> InternalGetPositionAsync()
        {
            await Task.Delay(10);
            return absolutePosition;
        }

        protected override async Task InternalReleaseServoAsync()
        {
            await Task.Delay(100);
        }
    }
}
