using System;
using System.Collections.Generic;

namespace BmLauncher
{
    /// <summary>
    /// One key binding of [Engine.PlayerInput]: the key with Shift, Control and Alt, the game's
    /// command, and what the META tag tells of it. The tag is comma-separated: display-name key,
    /// category, a field kept as read, group index (-1 for none), button name (quoted), modifiers
    /// allowed, secondary, and the control-icon names joined by '|'. It is written back unchanged.
    /// </summary>
    public class Binding
    {
        private const string skipCutsceneSuffix = "| SkipCutscene";
        private static readonly string[] modifierNames = { "Shift", "Ctrl", "Alt" };
        private static readonly string[] modifierKeys = { "LeftShift", "LeftControl", "LeftAlt" };

        private string displayName;
        private string longDisplayName;
        private string command;
        private int vKey;
        private bool[] modifiers;
        private bool[] ignoreModifiers = new bool[3];

        private string metaData = "";
        private int category;
        private int groupIndex = -1;
        private bool groupOwner;
        private int groupSize;
        private string buttonName = "";
        private bool allowModifiers;
        private bool secondary;
        private string[] ciKeyNames;

        public Binding(string displayName, string command, int vKey, bool[] modifiers)
        {
            this.displayName = displayName;
            this.command = command;
            this.vKey = vKey;
            this.modifiers = (bool[])modifiers.Clone();
            ButtonNameToWrite = "";
        }

        public Binding(Binding other)
            : this(other.displayName, other.command, other.vKey, other.modifiers)
        {
            longDisplayName = other.longDisplayName;
            ignoreModifiers = (bool[])other.ignoreModifiers.Clone();
            metaData = other.metaData;
            category = other.category;
            groupIndex = other.groupIndex;
            groupOwner = other.groupOwner;
            groupSize = other.groupSize;
            buttonName = other.buttonName;
            allowModifiers = other.allowModifiers;
            secondary = other.secondary;
            ciKeyNames = other.ciKeyNames;
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// The name that the key dialog shows: a group owner's is its members' names, any other
        /// binding's is its display name.
        /// </summary>
        public string LongDisplayName
        {
            get { return longDisplayName != null ? longDisplayName : displayName; }
            set { longDisplayName = value; }
        }

        public bool AllowModifiers
        {
            get { return allowModifiers; }
        }

        public bool IsSecondary
        {
            get { return secondary; }
        }

        public string ButtonName
        {
            get { return buttonName; }
        }

        /// <summary>
        /// Written as the binding's Name instead of the key's when set (Settings.BindingsToINI).
        /// </summary>
        public string ButtonNameToWrite { get; set; }

        /// <summary>
        /// Reads (Name="E",Command="...",Shift=false,Control=false,Alt=false,...). key keeps its
        /// quotes. The SkipCutscene suffix that BuildIniValue may add is not part of the command.
        /// </summary>
        public static void ParseBinding(string raw, ref string key, ref string command, ref bool[] modifiers)
        {
            raw = raw.Trim();
            if (raw.StartsWith("("))
            {
                raw = raw.Substring(1);
            }
            if (raw.EndsWith(")"))
            {
                raw = raw.Substring(0, raw.Length - 1);
            }

            modifiers = new bool[3];
            foreach (string part in SplitOutsideQuotes(raw))
            {
                int pos = part.IndexOf('=');
                if (pos < 0)
                {
                    continue;
                }
                string value = part.Substring(pos + 1).Trim();
                switch (part.Substring(0, pos).Trim())
                {
                    case "Name":
                        key = value;
                        break;
                    case "Command":
                        command = value.Trim('"');
                        break;
                    case "Shift":
                        modifiers[0] = ParseBool(value);
                        break;
                    case "Control":
                        modifiers[1] = ParseBool(value);
                        break;
                    case "Alt":
                        modifiers[2] = ParseBool(value);
                        break;
                }
            }

            if (command.EndsWith(" " + skipCutsceneSuffix) && command.Length > skipCutsceneSuffix.Length + 1)
            {
                command = command.Substring(0, command.Length - skipCutsceneSuffix.Length - 1);
            }
        }

        public void ParseMetaData(IniValue value)
        {
            metaData = value.GetTag();
            List<string> fields = SplitOutsideQuotes(metaData);
            while (fields.Count < 8)
            {
                fields.Add("");
            }

            displayName = Settings.GetLocaleString(fields[0].Trim(), "?");
            int.TryParse(fields[1], out category);
            if (!int.TryParse(fields[3], out groupIndex))
            {
                groupIndex = -1;
            }
            buttonName = fields[4].Trim().Trim('"');
            allowModifiers = ParseBool(fields[5]);
            secondary = ParseBool(fields[6]);
            string icons = fields[7].Trim();
            ciKeyNames = icons.Length > 0 ? icons.Split('|') : null;
        }

        private static bool ParseBool(string value)
        {
            return value.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits at commas that are not inside double quotes.
        /// </summary>
        private static List<string> SplitOutsideQuotes(string text)
        {
            List<string> parts = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (text[i] == ',' && !quoted)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        public string GetCommand()
        {
            return command;
        }

        public string GetMetaData()
        {
            return metaData;
        }

        public int GetCategory()
        {
            return category;
        }

        public int GetVKeyCode()
        {
            return vKey;
        }

        /// <summary>
        /// Shift, Control and Alt.
        /// </summary>
        public bool[] GetModifiers()
        {
            return modifiers;
        }

        public void SetVKeyCode(int vKey, bool[] modifiers)
        {
            this.vKey = vKey;
            this.modifiers = (bool[])modifiers.Clone();
        }

        /// <summary>
        /// True when both are bound to the same key, whatever their modifiers.
        /// </summary>
        public bool KeyCodesEqual(Binding other)
        {
            return vKey > 0 && vKey == other.vKey;
        }

        public bool IsBoundToKey(string unKey)
        {
            return UnKeys.MapVKeyToUnKey(vKey) == unKey;
        }

        public bool HasAnyModifiers()
        {
            return Array.IndexOf(modifiers, true) >= 0;
        }

        /// <summary>
        /// The text put before the key's name, such as "Shift + Ctrl + ".
        /// </summary>
        public static string BuildModifierString(bool[] modifiers)
        {
            string text = "";
            for (int i = 0; i < modifierNames.Length; i++)
            {
                if (modifiers[i])
                {
                    text += modifierNames[i] + " + ";
                }
            }
            return text;
        }

        /// <summary>
        /// The other binding on the same key fires with its modifiers held, so this one ignores
        /// them.
        /// </summary>
        public void SetIgnoreModifiersIn(Binding other)
        {
            for (int i = 0; i < ignoreModifiers.Length; i++)
            {
                if (other.modifiers[i])
                {
                    ignoreModifiers[i] = true;
                }
            }
        }

        public IniValue BuildIniValue()
        {
            return BuildIniValue("");
        }

        /// <summary>
        /// The Bindings value, with the suffix joined to the command and the META tag as read.
        /// </summary>
        public IniValue BuildIniValue(string commandSuffix)
        {
            string name = ButtonNameToWrite.Length > 0 ? ButtonNameToWrite : UnKeys.MapVKeyToUnKey(vKey);
            string fullCommand = commandSuffix.Length > 0 ? command + " " + commandSuffix : command;
            string raw = "(Name=\"" + name + "\",Command=\"" + fullCommand + "\""
                + ",Shift=" + WriteBool(modifiers[0]) + ",Control=" + WriteBool(modifiers[1]) + ",Alt=" + WriteBool(modifiers[2])
                + ",bIgnoreShift=" + WriteBool(ignoreModifiers[0]) + ",bIgnoreCtrl=" + WriteBool(ignoreModifiers[1])
                + ",bIgnoreAlt=" + WriteBool(ignoreModifiers[2]) + ")";
            return new IniValue(raw, metaData, "");
        }

        private static string WriteBool(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// The key's short name from the locale's [KeysShort], after the short names of its
        /// modifier keys, joined with '+': the text of the game's control-icon map.
        /// </summary>
        public string BuildKeyMapName()
        {
            string name = "";
            for (int i = 0; i < modifierKeys.Length; i++)
            {
                if (modifiers[i])
                {
                    name += Settings.GetKeyShortName(modifierKeys[i]) + "+";
                }
            }
            return name + Settings.GetKeyShortName(UnKeys.MapVKeyToUnKey(vKey));
        }

        public string[] GetCIKeyNames()
        {
            return ciKeyNames;
        }

        /// <summary>
        /// The positions of the control-icon names in Launcher.ini's Enum_CI list.
        /// </summary>
        public int[] GetCIKeyIndices()
        {
            return Array.ConvertAll(ciKeyNames, name => Settings.GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", name));
        }

        public void SetGroup(int group, bool owner)
        {
            groupIndex = group;
            groupOwner = owner;
        }

        public int GetGroupIndex()
        {
            return groupIndex;
        }

        public bool IsGroupOwner()
        {
            return groupOwner;
        }

        public bool IsGroupChild()
        {
            return groupIndex >= 0 && !groupOwner;
        }

        public int GetGroupSize()
        {
            return groupSize;
        }

        public void IncrementGroupSize()
        {
            groupSize++;
        }
    }
}
