/*
 * Holds an INI-style configuration in memory as a dictionary of sections keyed by header string,
 * reads it from a text file line by line and writes it back out. Read sets the save path, runs
 * each bracketed header through the key filter to pick or create a section, and hands every other
 * line to ParseKeyValue, which splits key, value, tag and comment and adds them to the current
 * section. A key may hold several values, and the typed getters and setters all go through
 * GetValue or SetValue, where a negative index means the last value. Write(bool) needs a save path
 * from Read or SetSaveName first, plus SetDevSaveName when Settings.IsDevelopment is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using BmLauncherUtils;
using System.Windows.Forms;

namespace BmLauncher
{

    public class IniFile
    {
        /// <summary>
        /// Keyed by the section name exactly as given; sections loaded by Read use the whole header
        /// line with its brackets, so callers must pass "[Name]" to find them.
        /// </summary>
        private IDictionary<string, IniSection> sections;
        /// <summary>
        /// Target of Write(bool); set by SetSaveName or by Read, even when Read finds no file.
        /// </summary>
        private FileInfo configFile;
        /// <summary>
        /// Second target, which Write(bool) fills only when Settings.IsDevelopment is true; it must
        /// be set through SetDevSaveName before that.
        /// </summary>
        private FileInfo devConfigFile;



        public IniFile()
        {
            sections = new Dictionary<string, IniSection>();
        }

        public void SetSaveName(string fileName)
        {
            configFile = new FileInfo(fileName);
        }
        public void SetDevSaveName(string fileName)
        {
            devConfigFile = new FileInfo(fileName);
        }

        public IniSection GetSection(string key)
        {
            // Returns null rather than throwing for a missing name; most methods below test for
            // that null to decide whether to create a section.
            if (sections.ContainsKey(key))
            {
                return sections[key];
            }
            return null;
        }

        public void AddSection(string sectionName, IniSection value)
        {
            try
            {
                // A name already present makes Dictionary.Add throw ArgumentException, which is
                // swallowed, so the existing section stays and value is dropped.
                sections.Add(sectionName, value);
            }
            catch (System.ArgumentException)
            {
            }
        }
        /// <summary>
        /// Returns the new section only when the name was free; for an existing name it returns
        /// null, not the existing section, so callers that want either should try GetSection first.
        /// </summary>
        public IniSection AddSection(string sectionName)
        {
            try
            {
                IniSection section = GetSection(sectionName);
                if (section == null)
                {
                    section = new IniSection(sectionName);
                    sections.Add(sectionName, section);
                    return section;
                }
            }
            catch (System.ArgumentException)
            {
            }
            return null;
        }

        public void RemoveSection(string sectionName)
        {
            if (sections.ContainsKey(sectionName))
            {
                sections.Remove(sectionName);
            }
        }

        public int GetSectionValueCount(string sectionName)
        {
            if (sections.ContainsKey(sectionName))
            {
                return GetSection(sectionName).GetValueCount();
            }
            return 0;
        }

        /// <summary>
        /// Copies the full contents of the given section to targetSectionName.
        /// </summary>
        public void CopySectionFrom(IniFile other, string sectionName, string targetSectionName)
        {
            // The target is removed before the source is looked up, so a missing source leaves the
            // target absent rather than unchanged.
            if (sections.ContainsKey(targetSectionName))
            {
                sections.Remove(targetSectionName);
            }
            IniSection otherSection = other.GetSection(sectionName);
            if (otherSection != null)
            {
                IniSection section = (IniSection)otherSection.Clone();
                // The clone is renamed so that its header, as Write prints it, matches the new key
                // and not the source's.
                section.SetName(targetSectionName);
                sections.Add(targetSectionName, section);
            }
        }

        public void MergeSectionFrom(IniFile other, string sectionName, string targetSectionName, bool replaceValues)
        {
            IniSection srcSection = other.GetSection(sectionName);
            IniSection section = GetSection(targetSectionName);
            // An existing target is merged into in place, with replaceValues passed on to
            // IniSection.MergeWith; otherwise a renamed clone of the source is added, and nothing
            // happens when the source is missing too.
            if (section != null)
            {
                section.MergeWith(srcSection, replaceValues);
            }
            else
            {
                if (srcSection != null)
                {
                    IniSection clonedSec = (IniSection)srcSection.Clone();
                    clonedSec.SetName(targetSectionName);
                    sections.Add(targetSectionName, clonedSec);
                }
            }
        }

        /// <summary>
        /// Same steps as the three-argument overload, but the clone keeps the source section's
        /// name, so no SetName call is needed.
        /// </summary>
        public void CopySectionFrom(IniFile other, string sectionName)
        {
            if (sections.ContainsKey(sectionName))
            {
                sections.Remove(sectionName);
            }
            IniSection otherSection = other.GetSection(sectionName);
            if (otherSection != null)
            {
                IniSection section = (IniSection)otherSection.Clone();
                sections.Add(sectionName, section);
            }
        }

        /// <summary>
        /// Brings one section across with oldKeyName renamed to newKeyName by CloneRename. When the
        /// section is missing here, the renamed clone is added whole; otherwise any local
        /// newKeyName entries are removed first and the clone is then merged in with replaceValues
        /// false.
        /// </summary>
        public void CopySectionFromRename(IniFile other, string sectionName, string oldKeyName, string newKeyName)
        {
            IniSection otherSection = other.GetSection(sectionName);
            if (otherSection == null)
            {
                // A missing source leaves this file untouched.
                return;
            }
            if (!sections.ContainsKey(sectionName))
            {
                IniSection section = otherSection.CloneRename(oldKeyName, newKeyName);
                sections.Add(sectionName, section);
            }
            else
            {
                IniSection section = GetSection(sectionName);
                section.RemoveValue(new IniKey(newKeyName));
                IniSection cloneSection = otherSection.CloneRename(oldKeyName, newKeyName);
                section.MergeWith(cloneSection, false);
            }
        }

        /// <summary>
        /// Prints every value stored under the key to the console, one per line; it prints nothing
        /// when the section or the key is missing.
        /// </summary>
        public void DumpValue(string sectionKey, string valueKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                List<IniValue> val = section.GetValue(new IniKey(valueKey));
                if (val != null)
                {

                    foreach (IniValue iv in val)
                    {
                        Console.WriteLine(iv.GetValueString());
                    }
                }
            }
        }

        /// <summary>
        /// Counts the values stored under one key, since a key may repeat; 0 covers both a missing
        /// section and a missing key.
        /// </summary>
        public int GetValueCount(string sectionKey, string valueKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                List<IniValue> val = section.GetValue(new IniKey(valueKey));
                if (val != null)
                {
                    return val.Count;
                }
            }
            return 0;
        }

        public bool HasSection(string sectionKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                return true;
            }
            return false;
        }

        public bool HasValue(string sectionKey, string valueKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                List<IniValue> val = section.GetValue(new IniKey(valueKey));
                if (val != null)
                {
                    return true;
                }
            }
            return false;
        }

        public IniValue[] GetValueArray(string sectionKey, string valueKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                List<IniValue> val = section.GetValue(new IniKey(valueKey));
                if (val != null)
                {
                    return val.ToArray();
                }
            }
            return null;
        }

        public IniKey GetKey(string sectionKey, string valueKey)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                return section.GetKey(valueKey);
            }
            return null;
        }

        /// <summary>
        /// Index selects one of a key's values, and any negative index picks the last. With three
        /// values, -1 becomes 2 and returns the third; with an empty list, -1 stays -1, fails the
        /// range check and yields null, as does index 3 with three values.
        /// </summary>
        public IniValue GetValue(string sectionKey, string valueKey, int index)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                List<IniValue> val = section.GetValue(new IniKey(valueKey));
                if (val != null)
                {
                    if (index < 0)
                    {
                        index = val.Count - 1;
                    }
                    if (index >= 0 && index < val.Count)
                    {
                        return val[index];
                    }
                }
            }
            return null;
        }

        public IniValue GetValue(string sectionKey, string valueKey)
        {
            // Defaults to the last value, so a repeated key reads as its final occurrence.
            return GetValue(sectionKey, valueKey, -1);
        }

        public string[] GetValueStringArray(string sectionKey, string valueKey)
        {
            IniValue[] vals = GetValueArray(sectionKey, valueKey);
            if (vals != null)
            {
                string[] strs = new string[vals.Length];
                for (int i = 0; i < strs.Length; ++i)
                {
                    strs[i] = vals[i].GetValueString();
                }
                return strs;
            }
            return null;
        }

        /// <summary>
        /// Returns the position of the first value whose string equals indexKey under ordinal
        /// comparison, or -1 when there is no match, no key or no section.
        /// </summary>
        public int GetValueIndex(string sectionKey, string valueKey, string indexKey)
        {
            IniValue[] vals = GetValueArray(sectionKey, valueKey);
            if (vals != null)
            {
                for (int i = 0; i < vals.Length; ++i)
                {
                    if (vals[i].GetValueString() == indexKey)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// defVal is returned only when no value exists at that index; an existing empty value is
        /// returned as it is.
        /// </summary>
        public string GetValueString(string sectionKey, string valueKey, string defVal, int index)
        {
            IniValue val = GetValue(sectionKey, valueKey, index);
            if (val != null)
            {
                return val.GetValueString();
            }
            return defVal;
        }

        public string GetValueString(string sectionKey, string valueKey, string defVal)
        {
            return GetValueString(sectionKey, valueKey, defVal, -1);
        }

        /// <summary>
        /// bool.Parse accepts True or False in any case, with surrounding white space; other text
        /// such as 1 or yes throws FormatException and falls back to defVal.
        /// </summary>
        public bool GetValueBool(string sectionKey, string valueKey, bool defVal, int index)
        {
            IniValue val = GetValue(sectionKey, valueKey, index);
            try
            {
                if (val != null)
                {

                    return bool.Parse(val.GetValueString());
                }
            }
            catch (FormatException)
            {
            }
            return defVal;
        }

        public bool GetValueBool(string sectionKey, string valueKey, bool defVal)
        {
            return GetValueBool(sectionKey, valueKey, defVal, -1);
        }

        /// <summary>
        /// Bad text and values outside the int range both fall back to defVal; for example,
        /// 3000000000 overflows and returns defVal.
        /// </summary>
        public int GetValueInt(string sectionKey, string valueKey, int defVal, int index)
        {
            IniValue val = GetValue(sectionKey, valueKey, index);
            try
            {
                if (val != null)
                {
                    return Int32.Parse(val.GetValueString());
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return defVal;
        }

        public int GetValueInt(string sectionKey, string valueKey, int defVal)
        {
            return GetValueInt(sectionKey, valueKey, defVal, -1);
        }

        /// <summary>
        /// Single.Parse reads under the current culture, as float.ToString writes in SetValueFloat,
        /// so a value written with one decimal separator may fail to parse under another culture
        /// and return defVal.
        /// </summary>
        public float GetValueFloat(string sectionKey, string valueKey, float defVal, int index)
        {
            IniValue val = GetValue(sectionKey, valueKey, index);
            try
            {
                if (val != null)
                {
                    return Single.Parse(val.GetValueString());
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return defVal;
        }

        public float GetValueFloat(string sectionKey, string valueKey, float defVal)
        {
            return GetValueFloat(sectionKey, valueKey, defVal, -1);
        }

        /// <summary>
        /// Creates the section when missing and hands the pair to IniSection.AddValue; unlike
        /// SetValue, it does not look up or overwrite an existing entry.
        /// </summary>
        public void AddValue(string sectionKey, IniKey valueKey, IniValue value)
        {
            IniSection section = GetSection(sectionKey);
            if (section == null)
            {
                section = new IniSection(sectionKey);
                AddSection(sectionKey, section);
            }
            section.AddValue(valueKey, value);
        }

        public void AddValue(string sectionKey, string valueKey, string value)
        {
            IniSection section = GetSection(sectionKey);
            if (section == null)
            {
                section = new IniSection(sectionKey);
                AddSection(sectionKey, section);
            }
            section.AddValue(new IniKey(valueKey), new IniValue(value));
        }

        /// <summary>
        /// Overwrites one existing value and never appends. A missing key is first created with
        /// this value, and the write at the last index then repeats it. With two values, index 2
        /// returns false and changes nothing, while -1 replaces the second.
        /// </summary>
        public bool SetValue(string sectionKey, string valueKey, string value, int index)
        {
            IniSection section = GetSection(sectionKey);
            if (section == null)
            {
                section = new IniSection(sectionKey);
                AddSection(sectionKey, section);
            }
            List<IniValue> val = section.GetValue(new IniKey(valueKey));
            if (val == null)
            {
                val = section.AddValue(new IniKey(valueKey), new IniValue(value));
            }
            if (index < 0)
            {
                index = val.Count - 1;
            }
            if (index >= 0 && index < val.Count)
            {
                // The entry is replaced by a fresh IniValue built from value alone, so the tag and
                // comment of the old entry are not carried over.
                val[index] = new IniValue(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike SetValue, this does not create a missing section; it returns false and leaves the
        /// file unchanged.
        /// </summary>
        public bool SetValuePrefix(string sectionKey, string valueKey, string prefix)
        {
            IniSection section = GetSection(sectionKey);
            if (section != null)
            {
                return section.SetValuePrefix(valueKey, prefix);
            }
            return false;
        }

        /// <summary>
        /// Same steps as the four-argument SetValue, then attaches comment to the replacement
        /// entry.
        /// </summary>
        public bool SetValue(string sectionKey, string valueKey, string value, int index, string comment)
        {
            IniSection section = GetSection(sectionKey);
            if (section == null)
            {
                section = new IniSection(sectionKey);
                AddSection(sectionKey, section);
            }
            List<IniValue> val = section.GetValue(new IniKey(valueKey));
            if (val == null)
            {
                val = section.AddValue(new IniKey(valueKey), new IniValue(value));
            }
            if (index < 0)
            {
                index = val.Count - 1;
            }
            if (index >= 0 && index < val.Count)
            {
                val[index] = new IniValue(value);
                val[index].SetComment(comment);
                return true;
            }
            return false;
        }

        public bool SetValue(string sectionKey, string valueKey, string value)
        {
            return SetValue(sectionKey, valueKey, value, -1);
        }

        public bool SetValueBool(string sectionKey, string valueKey, bool value, int index)
        {
            // bool.ToString gives True or False, which GetValueBool parses back.
            return SetValue(sectionKey, valueKey, value.ToString(), index);
        }

        public bool SetValueBool(string sectionKey, string valueKey, bool value)
        {
            return SetValueBool(sectionKey, valueKey, value, -1);
        }

        public bool SetValueInt(string sectionKey, string valueKey, int value, int index)
        {
            return SetValue(sectionKey, valueKey, value.ToString(), index);
        }

        public bool SetValueInt(string sectionKey, string valueKey, int value)
        {
            return SetValueInt(sectionKey, valueKey, value, -1);
        }

        public bool SetValueFloat(string sectionKey, string valueKey, float value, int index)
        {
            return SetValue(sectionKey, valueKey, value.ToString(), index);
        }

        public bool SetValueFloat(string sectionKey, string valueKey, float value)
        {
            return SetValueFloat(sectionKey, valueKey, value, -1);
        }

        /// <summary>
        /// Writes each section as its name line, then its body through IniSection.Write with
        /// writeMeta passed on, then a blank separator line, in the dictionary's enumeration order.
        /// </summary>
        public void Write(StreamWriter stream, bool writeMeta)
        {
            foreach (KeyValuePair<string, IniSection> pair in sections)
            {
                IniSection section = pair.Value;
                stream.WriteLine(section.GetName());
                section.Write(stream, writeMeta);
                stream.WriteLine("");
            }
        }

        public void Write(bool writeMeta)
        {
            // The file is overwritten as UTF-16 (Encoding.Unicode); the same text goes a second
            // time to the development path when Settings.IsDevelopment is true.
            StreamWriter stream = new StreamWriter(configFile.FullName, false, Encoding.Unicode);
            Write(stream, writeMeta);
            stream.Close();
            if (Settings.IsDevelopment)
            {
                stream = new StreamWriter(devConfigFile.FullName, false, Encoding.Unicode);
                Write(stream, writeMeta);
                stream.Close();
            }
        }


        /// <summary>
        /// Splits "key = value &lt;metatag&gt; tag ;comment". The comment is cut at the first ';'
        /// unless that ';' directly follows '=', in which case no comment is split off at all. The
        /// tag is taken after the last occurrence of the meta tag. Lines without '=' are ignored, as
        /// are lines whose first ';' comes before the '=', which are all comment.
        /// </summary>
        public void ParseKeyValue(IniSection sect, string line, IniKeyFilter[] keyFilter)
        {
            // For "Res = 1920 ;width", pos is 4 and cpos is 11, so comment becomes ";width" with
            // its semicolon, the line is cut to "Res = 1920 ", and trimming yields key Res and
            // value 1920. For "a=;b", cpos equals pos + 1, so the value is ";b" and the comment
            // stays empty.
            int pos = line.IndexOf("=");
            if (pos >= 0)
            {
                string comment = "";
                int cpos = line.IndexOf(";");
                if (cpos >= 0 && cpos != pos + 1)
                {
                    // has comment
                    comment = line.Substring(cpos, line.Length - cpos);
                    line = line.Substring(0, cpos);
                }
                // After a cut the line length equals cpos, which is below pos whenever the ';'
                // came first, so this guards the Substring calls below.
                if (line.Length > pos)
                {
                    string key = line.Substring(0, pos);
                    ++pos;
                    string value = line.Substring(pos, line.Length - pos);
                    string metatag = IniValue.GetMetaTag();
                    string strTag = "";
                    // LastIndexOf makes only the final meta tag a separator, so earlier copies
                    // stay in the value.
                    pos = value.LastIndexOf(metatag);
                    if (pos >= 0)
                    {
                        strTag = value.Substring(pos + metatag.Length, value.Length - pos - metatag.Length);
                        value = value.Substring(0, pos);
                    }
                    // Trimming comes after the tag split, so white space on both sides of the tag
                    // marker is removed.
                    value = value.Trim();
                    key = key.Trim();
                    strTag = strTag.Trim();

                    // Keys rejected by IniKeyFilter.FilterKey are parsed but not stored.
                    if (IniKeyFilter.FilterKey(keyFilter, key))
                    {
                        IniKey iniKey = new IniKey(key);
                        IniValue iniVal = new IniValue(value, strTag, comment);
                        sect.AddValue(iniKey, iniVal);
                    }
                }
            }
        }

        /// <summary>
        /// Adds into the existing sections without clearing them, so reading a second file merges
        /// its values in. When the file does not exist, it returns false and changes nothing but
        /// the save path.
        /// </summary>
        public bool Read(string fileName, IniKeyFilter[] keyFilter)
        {
            configFile = new FileInfo(fileName);
            if (configFile.Exists)
            {
                // Starting at "[]" means a literal "[]" header line is never taken as a header,
                // since it equals the current key.
                string secKey = "[]";
                string line;
                IniSection sect = null;
                // The StreamReader detects a byte order mark, so the UTF-16 files written by Write
                // read back in the right encoding.
                using (StreamReader stream = new StreamReader(configFile.FullName))
                {
                    while ((line = stream.ReadLine()) != null)
                    {
                        // A header equal to the one just seen is not processed again; it goes to
                        // ParseKeyValue, which ignores it for lack of '='. A header that appeared
                        // earlier in the file finds its section through GetSection and adds to it.
                        if (line.StartsWith("[") && line.EndsWith("]") && line != secKey)
                        {
                            secKey = line;
                            if (IniKeyFilter.FilterSection(keyFilter, secKey))
                            {
                                sect = GetSection(secKey);
                                if (sect == null)
                                {
                                    sect = new IniSection(secKey);
                                    AddSection(secKey, sect);
                                }
                            }
                            else
                            {
                                sect = null;
                            }
                        }
                        else if (sect != null)
                        {
                            // Lines before the first accepted header, or under a rejected one, are
                            // dropped.
                            ParseKeyValue(sect, line, keyFilter);
                        }
                    }
                }

                return true;
            }
            return false;
        }
    }
}
