/*
 * Pairs channel data with its recording time and converts the pair to and from a stream. The time
 * is written as a double of milliseconds, followed by the serialized data object. On read, the
 * format descriptor is not taken from the stream but supplied by the caller and attached to the
 * data.
 */
namespace Aldatro.Workbench.GadgetManager.Model
{
	using System;
	using System.IO;
	using Aldatro.Common.Model;
	using Aldatro.Common.Model.Channels;
	using Aldatro.Common.Serialization;

	public class RecordedSample
	{
		public RecordedSample(IChannelData data, TimeSpan timespan)
		{
			Data = data;
			Timestamp = timespan;
		}

		public IChannelData Data { get; }
		public TimeSpan Timestamp { get; }

		public void Serialize(Stream targetStream)
		{
			// The writer is not disposed, so the target stream stays open for the next sample; 1.5
			// s is written as 1500.0.
			new BinaryWriter(targetStream).Write(Timestamp.TotalMilliseconds);
			Serializer.SerializeObject(Data, targetStream);
		}

		public static RecordedSample Deserialize(Stream sourceStream, ChannelDataFormatDescriptor dataFormatDescriptor)
		{
			// Reads mirror the write order, the double first and then the data object, before the
			// caller's descriptor is attached through the internal operations interface.
			var timespanMilliseconds = new BinaryReader(sourceStream).ReadDouble();
			var data = Serializer.DeserializeObject<IChannelData>(sourceStream);
			((IChannelDataInteralOperations)data).SetFormatDescriptor(dataFormatDescriptor);
			return new RecordedSample(data, TimeSpan.FromMilliseconds(timespanMilliseconds));
		}
	}
}
