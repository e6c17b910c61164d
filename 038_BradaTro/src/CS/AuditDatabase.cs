using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// A database that receives audit trails: the Database settings plus whether auditing into it
    /// is enabled and where the server writes its trace files.
    /// </summary>
    [Serializable]
    public class AuditDatabase : Database
    {
        bool enabled;
        string tracePath = string.Empty;

        public AuditDatabase()
        {
            MessageType = MessageType.Audit;
        }

        public AuditDatabase(AuditDatabase source)
            : base(source)
        {
            enabled = source.enabled;
            tracePath = source.tracePath;
        }

        protected AuditDatabase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            enabled = info.GetBoolean("enabled");
            tracePath = info.GetString("tracePath");
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public string TracePath
        {
            get { return tracePath; }
            set { tracePath = value; }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("enabled", enabled);
            info.AddValue("tracePath", tracePath);
        }

        public static new AuditDatabase LoadXml(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AuditDatabase));
            using (StringReader reader = new StringReader(xml))
            {
                return (AuditDatabase)serializer.Deserialize(reader);
            }
        }

        public static string SaveXml(AuditDatabase database)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AuditDatabase));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, database);
                return writer.ToString();
            }
        }
    }
}
