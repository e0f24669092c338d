/*
 * Device status snapshot with four error and state flags plus detailed error data and an error
 * log. Only this assembly fills it.
 */
using Aldatro.DeviceInterface.Message.ErrorNotifications;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class StatusNotification {

        internal StatusNotification() { 
        }

        public bool HardwareError { get; internal set; }

        public bool SingleAxisTouchError { get; internal set; }

        public bool TouchesIgnored { get; internal set; }

        public bool LowSignalError { get; internal set; }

        public ErrorNotificationData Error { get; internal set; }

        public ErrorLogData ErrorLog { get; internal set; }
    }
}
