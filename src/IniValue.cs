using System;

namespace BmLauncher
{
    /// <summary>
    /// One value of an INI key, with the tag that follows GetMetaTag() and the comment, kept with
    /// its ';', as read.
    /// </summary>
    public class IniValue
    {
        private string value;
        private string tag;
        private string comment;

        public IniValue(string value) : this(value, "", "")
        {
        }

        public IniValue(string value, string tag, string comment)
        {
            this.value = value;
            this.tag = tag;
            this.comment = comment;
        }

        public static string GetMetaTag()
        {
            return ":META:";
        }

        public string GetValueString()
        {
            return value;
        }

        public string GetTag()
        {
            return tag;
        }

        public IniValue Clone()
        {
            return (IniValue)MemberwiseClone();
        }

        public void SetComment(string comment)
        {
            this.comment = comment;
        }

        /// <summary>
        /// The text after the key's '=': the value, the tag when writeMeta is set and there is one,
        /// then the comment.
        /// </summary>
        public string ToString(bool writeMeta)
        {
            string line = value;
            if (writeMeta && tag.Length > 0)
            {
                line += GetMetaTag() + tag;
            }
            return line + comment;
        }
    }
}
