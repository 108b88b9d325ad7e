// Stands in for WMI (System.Management: ManagementObjectSearcher, ManagementObject, PropertyData),
// whose Mono build throws NotImplementedException from ManagementObjectSearcher.Get. It answers the
// three queries SystemInfo makes ("SELECT * FROM <class>") from this machine, reading under Root:
//   Win32_OperatingSystem, one: Version, the kernel's release (proc/sys/kernel/osrelease, such as
//     "6.1.0-13-arm64", read under Root rather than taken from Environment.OSVersion so that a fake
//     tree sets it too), of which SystemInfo keeps the major number; OSArchitecture, "64-bit" or
//     "32-bit" as the OS's word size; TotalVisibleMemorySize, KB (MemTotal in proc/meminfo);
//     WindowsDirectory, %windir% when set.
//   Win32_Processor, one per physical package (physical id) in proc/cpuinfo: AddressWidth, the OS's
//     word size; CurrentClockSpeed, the highest "cpu MHz"; NumberOfCores, "cpu cores", else the
//     count of the package's processors.
//   Win32_VideoController, one per sys/class/drm/cardN in N's order: Caption, the DRIVER and PCI_ID
//     of cardN/device/uevent (the card's name without a driver); AdapterRAM, bytes, from
//     cardN/device/mem_info_vram_total.
// What the machine does not give (a missing file or line) is absent rather than null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementObjectSearcher
	{
		/// <summary>The folder that proc/ and sys/ are read under: "/" here; a test may point it at a fake tree.</summary>
		public static string Root = "/";

		string className;

		public ManagementObjectSearcher(string queryString)
		{
			className = queryString.Substring(queryString.LastIndexOf(' ') + 1);
		}

		public List<ManagementObject> Get()
		{
			switch (className)
			{
				case "Win32_OperatingSystem":
					return new List<ManagementObject> { OperatingSystem() };
				case "Win32_Processor":
					return Processors();
				case "Win32_VideoController":
					return VideoControllers();
				default:
					throw new NotSupportedException("No WMI class " + className + " here");
			}
		}

		static ManagementObject OperatingSystem()
		{
			ManagementObject os = new ManagementObject();
			os.Add("Version", Lines("proc/sys/kernel/osrelease").FirstOrDefault());
			os.Add("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
			// "MemTotal:       24643228 kB"
			string memTotal = Lines("proc/meminfo").Select(Field).Where(f => f != null && f[0] == "MemTotal").Select(f => f[1]).FirstOrDefault();
			if (memTotal != null)
			{
				os.Add("TotalVisibleMemorySize", long.Parse(memTotal.Split(' ')[0]));
			}
			string windir = Environment.GetEnvironmentVariable("windir");
			os.Add("WindowsDirectory", string.IsNullOrEmpty(windir) ? null : windir);
			return os;
		}

		static List<ManagementObject> Processors()
		{
			// One block of "key : value" lines per logical processor, blocks split by blank lines.
			List<Dictionary<string, string>> blocks = new List<Dictionary<string, string>> { new Dictionary<string, string>() };
			foreach (string line in Lines("proc/cpuinfo"))
			{
				string[] field = Field(line);
				if (field == null)
				{
					blocks.Add(new Dictionary<string, string>());
				}
				else
				{
					blocks[blocks.Count - 1][field[0]] = field[1];
				}
			}

			List<ManagementObject> packages = new List<ManagementObject>();
			foreach (var package in blocks.Where(b => b.ContainsKey("processor")).GroupBy(b => Value(b, "physical id")))
			{
				ManagementObject cpu = new ManagementObject();
				cpu.Add("AddressWidth", Environment.Is64BitOperatingSystem ? 64 : 32);
				double[] mhz = package.Select(b => Value(b, "cpu MHz")).Where(v => v != null)
					.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
				if (mhz.Length > 0)
				{
					cpu.Add("CurrentClockSpeed", (long)Math.Round(mhz.Max()));
				}
				string cores = Value(package.First(), "cpu cores");
				cpu.Add("NumberOfCores", cores != null ? long.Parse(cores) : package.Count());
				packages.Add(cpu);
			}
			return packages;
		}

		static List<ManagementObject> VideoControllers()
		{
			List<ManagementObject> controllers = new List<ManagementObject>();
			string drm = Path.Combine(Root, "sys/class/drm");
			if (!Directory.Exists(drm))
			{
				return controllers;
			}

			// cardN-<connector> entries are the card's outputs, not cards.
			foreach (string card in Directory.GetDirectories(drm).Select(Path.GetFileName)
				.Where(name => Regex.IsMatch(name, @"^card\d+$")).OrderBy(name => int.Parse(name.Substring(4))))
			{
				Dictionary<string, string> uevent = Lines("sys/class/drm/" + card + "/device/uevent")
					.Select(line => line.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => kv[1]);
				string driver = Value(uevent, "DRIVER");
				string pciId = Value(uevent, "PCI_ID");

				ManagementObject controller = new ManagementObject();
				controller.Add("Caption", driver == null ? card : pciId == null ? driver : driver + " (" + pciId + ")");
				string vram = Lines("sys/class/drm/" + card + "/device/mem_info_vram_total").FirstOrDefault();
				if (vram != null)
				{
					controller.Add("AdapterRAM", long.Parse(vram));
				}
				controllers.Add(controller);
			}
			return controllers;
		}

		/// <summary>The lines of the file at path under Root; none when it does not exist.</summary>
		static string[] Lines(string path)
		{
			string file = Path.Combine(Root, path);
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		/// <summary>Splits "key : value" into the trimmed key and value; null for a line without one.</summary>
		static string[] Field(string line)
		{
			int colon = line.IndexOf(':');
			return colon < 0 ? null : new[] { line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim() };
		}

		static string Value(Dictionary<string, string> map, string key)
		{
			string value;
			return map.TryGetValue(key, out value) ? value : null;
		}
	}

	public class ManagementObject
	{
		public List<PropertyData> Properties { get; } = new List<PropertyData>();

		internal void Add(string name, object value)
		{
			if (value != null)
			{
				Properties.Add(new PropertyData(name, value));
			}
		}
	}

	public class PropertyData
	{
		internal PropertyData(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		public object Value { get; private set; }
	}
}
