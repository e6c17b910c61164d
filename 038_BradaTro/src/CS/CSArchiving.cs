using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Archiving settings: which mail directions are archived, whether sources are compressed, and
    /// the exclusion list applied by the log filters.
    /// </summary>
    [Serializable]
    public class CSArchiving
    {
        bool archiveIncoming = true;
        bool archiveOutgoing = true;
        bool archiveInternal = true;
        bool compress;
        ExcludeSettings exclude;

        public CSArchiving()
        {
            exclude = new ExcludeSettings();
        }

        /// <summary>
        /// The exclusion list is copied entry by entry, so edits through the copy leave the source
        /// untouched.
        /// </summary>
        public CSArchiving(CSArchiving source)
        {
            archiveIncoming = source.archiveIncoming;
            archiveOutgoing = source.archiveOutgoing;
            archiveInternal = source.archiveInternal;
            compress = source.compress;
            exclude = source.exclude == null ? new ExcludeSettings() : new ExcludeSettings(source.exclude);
        }

        [XmlAttribute]
        public bool ArchiveIncoming
        {
            get { return archiveIncoming; }
            set { archiveIncoming = value; }
        }

        [XmlAttribute]
        public bool ArchiveOutgoing
        {
            get { return archiveOutgoing; }
            set { archiveOutgoing = value; }
        }

        [XmlAttribute]
        public bool ArchiveInternal
        {
            get { return archiveInternal; }
            set { archiveInternal = value; }
        }

        /// <summary>
        /// When true the compression filter stores the source gzipped.
        /// </summary>
        [XmlAttribute]
        public bool Compress
        {
            get { return compress; }
            set { compress = value; }
        }

        /// <summary>
        /// Never null on a new instance; a file without an Exclude element also gets an empty list.
        /// </summary>
        public ExcludeSettings Exclude
        {
            get
            {
                if (exclude == null)
                    exclude = new ExcludeSettings();
                return exclude;
            }
            set { exclude = value; }
        }
    }
}
