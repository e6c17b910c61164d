using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Auditing settings: the audit databases and which of them receives the audit trails.
    /// </summary>
    [Serializable]
    public class CSAuditing
    {
        bool enabled;
        AuditDatabase[] databases = new AuditDatabase[0];
        PrimaryAuditDatabase primaryAuditDatabase;

        public CSAuditing()
        {
        }

        public CSAuditing(CSAuditing source)
        {
            enabled = source.enabled;
            if (source.databases != null)
            {
                databases = new AuditDatabase[source.databases.Length];
                for (int i = 0; i < databases.Length; i++)
                    databases[i] = new AuditDatabase(source.databases[i]);
            }
            if (source.primaryAuditDatabase != null)
                primaryAuditDatabase = new PrimaryAuditDatabase(source.primaryAuditDatabase.DbGuid);
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlArrayItem("AuditDatabase")]
        public AuditDatabase[] Databases
        {
            get { return databases; }
            set { databases = value; }
        }

        /// <summary>
        /// Null until an audit database is chosen.
        /// </summary>
        public PrimaryAuditDatabase PrimaryAuditDatabase
        {
            get { return primaryAuditDatabase; }
            set { primaryAuditDatabase = value; }
        }
    }
}
