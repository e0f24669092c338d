// Stand-in for the Lawicel CANUSB driver API: a CAN adapter is a device this machine does not have.
// It has only the members the program calls, and it reports that no adapter is attached.
using System.Text;

namespace Lawicel
{
	public static class CANUSB
	{
		public struct CANMsg
		{
			public uint id;
			public uint timestamp;
			public byte flags;
			public byte len;
			public ulong data;
		}

		public struct CANMsgCallback
		{
			public uint id;
			public uint timestamp;
			public byte flags;
			public byte len;
			public ulong data;
		}

		public delegate void CANMsgCallbackDef(ref CANMsgCallback msg);

		/// <summary>Writes the name of the first adapter; returns the number of adapters found (none here).</summary>
		public static int canusb_getFirstAdapter(StringBuilder adapter, int size)
		{
			return 0;
		}

		/// <summary>Opens an adapter; returns its handle, or 0 when it can't be opened (always here).</summary>
		public static uint canusb_Open(string adapter, string bitrate, uint acceptanceCode, uint acceptanceMask, uint flags)
		{
			return 0;
		}

		public static int canusb_Close(uint handle)
		{
			return 0;
		}

		public static int canusb_Status(uint handle)
		{
			return 0;
		}

		public static int canusb_Write(uint handle, ref CANMsg msg)
		{
			return 0;
		}

		public static int canusb_setReceiveCallBack(uint handle, CANMsgCallbackDef callback)
		{
			return 0;
		}
	}
}
