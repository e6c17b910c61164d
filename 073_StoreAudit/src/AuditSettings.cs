using System;
using System.Xml.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// Root of AuditSettings.xml: whether the per-message audit trail is written, the providers
    /// per audit type, and the size and count of the text provider's rotated files.
    /// </summary>
    [Serializable]
    [XmlRoot("AuditSettings")]
    public class AuditSettings
    {
        private bool enabled;
        private AuditBuilder[] builders;
        private string backUp;
        private string maxLength;
        private string maxCount;

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlArray("Builders")]
        [XmlArrayItem("Builder")]
        public AuditBuilder[] Builders
        {
            get { return builders; }
            set { builders = value; }
        }

        /// <summary>
        /// "true" turns on the rotation of the text files.
        /// </summary>
        public string BackUp
        {
            get { return backUp; }
            set { backUp = value; }
        }

        /// <summary>
        /// The size in bytes at which a text file is rotated.
        /// </summary>
        public string MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        /// <summary>
        /// The number of rotated files kept.
        /// </summary>
        public string MaxCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }
    }
}
