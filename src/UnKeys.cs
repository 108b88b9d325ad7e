/*
 * Translates between Windows virtual-key codes and two kinds of key name, a binding name and a UI
 * name, using one static table of triples. Each lookup scans the table from the start and returns
 * the first match, falling back to Unbound for names or -1 for codes. Every UI name in the table
 * is empty, so the UI lookups give an empty string for any listed code, and MapUIKeyToVKey("")
 * returns 0.
 */
using System;

namespace BmLauncher
{
    public class UnKeys
    {
        /// <summary>
        /// Immutable record of one table row; its fields are set only by the constructor and read
        /// through the getters.
        /// </summary>
        private class VKeyUnKey
        {
            private int vKey;
            private string unKey;
            private string uiKey;

            public VKeyUnKey(int vKey, string unKey, string uiKey)
            {
                this.vKey = vKey;
                this.unKey = unKey;
                this.uiKey = uiKey;
            }

            public int GetVKey()
            {
                return vKey;
            }

            public string GetUnKey()
            {
                return unKey;
            }

            public string GetUIKey()
            {
                return uiKey;
            }
        }
        /// <summary>
        /// Since UT's internal key binding names are not formatted the same as 
        /// WinForm's KeyCode, the names need to be converted to make synchronizing the old key
        /// bindings easier.
        /// </summary>
        public static string MapVKeyToUnKey(int vKeyCode)
        {
            // Linear scan in table order, so the first entry with a matching code wins. Codes
            // absent from the table fall through to "Unbound".
            foreach (VKeyUnKey entry in keys)
            {
                if (vKeyCode == entry.GetVKey())
                {
                    return entry.GetUnKey();
                }
            }
            // Code 0 also maps to Unbound through its row, so callers cannot tell it from an
            // unknown code, and MapUnKeyToVKey("Unbound") returns 0 rather than the unknown code.
            return "Unbound";
        }

        /// <summary>
        /// Exact, case-sensitive match through string.CompareTo, which compares under the current
        /// culture; "a" does not match the row "A" and returns -1. unKey must not be null, since
        /// CompareTo is called on it.
        /// </summary>
        public static int MapUnKeyToVKey(string unKey)
        {
            foreach (VKeyUnKey entry in keys)
            {
                if (unKey.CompareTo(entry.GetUnKey()) == 0)
                {
                    return entry.GetVKey();
                }
            }
            return -1;
        }

        /// <summary>
        /// For 0x0041 the result is an empty string from that row; for a code with no row, such as
        /// 0x0024, it is Unbound.
        /// </summary>
        public static string MapVKeyToUIKey(int vKeyCode)
        {
            foreach (VKeyUnKey entry in keys)
            {
                if (vKeyCode == entry.GetVKey())
                {
                    return entry.GetUIKey();
                }
            }
            return "Unbound";
        }

        /// <summary>
        /// Because every row's UI name is empty, an empty string matches the first row and returns
        /// 0, and any non-empty name returns -1. A null UIKey throws, since CompareTo is called on
        /// it.
        /// </summary>
        public static int MapUIKeyToVKey(string UIKey)
        {
            foreach (VKeyUnKey entry in keys)
            {
                if (UIKey.CompareTo(entry.GetUIKey()) == 0)
                {
                    return entry.GetVKey();
                }
            }
            return -1;
        }

        /// <summary>
        /// Although declared after the methods, this static field is initialized before the lookups
        /// first read it. Each row is code, binding name and UI name, in that order. Codes and
        /// binding names are each listed once, so for them row order does not change any result;
        /// only the empty UI name repeats, and its first row (code 0) wins.
        /// </summary>
        private static VKeyUnKey[] keys = new VKeyUnKey[] {
		// Regular keys
            new VKeyUnKey(0x0000, "Unbound", ""),
            new VKeyUnKey(0x0001, "LeftMouseButton", ""),
            new VKeyUnKey(0x0002, "RightMouseButton", ""),
            new VKeyUnKey(0x0004, "MiddleMouseButton", ""),
            new VKeyUnKey(0x0005, "ThumbMouseButton", ""),
            new VKeyUnKey(0x0006, "ThumbMouseButton2", ""),
            new VKeyUnKey(0x0008, "BackSpace", ""),
            new VKeyUnKey(0x000D, "Enter", ""),
            new VKeyUnKey(0x0014, "CapsLock", ""),
            new VKeyUnKey(0x001B, "Escape", ""),
            new VKeyUnKey(0x0020, "SpaceBar", ""),
            new VKeyUnKey(0x0021, "PageUp", ""),
            new VKeyUnKey(0x0022, "PageDown", ""),
            new VKeyUnKey(0x0023, "End", ""),
            new VKeyUnKey(0x0025, "Left", ""),
            new VKeyUnKey(0x0026, "Up", ""),
            new VKeyUnKey(0x0027, "Right", ""),
            new VKeyUnKey(0x0028, "Down", ""),
            new VKeyUnKey(0x002D, "Insert", ""),
            new VKeyUnKey(0x002E, "Delete", ""),
            new VKeyUnKey(0x0030, "Zero", ""),
            new VKeyUnKey(0x0031, "One", ""),
            new VKeyUnKey(0x0032, "Two", ""),
            new VKeyUnKey(0x0033, "Three", ""),
            new VKeyUnKey(0x0034, "Four", ""),
            new VKeyUnKey(0x0035, "Five", ""),
            new VKeyUnKey(0x0036, "Six", ""),
            new VKeyUnKey(0x0037, "Seven", ""),
            new VKeyUnKey(0x0038, "Eight", ""),
            new VKeyUnKey(0x0039, "Nine", ""),
            new VKeyUnKey(0x0041, "A", ""),
            new VKeyUnKey(0x0042, "B", ""),
            new VKeyUnKey(0x0043, "C", ""),
            new VKeyUnKey(0x0044, "D", ""),
            new VKeyUnKey(0x0045, "E", ""),
            new VKeyUnKey(0x0046, "F", ""),
            new VKeyUnKey(0x0047, "G", ""),
            new VKeyUnKey(0x0048, "H", ""),
            new VKeyUnKey(0x0049, "I", ""),
            new VKeyUnKey(0x004A, "J", ""),
            new VKeyUnKey(0x004B, "K", ""),
            new VKeyUnKey(0x004C, "L", ""),
            new VKeyUnKey(0x004D, "M", ""),
	        new VKeyUnKey(0x004E, "N", ""),
            new VKeyUnKey(0x004F, "O", ""),
            new VKeyUnKey(0x0050, "P", ""),
            new VKeyUnKey(0x0051, "Q", ""),
            new VKeyUnKey(0x0052, "R", ""),
            new VKeyUnKey(0x0053, "S", ""),
            new VKeyUnKey(0x0054, "T", ""),
            new VKeyUnKey(0x0055, "U", ""),
            new VKeyUnKey(0x0056, "V", ""),
            new VKeyUnKey(0x0057, "W", ""),
            new VKeyUnKey(0x0058, "X", ""),
            new VKeyUnKey(0x0059, "Y", ""),
            new VKeyUnKey(0x005A, "Z", ""),
            new VKeyUnKey(0x0060, "NumPadZero", ""),
            new VKeyUnKey(0x0061, "NumPadOne", ""),
            new VKeyUnKey(0x0062, "NumPadTwo", ""),
            new VKeyUnKey(0x0063, "NumPadThree", ""),
            new VKeyUnKey(0x0064, "NumPadFour", ""),
            new VKeyUnKey(0x0065, "NumPadFive", ""),
            new VKeyUnKey(0x0066, "NumPadSix", ""),
            new VKeyUnKey(0x0067, "NumPadSeven", ""),
            new VKeyUnKey(0x0068, "NumPadEight", ""),
            new VKeyUnKey(0x0069, "NumPadNine", ""),
            new VKeyUnKey(0x006A, "Multiply", ""),
            new VKeyUnKey(0x006B, "Add", ""),
            new VKeyUnKey(0x006D, "Subtract", ""),
            new VKeyUnKey(0x006E, "Decimal", ""),
            new VKeyUnKey(0x006F, "Divide", ""),
            new VKeyUnKey(0x0070, "F1", ""),
            new VKeyUnKey(0x0071, "F2", ""),
            new VKeyUnKey(0x0072, "F3", ""),
            new VKeyUnKey(0x0073, "F4", ""),
            new VKeyUnKey(0x0074, "F5", ""),
            new VKeyUnKey(0x0075, "F6", ""),
            new VKeyUnKey(0x0076, "F7", ""),
            new VKeyUnKey(0x0077, "F8", ""),
            new VKeyUnKey(0x0078, "F9", ""),
            new VKeyUnKey(0x0079, "F10", ""),
            new VKeyUnKey(0x007A, "F11", ""),
            new VKeyUnKey(0x007B, "F12", ""),
            new VKeyUnKey(0x0091, "ScrollLock", ""),
            new VKeyUnKey(0x00A0, "LeftShift", ""),
            new VKeyUnKey(0x00A1, "RightShift", ""),
            new VKeyUnKey(0x00A2, "LeftControl", ""),
            new VKeyUnKey(0x00A3, "RightControl", ""),
            new VKeyUnKey(0x00A4, "LeftAlt", ""),
            new VKeyUnKey(0x00A5, "RightAlt", ""),
            new VKeyUnKey(0x00BA, "Semicolon", ""),
            new VKeyUnKey(0x00BB, "Equals", ""),
            new VKeyUnKey(0x00BC, "Comma", ""),
            new VKeyUnKey(0x00BD, "Underscore", ""),
            new VKeyUnKey(0x00BE, "Period", ""),
            new VKeyUnKey(0x00BF, "Slash", ""),
            new VKeyUnKey(0x00DB, "LeftBracket", ""),
            new VKeyUnKey(0x00DC, "Backslash", ""),
            new VKeyUnKey(0x00DD, "RightBracket", ""),
        };
	}
}
