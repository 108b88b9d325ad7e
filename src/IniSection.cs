using System;
using System.Collections.Generic;
using System.IO;

namespace BmLauncher
{
    /// <summary>
    /// One section of an IniFile: its header line as name, and its keys in the order first added,
    /// each with its list of values.
    /// </summary>
    public class IniSection : ICloneable
    {
        private string name;
        private List<IniKey> keys = new List<IniKey>();
        private Dictionary<string, List<IniValue>> values = new Dictionary<string, List<IniValue>>();

        public IniSection(string name)
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public IniKey GetKey(string keyName)
        {
            string name = new IniKey(keyName).GetName();
            return keys.Find(key => key.GetName() == name);
        }

        /// <summary>
        /// The live list of the key's values, or null when the section lacks the key.
        /// </summary>
        public List<IniValue> GetValue(IniKey key)
        {
            List<IniValue> list;
            if (values.TryGetValue(key.GetName(), out list))
            {
                return list;
            }
            return null;
        }

        /// <summary>
        /// A '!' key, as in the "!Name=ClearArray" line that Write makes for RemovePreviousKeys,
        /// empties the list instead of adding to it, and the key is written the same way again.
        /// </summary>
        public List<IniValue> AddValue(IniKey key, IniValue value)
        {
            List<IniValue> list = GetValue(key);
            if (list == null)
            {
                list = new List<IniValue>();
                keys.Add(key.Prefix == "!" ? new IniKey(key.GetName()) : key);
                values.Add(key.GetName(), list);
            }
            if (key.Prefix == "!")
            {
                list.Clear();
                GetKey(key.GetName()).RemovePreviousKeys = true;
            }
            else
            {
                list.Add(value);
            }
            return list;
        }

        public void RemoveValue(IniKey key)
        {
            keys.RemoveAll(k => k.GetName() == key.GetName());
            values.Remove(key.GetName());
        }

        public int GetValueCount()
        {
            int count = 0;
            foreach (List<IniValue> list in values.Values)
            {
                count += list.Count;
            }
            return count;
        }

        public bool SetValuePrefix(string valueKey, string prefix)
        {
            IniKey key = GetKey(valueKey);
            if (key != null)
            {
                key.Prefix = prefix;
                return true;
            }
            return false;
        }

        public object Clone()
        {
            return CloneRename(null, null);
        }

        /// <summary>
        /// A deep copy in which the key oldKey, when present, is named newKey.
        /// </summary>
        public IniSection CloneRename(string oldKey, string newKey)
        {
            string oldName = oldKey != null ? new IniKey(oldKey).GetName() : null;
            IniSection section = new IniSection(name);
            foreach (IniKey key in keys)
            {
                string keyName = key.GetName() == oldName ? new IniKey(newKey).GetName() : key.GetName();
                section.AddCopy(key, keyName, values[key.GetName()]);
            }
            return section;
        }

        /// <summary>
        /// Adds copies of the other section's keys that this one lacks. A key that both hold keeps
        /// this section's values, or takes copies of the other's when replaceValues is set.
        /// </summary>
        public void MergeWith(IniSection other, bool replaceValues)
        {
            if (other == null)
            {
                return;
            }
            foreach (IniKey key in other.keys)
            {
                if (GetValue(key) == null)
                {
                    AddCopy(key, key.GetName(), other.values[key.GetName()]);
                }
                else if (replaceValues)
                {
                    RemoveValue(key);
                    AddCopy(key, key.GetName(), other.values[key.GetName()]);
                }
            }
        }

        private void AddCopy(IniKey key, string keyName, List<IniValue> list)
        {
            IniKey copy = new IniKey(key.Prefix + keyName);
            copy.RemovePreviousKeys = key.RemovePreviousKeys;
            keys.Add(copy);
            values.Add(keyName, list.ConvertAll(value => value.Clone()));
        }

        public void Write(StreamWriter stream, bool writeMeta)
        {
            foreach (IniKey key in keys)
            {
                if (key.RemovePreviousKeys)
                {
                    stream.WriteLine("!" + key.GetName() + "=ClearArray");
                }
                foreach (IniValue value in values[key.GetName()])
                {
                    stream.WriteLine(key.Prefix + key.GetName() + "=" + value.ToString(writeMeta));
                }
            }
        }
    }
}
