/*
 * Tests SystemInfo against fake machines. Machine writes the given files under a temporary root,
 * points ManagementObjectSearcher.Root at that root and windir at a given folder, then builds a
 * SystemInfo. In a finally block it restores both settings and deletes the root, so SystemInfo
 * must read every figure while it is being built. Preset passes a SystemInfo to
 * Settings.StaticInitialise together with the shipped Launcher.ini and returns the preset section
 * it picks. Other tests check this machine's own figures, how WinSAT files are read and how
 * several CPU and GPU instances are combined.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using BmLauncher;
using Xunit;

namespace BmLauncher.Tests
{
    public class SystemInfoTests
    {
        /// <summary>
        /// The section names that Settings.GetDefaultSystemSettingsName returns for the three
        /// presets.
        /// </summary>
        const string Low = "[SystemSettings_Low]", Medium = "[SystemSettings_Medium]", High = "[SystemSettings_High]";

        /// <summary>A SystemInfo read from a fake machine: pairs of (path under the root, content), %windir% set to windir.</summary>
        static SystemInfo Machine(string windir, params string[] files)
        {
            // A new GUID for each call gives every fake machine its own root, so tests never share
            // files.
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bmsys-" + Guid.NewGuid().ToString("N"))).FullName;
            // The files come in pairs (an even index holds a path under the root, the next one its
            // content), so the count must be even.
            for (int i = 0; i < files.Length; i += 2)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, files[i])));
                File.WriteAllText(Path.Combine(root, files[i]), files[i + 1]);
            }
            // Both settings are saved so that the finally block can put them back, even if the
            // constructor throws.
            string oldRoot = ManagementObjectSearcher.Root, oldWindir = Environment.GetEnvironmentVariable("windir");
            ManagementObjectSearcher.Root = root;
            // With windir null, the variable is removed for the duration of the constructor.
            Environment.SetEnvironmentVariable("windir", windir);
            try { return new SystemInfo(); }
            finally
            {
                ManagementObjectSearcher.Root = oldRoot;
                Environment.SetEnvironmentVariable("windir", oldWindir);
                Directory.Delete(root, true);
            }
        }

        /// <summary>A fake machine with the given MemTotal line value, processor count and one GPU's video memory.</summary>
        static SystemInfo Machine(string memTotal, int cores, long vram)
        {
            // Null memTotal writes a meminfo without a MemTotal line, which models unknown memory.
            // cores writes that many "processor" entries, and vram is a byte count for card0.
            return Machine(null, "proc/meminfo", memTotal == null ? "MemFree: 1 kB\n" : "MemTotal:  " + memTotal + " kB\n",
                "proc/cpuinfo", string.Concat(Enumerable.Range(0, cores).Select(i => "processor\t: " + i + "\n\n")),
                "sys/class/drm/card0/device/mem_info_vram_total", vram.ToString());
        }

        /// <summary>The preset that the shipped Launcher.ini's thresholds give for sysInfo.</summary>
        static string Preset(SystemInfo sysInfo)
        {
            string folder = TestEnv.NewFolder();
            IniFile launcher = new IniFile();
            launcher.Read(Path.Combine(folder, "Launcher.ini"), null);
            // An empty IniFile is passed as the second argument, so only the shipped Launcher.ini
            // thresholds and the given sysInfo decide the preset.
            Settings.StaticInitialise(launcher, new IniFile(), null, sysInfo,
                Path.Combine(folder, "Localization") + Path.DirectorySeparatorChar, "Launcher.ini");
            return Settings.GetDefaultSystemSettingsName();
        }

        [Fact]
        public void HoldsThisMachinesFigures()
        {
            SystemInfo si = new SystemInfo();
            // Reads MemTotal straight from /proc/meminfo. SystemInfo is expected to hold it in MB,
            // as kB / 1024; for example, 16384000 kB gives 16000.
            long memKB = long.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s*(\d+)").Groups[1].Value);
            Assert.Equal(memKB / 1024.0f, si.OSTotalMem);
            // The cores reported may be fewer than the logical processors, but never more.
            Assert.InRange(si.CPUCores, 1, Environment.ProcessorCount);
            int width = Environment.Is64BitOperatingSystem ? 64 : 32;
            Assert.Equal(width, si.CPUAddressWidth);
            Assert.Equal(width, si.OSArchitecture);
            Assert.Equal(Environment.OSVersion.Version.Major, si.OSVersion);
            // No /sys/class/drm here.
            Assert.Equal(0, si.NumGPUs);
            Assert.Null(si.GPUName);
        }

        /// <summary>
        /// Writes a WinSAT result as XML under windir\Performance\WinSAT\DataStore and sets its
        /// last write time; it returns dir so that a call can open a test.
        /// </summary>
        static string WinSAT(string dir, string name, string scores, DateTime written)
        {
            string store = Path.Combine(dir, "Performance", "WinSAT", "DataStore");
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, name), "<?xml version=\"1.0\"?><WinSAT><WinSPR>" + scores + "</WinSPR></WinSAT>");
            File.SetLastWriteTime(Path.Combine(store, name), written);
            return dir;
        }

        [Fact]
        public void WinSATScoresComeFromTheNewestFile()
        {
            string windir = Path.Combine(Path.GetTempPath(), "bmwin-" + Guid.NewGuid().ToString("N"));
            WinSAT(windir, "a.xml", "<SystemScore>5.9</SystemScore><DiskScore>4.5</DiskScore>", DateTime.Now);
            WinSAT(windir, "b.xml", "<SystemScore>2</SystemScore><DiskScore>2</DiskScore>", DateTime.Now.AddDays(-1));
            // c.txt is the newest file, but its score is not used, so only .xml files count. Of
            // those, a.xml has the latest write time.
            WinSAT(windir, "c.txt", "<SystemScore>3</SystemScore>", DateTime.Now.AddDays(1));
            // The older assessment read last is still the older one.
            File.SetLastAccessTime(Path.Combine(windir, "Performance", "WinSAT", "DataStore", "b.xml"), DateTime.Now.AddDays(2));
            // The fake kernel release is expected to show up as Version in the dump.
            SystemInfo si = Machine(windir, "proc/sys/kernel/osrelease", "6.1.7601\n");
            Directory.Delete(windir, true);
            Assert.Equal(5.9f, si.VistaScoreSystem);
            Assert.Equal(4.5f, si.VistaScoreDisk);
            // The floats are joined to the string in the same way as the dump formats them, so the
            // check does not depend on how the culture writes decimals.
            string dump = si.DumpAllProperties();
            Assert.Contains("System = " + 5.9f + "\n", dump);
            Assert.Contains("Disk = " + 4.5f + "\n", dump);
            Assert.Contains("Version = 6.1.7601\n", dump);
            Assert.Contains("WindowsDirectory = " + windir + "\n", dump);
        }

        [Fact]
        public void PresetForThisMachine()
        {
            // This kind of machine: 24 GB (2), no GPU so unknown video memory (2), two cores (1): 5 is Medium.
            TestEnv.Start().Dispose();
            Assert.Equal(Medium, Settings.GetDefaultSystemSettingsName());
        }

        // Launcher.ini: SysMem 2000/3000 MB, VidMem 512/1024 MB, Cores 2/4, each scoring 0-2; XPScore 4/6.
        // Video memory is a float of MB, so its "just below" is a whole MB below.
        [Theory]
        [InlineData("3072000", 4, 1073741824L, High)]
        [InlineData("3071999", 4, 1073741824L, Medium)]
        [InlineData("3072000", 4, 1072693248L, Medium)]
        [InlineData("3072000", 3, 1073741824L, Medium)]
        [InlineData("2048000", 4, 536870912L, Medium)]
        [InlineData("2047999", 4, 536870912L, Low)]
        [InlineData("2048000", 4, 535822336L, Low)]
        [InlineData("3072000", 1, 536870912L, Low)]
        // Unknown memory scores medium (1); unknown cores count as two (1): 1 + 2 + 1.
        [InlineData(null, 0, 1073741824L, Medium)]
        public void PresetBoundaries(string memTotalKB, int cores, long vram, string preset)
        {
            // Example: 3072000 kB is 3000 MB (score 2), 1073741824 bytes is 1024 MB (score 2), and
            // 4 cores score 2, so the total is 6 and the preset is High. The low row is 2047999
            // kB, just under 2000 MB (score 0), plus 512 MB (score 1) plus 4 cores (score 2),
            // which makes 3 and so Low. The rows show that a total of 4 or 5 is Medium.
            Assert.Equal(preset, Preset(Machine(memTotalKB, cores, vram)));
        }

        [Fact]
        public void SeveralInstancesGiveTheHighestNumberAndTheFirstString()
        {
            // Two processors with two speeds and two core counts. card0-HDMI-A-1 is a connector
            // folder, and only card0 and card1 count as GPUs.
            SystemInfo si = Machine(null,
                "proc/cpuinfo", "processor : 0\nphysical id : 0\ncpu MHz : 1200.4\ncpu cores : 2\n\n" +
                    "processor : 1\nphysical id : 1\ncpu MHz : 3400.6\ncpu cores : 6\n",
                "sys/class/drm/card0/device/uevent", "DRIVER=i915\nPCI_ID=8086:3E92\n",
                "sys/class/drm/card0-HDMI-A-1/status", "connected",
                "sys/class/drm/card1/device/uevent", "DRIVER=amdgpu\n",
                "sys/class/drm/card1/device/mem_info_vram_total", "268435456");
            // The higher clock, 3400.6, is rounded to 3401, and the higher core count, 6, wins.
            Assert.Equal(3401, si.CPUClockSpeed);
            Assert.Equal(6, si.CPUCores);
            Assert.Equal(2, si.NumGPUs);
            // card1's 268435456 bytes divided by 1048576 gives 256 MB.
            Assert.Equal(256f, si.VIDTotalMem);
            Assert.StartsWith("i915", si.GPUName);
            Assert.StartsWith("amdgpu", si.GetPropertyString(si.VidInfo, "Caption", 1));
            // Index 2 is past the two cards, so there is no caption.
            Assert.Null(si.GetPropertyString(si.VidInfo, "Caption", 2));
            // One lookup per entry, not per match: the lookups past the last match give -1, the lowest.
            Assert.Equal(-1, si.GetPropertyIntBest(si.VidInfo, "AdapterRAM", false));
            Assert.Equal(-1, si.GetPropertyIntBest(si.VidInfo, "NoSuchProperty", true));
        }

        [Theory]
        [InlineData("<MemoryScore>5.5</MemoryScore>", 0f)]
        [InlineData("<SystemScore>fast</SystemScore><MemoryScore>5.5</MemoryScore>", 1f)]
        public void WinSATScoreMissingIsZeroAndUnparsableIsOne(string scores, float system)
        {
            // The score file holds a memory score but either no system score or one that is not a
            // number.
            string windir = WinSAT(Path.Combine(Path.GetTempPath(), "bmwin-" + Guid.NewGuid().ToString("N")), "s.xml", scores, DateTime.Now);
            // No fake files are needed, since only windir matters here.
            SystemInfo si = Machine(windir);
            Directory.Delete(windir, true);
            Assert.Equal(system, si.VistaScoreSystem);
            Assert.Equal(5.5f, si.VistaScoreMemory);
        }
    }
}
