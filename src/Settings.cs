/*
 * Holds the launcher's process-wide settings as static state, filled by StaticInitialise from the
 * launcher, engine and installer INI files and from detected hardware: culture and locale strings,
 * game executable names, a default quality preset, PhysX and stereo defaults, and UI fonts. The
 * Apply*Style methods then style WinForms and bitmap controls with those fonts and colours. Key
 * bindings move in both directions: CreateBindingsFromINI parses [Engine.PlayerInput] entries into
 * grouped Binding lists, the default set must be loaded before the user set, and BindingsToINI and
 * UpdateUserGameIni write the current list back to the input section and to the game's
 * control-icon map. Every method shares the static fields, so StaticInitialise has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using BmLauncherUtils;


namespace BmLauncher
{
    /// <summary>
    /// Every member is static and works on the shared fields below, most of which stay null or
    /// empty until StaticInitialise has run.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Starts true and is replaced by AllowDuplicateBindings from [Launcher.Settings] during
        /// StaticInitialise.
        /// </summary>
        private static bool allowDuplicateBindings = true;

        /// <summary>
        /// Replaced by the resource-loaded collection in InitialiseFonts. Family 0 or family 1 is
        /// picked from it by culture, so for pl and ru the resource set must hold at least two
        /// families.
        /// </summary>
        private static PrivateFontCollection fonts = new PrivateFontCollection();

        /// <summary>
        /// StaticInitialise requires the launcher INI and reads most settings from it. The
        /// installer INI may be null; the OS UI culture is then used.
        /// </summary>
        private static IniFile iniLauncher = null;
        private static IniFile iniLocale = null;
        private static IniFile iniEngine = null;
        private static IniFile iniInstaller = null;
        /// <summary>
        /// Read from IniVersion in [Launcher.Settings], or 1.0 if absent. SetIniVersion can
        /// override it, and it is stamped into every section the bindings are written to.
        /// </summary>
        private static float iniVersion = 0;

        /// <summary>
        /// Full culture such as en-US, and its part before the first hyphen, such as en. Culture
        /// map and readme lookups try the full code first and the short code as fallback.
        /// </summary>
        private static string cultureCode;
        private static string cultureCodeShort;
        /// <summary>
        /// Uppercased Win32 identifier of the active keyboard layout, compared when remapping
        /// default key bindings.
        /// </summary>
        private static string keyboardLayout;

        /// <summary>
        /// Read from [Launcher.Settings] and [Launcher.Readme] with surrounding double quotes
        /// trimmed. Each is empty when its key is missing.
        /// </summary>
        private static string readmeFileName;
        private static string checkDevFileName;
        private static string gameExeName;
        private static string gameCommandLine;
        private static string gameDevExeName;
        private static string gameDevCommandLine;

        /// <summary>
        /// Name of the SystemSettings section chosen by the hardware score, the PhysX level (0 or
        /// 1), and the system facts both were derived from.
        /// </summary>
        private static string defaultSystemSection;
        private static int defaultPhysXLevel;
        private static SystemInfo systemInfo = null;

        /// <summary>
        /// Used as the mouse-over text colour by every bitmap button style.
        /// </summary>
        private static Color hilightColour = Color.FromArgb(255, 174, 0);

        /// <summary>
        /// Null until InitialiseFonts runs. The button font is the larger one and the control font
        /// the smaller one.
        /// </summary>
        private static Font buttonFont = null;
        private static Font controlFont = null;

        /// <summary>
        /// defaultBindings is the set parsed from the default INI; bindings is the user's editable
        /// set. Reset and crouch-lock logic read the defaults, so they must be loaded first.
        /// </summary>
        private static Bindings defaultBindings = null;
        private static Bindings bindings;
        /// <summary>
        /// Stereo default from NVAPI and whether PhysX may use GRB, both fixed during
        /// StaticInitialise.
        /// </summary>
        private static bool defaultStereo;
        private static bool physXUseGRB;

        public static Color HilightColour
        {
            get
            {
                return hilightColour;
            }
        }

        /// <summary>
        /// Nothing in this class reads the flag; it only stores the value set through this
        /// property.
        /// </summary>
        public static bool IsDevelopment
        {
            get { return Settings.isDevelopment; }
            set { Settings.isDevelopment = value; }
        }

        public static String CultureCode
        {
            get { return cultureCode; }
        }

        public static String CultureCodeShort
        {
            get { return cultureCodeShort; }
        }

        /// <summary>
        /// Null until InitialiseBindingsFromINI has run.
        /// </summary>
        public static Bindings Bindings
        {
            get { return bindings; }
        }
       
        private static bool isDevelopment = false;

        /// <summary>
        /// Section names that GetLocaleString and GetLocaleKeyString look up in the locale INI.
        /// </summary>
        private static string localeSection = "[BmLauncher]";
        private static string localeKeySection = "[Keys]";

        // DON'T CALL THIS UNLESS YOU ALSO REAPPLY (BM)LAUNCHER INI
        public static void ReapplyIniEngine(IniFile iniEng)
        {
            // Only the engine INI reference is swapped. Culture, readme, game and preset values
            // read from the launcher INI keep their earlier values.
            iniEngine = iniEng;
        }

        /// <summary>
        /// Call once before any other member. It stores the INI files, resolves the culture, loads
        /// the locale file, reads the keyboard layout and launcher settings, scores the hardware,
        /// and finally builds the fonts. Fonts come last because their choice depends on the short
        /// culture code.
        /// </summary>
        public static void StaticInitialise(IniFile iniFile, IniFile iniEng, IniFile iniInst, SystemInfo sysInfo, String localePath, String localeConfigFile)
        {
            // Values in the INI may be wrapped in double quotes; this set strips them from both
            // ends.
            char[] trimQuotes = "\"".ToCharArray();

            iniLauncher = iniFile;
            iniEngine = iniEng;
            iniInstaller = iniInst;
            iniVersion = iniLauncher.GetValueFloat("[Launcher.Settings]", "IniVersion", 1.0f);

            systemInfo = sysInfo;

            // Installer language codes take priority over the OS UI culture; an unknown installer
            // code falls back to en.
            string installerCulture = null;
            if (iniInstaller != null)
            {
               installerCulture = iniInstaller.GetValueString("[Language]", "Language", null);
            }

            if (installerCulture != null)
            {
                if (installerCulture.ToLower() == "int")
                {
                    cultureCode = "en";
                }
                else if (installerCulture.ToLower() == "fra")
                {
                    cultureCode = "fr";
                }
                else if (installerCulture.ToLower() == "ita")
                {
                    cultureCode = "it";
                }
                else if (installerCulture.ToLower() == "deu")
                {
                    cultureCode = "de";
                }
                else if (installerCulture.ToLower() == "esn")
                {
                    cultureCode = "es";
                }
                else if (installerCulture.ToLower() == "pol")
                {
                    cultureCode = "pl";
                }
                else if (installerCulture.ToLower() == "rus")
                {
                    cultureCode = "ru";
                }
                else
                {
                    cultureCode = "en";
                }
            }
            else
            {
                // With no installer INI or no Language key, the OS UI culture name is used, for
                // example en-US.
                cultureCode = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            }

            // ForceUseCulture, when present, overrides whichever culture was chosen above.
            cultureCode = iniLauncher.GetValueString("[Launcher.Settings]", "ForceUseCulture", cultureCode);

            cultureCodeShort = cultureCode;
            // Example: de-AT gives de. A hyphen at position 0 is not treated as a separator, so
            // the short code stays the full string.
            int pos = cultureCode.IndexOf('-');
            if (pos > 0)
            {
                cultureCodeShort = cultureCode.Substring(0, pos);
            }

            // lookup [Launcher.CultureMap]
            // support to allow new cultures to be added to the map, but to still use the basic code in [Launcher.CultureMap]
            // for instance: [Launcher.CultureMap] might include es_MX, but this would not apply to users with es_ES culture.
            // to allow the database to be updated without requiring a new INI, the remapping of es_ES -> es will allow new
            // es_* cultures to be do default to using es culture.
            // Note that the TLK would also need to be updated to use the new culture.
            string foundCulture = iniLauncher.GetValueString("[Launcher.CultureMap]", cultureCode, null);
            // Falls back from the full code to the short code and finally to the default Int.
            if (foundCulture == null)
            {
                foundCulture = iniLauncher.GetValueString("[Launcher.CultureMap]", cultureCodeShort, "Int");
            }

            iniLocale = new IniFile();
            // The locale file name is the config file name with its extension replaced by the
            // mapped culture. A config "Launcher.ini" with culture "Int" becomes "Launcher.Int",
            // read from the folder "Int" under localePath.
            String localeFileName = System.IO.Path.ChangeExtension(localeConfigFile, "." + foundCulture);
            // localePath is concatenated directly, so it must already end with a directory
            // separator.
            if( !iniLocale.Read(localePath + foundCulture + System.IO.Path.DirectorySeparatorChar + localeFileName, null) )
            {
                // If the mapped culture's file is missing, the user is told and the Int file is
                // tried. If that also fails, the application is asked to exit and the method
                // returns before anything below runs, leaving fonts, game names and the default
                // preset unset.
                MessageBox.Show("Failed to load file \"" + localePath + foundCulture + System.IO.Path.DirectorySeparatorChar + localeFileName + "\"");
                localeFileName = System.IO.Path.ChangeExtension(localeConfigFile, ".Int");
                if (!iniLocale.Read(localePath + "Int" + System.IO.Path.DirectorySeparatorChar + localeFileName, null))
                {
                    Application.Exit();
                    return;
                }
            }

            // GetKeyboardLayoutName writes an eight-hex-digit identifier plus a terminating null,
            // hence the capacity of nine.
            StringBuilder sb = new StringBuilder(9);
            User32.GetKeyboardLayoutName(sb);
            keyboardLayout = sb.ToString().ToUpper();

            // Readme lookup tries the full culture code, then the short code; the result is empty
            // if neither key exists.
            readmeFileName = iniLauncher.GetValueString("[Launcher.Readme]", cultureCode, "").Trim(trimQuotes);
            if (readmeFileName.Length == 0)
            {
                readmeFileName = iniLauncher.GetValueString("[Launcher.Readme]", cultureCodeShort, "").Trim(trimQuotes);
            }

            checkDevFileName = iniLauncher.GetValueString("[Launcher.Settings]", "PlayDevCheckFile", "").Trim(trimQuotes);
            gameExeName = iniLauncher.GetValueString("[Launcher.Settings]", "Game", "").Trim(trimQuotes);
            gameCommandLine = iniLauncher.GetValueString("[Launcher.Settings]", "GameCommandLine", "").Trim(trimQuotes);
            gameDevExeName = iniLauncher.GetValueString("[Launcher.Settings]", "DevGame", "").Trim(trimQuotes);
            gameDevCommandLine = iniLauncher.GetValueString("[Launcher.Settings]", "DevGameCommandLine", "").Trim(trimQuotes);
            allowDuplicateBindings = iniLauncher.GetValueBool("[Launcher.Settings]", "AllowDuplicateBindings", true);

            // These detections read systemInfo and iniLauncher, so they must follow the
            // assignments above.
            defaultSystemSection = DetermineDefaultSystemSettings();

            defaultPhysXLevel = DetermineDefaultPhysXLevel();

            defaultStereo = DetermineDefaultStereo();

            physXUseGRB = DeterminePhysXUseGRB();

            InitialiseFonts();
        }

        private static void InitialiseFonts()
        {
            fonts = Gdi32.LoadFontsFromResource();

            // Polish and Russian use the second embedded family at 22 and 14 pixels; every other
            // culture uses the first family at 24 and 16 pixels.
            if (cultureCodeShort == "pl" || cultureCodeShort == "ru")
            {
                FontFamily family1 = (FontFamily)fonts.Families.GetValue(1);
                buttonFont = new Font(family1, 22, FontStyle.Regular, GraphicsUnit.Pixel);
                controlFont = new Font(family1, 14, FontStyle.Regular, GraphicsUnit.Pixel);
            }
            else
            {
                FontFamily family0 = (FontFamily)fonts.Families.GetValue(0);
                buttonFont = new Font(family0, 24, FontStyle.Regular, GraphicsUnit.Pixel);
                controlFont = new Font(family0, 16, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Always uses the first family regardless of culture. Because no unit is given, the size
        /// is in points, not in the pixels used by the cached fonts.
        /// </summary>
        public static Font CreateFont(int size) 
        {
            FontFamily family = (FontFamily)fonts.Families.GetValue(0);
            Font font = new Font(family, size, FontStyle.Regular);
            return font;
        }

        public static Font GetButtonFont()
        {
            return buttonFont;
        }

        public static Font GetControlFont()
        {
            return controlFont;
        }

        /// <summary>
        /// Each style method sets white text in a font chosen by InitialiseFonts, so call them only
        /// after StaticInitialise.
        /// </summary>
        public static void ApplyButtonStyle(CheckBox control)
        {
            control.Font = buttonFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
        }

        public static void ApplyButtonStyle(System.Windows.Forms.Button control)
        {
            control.Font = buttonFont;
            control.ForeColor = Color.White;

            // Half-transparent black background with a lighter grey on hover. The pressed colour
            // equals the normal one, so clicks show no colour change, and the border is hidden.
            control.BackColor = Color.FromArgb(128, Color.Black);
            control.FlatStyle = FlatStyle.Flat;
            control.FlatAppearance.MouseOverBackColor = Color.FromArgb(128, Color.DarkGray);
            control.FlatAppearance.BorderColor = Color.Black;
            control.FlatAppearance.MouseDownBackColor = control.BackColor;
            control.FlatAppearance.BorderSize = 0;
        }

        public static void ApplyButtonStyle(ERG_BitmapButton control)
        {
            control.Font = buttonFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
            control.MouseOverText = true;
            control.MouseOverTextColour = HilightColour;
        }

        /// <summary>
        /// Same as the bitmap button style, but with the smaller control font and an optional
        /// WhiteSmoke border rectangle.
        /// </summary>
        public static void ApplyControlButtonStyle(ERG_BitmapButton control, bool border)
        {
            control.Font = controlFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
            control.MouseOverText = true;
            control.MouseOverTextColour = HilightColour;
            control.BorderRect = border;
            control.BorderRectColour = Color.WhiteSmoke;
        }

        /// <summary>
        /// Matches ApplyControlButtonStyle except that it uses the larger button font.
        /// </summary>
        public static void ApplyDisplayButtonStyle(ERG_BitmapButton control, bool border)
        {
            control.Font = buttonFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
            control.MouseOverText = true;
            control.MouseOverTextColour = HilightColour;
            control.BorderRect = border;
            control.BorderRectColour = Color.WhiteSmoke;
        }

        public static void ApplyLabelStyle(Label control)
        {
            control.Font = buttonFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Uses the smaller control font, unlike ApplyLabelStyle.
        /// </summary>
        public static void ApplyControlLabelStyle(Label control)
        {
            control.Font = controlFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
        }

        public static void ApplyControlLabelStyle(ERG_BitmapLabel control)
        {
            control.Font = controlFont;
            control.ForeColor = Color.White;
            control.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Scores system memory, video memory and CPU cores 0 to 2 each against thresholds from
        /// [Launcher.Settings], sums them to 0 to 6, and maps the sum to Low, Medium or High.
        /// Example with the defaults: 4096 system, 768 video and 4 cores give 2+1+2=5. That reaches
        /// XPScoreMed 4 but not XPScoreHigh 6, so Medium is chosen.
        /// </summary>
        private static string DetermineDefaultSystemSettings()
        {
            string section = "[Launcher.Settings]";

            int cpuCores = systemInfo.CPUCores;


            // A total of zero or less from SystemInfo is treated as undetermined.
            float sysMem = systemInfo.OSTotalMem;
            float sysMemConst;
            float sysMemHigh   = iniLauncher.GetValueFloat(section, "SysMemHigh", 3000);
            float sysMemMedium = iniLauncher.GetValueFloat(section, "SysMemMedium", 2000);

            // low to medium
            if (sysMem <= 0)
            {
                // must be medium if cannot determine
                sysMemConst = 1.0f;
            }
            
            else if (sysMem >= sysMemMedium)
            {
                // At or above SysMemMedium scores 1, and at or above SysMemHigh scores 2; below
                // SysMemMedium scores 0.
                sysMemConst = 1.0f;
                if (sysMem >= sysMemHigh)
                {
                    sysMemConst += 1.0f;
                }
            }
            else
            {
                sysMemConst = 0;
            }

            float vidMem = systemInfo.VIDTotalMem;
            float vidMemConst;
            float vidMemHigh = iniLauncher.GetValueFloat(section, "VidMemHigh", 1024);
            float vidMemMedium = iniLauncher.GetValueFloat(section, "VidMemMedium", 512);

            if (vidMem <= 0)
            {
                // Unknown video memory scores as high (2), unlike unknown system memory, which
                // scores 1.
                vidMemConst = 2.0f;
            }
            else if (vidMem >= vidMemMedium)
            {
                vidMemConst = 1.0f;
                if (vidMem >= vidMemHigh)
                {
                    vidMemConst += 1.0f;
                }
            }
            else
            {
                vidMemConst = 0;
            }

           
            int cpuCoresMedium = iniLauncher.GetValueInt(section, "CoresMedium", 2);
            int cpuCoresHigh = iniLauncher.GetValueInt(section, "CoresHigh", 4);
            int cpuConst;
            // An unknown core count scores 1. Otherwise fewer than CoresMedium scores 0, fewer
            // than CoresHigh scores 1, and anything else scores 2.
            if (cpuCores <= 0)
            {
                cpuConst = 1;
            }
            else if (cpuCores < cpuCoresMedium)
            {
                cpuConst = 0;
            }
            else if (cpuCores < cpuCoresHigh)
            {
                cpuConst = 1;
            }
            else
            {
                cpuConst = 2;
            }

            // Every part is 0, 1 or 2, so the sum has no fraction and the cast only changes the
            // type.
            int perfScore = (int)(sysMemConst + vidMemConst + cpuConst);

            int presetSetting = 0;
            int xpScoreMedium = iniLauncher.GetValueInt(section, "XPScoreMed", 4);
            int xpScoreHigh = iniLauncher.GetValueInt(section, "XPScoreHigh", 6);

            // With the defaults, a score of 4 or 5 is Medium and 6 is High. Since the maximum sum
            // is 6, setting XPScoreHigh above 6 in the INI makes High unreachable.
            if (perfScore >= xpScoreMedium)
            {
                presetSetting++;
                if (perfScore >= xpScoreHigh)
                {
                    presetSetting++;
                }
            }

            switch (presetSetting)
            {
                case 0:
                    return "[SystemSettings_Low]";
                case 1:
                    return "[SystemSettings_Medium]";
                default:
                    return "[SystemSettings_High]";
            }
        }

        /// <summary>
        /// The shared launcher INI; UpdateUserGameIni also reads its Enum_CI list through this.
        /// </summary>
        public static IniFile GetIni()
        {
            return iniLauncher;
        }

        public static bool AllowDuplicateBindings()
        {
            return allowDuplicateBindings;
        }

        public static string GetDefaultSystemSettingsName()
        {
            return defaultSystemSection;
        }

        public static int GetDefaultPhysXLevel()
        {
            return defaultPhysXLevel;
        }

        public static bool GetDefaultStereo()
        {
            return defaultStereo;
        }

        public static bool GetPhysXUseGRB()
        {
            return physXUseGRB;
        }

        public static string GetReadmeFileName()
        {
            return readmeFileName;
        }

        public static string GetCheckDevFileName()
        {
            return checkDevFileName;
        }
        
        public static string GetGameExeName()
        {
            return gameExeName;
        }

        public static string GetGameDevExeName()
        {
            return gameDevExeName;
        }

        public static string GetGameCommandLine()
        {
            return gameCommandLine;
        }

        public static string GetGameDevCommandLine()
        {
            return gameDevCommandLine;
        }

        /// <summary>
        /// Looks up the short label for a key name in the [KeysShort] section of the locale INI;
        /// the result is empty when the key is missing.
        /// </summary>
        public static string GetKeyShortName(string longKeyName)
        {
            return iniLocale.GetValueString("[KeysShort]", longKeyName, "");
        }

        /// <summary>
        /// Returns 1 only when PhysX hardware is present and the machine is not a single-GPU system
        /// with at most 512 of video memory (the same units as VidMemMedium); otherwise returns 0.
        /// </summary>
        private static int DetermineDefaultPhysXLevel()
        {
            PhysXSDK physxSDK = new PhysXSDK();
            if (!physxSDK.IsPhysXHardwarePresent())
            {
                return 0;
            }

            if (systemInfo.NumGPUs == 1 && systemInfo.VIDTotalMem <= 512)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// The default follows whatever NVAPI reports as currently enabled.
        /// </summary>
        private static bool DetermineDefaultStereo()
        {
            NVAPI nvapi = new NVAPI();
            return nvapi.IsStereoEnabled();
        }

        /// <summary>
        /// Same single-GPU, low-video-memory test as the PhysX level, but without the hardware
        /// check.
        /// </summary>
        private static bool DeterminePhysXUseGRB()
        {
            if (systemInfo.NumGPUs == 1 && systemInfo.VIDTotalMem <= 512)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The special default "?" turns a missing key into a visible marker: key Play with def "?"
        /// yields ?Play?. Surrounding quotes are trimmed, and null is returned only when the lookup
        /// itself gives null.
        /// </summary>
        public static string GetLocaleString(string key, string def)
        {
            char[] trimQuotes = "\"".ToCharArray();
            string localeStr = iniLocale.GetValueString(localeSection, key, def != "?" ? def : "?" + key + "?");
            if (localeStr != null)
            {
                return localeStr.Trim(trimQuotes);
            }
            return null;
        }

        /// <summary>
        /// Decodes backslash escapes: a backslash before n becomes a newline, and a backslash
        /// before any other character keeps just that character. Example: A\nB becomes A, newline,
        /// B, and a doubled backslash becomes one. A lone trailing backslash is dropped.
        /// </summary>
        public static string GetEscapedLocaleString(string key, string def)
        {
            string localeStr = GetLocaleString(key, def);
            if(localeStr != null)
            {
                string escaped = "";
                bool bEscape = false;

                foreach (char ch in localeStr)
                {
                    if (bEscape)
                    {
                        switch (ch)
                        {
                            case 'n':
                                escaped += '\n';
                                break;
                            default:
                                escaped += ch;
                                break;
                        }
                        bEscape = false;
                    }
                    else
                    {
                        if ('\\' == ch)
                        {
                            bEscape = true;
                        }
                        else
                        {
                            escaped += ch;
                        }
                    }
                }

                return escaped;
            }

            return localeStr;
        }

        /// <summary>
        /// Same as GetLocaleString, but reads the [Keys] section.
        /// </summary>
        public static string GetLocaleKeyString(string key, string def)
        {
            char[] trimQuotes = "\"".ToCharArray();
            string localeStr = iniLocale.GetValueString(localeKeySection, key, def != "?" ? def : "?" + key + "?");
            if (localeStr != null)
            {
                return localeStr.Trim(trimQuotes);
            }
            return null;
        }

        public static void SetIniVersion(float version)
        {
            iniVersion = version;
        }

        public static float GetIniVersion()
        {
            return iniVersion;
        }

        /// <summary>
        /// Copies key codes and modifiers from the defaults to the user bindings of one category,
        /// pairing them by position. Both lists must come from the same INI layout in the same
        /// order, and the user list must not be longer than the default list.
        /// </summary>
        public static void ResetBindingsFromDefaults(int category)
        {
            // Default items are copied into an array so they can be indexed by position while the
            // user list is iterated.
            Binding[] defaultBindArray = new Binding[defaultBindings.GetItems().Count];
            int index = 0;
            foreach (Binding bind in defaultBindings.GetItems())
            {
                defaultBindArray[index++] = bind;
            }

            index = 0;
            foreach (Binding bind in bindings.GetItems())
            {
                // The index advances for every user binding, not only matching ones, so the
                // positions stay aligned.
                Binding defaultBind = defaultBindArray[index++];

                if (bind.GetCategory() == category)
                {
                    bind.SetVKeyCode(defaultBind.GetVKeyCode(), defaultBind.GetModifiers());
                }
            }
        }

        /// <summary>
        /// Returns the value_index-th (0-based) default binding whose metadata contains
        /// CI_ToggleCrouch, or null when there are fewer matches. Index 0 is the first occurrence
        /// and index 1 the second.
        /// </summary>
        private static Binding GetDefaultCrouchLockIniValue(int value_index)
        {
            int instance = 0;
            for (int c = 0; c < defaultBindings.GetItems().Count; c++)
            {
                Binding d_bind = defaultBindings.GetItems()[c];

                if (d_bind.GetMetaData().Contains("CI_ToggleCrouch"))
                {
                    if (instance == value_index)
                    {
                        return d_bind;
                    }
                    instance++;
                }
            }
            return null;
        }

        // pull the logic out of the IniFile reading from the UI level object
        public static void InitialiseBindingsFromINI(IniFile iniInput, bool settingDefaults)
        {            
            // Replaces the user bindings wholesale, then adds toggle-crouch entries to a list that
            // has none.
            bindings = CreateBindingsFromINI(iniInput, settingDefaults);

            // NOTE: We run this back-compatability fix only once 
            // because we want to avoid wiping out those users
            // which introduced our own CI_ToggleCrouch bindings.
            for (int i = 0; i < bindings.GetItems().Count; i++)
            {
                Binding curr_bind = bindings.GetItems()[i];

                //If there's already a CI_ToggleCrouch, just abort.
                if (curr_bind.GetMetaData().Contains("CI_ToggleCrouch"))
                {
                    return;
                }
            }

            // use_grapple_after marks that the previous binding was CI_UseGrapple.
            // setting_value_index_zero records that the first toggle-crouch default has been
            // inserted, so the next insert uses the second default.
            bool use_grapple_after = false;
            bool setting_value_index_zero = false;
            for (int i = 0; i < bindings.GetItems().Count; i++)
            {
                Binding curr_bind = bindings.GetItems()[i];

                //Can't insert into an IEnumerable, so what we find CI_UseGrapple, we mark that we want to insert AFTER.
                if (curr_bind.GetMetaData().Contains("CI_UseGrapple"))
                {
                    use_grapple_after = true;
                }
                else if (use_grapple_after)
                {
                    use_grapple_after = false;

                    //If there's already a CI_ToggleCrouch, just abort.
                    if (curr_bind.GetMetaData().Contains("CI_ToggleCrouch"))
                    {
                        return;
                    }

                    // Inserting at i places the new binding directly after the UseGrapple binding
                    // and before the current one. The loop then moves on to the shifted current
                    // binding at i+1, which is not a UseGrapple, so no second insert happens at
                    // the same spot.
                    Binding default_bind_crouch_lock = GetDefaultCrouchLockIniValue(setting_value_index_zero ? 1 : 0);
                    if (default_bind_crouch_lock != null)
                    {
                        // A new Binding built from the default is inserted, not the default object
                        // itself.
                        Binding user_bind_crouch_lock = new Binding(default_bind_crouch_lock);
                        bindings.GetItems().Insert(i, user_bind_crouch_lock);
                    }

                    //The INI (formatted in script) looks like this when we get here:
                    //CI_UseGrapple|CI_MouseWheelDown
                    //(indent)CI_ToggleCrouch|gpad_select
                    //CI_Menu|CI_MouseWheelUp

                    //We have to insert CI_ToggleCrouch first with gpad_select (left stick)
                    //THEN, we insert CI_ToggleCrouch with CI_MouseWheelDown (mouse)
                    //THEN, we break.

                    if (setting_value_index_zero)
                    {
                        // The second insertion ends the scan. If the default lookup returned null,
                        // nothing was inserted, but the flag still advances.
                        break;
                    }
                    setting_value_index_zero = true;
                }
            }
        }


        /// <summary>
        /// Must run before InitialiseBindingsFromINI and ResetBindingsFromDefaults, which both read
        /// defaultBindings.
        /// </summary>
        public static void InitialiseDefaultBindingsFromINI(IniFile iniInput)
        {
            defaultBindings = CreateBindingsFromINI(iniInput, true);
        }
        /// <summary>
        /// Parses every Bindings value of [Engine.PlayerInput] in order into a new Bindings list,
        /// assigns group leaders and sizes, then builds each leader's combined display name.
        /// Parsing stops at the first binding whose command contains SkipCutscene; that binding and
        /// everything after it are dropped.
        /// </summary>
        public static Bindings CreateBindingsFromINI(IniFile iniInput, bool settingDefaults)
        {
            Bindings tempBindings = new Bindings();

            int bindingCount = iniInput.GetValueCount("[Engine.PlayerInput]", "Bindings");
            // lastGroup holds the group index of the previous binding, so a change of index starts
            // a new group.
            int lastGroup = -1;
            int groupCount = 0;
            Binding groupLeader = null;
            for (int i = 0; i < bindingCount; ++i)
            {
                IniValue val = iniInput.GetValue("[Engine.PlayerInput]", "Bindings", i);
                string key = "";
                string command = "";
                string raw = val.GetValueString();
                bool[] modifiers = null;

                Binding.ParseBinding(raw, ref key, ref command, ref modifiers);

                string keyNameUnQuoted = key.Trim("\"".ToCharArray());
                // The layout remap applies only when settingDefaults is true; loading with it
                // false leaves the keys as stored.
                if (settingDefaults)
                {
                    // remap certain keys based on keyboard layout
                    if (keyboardLayout == "0000040C") //French - AZERTY
                    {
                        // W/Z and A/Q are swapped in both directions, so a default of W becomes Z
                        // and a default of Z becomes W.
                        if (keyNameUnQuoted == "W")
                            keyNameUnQuoted = "Z";
                        else if (keyNameUnQuoted == "Z")
                            keyNameUnQuoted = "W";
                        else if (keyNameUnQuoted == "A")
                            keyNameUnQuoted = "Q";
                        else if (keyNameUnQuoted == "Q")
                            keyNameUnQuoted = "A";
                    }
                }
                Binding curBinding = new Binding("???", command, UnKeys.MapUnKeyToVKey(keyNameUnQuoted), modifiers);

                curBinding.ParseMetaData(val);

                if (curBinding.GetCommand().LastIndexOf("SkipCutscene") >= 0)
                    break;

                int group = curBinding.GetGroupIndex();
                bool isInGroup = (group >= 0);
                bool isGroupLeader = false;
                // Example: group indices -1, 2, 2, 2, -1 make the first 2 the leader with size 3
                // and the other two its members. Two adjacent groups with the same index would
                // merge into one.
                if (group != lastGroup)
                {
                    // changing group
                    groupCount = 0;
                    if (group >= 0)
                    {
                        // start new group
                        isGroupLeader = true;
                        groupLeader = curBinding;
                    }
                    else
                    {
                        groupLeader = null;
                    }
                }

                curBinding.SetGroup(group, isGroupLeader);

                lastGroup = group;

                // increment the group size
                if (isInGroup)
                {
                    // The leader's own size is incremented too, so a group of one binding has size
                    // 1.
                    groupLeader.IncrementGroupSize();
                    groupCount++;
                }

                tempBindings.AddValue(curBinding);
            }

            // find all the group leaders and string their ListName fields together to calculate the
            // grouped name
            Binding currGroupLeader = null;
            // Each leader gets a slash-joined list of its members' display names, not including
            // its own: members named Up and Down give Up/Down. An ungrouped binding ends the
            // current leader's run.
            foreach (Binding curBinding in tempBindings.GetItems())
            {
                if (curBinding.IsGroupOwner())
                {
                    // new leader
                    currGroupLeader = curBinding;
                    curBinding.LongDisplayName = "";
                }
                else if (curBinding.GetGroupIndex() >= 0 && currGroupLeader != null)
                {
                    if (currGroupLeader.LongDisplayName.Length > 0)
                    {
                        currGroupLeader.LongDisplayName += "/";
                    }

                    currGroupLeader.LongDisplayName += curBinding.DisplayName;
                }
                else
                {
                    currGroupLeader = null;
                }
            }

            return tempBindings;
        }

        /// <summary>
        /// Rewrites [Engine.PlayerInput] from the current user bindings. The section is cleared,
        /// the version stamped, bindings with equal key codes marked, a button name chosen for each
        /// conflict, and every binding appended as a .Bindings entry.
        /// </summary>
        public static void BindingsToINI(IniFile iniFile)
        {
            iniFile.RemoveSection("[Engine.PlayerInput]");
            iniFile.SetValueFloat("[Engine.PlayerInput]", "IniVersion", GetIniVersion());

            // flag duplicate keys
            foreach (Binding bind1 in Bindings.GetItems())
            {
                foreach (Binding bind2 in Bindings.GetItems())
                {
                    if (bind1 != bind2)
                    {
                        // Every pair with equal key codes is visited in both orders, so
                        // SetIgnoreModifiersIn is called on each binding of the pair with the
                        // other.
                        if (bind2.KeyCodesEqual(bind1))
                        {
                            bind1.SetIgnoreModifiersIn(bind2);
                        }
                    }
                }
            }

            // resort to name if we have conflicting bindings
            foreach (Binding bind1 in Bindings.GetItems())
                bind1.ButtonNameToWrite = "";

            // Names are cleared first, so bindings without a conflict write no name. For a
            // conflicting pair, bind1's own name is assigned last and wins, and both bindings end
            // with the same name. A binding in several conflicts keeps the name from the last pair
            // visited.
            foreach (Binding bind1 in Bindings.GetItems())
            {
                foreach (Binding bind2 in Bindings.GetItems())
                {
                    if (bind1 != bind2)
                    {
                        if (bind2.KeyCodesEqual(bind1)) // check keys
                        {
                            if (bind1.ButtonName != "" || bind2.ButtonName != "") // check this binding has custom string
                            {
                                if (bind2.ButtonName != "") // always save a named binding
                                {
                                    bind1.ButtonNameToWrite = bind2.ButtonName;
                                    bind2.ButtonNameToWrite = bind2.ButtonName;
                                }

                                if (bind1.ButtonName != "") // priortise the bindings natural name
                                {
                                    bind1.ButtonNameToWrite = bind1.ButtonName;
                                    bind2.ButtonNameToWrite = bind1.ButtonName;
                                }
                            }
                        }
                    }
                }
            }

            // Stays true unless some binding already carries the cutscene-skip command.
            bool skipCutsceneMiss = true;
            foreach (Binding bind in Bindings.GetItems())
            {
                IniKey key = new IniKey(".Bindings");
                IniValue value = bind.BuildIniValue();

                // An unmodified LeftMouseButton binding gets SkipCutscene appended to its own
                // entry instead of receiving a separate one.
                if (bind.IsBoundToKey("LeftMouseButton") && !bind.HasAnyModifiers())
                {
                    skipCutsceneMiss = false;
                    value = bind.BuildIniValue("| SkipCutscene");
                }

                iniFile.AddValue("[Engine.PlayerInput]", key, value);
            }

            if (skipCutsceneMiss) // so they always can press a button to continue a cutscene
            {
                // Being last matters because CreateBindingsFromINI stops reading at the first
                // command containing SkipCutscene.
                iniFile.AddValue("[Engine.PlayerInput]", ".Bindings", "(Name=\"LeftMouseButton\",Command=\"SkipCutscene\", Shift=false, Control=false, Alt=false, bIgnoreShift=true, bIgnoreCtrl=false, bIgnoreAlt=false):META:COM_GRAPPLE_USE_STRIKE,1,0,-1,\"\",false,false,CI_B");
            }
        }

        /// <summary>
        /// Rebuilds the control-icon map in [BmGame.RPlayerController] of the user's game INI from
        /// the default game INI and the current bindings, then writes the file. secondary selects
        /// the CI_KeyboardMap2 array and the bindings flagged IsSecondary; otherwise CI_KeyboardMap
        /// and the remaining bindings are used.
        /// </summary>
        public static void UpdateUserGameIni(IniFile iniGame, IniFile iniDefaultGame, bool secondary)
        {
            string Control_Icon_Key;

            if (secondary)
            {
                Control_Icon_Key = "CI_KeyboardMap2";
                // The secondary map is copied from the default primary map under the new key name.
                iniGame.CopySectionFromRename(iniDefaultGame, "[BmGame.RPlayerController]", "CI_KeyboardMap", Control_Icon_Key);
            }
            else
            {
                Control_Icon_Key = "CI_KeyboardMap";
                iniGame.CopySectionFrom(iniDefaultGame, "[BmGame.RPlayerController]");
            }

            iniGame.SetValueFloat("[BmGame.RPlayerController]", "IniVersion", GetIniVersion());

            IniKey key = iniGame.GetKey("[BmGame.RPlayerController]", Control_Icon_Key);
            if (key != null)
            {
                key.RemovePreviousKeys = true;
            }

            // Several bindings can drive these three icons, so their key names are gathered here,
            // joined with *, and written once after the loop.
            string CI_Movement = "";
            int CI_Movement_Index = -1;

            string CI_LeftStick = "";
            int CI_LeftStick_Index = -1;

            string CI_LeftStickLeftAndRight = "";
            int CI_LeftStickLeftAndRight_Index = -1;

            char[] trimQuotes = "\"".ToCharArray();

            if (secondary)
            {
                // The secondary map first gets the short Unbound label in every slot listed in
                // Enum_CI, each annotated with its enum name, so slots not filled below still hold
                // a value.
                string UnboundString = GetKeyShortName("Unbound");

                int nUnbounds = GetIni().GetValueCount("[Launcher.Enums]", "Enum_CI");
                for (int i = 0; i < nUnbounds; i++)
                {
                    iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, "\"" + UnboundString + "\"", i, "\t;" + GetIni().GetValueString("[Launcher.Enums]", "Enum_CI", "", i) );
                }
            }

            //Fetch the length of the CI_KeyboardMap (EControlIcon)
            int ci_max = iniGame.GetValueCount("[BmGame.RPlayerController]", Control_Icon_Key);

            foreach (Binding bind in bindings.GetItems())
            {
                if ((secondary && bind.IsSecondary) || (!secondary && !bind.IsSecondary))
                {
                    string keyMapName = bind.BuildKeyMapName();
                    string valueKeyMapName = "\"" + keyMapName + "\"";

                    string[] ciKeyNames = bind.GetCIKeyNames();
                    // Group owners are left out of the secondary map and group children out of the
                    // primary map.
                    if (secondary)
                    {
                        if (bind.IsGroupOwner())
                            ciKeyNames = null;
                    }
                    else
                    {
                        if (bind.IsGroupChild())
                            ciKeyNames = null;
                    }

                    if (ciKeyNames != null)
                    {
                        int[] ciKeyIndices = bind.GetCIKeyIndices();

                        for (int j = 0; j < ciKeyNames.Length; j++)
                        {
                            // Indices at or beyond the current map length are reported instead of
                            // written.
                            if (ciKeyIndices[j] < ci_max)
                            {
                                // Example: bindings W and S both tagged CI_Movement build W*S. The
                                // per-binding write below still happens, but its value is replaced
                                // after the loop.
                                if (ciKeyNames[j] == "CI_Movement")
                                {
                                    CI_Movement_Index = ciKeyIndices[j];
                                    if (CI_Movement.Length > 0)
                                    {
                                        CI_Movement += "*";
                                    }
                                    CI_Movement += valueKeyMapName.Trim(trimQuotes);
                                }
                                else if (ciKeyNames[j] == "CI_LeftStick")
                                {
                                    CI_LeftStick_Index = ciKeyIndices[j];
                                    if (CI_LeftStick.Length > 0)
                                    {
                                        CI_LeftStick += "*";
                                    }
                                    CI_LeftStick += valueKeyMapName.Trim(trimQuotes);
                                }
                                else if (ciKeyNames[j] == "CI_LeftStickLeftAndRight")
                                {
                                    CI_LeftStickLeftAndRight_Index = ciKeyIndices[j];
                                    if (CI_LeftStickLeftAndRight.Length > 0)
                                    {
                                        CI_LeftStickLeftAndRight += "*";
                                    }
                                    CI_LeftStickLeftAndRight += valueKeyMapName.Trim(trimQuotes);
                                }

                                iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, valueKeyMapName, ciKeyIndices[j], "\t;" + ciKeyNames[j]);

                            }
                            else
                            {
                                MessageBox.Show("ERROR: Index out of range for CI_KeyboardMap! - " + ciKeyNames[j] + "\n\nProbable mismatch between enum EControlIcon (BmGameClasses.h), CI_KeyboardMap array (defaultGame.ini) and Enum_CI array (Launcher.ini)");
                            }
                        }
                    }

                }
            }

            // Written after the loop so that the joined value replaces the single names written
            // per binding.
            iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, "\"" + CI_Movement + "\"", CI_Movement_Index, "\t;CI_Movement");
            iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, "\"" + CI_LeftStick + "\"", CI_LeftStick_Index, "\t;CI_LeftStick");
            iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, "\"" + CI_LeftStickLeftAndRight + "\"", CI_LeftStickLeftAndRight_Index, "\t;CI_LeftStickLeftAndRight");

            {
                // Combined icons are derived from values already written above, so this block must
                // follow the per-binding writes. Each pair is joined with & and written only when
                // both parts exist and neither is Unassigned; for example, Ctrl and E give Ctrl&E
                // for CI_CrouchInteract.
                int CI_Crouch_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_Crouch");
                int CI_Interact_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_Interact");
                int CI_CrouchInteract_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_CrouchInteract");

                string CI_Crouch_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_Crouch_Index);
                string CI_Interact_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_Interact_Index);

                if (CI_Crouch_Value != null
                && CI_Interact_Value != null)
                {
                    CI_Crouch_Value = CI_Crouch_Value.Trim(trimQuotes);
                    CI_Interact_Value = CI_Interact_Value.Trim(trimQuotes);
                    if (CI_Crouch_Value != "Unassigned"
                    &&  CI_Interact_Value != "Unassigned")
                    {
                        string CI_CrouchInteract = "\"" + CI_Crouch_Value + "&" + CI_Interact_Value + "\"";

                        iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, CI_CrouchInteract, CI_CrouchInteract_Index, "\t;CI_CrouchInteract");
                    }
                }

                // Crouch and silent take-down combine into CI_CrouchGrab in the same way.
                CI_Crouch_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_Crouch");
                int CI_SilentTakeDown_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_SilentTakeDown");
                int CI_CrouchGrab_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_CrouchGrab");

                CI_Crouch_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_Crouch_Index);
                string CI_SilentTakeDown_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_SilentTakeDown_Index);

                if (CI_Crouch_Value != null
                && CI_SilentTakeDown_Value != null)
                {
                    CI_Crouch_Value = CI_Crouch_Value.Trim(trimQuotes);
                    CI_SilentTakeDown_Value = CI_SilentTakeDown_Value.Trim(trimQuotes);

                    if (CI_Crouch_Value != "Unassigned"
                    &&  CI_SilentTakeDown_Value != "Unassigned")
                    {
                        string CI_CrouchGrab = "\"" + CI_Crouch_Value + "&" + CI_SilentTakeDown_Value + "\"";

                        iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, CI_CrouchGrab, CI_CrouchGrab_Index, "\t;CI_CrouchGrab");
                    }
                }

                // The variables are reused for other pairs: AimGadget with SecondaryFire gives
                // CI_DetonateCharge.
                CI_Crouch_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_AimGadget");
                CI_SilentTakeDown_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_SecondaryFire");
                CI_CrouchGrab_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_DetonateCharge");

                CI_Crouch_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_Crouch_Index);
                CI_SilentTakeDown_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_SilentTakeDown_Index);

                if (CI_Crouch_Value != null
                && CI_SilentTakeDown_Value != null)
                {
                    CI_Crouch_Value = CI_Crouch_Value.Trim(trimQuotes);
                    CI_SilentTakeDown_Value = CI_SilentTakeDown_Value.Trim(trimQuotes);

                    if (CI_Crouch_Value != "Unassigned"
                    &&  CI_SilentTakeDown_Value != "Unassigned")
                    {
                        string CI_CrouchGrab = "\"" + CI_Crouch_Value + "&" + CI_SilentTakeDown_Value + "\"";

                        iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, CI_CrouchGrab, CI_CrouchGrab_Index, "\t;CI_DetonateCharge");
                    }
                }

                // AimGadget with UseGadget gives CI_LTorRT.
                CI_Crouch_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_AimGadget");
                CI_SilentTakeDown_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_UseGadget");
                CI_CrouchGrab_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_LTorRT");

                CI_Crouch_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_Crouch_Index);
                CI_SilentTakeDown_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_SilentTakeDown_Index);

                if (CI_Crouch_Value != null
                && CI_SilentTakeDown_Value != null)
                {
                    CI_Crouch_Value = CI_Crouch_Value.Trim(trimQuotes);
                    CI_SilentTakeDown_Value = CI_SilentTakeDown_Value.Trim(trimQuotes);

                    if (CI_Crouch_Value != "Unassigned"
                    &&  CI_SilentTakeDown_Value != "Unassigned")
                    {
                        string CI_CrouchGrab = "\"" + CI_Crouch_Value + "&" + CI_SilentTakeDown_Value + "\"";

                        iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, CI_CrouchGrab, CI_CrouchGrab_Index, "\t;CI_LTorRT");
                    }
                }

                // CI_CryptoTune takes the left-right stick value and appends *_LMB*_RMB; it needs
                // only that one value to be present and assigned.
                CI_SilentTakeDown_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_LeftStickLeftAndRight");
                CI_CrouchGrab_Index = GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", "CI_CryptoTune");

                CI_SilentTakeDown_Value = iniGame.GetValueString("[BmGame.RPlayerController]", Control_Icon_Key, null, CI_SilentTakeDown_Index);

                if (CI_SilentTakeDown_Value != null)
                {
                    CI_SilentTakeDown_Value = CI_SilentTakeDown_Value.Trim(trimQuotes);

                    if (CI_SilentTakeDown_Value != "Unassigned")
                    {
                        string CI_CrouchGrab = "\"" + CI_SilentTakeDown_Value + "*_LMB*_RMB" + "\"";

                        iniGame.SetValue("[BmGame.RPlayerController]", Control_Icon_Key, CI_CrouchGrab, CI_CrouchGrab_Index, "\t;CI_CryptoTune");
                    }
                }

                // Saves the game INI once, after every edit above.
                iniGame.Write(false);
            }
        }
        

    }
}
