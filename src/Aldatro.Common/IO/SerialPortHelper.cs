/*
 * Lists the machine's serial ports by name, optionally keeping only ports that belong to USB
 * devices with given vendor and product ids. On Windows, it opens the registry key for the ids
 * under the USB enumeration and compares each instance's PortName. Elsewhere, it follows the
 * port's sysfs device link and reads the idVendor and idProduct files of the parent directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

using Microsoft.Win32;

namespace Aldatro.Common.IO
{
	public class SerialPortInfo
	{
		public SerialPortInfo(string caption, string name)
		{
			Caption = caption;
			Name = name;
		}

		public string Caption { get; }

		public string Name { get; }
	}

	public static class SerialPortHelper
	{
		#region Methods

		public static IEnumerable<SerialPortInfo> GetSerialPorts()
		{
			// Ports are sorted by name, and the name also serves as the caption.
			return SerialPort.GetPortNames().OrderBy(n => n).Select(n => new SerialPortInfo(n, n)).ToArray();
		}

		/// <summary>
		/// Gives the serial ports of the USB devices with the given vendor and product ids (pairs of hex strings).
		/// </summary>
		public static IEnumerable<SerialPortInfo> GetSerialPorts(string[][] vendorProductIds)
		{
			// Each id is a pair, with element 0 the vendor id and element 1 the product id; a port
			// is kept if any pair matches.
			return GetSerialPorts().Where(p => vendorProductIds.Any(id => IsUsbDevice(p.Name, id[0], id[1]))).ToArray();
		}

		private static bool IsUsbDevice(string portName, string vendorId, string productId)
		{
			if (OperatingSystem.IsWindows())
			{
				using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_" + vendorId + "&PID_" + productId))
				{
					return key != null && key.GetSubKeyNames().Any(s => string.Equals(key.OpenSubKey(s + @"\Device Parameters")?.GetValue("PortName") as string, portName, StringComparison.OrdinalIgnoreCase));
				}
			}

			var link = new DirectoryInfo("/sys/class/tty/" + Path.GetFileName(portName) + "/device");
			var target = link.Exists ? link.ResolveLinkTarget(true) : null;
			// The parent of the linked device directory is where idVendor and idProduct are read;
			// an unresolved link is used as is.
			var device = new DirectoryInfo(Path.Combine((target ?? link).FullName, ".."));
			Func<string, string> read = file => File.Exists(Path.Combine(device.FullName, file)) ? File.ReadAllText(Path.Combine(device.FullName, file)).Trim() : null;
			// A missing file reads as null, which never equals a non-null id, so such ports are
			// not kept.
			return string.Equals(read("idVendor"), vendorId, StringComparison.OrdinalIgnoreCase) && string.Equals(read("idProduct"), productId, StringComparison.OrdinalIgnoreCase);
		}

		#endregion Methods
	}
}
