/*
 * Stores per-database index state as XML: the database id, two timestamps, a cookie flag and a
 * reindex flag. The two flags are written as attributes through string properties that format them
 * with bool.ToString and read them with bool.Parse, while IsCookie and Reindex give code the plain
 * bool. Load and Save wrap the state in BCWrapper, so the file looks like a root element
 * containing one index element.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Search.Indexer
{
    /// <summary>
    /// Single Index State
    /// </summary>
    [XmlRoot(ElementName = "index")]
    public class SingleIndexState
    {
        private Guid databaseId;
        private long timestamp;
        private long localTimestamp;
        private bool isCookie = false;
        private bool reindex = false;

        [XmlAttribute("dbid")]
        public Guid DatabaseId
        {
            get { return databaseId; }
            set { databaseId = value; }
        }

        [XmlAttribute("timestamp")]
        public long Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [XmlAttribute("localtimestamp")]
        public long LocalTimestamp
        {
            get { return localTimestamp; }
            set { localTimestamp = value; }
        }

        /// <summary>
        /// Writes "True" or "False". On read, bool.Parse accepts either case but throws
        /// FormatException on values such as "1". A missing attribute leaves the flag false.
        /// </summary>
        [XmlAttribute("cookie")]
        public string _bcCookie
        {
            get { return isCookie.ToString(); }
            set { isCookie = bool.Parse(value); }
        }

        [XmlIgnore]
        public bool IsCookie
        {
            get { return isCookie; }
            set { isCookie = value; }
        }

        [XmlAttribute("reindex")]
        public string _bcReindex
        {
            get { return reindex.ToString(); }
            set { reindex = bool.Parse(value); }
        }

        [XmlIgnore]
        public bool Reindex
        {
            get { return reindex; }
            set { reindex = value; }
        }
        /// <summary>
        /// Returns Sic from the wrapper, which is null when the file's root element has no index
        /// child.
        /// </summary>
        static internal SingleIndexState Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BCWrapper));
            using (StreamReader sr = new StreamReader(path))
            {
                return ((BCWrapper)serializer.Deserialize(sr)).Sic;
            }
        }

        static internal void Save(string path, SingleIndexState cs)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BCWrapper));
            using (StreamWriter sw = new StreamWriter(path))
            {
                serializer.Serialize(sw, new BCWrapper(cs));
            }
        }

        [XmlRoot(ElementName = "root")]
        public class BCWrapper
        {
            private SingleIndexState sic;

            public BCWrapper()
            {
            }

            public BCWrapper(SingleIndexState _sic)
            {
                sic = _sic;
            }

            [XmlElement("index")]
            public SingleIndexState Sic
            {
                get { return sic; }
                set { sic = value; }
            }
        }
    }
}
