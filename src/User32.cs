using System;
using System.Text;
using System.Runtime.InteropServices;

namespace BmLauncher
{
	internal class User32
	{
		/// <summary>
		/// Fills devMode with display mode modeNum of the device (null for the primary display),
		/// or with the current settings for -1. Returns 0 past the last mode. The ANSI entry
		/// matches DEVMODE1's one-byte strings.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "EnumDisplaySettingsA", CharSet = CharSet.Ansi)]
		public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);

		/// <summary>
		/// Writes the active keyboard layout's eight-hex-digit id, such as "00000409", into
		/// layoutName, which needs room for nine characters.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetKeyboardLayoutNameA", CharSet = CharSet.Ansi)]
		public static extern bool GetKeyboardLayoutName(StringBuilder layoutName);
	}

}
