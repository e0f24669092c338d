/*
 * Incoming bytes arrive through the channel's DataReceived event, which Init subscribes to, and
 * are buffered until the serializer can decode whole messages. SendRequest registers a pending
 * entry, sends the serialized request and waits until OnMessage completes it with a matching
 * response or the timeout passes. Notifications are raised as an event, and every decoded message
 * also completes the waiter of the latest SendRawData. The pending list and the receive buffer are
 * each guarded by their own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Transport;

namespace Aldatro.DeviceInterface.MessageLayer
{
    /// <summary>
    /// Sends requests through a transport channel, matches each response to its request and raises the notifications.
    /// </summary>
    internal class MessageLayer : DisposableBase
    {
        /// <summary>
        /// GetHex serializes into a scratch buffer of this many bytes (64 KiB) and copies out only
        /// the part written.
        /// </summary>
        private const int BufferSize = 65536;

        /// <summary>
        /// Used for SendRequest when no timeout is given and always for SendRawData.
        /// </summary>
        private const int DefaultTimeoutMs = 3000;

        private readonly ITransportChannel transportChannel;
        private readonly ISerializer serializer;
        /// <summary>
        /// Added to by SendRequest before sending; entries leave on a match, on timeout or on
        /// dispose.
        /// </summary>
        private readonly List<PendingRequest> pendingRequests = new List<PendingRequest>();
        /// <summary>
        /// Bytes received but not yet decoded, kept across chunks so a message split over several
        /// chunks can still be read.
        /// </summary>
        private readonly List<byte> received = new List<byte>();
        /// <summary>
        /// Each SendRawData call replaces this waiter; the next decoded message of any kind
        /// completes it.
        /// </summary>
        private TaskCompletionSource<byte[]> pendingRawData;

        public MessageLayer(ITransportChannel transportChannel, ISerializer serializer)
        {
            this.transportChannel = transportChannel;
            this.serializer = serializer;
        }

        /// <summary>
        /// Without a channel only GetHex and static responses can be used; Init, Send and
        /// disposing's unsubscribe need a channel.
        /// </summary>
        public MessageLayer(ISerializer serializer)
            : this(null, serializer)
        {
        }

        public event EventHandler<MessageEventArgs> NotificationReceived;

        /// <summary>
        /// Call once before sending requests; until then no response reaches OnMessage and every
        /// request times out.
        /// </summary>
        public void Init()
        {
            this.transportChannel.DataReceived += this.OnDataReceived;
        }

        /// <summary>
        /// Forwards to the non-generic overload, with the default timeout unless one is given.
        /// </summary>
        public Task<IMessage> SendRequest<T>(IMessage<T> message, bool ackRequired = false, int timeoutMs = DefaultTimeoutMs)
        {
            return this.SendRequest((IMessage)message, ackRequired, timeoutMs);
        }

        /// <summary>
        /// Sends the request and gives the response from the same device with the same payload type (or an Ack when
        /// <paramref name="ackRequired"/>); fails with a <see cref="DeviceInterfaceException"/> when none comes in time.
        /// </summary>
        public async Task<IMessage> SendRequest(IMessage message, bool ackRequired, int timeoutMs)
        {
            // The serializer can answer some requests itself; such a request is returned at once,
            // without sending or registering.
            var staticResponse = this.serializer.StaticResponse(message);
            if (staticResponse != null)
            {
                return staticResponse;
            }

            // Registered before sending, so a response that arrives at once still finds its
            // request instead of being logged as unmatched.
            var pending = new PendingRequest(message, ackRequired);
            lock (this.pendingRequests)
            {
                this.pendingRequests.Add(pending);
            }

            try
            {
                this.Send(this.GetHex(message));

                // Whichever finishes first wins; if the delay does, the request fails with a
                // DeviceInterfaceException naming it.
                if (await Task.WhenAny(pending.Response.Task, Task.Delay(timeoutMs)).ConfigureAwait(false) != pending.Response.Task)
                {
                    throw new DeviceInterfaceException($"No response to {message} within {timeoutMs} ms");
                }

                // After a dispose cancelled the entry, this await throws a TaskCanceledException.
                return await pending.Response.Task.ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, timeout or cancellation; removing an entry OnMessage already
                // removed does nothing.
                lock (this.pendingRequests)
                {
                    this.pendingRequests.Remove(pending);
                }
            }
        }

        /// <summary>
        /// Sends the bytes as they are and gives the raw data of the next message received, or null when none comes in time.
        /// </summary>
        public byte[] SendRawData(byte[] data)
        {
            // Continuations run asynchronously, so completing this on the receiving thread never
            // runs the waiter's code there.
            var rawData = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.pendingRawData = rawData;
            this.Send(data);

            // Blocks the caller up to 3000 ms; any next message, a notification too, supplies the
            // raw data.
            return rawData.Task.Wait(DefaultTimeoutMs) ? rawData.Task.Result : null;
        }

        /// <summary>
        /// The bytes of the message as the serializer writes them.
        /// </summary>
        public byte[] GetHex(IMessage message)
        {
            var buffer = new byte[BufferSize];
            var position = 0;
            this.serializer.Serialize(message, buffer, ref position);

            // Only the bytes the serializer wrote: if position ends at 12, the result is 12 bytes
            // long.
            var bytes = new byte[position];
            Array.Copy(buffer, bytes, position);
            return bytes;
        }

        protected override void DisposeManaged()
        {
            // Lets a channel-less instance be disposed.
            if (this.transportChannel != null)
            {
                this.transportChannel.DataReceived -= this.OnDataReceived;
            }

            lock (this.pendingRequests)
            {
                // Cancelling wakes each waiting SendRequest at once instead of leaving it to its
                // timeout.
                foreach (var pending in this.pendingRequests)
                {
                    pending.Response.TrySetCanceled();
                }

                this.pendingRequests.Clear();
            }

            base.DisposeManaged();
        }

        private void Send(byte[] data)
        {
            LogManager.Get().LogDebug("Tx: ", data, 0, data.Length);
            this.transportChannel.Send(data);
        }

        private void OnDataReceived(object sender, byte[] data)
        {
            LogManager.Get().LogDebug("Rx: ", data, 0, data.Length);

            var messages = new List<IMessage>();
            // One chunk at a time is decoded, appended after any partial message left by earlier
            // chunks.
            lock (this.received)
            {
                this.received.AddRange(data);
                var buffer = this.received.ToArray();
                var position = 0;
                while (position < buffer.Length)
                {
                    var start = position;
                    IMessage message;
                    try
                    {
                        // A null result is taken as an incomplete message; an exception as bytes
                        // that can't be decoded.
                        message = this.serializer.Deserialize(buffer, ref position, buffer.Length);
                    }
                    catch (Exception e)
                    {
                        LogManager.Get().LogError("Dropped an undecodable message: " + e.Message);
                        // Skips what the failed attempt consumed, or, if it consumed nothing, the
                        // whole buffer, so the loop always moves on; 20 bytes failing at the start
                        // are all dropped.
                        position = position > start ? position : buffer.Length;
                        continue;
                    }

                    if (message == null)
                    {
                        // The partial message stays in received and is decoded again once more
                        // bytes arrive.
                        position = start;
                        break;
                    }

                    messages.Add(message);
                }

                // Only decoded or dropped bytes go: 30 bytes holding a 20-byte message and 10
                // bytes of the next leave those 10.
                this.received.RemoveRange(0, position);
            }

            // Dispatched outside the lock, so event handlers and request continuations never run
            // while received is locked.
            foreach (var message in messages)
            {
                this.OnMessage(message);
            }
        }

        private void OnMessage(IMessage message)
        {
            // Every message, of any type, completes the raw-data waiter first; completing it a
            // second time does nothing.
            this.pendingRawData?.TrySetResult(message.RawData);

            if (message.MessageType == MessageType.Notification)
            {
                // Notifications only reach the event; they never answer a request.
                this.NotificationReceived.Raise(this, new MessageEventArgs(message));
                return;
            }

            // Incoming requests are ignored.
            if (message.MessageType != MessageType.Response)
            {
                return;
            }

            PendingRequest pending;
            lock (this.pendingRequests)
            {
                // The oldest matching request wins and leaves the list at once, so a second
                // response with the same address and payload type goes to the next one; when none
                // matches, removing null does nothing.
                pending = this.pendingRequests.FirstOrDefault(p => p.IsAnsweredBy(message));
                this.pendingRequests.Remove(pending);
            }

            if (pending != null)
            {
                pending.Response.TrySetResult(message);
            }
            else
            {
                // For instance a response arriving after its request timed out and was removed.
                LogManager.Get().LogWarning($"Response without a request: {message}");
            }
        }

        private class PendingRequest
        {
            private readonly IMessage request;
            private readonly bool ackRequired;

            public PendingRequest(IMessage request, bool ackRequired)
            {
                this.request = request;
                this.ackRequired = ackRequired;
            }

            /// <summary>
            /// Completed by OnMessage, cancelled by dispose; continuations run asynchronously so
            /// SendRequest resumes off the receiving thread.
            /// </summary>
            public TaskCompletionSource<IMessage> Response { get; } = new TaskCompletionSource<IMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            public bool IsAnsweredBy(IMessage response)
            {
                // The device address must be equal and the payload type the same, or an Ack when
                // one was asked for: an Ack from the same device answers such a request, an Ack
                // from another device doesn't.
                return response.DeviceAddress.Equals(this.request.DeviceAddress)
                       && (response.PayloadType == this.request.PayloadType || (this.ackRequired && response.PayloadType == PayloadType.Ack));
            }
        }
    }
}
