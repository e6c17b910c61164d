using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Exclusion mode and the users/addresses it applies to.
    /// </summary>
    [Serializable]
    public class ExcludeSettings
    {
        ExcludeMode mode = ExcludeMode.None;
        ExcludeEntryCollection entries;

        public ExcludeSettings()
        {
            entries = new ExcludeEntryCollection();
        }

        public ExcludeSettings(ExcludeSettings source)
        {
            mode = source.mode;
            entries = new ExcludeEntryCollection();
            if (source.entries != null)
            {
                foreach (ExcludeEntry entry in source.entries)
                    entries.Add(new ExcludeEntry(entry));
            }
        }

        [XmlAttribute]
        public ExcludeMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        [XmlArray("Entries")]
        [XmlArrayItem("Entry")]
        public ExcludeEntryCollection Entries
        {
            get
            {
                if (entries == null)
                    entries = new ExcludeEntryCollection();
                return entries;
            }
            set { entries = value; }
        }
    }
}
