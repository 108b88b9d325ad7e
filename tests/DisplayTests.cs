/*
 * Tests DisplaySettings and the start's hardware defaults against values set through static state.
 * STUB_DISPLAY_MODES gives the machine's modes as width x height x bits, with the desktop first,
 * as the desktop-index checks show. Manager.Adapters gives the Direct3D adapter, the NVAPI and
 * PhysXSDK flags give the stereo and PhysX answers, and ManagementObjectSearcher.Root gives the
 * tree that SystemInfo reads. Each test sets these values before it builds DisplaySettings or
 * Settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using BmLauncherUtils;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace BmLauncher.Tests
{
    /// <summary>
    /// Display modes from the win32 stand-in, GPU checks against the Direct3D stand-in, and the
    /// defaults that the start takes from NVAPI, PhysXSDK and SystemInfo. Each test starts from a
    /// 16:10 desktop and no adapter, and Dispose puts every stand-in back as it was.
    /// </summary>
    public class DisplayTests : IDisposable
    {
        /// <summary>
        /// Decimal PCI vendor ids, set as the adapter's VendorId.
        /// </summary>
        const int Nvidia = 4318, Ati = 4098, Intel = 32902;

        public DisplayTests()
        {
            // 16-bit, sub-800 and repeated modes are dropped; 1920x1080 is larger than the desktop.
            Environment.SetEnvironmentVariable("STUB_DISPLAY_MODES",
                "1680x1050x32,800x600x32,1920x1080x32,1024x768x16,720x576x32,1280x720x32,1440x900x32,1680x1050x32");
        }

        /// <summary>
        /// All of this state is static and shared by every test, so Dispose resets it even when a
        /// test fails.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STUB_DISPLAY_MODES", null);
            Manager.Adapters.Clear();
            NVAPI.StereoEnabled = false;
            PhysXSDK.HardwarePresent = false;
        }

        static string List(DisplaySettings display)
        {
            return string.Join(",", display.GetModes().Select(m => m.dmPelsWidth + "x" + m.dmPelsHeight));
        }

        /// <summary>
        /// Adds one adapter and only then builds DisplaySettings; since each test starts with no
        /// adapter, this one is index 0. A negative quality level leaves that sample count out, and
        /// Manager then reports it as unsupported.
        /// </summary>
        static DisplaySettings Gpu(int vendor, string driver, int q2, int q4, int q8, int shaderMajor = 3)
        {
            var adapter = new AdapterInformation();
            adapter.Information.VendorId = vendor;
            adapter.Information.DriverVersion = new Version(driver);
            adapter.Caps.VertexShaderVersion = new Version(3, 0);
            adapter.Caps.PixelShaderVersion = new Version(shaderMajor, 0);
            var types = new[] { MultiSampleType.TwoSamples, MultiSampleType.FourSamples, MultiSampleType.EightSamples };
            int[] levels = { q2, q4, q8 };
            for (int i = 0; i < 3; i++)
                if (levels[i] >= 0)
                    adapter.QualityLevels[types[i]] = levels[i];
            Manager.Adapters.Add(adapter);
            return new DisplaySettings();
        }

        static string SupportedNVAAModes(DisplaySettings display)
        {
            // Names each supported MSAASettingIndex below Num_MSAA, with the first 11 characters
            // of the enum name cut, giving for example "Disabled,2x,4x".
            return string.Join(",", Enumerable.Range(0, (int)MSAASettingIndex.Num_MSAA)
                .Where(i => display.SupportsNVAAMode((MSAASettingIndex)i)).Select(i => ((MSAASettingIndex)i).ToString().Substring(11)));
        }

        [Fact]
        public void ListsTheMachinesModesAndValidatesAgainstThem()
        {
            var display = new DisplaySettings();
            // From the eight entries, 1024x768x16, 720x576 and the repeated 1680x1050 are dropped
            // and 640x480 is added, all in ascending order. This puts the 1680x1050 desktop at
            // index 4.
            Assert.Equal("640x480,800x600,1280x720,1440x900,1680x1050,1920x1080", List(display));
            Assert.Equal(4, display.DesktopModeIndex);
            Assert.Equal(1050, display.DefaultResY());

            int x = 1400, y = 880;
            // Both validators return true when they change the mode. 1400x880 is not listed and
            // becomes 1440x900. With the desktop aspect kept, 1000x1000 also becomes 1440x900.
            Assert.True(display.ValidateModeSumOfSquares(ref x, ref y));
            Assert.Equal("1440x900", x + "x" + y);
            x = 1000; y = 1000;
            Assert.True(display.ValidateMode(ref x, ref y, true));
            Assert.Equal("1440x900", x + "x" + y);
        }

        [Theory]
        [InlineData(false, true, "640x480,800x600,1280x720,1440x900,1680x1050,1920x1080")]
        [InlineData(false, false, "640x480,800x600,1280x720,1440x900,1680x1050")]
        [InlineData(true, true, "640x480,1280x720,1440x900,1680x1050,1920x1080")]
        [InlineData(true, false, "640x480,1280x720,1440x900,1680x1050")]
        public void WindowedListsStayWithinTheDesktopAndAspectDropsFarRatios(bool respectAspect, bool fullscreen, string modes)
        {
            var display = new DisplaySettings();
            // Lists that are not fullscreen drop 1920x1080, which is larger than the desktop.
            // Respecting the aspect drops 800x600, while 640x480 stays in all four lists.
            display.EnumDisplayModes(respectAspect, fullscreen);
            Assert.Equal(modes, List(display));
        }

        [Fact]
        public void ADesktopBelowTheMinimumIsKeptAndVgaNotAddedTwice()
        {
            // 640x480 is the desktop and is also the added mode, yet it appears once, at index 0.
            Environment.SetEnvironmentVariable("STUB_DISPLAY_MODES", "640x480x32,1024x768x32");
            var display = new DisplaySettings();
            Assert.Equal("640x480,1024x768", List(display));
            Assert.Equal(0, display.DesktopModeIndex);
        }

        [Theory]
        [InlineData(true, 1280, 720)]
        [InlineData(false, 1440, 900)]
        public void AnExactModeIsKept(bool sumOfSquares, int x, int y)
        {
            var display = new DisplaySettings();
            int wantX = x, wantY = y;
            // A mode already in the list comes back unchanged, and the call returns false.
            Assert.False(sumOfSquares ? display.ValidateModeSumOfSquares(ref x, ref y) : display.ValidateMode(ref x, ref y, true));
            Assert.Equal(wantX + "x" + wantY, x + "x" + y);
        }

        [Theory]
        [InlineData(1280, 720, true, 1440, 900)]    // exact but 16:9: the next wider 16:10
        [InlineData(2560, 1600, true, 1680, 1050)]  // none wider: the widest narrower 16:10
        [InlineData(1440, 900, false, 640, 480)]    // aspect not kept: the first mode
        public void ValidateModeKeepsTheDesktopAspectOrTakesTheFirstMode(int x, int y, bool matchAspect, int wantX, int wantY)
        {
            Assert.True(new DisplaySettings().ValidateMode(ref x, ref y, matchAspect));
            Assert.Equal(wantX + "x" + wantY, x + "x" + y);
        }

        [Fact]
        public void ChecksTheGpuThatDirect3DDescribes()
        {
            // Quality levels 1, 4 and 2 for 2, 4 and 8 samples give every mode. The driver ends in
            // 11.9038, which gets no advice.
            var display = Gpu(Nvidia, "8.17.11.9038", 1, 4, 2);
            Assert.True(display.CheckShaderSupport());
            Assert.True(display.SupportsNVAA());
            Assert.Equal("Disabled,2x,4x,8x,8xQ,16x,16xQ", SupportedNVAAModes(display));
            Assert.False(display.SupportsNVAAMode(MSAASettingIndex.Num_MSAA));
            Assert.False(display.IsATICard());
            Assert.False(display.RecommendNewNVDriver());
        }

        [Theory]
        [InlineData(-1, -1, -1, "Disabled")]
        [InlineData(0, 1, 1, "Disabled,2x,4x,8xQ")]
        [InlineData(-1, 2, -1, "Disabled,4x,8x")]
        [InlineData(-1, 3, 2, "Disabled,4x,8x,8xQ,16xQ")]
        public void NVAAModesFollowTheQualityLevels(int q2, int q4, int q8, string modes)
        {
            var display = Gpu(Nvidia, "8.17.12.0", q2, q4, q8);
            Assert.Equal(modes, SupportedNVAAModes(display));
            Assert.Equal(modes != "Disabled", display.SupportsNVAA());
        }

        [Theory]
        [InlineData("99.0.11.9037", true)]
        [InlineData("1.0.11.9038", false)]
        public void RecommendsANewDriverBelowBuild11_9038(string driver, bool recommend)
        {
            // Only the driver's last two parts decide: major 99 with 11.9037 still gets advice,
            // while major 1 with 11.9038 does not.
            Assert.Equal(recommend, Gpu(Nvidia, driver, 1, 1, 1).RecommendNewNVDriver());
        }

        [Theory]
        [InlineData(Ati, true)]
        [InlineData(Intel, false)]
        public void OtherVendorsGetNoNVAAOrDriverAdvice(int vendor, bool ati)
        {
            // The same quality levels as the NVIDIA case give no NVAA modes for other vendors, and
            // pixel shader 2 fails the shader check.
            var display = Gpu(vendor, "8.17.10.0", 1, 4, 2, shaderMajor: 2);
            Assert.Equal(ati, display.IsATICard());
            Assert.False(display.SupportsNVAA());
            Assert.Equal("Disabled", SupportedNVAAModes(display));
            Assert.False(display.RecommendNewNVDriver());
            Assert.False(display.CheckShaderSupport());
        }

        [Fact]
        public void WithNoAdapterShadersPassAndNothingElseIsOffered()
        {
            // With no adapter the shader check passes, and every other query answers no.
            var display = new DisplaySettings();
            Assert.True(display.CheckShaderSupport());
            Assert.False(display.IsATICard());
            Assert.False(display.SupportsNVAA());
            Assert.Equal("Disabled", SupportedNVAAModes(display));
            Assert.False(display.RecommendNewNVDriver());
        }

        [Fact]
        public void StartTakesStereoAndPhysXDefaultsFromTheMachine()
        {
            NVAPI.StereoEnabled = true;
            PhysXSDK.HardwarePresent = true;
            // The flags are set before TestEnv.Start so that the start reads them.
            using (TestEnv.Start())
            {
                Assert.True(Settings.GetDefaultStereo());
                Assert.Equal(1, Settings.GetDefaultPhysXLevel());
                Assert.True(Settings.GetPhysXUseGRB());
            }
        }

        /// <summary>One GPU of vramMB (AdapterRAM is unsigned, so up to 4 GB): PhysX needs its hardware and over 512 MB; GRB only the memory.</summary>
        [Theory]
        [InlineData(false, 1024, 0, true)]
        [InlineData(true, 512, 0, false)]
        [InlineData(true, 513, 1, true)]
        [InlineData(true, 3072, 1, true)]
        public void PhysXDefaultsFollowTheHardwareAndASingleGpusMemory(bool physX, int vramMB, int level, bool grb)
        {
            // The fake tree holds only card0's VRAM file, with the size in bytes. Root points at
            // the tree only while SystemInfo is built, and the finally block restores Root and
            // deletes the tree even if the constructor throws.
            PhysXSDK.HardwarePresent = physX;
            string root = Path.Combine(Path.GetTempPath(), "bmgpu-" + Guid.NewGuid().ToString("N"));
            string vram = Path.Combine(root, "sys/class/drm/card0/device/mem_info_vram_total");
            Directory.CreateDirectory(Path.GetDirectoryName(vram));
            File.WriteAllText(vram, (vramMB * 1048576L).ToString());
            string oldRoot = ManagementObjectSearcher.Root;
            ManagementObjectSearcher.Root = root;
            SystemInfo sysInfo;
            try { sysInfo = new SystemInfo(); }
            finally { ManagementObjectSearcher.Root = oldRoot; Directory.Delete(root, true); }

            string folder = TestEnv.NewFolder() + "/";
            IniFile launcher = new IniFile();
            launcher.Read(folder + "Launcher.ini", null);
            // Sets Settings up directly, with no installer file, so that it uses this SystemInfo.
            // In the rows, no PhysX hardware gives level 0 even with 1024 MB, yet GRB is on. 512
            // MB gives neither, and 513 MB gives both.
            Settings.StaticInitialise(launcher, new IniFile(), null, sysInfo, folder + "Localization/", "Launcher.ini");
            Assert.Equal(level, Settings.GetDefaultPhysXLevel());
            Assert.Equal(grb, Settings.GetPhysXUseGRB());
        }
    }
}
