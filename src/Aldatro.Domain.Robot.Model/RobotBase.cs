/*
 * Holds the public robot behaviour shared by both robot types. Each public operation first checks
 * the connection, then delegates to a protected Internal method that works in absolute
 * coordinates. Positions are converted through Origin, and move and position events are raised
 * around the call. Subclasses supply only connection handling and the three Internal operations.
 */
using System;
using System.Windows.Media.Media3D;
using Aldatro.Common;
using System.Threading.Tasks;

namespace Aldatro.Domain.Robot.Model
{
    public abstract class RobotBase : ObservableBase, IRobot
    {
        private bool isConnected;
        private Vector3D origin;

        public event EventHandler MoveStarted;
        public event EventHandler MoveEnded;
        public event EventHandler<Vector3D> PositionUpdated;

        public abstract bool Connect(string port);

        public abstract void Disconnect();

        public async Task<bool> SetPositionAsync(Vector3D position, bool absolute)
        {
            EnsureConnected();

            MoveStarted.Raise(this);

            // Relative targets are shifted by Origin; with Origin (10,0,0), a relative (5,5,0) is
            // sent as (15,5,0).
            await InternalSetPositionAsync(absolute ? position : position + Origin);

            MoveEnded.Raise(this);
            // Events fire only after the move completes, and PositionUpdated carries the position
            // exactly as the caller passed it.
            PositionUpdated.Raise(this, position);

            return true;
        }

        public async Task<Vector3D> GetPositionAsync(bool absolute)
        {
            EnsureConnected();

            var position = await InternalGetPositionAsync();

            if (!absolute)
            {
                // Subtracting Origin undoes the shift that SetPositionAsync applies to relative
                // targets.
                position = position - Origin;
            }

            PositionUpdated.Raise(this, position);

            return position;
        }

        public async Task<bool> ReleaseServoAsync()
        {
            EnsureConnected();

            await InternalReleaseServoAsync();

            return true;
        }

        private void EnsureConnected()
        {
            if (!IsConnected)
            {
                throw new Exception("Robot is not connected!");
            }
        }

        protected abstract Task InternalSetPositionAsync(Vector3D position);

        protected abstract Task<Vector3D> InternalGetPositionAsync();

        protected abstract Task InternalReleaseServoAsync();

        /// <summary>
        /// Virtual so that a subclass can derive connection state from somewhere other than the
        /// backing field.
        /// </summary>
        public virtual bool IsConnected
        {
            get { return isConnected; }
            protected set { SetPropertyBackingField(ref isConnected, value); }
        }

        public Vector3D Origin
        {
            get { return origin; }
            set { SetPropertyBackingField(ref origin, value); }
        }
    }
}
