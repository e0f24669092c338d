/*
 * Carries one received or sent IMessage to event handlers.
 */
namespace Aldatro.DeviceInterface.Message
{
    using System;

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IMessage message)
        {
            this.Message = message;
        }

        public IMessage Message { get; }
    }
}
