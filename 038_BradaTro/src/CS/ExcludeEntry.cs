using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// One exclusion list entry: an e-mail address (wildcards * and ? allowed) or a user GUID.
    /// </summary>
    [Serializable]
    public class ExcludeEntry
    {
        ExcludeEntryType type = ExcludeEntryType.Email;
        string data = string.Empty;

        public ExcludeEntry()
        {
        }

        public ExcludeEntry(ExcludeEntry source)
        {
            type = source.type;
            data = source.data;
        }

        [XmlAttribute]
        public ExcludeEntryType Type
        {
            get { return type; }
            set { type = value; }
        }

        [XmlText]
        public string Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
