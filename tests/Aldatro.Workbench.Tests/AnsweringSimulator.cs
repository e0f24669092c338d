using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Simulator;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Serialization.Asn1;
using Aldatro.DeviceInterface.Transport;
using Aldatro.DeviceInterface.Transport.Simulator;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// A gadget of the project's simulator (one air and one lighting device) that the program's ZForceManager finds beside
	/// its own. Its transport answers the requests whose payload type is in <see cref="Answers"/>, which the simulator
	/// does not (they need a real device), and delivers the notifications given to <see cref="Notify"/>: the asn.1
	/// serializer reads requests only, so the channel's serializer hands these answers over as messages.
	/// </summary>
	internal sealed class AnsweringSimulator : ITransportManager, IDisposable
	{
		public const string Description = "zForce Answering Simulator";

		private const string Scheme = "answering+";

		private const byte AnswerMarker = 0x00;

		private readonly SimulatorManager simulators = new SimulatorManager();
		private readonly ISimulator simulator;
		private AnsweringChannel channel;

		public AnsweringSimulator(ZForceManager manager)
		{
			simulator = simulators.SimulatorConfiguration.CreateSimulator(Description, numAirDevices: 1, numLightingDevices: 1);

			// the manager lists the gadgets of its device interface's transport managers: this one joins them
			var services = typeof(ZForceManager).GetField("deviceInterfaceServices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
			var managers = typeof(DeviceInterfaceServices).GetField("transportManagers", BindingFlags.NonPublic | BindingFlags.Instance);
			managers.SetValue(services, new List<ITransportManager>((List<ITransportManager>)managers.GetValue(services)) { this });
		}

		/// <summary>The payload of the response to a request of the payload type.</summary>
		public ConcurrentDictionary<PayloadType, Func<IMessage, object>> Answers { get; } = new ConcurrentDictionary<PayloadType, Func<IMessage, object>>();

		/// <summary>The requests answered, in order.</summary>
		public ConcurrentQueue<IMessage> Requests { get; } = new ConcurrentQueue<IMessage>();

		public void Notify<T>(PayloadType payloadType, T payload, DeviceAddress address)
		{
			channel.Deliver(new Message<T>(MessageType.Notification, payloadType, payload, address));
		}

		// its own scheme, apart from the manager's simulators that number their gadgets the same way
		public IEnumerable<GadgetDescriptor> EnumerateGadgets()
		{
			return simulators.EnumerateGadgets().Select(g => new GadgetDescriptor(g.Description, g.IsBusy, new GadgetConnectionDescriptor(Scheme + g.GadgetConnectionDescriptor.Connector)));
		}

		public ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor)
		{
			var connector = connectionDescriptor.Connector;
			var inner = connector != null && connector.StartsWith(Scheme) ? simulators.TryCreateTransport(new GadgetConnectionDescriptor(connector.Substring(Scheme.Length))) : null;
			return inner == null ? null : channel = new AnsweringChannel(this, inner);
		}

		public void Dispose()
		{
			simulator.Dispose();
		}

		private sealed class AnsweringChannel : ITransportChannel, ISerializer
		{
			[ThreadStatic]
			private static IMessage answeredRequest;

			private readonly AnsweringSimulator owner;
			private readonly ITransportChannel inner;
			private readonly Asn1Serializer serializer = new Asn1Serializer();
			private readonly ConcurrentQueue<IMessage> answers = new ConcurrentQueue<IMessage>();

			public AnsweringChannel(AnsweringSimulator owner, ITransportChannel inner)
			{
				this.owner = owner;
				this.inner = inner;
				inner.DataReceived += (sender, data) => DataReceived?.Invoke(this, data);
			}

			public event EventHandler<byte[]> DataReceived;

			public Task ConnectAsync()
			{
				return inner.ConnectAsync();
			}

			public ISerializer CreateSerializer()
			{
				return this;
			}

			// the message layer serializes a request, then sends its bytes, on one thread
			public void Send(byte[] data)
			{
				var request = answeredRequest;
				answeredRequest = null;
				if (request == null)
				{
					inner.Send(data);
					return;
				}

				owner.Requests.Enqueue(request);
				Deliver(new Message<object>(MessageType.Response, request.PayloadType, owner.Answers[request.PayloadType](request), request.DeviceAddress));
			}

			public void Deliver(IMessage message)
			{
				answers.Enqueue(message);
				DataReceived?.Invoke(this, new[] { AnswerMarker });
			}

			public void Dispose()
			{
				inner.Dispose();
			}

			void ISerializer.Serialize(IMessage message, byte[] buffer, ref int position)
			{
				answeredRequest = message.MessageType == MessageType.Request && owner.Answers.ContainsKey(message.PayloadType) ? message : null;
				serializer.Serialize(message, buffer, ref position);
			}

			IMessage ISerializer.Deserialize(byte[] buffer, ref int position, int bufferLength)
			{
				if (position < bufferLength && buffer[position] == AnswerMarker && answers.TryDequeue(out var answer))
				{
					position++;
					return answer;
				}

				return serializer.Deserialize(buffer, ref position, bufferLength);
			}

			IPrettyFormattable ISerializer.ToStructuredIntermediateRepresentation(byte[] data)
			{
				return serializer.ToStructuredIntermediateRepresentation(data);
			}

			IMessage ISerializer.StaticResponse(IMessage message)
			{
				return serializer.StaticResponse(message);
			}
		}
	}
}
