// Stand-in for the NI-DAQmx API: a data acquisition card is a device this machine does not have.
// It has only the members the program calls; the local system has no devices and no channels.
using System;

namespace NationalInstruments.DAQmx
{
	public enum PhysicalChannelTypes
	{
		DOLine
	}

	public enum PhysicalChannelAccess
	{
		External
	}

	public enum ChannelLineGrouping
	{
		OneChannelForEachLine
	}

	public class DaqSystem
	{
		public static DaqSystem Local { get; } = new DaqSystem();

		public string[] Devices { get; } = new string[0];

		public string[] GetPhysicalChannels(PhysicalChannelTypes types, PhysicalChannelAccess access)
		{
			return new string[0];
		}

		public Device LoadDevice(string deviceName)
		{
			throw new DaqException("Device " + deviceName + " is not present");
		}
	}

	public class Device
	{
		public string ProductType { get; }

		public void Reset()
		{
		}
	}

	public class DaqException : Exception
	{
		public DaqException(string message)
			: base(message)
		{
		}
	}

	public class Task : IDisposable
	{
		public DOChannelCollection DOChannels { get; } = new DOChannelCollection();

		public DaqStream Stream { get; } = new DaqStream();

		public void Dispose()
		{
		}
	}

	public class DOChannelCollection
	{
		public void CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping grouping)
		{
			throw new DaqException("Physical channel " + lines + " is not present");
		}
	}

	public class DaqStream
	{
	}

	public class DigitalSingleChannelWriter
	{
		public DigitalSingleChannelWriter(DaqStream stream)
		{
		}

		public void WriteSingleSampleSingleLine(bool autoStart, bool value)
		{
		}
	}
}
