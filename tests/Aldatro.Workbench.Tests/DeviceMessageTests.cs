/*
 * Round-trip tests for the ASN.1 device message layer. Messages are encoded with
 * MessageLayer.GetHex and decoded with Asn1Serializer, which together cover request families,
 * notifications, long tags and a fixed enable frame. The async tests run MessageLayer over
 * TestTransport, which answers each sent request synchronously from inside Send by raising
 * DataReceived. The reply is a notification followed by a response that is split across two
 * chunks. This checks that a response is matched to its pending request and that notifications are
 * raised on their own. With answers off, the transport drops every request, so SendRequest has to
 * fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Aldatro.Common.Model.Enums;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorThresholds;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Serialization;
using Aldatro.DeviceInterface.Serialization.Asn1;
using Aldatro.DeviceInterface.Transport;

using Xunit;

using AsicType = Aldatro.Products.Configuration.Model.AsicType;
using Version = Aldatro.DeviceInterface.Api.Version;

namespace Aldatro.Workbench.Tests
{
	public class DeviceMessageTests
	{
		/// <summary>
		/// Both addresses use index 0. The platform address goes on the device information, error
		/// threshold and device count requests, and the air address goes on the rest.
		/// </summary>
		private static readonly DeviceAddress Platform = new DeviceAddress(DeviceType.Platform, 0);
		private static readonly DeviceAddress Air = new DeviceAddress(DeviceType.Air, 0);

		[Fact]
		public void RequestsOfEachFamilyAreReadBackAsWritten()
		{
			// Requests() yields five messages, one per payload family, and each goes through the
			// same encode, decode and re-encode cycle.
			foreach (var request in Requests())
			{
				var bytes = Bytes(request);
				var decoded = Decode(bytes);

				Assert.Equal(request.PayloadType, decoded.PayloadType);
				Assert.Equal(MessageType.Request, decoded.MessageType);
				Assert.Equal(request.DeviceAddress, decoded.DeviceAddress);
				// The decoded payload must be exactly the written payload's runtime type, not just
				// assignable to it.
				Assert.IsType(request.Payload.GetType(), decoded.Payload);
				// Re-encoding the decoded message must give identical bytes, so any field dropped
				// or changed while decoding fails here even though only the headers are compared
				// above.
				Assert.Equal(bytes, Bytes(decoded));
			}
		}

		[Fact]
		public void AirSignalsNotificationIsDecodedFromTheSerializersBytes()
		{
			// The notification is built with Signals(), a 2 by 3 uint16 vector, and the same
			// helper is used again below as the expected data.
			var decoded = Decode(Bytes(new Message<Vector>(MessageType.Notification, PayloadType.AirSignals, Signals(), Air)));

			Assert.Equal(MessageType.Notification, decoded.MessageType);
			Assert.Equal(Air, decoded.DeviceAddress);
			var signals = Assert.IsType<Vector>(decoded.Payload);
			Assert.Equal(VectorDataType.uint16, signals.DataType);
			Assert.Equal(new[] { 2, 3 }, signals.Shape);
			Assert.Equal(Signals().Data, signals.Data);

			// 8-bit signals are packed as 8-bit, as their data type says
			var eightBit = new Vector { DataType = VectorDataType.uint8, Shape = new[] { 1, 3 }, Data = new ushort[] { 1, 2, 255 } };
			var eightBitBytes = Bytes(new Message<Vector>(MessageType.Notification, PayloadType.AirSignals, eightBit, Air));
			Assert.Equal(eightBit.Data, ((Vector)Decode(eightBitBytes).Payload).Data);

			// core signals keep the resolution of each axis
			var core = new RawData { Axes = new[] { new CoreSignalAxis(12, new ushort[] { 1, 300, 4000 }), new CoreSignalAxis(8, new ushort[] { 7 }) } };
			var coreBytes = Bytes(new Message<CoreSignalsData>(MessageType.Notification, PayloadType.CoreSignals, new CoreSignalsData { RawData = core }, Air));
			var axes = ((CoreSignalsData)Decode(coreBytes).Payload).RawData.Axes;
			Assert.Equal(new[] { 12, 8 }, axes.Select(a => a.ResolutionBits));
			Assert.Equal(new ushort[] { 1, 300, 4000 }, axes[0].Data);
		}

		[Fact]
		public void IdentifierWithATagNumberAbove127IsReadBackAsWritten()
		{
			// Four bytes leave room for the three-byte identifier, and length reports how many
			// were written.
			var bytes = new byte[4];
			var length = 0;
			new TlvIdentifier(Class.Context, 200).Serialize(bytes, ref length);

			var position = 0;
			var identifier = TlvIdentifier.Deserialize(bytes, ref position, length);

			// A tag of 200 does not fit the first byte's low five bits, so those bits are all set
			// and the tag follows in base-128 groups: 200 = 1 × 128 + 72, which gives 0x81
			// (continuation bit plus 1) and then 0x48 (72).
			Assert.Equal(new byte[] { 0xBF, 0x81, 0x48 }, bytes.Take(length));
			Assert.Equal(200, identifier.Tag);
			// The reader must stop exactly where the writer ended, with no extra or missing byte
			// consumed.
			Assert.Equal(length, position);
		}

		[Fact]
		public void HexGeneratorGivesTheBytesOfAnEnableRequest()
		{
			// Request (private 0), address (application 0: air 0), enable (application 3) with option enable (context 1) = 5 samples.
			var expected = new byte[] { 0xE0, 0x09, 0x40, 0x02, 0x02, 0x00, 0x63, 0x03, 0x81, 0x01, 0x05 };

			// The generator's frame must match the expected bytes exactly, including both length
			// bytes.
			Assert.Equal(expected, new HexGenerator().GetEnableMessage(EnableOptions.Enable, 5));
		}

		[Fact]
		public async Task MessageLayerMatchesTheResponseToItsRequestAndRaisesNotifications()
		{
			using (var messageLayer = new MessageLayer(new TestTransport(answers: true), new Asn1Serializer()))
			{
				var notifications = new List<IMessage>();
				// The handler is attached before Init so that the notification TestTransport sends
				// ahead of the response is caught.
				messageLayer.NotificationReceived += (sender, e) => notifications.Add(e.Message);
				messageLayer.Init();

				// The answer is built from DeviceCountData(1, 2, 0, 0), so the 2 checked below is
				// that constructor's second argument read back as NumAirDevices.
				var response = await messageLayer.SendRequest(new Message<DeviceCountData>(MessageType.Request, PayloadType.DeviceCount, new DeviceCountData(), Platform));

				Assert.Equal(MessageType.Response, response.MessageType);
				Assert.Equal(2, ((DeviceCountData)response.Payload).NumAirDevices);
				// Exactly one notification must be raised, so the notification bytes that share
				// the first chunk with the response's opening bytes are not raised twice or mixed
				// into the response.
				Assert.Equal(PayloadType.AirSignals, Assert.Single(notifications).PayloadType);
			}
		}

		[Fact]
		public async Task MessageLayerFailsWhenNothingAnswers()
		{
			// With answers set to false, Send returns without raising DataReceived, so no response
			// ever reaches the layer.
			using (var messageLayer = new MessageLayer(new TestTransport(answers: false), new Asn1Serializer()))
			{
				messageLayer.Init();

				// The awaited request must end in DeviceInterfaceException and not in a response.
				await Assert.ThrowsAsync<DeviceInterfaceException>(
					() => messageLayer.SendRequest(new Message<DeviceCountData>(MessageType.Request, PayloadType.DeviceCount, new DeviceCountData(), Platform), false, 100));
			}
		}

		private static IEnumerable<IMessage> Requests()
		{
			// Fills the platform and device information with strings, versions, a byte array and
			// per-axis arrays, so the round trip covers each of these kinds of field.
			var information = new DeviceInformationData
			{
				PlatformInformation = new PlatformInformation
				{
					PlatformVersion = new Version(1, 2),
					ProtocolVersion = new Version(1, 0),
					FirmwareVersion = new Version(3, 4),
					HardwareIdentifier = "HW-7",
					HardwareVersion = "B",
					AsicType = AsicType.NN1002,
					NumberOfAsics = 2,
					MCUUniqueIdentifier = new byte[] { 0x12, 0x34, 0xAB },
					ProjectReference = "project",
					PlatformReference = "platform",
					BuildTime = "12:00",
					BuildDate = "2024-01-02"
				},
				DeviceInformation = new DeviceInformation
				{
					ProductVersion = new Version(2, 1),
					PhysicalWidth = 300,
					PhysicalHeight = 100,
					NumSignalAxes = 2,
					NumSignalsPerAxis = new[] { 40, 20 },
					NumLedsPerAxis = new[] { 10, 5 },
					NumPdsPerAxis = new[] { 11, 6 },
					LedPdPlacementPerAxis = new[] { (LedPdPlacement)0, (LedPdPlacement)1 }
				}
			};
			// The thresholds mix halves that are set and halves that are missing.
			// IrPdShortThresholds has only High, and the visible LED threshold has only a negative
			// Low, so absent and signed values must re-encode to the same bytes.
			var thresholds = new ErrorThresholdsData
			{
				AsicsThresholds = new[] { new AsicThresholdsData { AsicIdentifier = 1, IrLedOpenThresholds = new ThresholdsData { Low = 5, High = 200 }, IrPdShortThresholds = new ThresholdsData { High = 1000 } } },
				VisibleLedDriversThresholds = new[] { new VisibleLedDriverThresholdsData { VisibleLedDriverIdentifier = 0, VisibleLedOpenThresholds = new ThresholdsData { Low = -3 } } }
			};

			yield return new Message<DeviceInformationData>(MessageType.Request, PayloadType.DeviceInformation, information, Platform);
			yield return new Message<EnableData>(MessageType.Request, PayloadType.Enable, new EnableData(EnableOptions.Enable, 10), Air);
			yield return new Message<OperationModeData>(MessageType.Request, PayloadType.OperationMode, new OperationModeData(OperationMode.Signals, true), Air);
			yield return new Message<FrequencyData>(MessageType.Request, PayloadType.Frequency, new FrequencyData { Finger = 100, Idle = 10 }, Air);
			yield return new Message<ErrorThresholdsData>(MessageType.Request, PayloadType.ErrorThresholds, thresholds, Platform);
		}

		private static Vector Signals()
		{
			// 65535 is the largest uint16 value, which tests the top of the 16-bit range.
			return new Vector { DataType = VectorDataType.uint16, Shape = new[] { 2, 3 }, Data = new ushort[] { 1, 2, 300, 4000, 5, 65535 } };
		}

		private static byte[] Bytes(IMessage message)
		{
			// A MessageLayer is built with only a serializer, just to use GetHex for encoding, and
			// a new one is made on every call.
			return new MessageLayer(new Asn1Serializer()).GetHex(message);
		}

		private static IMessage Decode(byte[] bytes)
		{
			var position = 0;
			var message = new Asn1Serializer().Deserialize(bytes, ref position, bytes.Length);
			// Decoding must consume the whole buffer, so trailing bytes or a short read fail the
			// test.
			Assert.Equal(bytes.Length, position);
			return message;
		}

		/// <summary>
		/// Answers each request with a notification, then a device count response that arrives in two parts.
		/// </summary>
		private class TestTransport : ITransportChannel
		{
			/// <summary>
			/// When false, every sent request is ignored.
			/// </summary>
			private readonly bool answers;

			public TestTransport(bool answers)
			{
				this.answers = answers;
			}

			public event EventHandler<byte[]> DataReceived;

			public Task ConnectAsync()
			{
				return Task.CompletedTask;
			}

			public ISerializer CreateSerializer()
			{
				return new Asn1Serializer();
			}

			public void Send(byte[] data)
			{
				if (!answers)
					return;

				// The request is decoded so the response can carry the requester's address, which
				// the layer needs to match it to its request.
				var request = Decode(data);
				var notification = Bytes(new Message<Vector>(MessageType.Notification, PayloadType.AirSignals, Signals(), Air));
				var response = Bytes(new Message<DeviceCountData>(MessageType.Response, PayloadType.DeviceCount, new DeviceCountData(1, 2, 0, 0), request.DeviceAddress));

				// The first chunk holds the whole notification plus the response's first 3 bytes.
				// The layer must raise the notification and buffer the incomplete response until
				// the second chunk arrives.
				DataReceived.Raise(this, notification.Concat(response.Take(3)).ToArray());
				DataReceived.Raise(this, response.Skip(3).ToArray());
			}

			public void Dispose()
			{
			}
		}
	}
}
