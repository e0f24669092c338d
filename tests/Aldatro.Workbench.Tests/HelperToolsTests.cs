/*
 * Round-trips the message generator's hex output through the ASN.1 serializer. Each test takes the
 * generator from a fresh Parts, decodes its string with Decode and checks the typed payload
 * fields.
 */
using System;
using System.Linq;

using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Serialization.Asn1;
using Aldatro.Workbench.Helpers.Model;

using Xunit;

using Generator = Aldatro.Workbench.Helpers.Model.MessageGeneratorProjectItem;

namespace Aldatro.Workbench.Tests
{
	public class HelperToolsTests
	{
		[Fact]
		public void MessageGeneratorWritesRequestsThatTheSerializerReadsBack()
		{
			using (var parts = new Parts())
			{
				var generator = parts.Get<Generator>();

				// The enable message carries the option and a sample count of 5, and both must
				// come back unchanged.
				var enable = (EnableData)Decode(generator.GenerateEnableMessage(Generator.EnableMessage.Enable, 5)).Payload;
				var operationMode = (OperationModeData)Decode(generator.GenerateOperationModeMessage(Generator.OperationModes.Signals, true)).Payload;
				var configuration = (DeviceConfigurationData)Decode(generator.GenerateDeviceConfigurationMessage(numberOfTrackedTouches: 4, detectionMode: Generator.DetectionMode.Stylus)).Payload;

				Assert.Equal(EnableOptions.Enable, enable.EnableOption);
				Assert.Equal(5, enable.NumSamples);
				Assert.True(operationMode.OperationModes[OperationMode.Signals]);
				Assert.Equal(4, configuration.NumberOfTrackedTouches);
				Assert.Equal(DetectionMode.Stylus, configuration.DetectionMode);
			}
		}

		[Fact]
		public void FrequencyMessageLeavesAnEmptyFieldOut()
		{
			using (var parts = new Parts())
			{
				// Passing null for the finger frequency leaves the field out entirely, so it
				// decodes as null while Idle keeps 10.
				var frequency = (FrequencyData)Decode(parts.Get<Generator>().GenerateFrequencyMessage(null, 10)).Payload;

				Assert.Null(frequency.Finger);
				Assert.Equal(10, frequency.Idle);
			}
		}

		private static IMessage Decode(string hex)
		{
			// The generator writes space-separated hex bytes, so "A0 03" becomes the bytes 0xA0
			// and 0x03.
			var bytes = hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
			var position = 0;
			// Decoding starts at position 0 and may read the whole buffer.
			return new Asn1Serializer().Deserialize(bytes, ref position, bytes.Length);
		}
	}
}
