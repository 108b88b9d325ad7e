using System;
using System.IO;
using System.Windows.Forms;
using BmLauncher;

namespace BmLauncher.Tests
{
    /// <summary>
    /// A fresh folder holding a copy of the shipped data (Launcher.ini, the locale and the
    /// Config defaults) from the test output, so that a test can start the program there and
    /// let it write its user files without touching another test's.
    /// </summary>
    static class TestEnv
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bmlauncher-" + Guid.NewGuid().ToString("N"));
            string shipped = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { "Launcher.ini", "Localization/Int/Launcher.Int", "Config/DefaultInput.ini", "Config/DefaultGame.ini" })
            {
                string target = Path.Combine(folder, file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(shipped, file), target);
            }
            return folder;
        }

        /// <summary>Starts the program over a fresh copy of the shipped data.</summary>
        public static FormControls Start()
        {
            return Program.Start(NewFolder());
        }

        class Clicker : Control
        {
            public void ClickOn(Control control) { InvokeOnClick(control, EventArgs.Empty); }
        }

        /// <summary>Clicks the control as the mouse would.</summary>
        public static void Click(Control control)
        {
            new Clicker().ClickOn(control);
        }
    }
}
