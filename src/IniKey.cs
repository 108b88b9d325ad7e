using System;

namespace BmLauncher
{
    /// <summary>
    /// The name of an INI key. A leading '+', '-', '.' or '!' is the key's prefix, not part of its
    /// name, so ".Bindings" and "Bindings" name the same key.
    /// </summary>
    public class IniKey
    {
        private const string prefixes = "+-.!";

        private string name;
        private string prefix = "";

        public IniKey(string key)
        {
            if (key.Length > 0 && prefixes.IndexOf(key[0]) >= 0)
            {
                prefix = key.Substring(0, 1);
                key = key.Substring(1);
            }
            name = key;
        }

        public string GetName()
        {
            return name;
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// When set, Write puts a "!Name=ClearArray" line before the values, so the written list
        /// replaces the earlier values of this key instead of adding to them.
        /// </summary>
        public bool RemovePreviousKeys { get; set; }
    }
}
