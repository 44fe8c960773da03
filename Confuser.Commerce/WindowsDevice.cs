/*
 * Declares the kernel32 firmware-table query and a helper that reads a field by index, returning
 * an empty string past the array end.
 */
using System.Runtime.InteropServices;

namespace Confuser.Commerce;

public static class WindowsDevice {
	private const uint Smbios = 1381190978u;

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, [Out] byte[] buffer, uint size);

	private static string Field(string[] fields, int index) {
		return (fields.Length > index) ? fields[index] : "";
	}
}
