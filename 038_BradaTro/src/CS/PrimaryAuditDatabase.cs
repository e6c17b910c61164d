using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Names, by GUID, the audit database that receives the audit trails.
    /// </summary>
    [Serializable]
    public class PrimaryAuditDatabase
    {
        string dbGuid;

        public PrimaryAuditDatabase()
        {
        }

        public PrimaryAuditDatabase(string dbGuid)
        {
            this.dbGuid = dbGuid;
        }

        [XmlAttribute]
        public string DbGuid
        {
            get { return dbGuid; }
            set { dbGuid = value; }
        }
    }
}
