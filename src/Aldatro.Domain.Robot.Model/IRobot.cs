/*
 * Defines the contract shared by the real serial robot and the simulated one, plus the request
 * type codes that are sent as one byte in each serial request.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;

namespace Aldatro.Domain.Robot.Model
{
    public interface IRobot : IDisposable
    {
        bool IsConnected { get; }

        Vector3D Origin { get; set; }

        event EventHandler MoveStarted;
        event EventHandler MoveEnded;
        event EventHandler<Vector3D> PositionUpdated;
        bool Connect(string port);
        void Disconnect();
        
        /// <summary>
        /// Positions are relative to Origin unless absolute is true.
        /// </summary>
        Task<bool> SetPositionAsync(Vector3D position, bool absolute = false);
        Task<Vector3D> GetPositionAsync(bool absolute = false);
        Task<bool> ReleaseServoAsync();
    }

    public enum RobotRequestType : byte
    {
        GetPosition = 0x20,
        SetPosition = 0x21,
        ReleaseServo = 0x22
    }
}
