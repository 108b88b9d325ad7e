using System.Drawing;
using System.IO;
using BmLauncher;
using Xunit;

namespace BmLauncher.Tests
{
    public class StartTests
    {
        /// <summary>The dark pixels of a text drawn in the font.</summary>
        static int Ink(Font font)
        {
            int ink = 0;
            using (Bitmap bitmap = new Bitmap(160, 32))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawString("Move Wg", font, Brushes.Black, 0, 0);
                }
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        ink += bitmap.GetPixel(x, y).R < 128 ? 1 : 0;
                    }
                }
            }
            return ink;
        }

        [Fact]
        public void InstallerLanguagePicksTheCultureAndTheShippedFilesGiveTheRest()
        {
            string folder = TestEnv.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Installer.ini"), "[Language]\nLanguage=FRA\n");
            using (Program.Start(folder))
            {
                Assert.Equal("fr", Settings.CultureCode);
                Assert.Equal("LisezMoi.txt", Settings.GetReadmeFileName());
                Assert.Equal("Save", Settings.GetLocaleString("CONTROLS_SAVE", "?"));
                Assert.Equal("Left Shift", Settings.GetLocaleKeyString("LeftShift", "?"));
                Assert.Equal(@"Binaries\Game.exe", Settings.GetGameExeName());
                Assert.Equal("-seekfreeloading", Settings.GetGameCommandLine());
                Assert.Equal(@"Binaries\GameDev.exe", Settings.GetGameDevExeName());
                Assert.Equal("-log", Settings.GetGameDevCommandLine());
                Assert.Equal(@"Binaries\Dev.txt", Settings.GetCheckDevFileName());
                Font embedded = Settings.GetButtonFont();
                Assert.StartsWith("DejaVu", embedded.FontFamily.Name);
                // Drawn in the embedded font, the text takes about as much ink as in the same family
                // installed on this machine (not the empty boxes of a font that failed to load).
                int installed = Ink(new Font(embedded.FontFamily.Name, embedded.Size, embedded.Style, embedded.Unit));
                Assert.InRange(Ink(embedded), installed * 4 / 5, installed * 6 / 5);
                Assert.Equal(34, Settings.Bindings.GetItems().Count);
                Assert.Equal("Move Forward", Settings.Bindings.GetItems()[0].DisplayName);
            }
        }

        /// <summary>
        /// ForceUseCulture wins over the installer; a culture that the map lacks loads Int, a
        /// readme missing for the full culture comes from its short code, and Polish takes the
        /// smaller control font. (Mono's font collection lists the two families in no fixed order.)
        /// </summary>
        [Theory]
        [InlineData("de-AT", "de", "LiesMich.txt", 16)]
        [InlineData("pl", "pl", "", 14)]
        public void ForcedCultureFallsBackToItsShortCodeAndToInt(string culture, string shortCode, string readme, int controlFontPixels)
        {
            string folder = TestEnv.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Installer.ini"), "[Language]\nLanguage=FRA\n");
            string launcher = Path.Combine(folder, "Launcher.ini");
            File.WriteAllText(launcher, File.ReadAllText(launcher).Replace("[Launcher.Settings]\n", "[Launcher.Settings]\nForceUseCulture=" + culture + "\n"));
            using (Program.Start(folder))
            {
                Assert.Equal(culture, Settings.CultureCode);
                Assert.Equal(shortCode, Settings.CultureCodeShort);
                Assert.Equal(readme, Settings.GetReadmeFileName());
                Assert.Equal("Move Forward", Settings.GetLocaleString("COM_MOVE_FORWARD", "?"));
                Assert.Equal(controlFontPixels, Settings.GetControlFont().Size);
            }
        }
    }
}
