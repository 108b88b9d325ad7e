using System;

namespace BmLauncher
{
    /// <summary>
    /// A name that IniFile.Read keeps: a section header such as "[Engine.PlayerInput]", or a key.
    /// Read keeps only the sections and keys that a filter names; a null filter array keeps
    /// everything.
    /// </summary>
    public class IniKeyFilter
    {
        private string name;

        public IniKeyFilter(string name)
        {
            this.name = name;
        }

        public static bool FilterSection(IniKeyFilter[] filters, string section)
        {
            return filters == null || Array.Exists(filters, filter => filter.name == section);
        }

        public static bool FilterKey(IniKeyFilter[] filters, string key)
        {
            string keyName = new IniKey(key).GetName();
            return filters == null || Array.Exists(filters, filter => filter.name == keyName);
        }
    }
}
