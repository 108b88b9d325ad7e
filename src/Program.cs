/*
 * Loads the launcher's state from INI files in one folder and returns the controls form; Main runs
 * it for the exe's folder, and tests call Start with folders of their own. Settings is first set
 * up from Launcher.ini and an optional Installer.ini. The default bindings then come from
 * Config/DefaultInput.ini, and after them the user's bindings come from Config/UserInput.ini, or
 * from the defaults again when that file can't be read. The form gets the user input file and both
 * game files.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BmLauncher
{
    static class Program
    {
        /// <summary>
        /// The host's part: reads the launcher's files beside the exe, sets up Settings and the
        /// bindings, and runs the controls screen.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Start(AppDomain.CurrentDomain.BaseDirectory));
        }

        public static FormControls Start(string folder)
        {
            IniFile iniLauncher = new IniFile();
            iniLauncher.Read(Path.Combine(folder, "Launcher.ini"), null);

            IniFile iniInstaller = null;
            string installerFile = Path.Combine(folder, "Installer.ini");
            // Installer.ini is optional; when it is absent, StaticInitialise gets null in its
            // place.
            if (File.Exists(installerFile))
            {
                iniInstaller = new IniFile();
                iniInstaller.Read(installerFile, null);
            }

            Settings.StaticInitialise(iniLauncher, new IniFile(), iniInstaller, new SystemInfo(),
                Path.Combine(folder, "Localization") + Path.DirectorySeparatorChar, "Launcher.ini");

            string configFolder = Path.Combine(folder, "Config");
            IniFile iniDefaultInput = new IniFile();
            iniDefaultInput.Read(Path.Combine(configFolder, "DefaultInput.ini"), null);
            Settings.InitialiseDefaultBindingsFromINI(iniDefaultInput);

            // Read also sets the save name, whether or not the user's file exists yet.
            IniFile iniUserInput = new IniFile();
            if (iniUserInput.Read(Path.Combine(configFolder, "UserInput.ini"), null))
            {
                Settings.InitialiseBindingsFromINI(iniUserInput, false);
            }
            else
            {
                // No user file could be read, so the bindings are built from the defaults, with
                // true where a user file gets false.
                Settings.InitialiseBindingsFromINI(iniDefaultInput, true);
            }

            IniFile iniUserGame = new IniFile();
            iniUserGame.Read(Path.Combine(configFolder, "UserGame.ini"), null);
            IniFile iniDefaultGame = new IniFile();
            iniDefaultGame.Read(Path.Combine(configFolder, "DefaultGame.ini"), null);

            // The form's Save writes Config/UserGame.ini, which the binding tests read back.
            return new FormControls(iniUserInput, iniUserGame, iniDefaultGame);
        }
    }
}
