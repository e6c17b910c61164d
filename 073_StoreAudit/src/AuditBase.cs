using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using BradaTro.CS;
using BradaTro.Exceptions;

namespace Store.Audit
{
    /// <summary>
    /// Reads the audit settings: AuditSettings.xml in the configuration folder (providers, text
    /// file rotation, on/off) and the Auditing section of the configuration service (the audit
    /// databases), and turns an audit database into the connection configuration a provider
    /// takes.
    /// </summary>
    public class AuditBase
    {
        private string category;

        public AuditBase(string category)
        {
            this.category = category;
        }

        /// <summary>
        /// Deserializes AuditSettings.xml.
        /// </summary>
        public AuditSettings ParseAuditSettings(string path)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AuditSettings));
                using (StreamReader reader = new StreamReader(path))
                {
                    return (AuditSettings)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: cannot load audit settings [{0}]: {1}", path, ex.Message), category);
                throw new AuditException(AuditError.SettingsLoadFailed, ex);
            }
        }

        /// <summary>
        /// The configuration of the primary audit database: its browse configuration for reports
        /// (browse true), its archive configuration for writing. Empty when auditing is off or no
        /// audit database is set up; auditType is then None.
        /// </summary>
        public string LoadAuditSettings(out AuditType auditType, bool browse)
        {
            auditType = AuditType.None;
            CSAuditing auditing = LoadAuditing();
            if (auditing == null || !auditing.Enabled || auditing.Databases == null || auditing.Databases.Length == 0)
            {
                Trace.WriteLine("Auditing is disabled or has no audit database", category);
                return string.Empty;
            }

            AuditDatabase database = null;
            string primary = auditing.PrimaryAuditDatabase == null ? null : auditing.PrimaryAuditDatabase.DbGuid;
            foreach (AuditDatabase candidate in auditing.Databases)
            {
                if (candidate == null)
                    continue;
                if (primary != null && string.Equals(candidate.Guid, primary, StringComparison.InvariantCultureIgnoreCase))
                {
                    database = candidate;
                    break;
                }
                if (database == null)
                    database = candidate;
            }
            return ToConnection(database, browse, out auditType);
        }

        /// <summary>
        /// The archive configuration of the audit database on the named server (the trace data of
        /// a server go to the audit database there); the server is matched against the Server (or
        /// File) of the database's configuration, its name and its Guid.
        /// </summary>
        public string LoadAuditSettings(out AuditType auditType, string server)
        {
            auditType = AuditType.None;
            CSAuditing auditing = LoadAuditing();
            if (auditing == null || !auditing.Enabled || auditing.Databases == null || string.IsNullOrEmpty(server))
                return string.Empty;

            foreach (AuditDatabase candidate in auditing.Databases)
            {
                if (candidate == null)
                    continue;
                if (server.Equals(ConfigValue(candidate.ConfigArchive, "Server"), StringComparison.InvariantCultureIgnoreCase)
                    || server.Equals(ConfigValue(candidate.ConfigArchive, "File"), StringComparison.InvariantCultureIgnoreCase)
                    || server.Equals(candidate.DatabaseName, StringComparison.InvariantCultureIgnoreCase)
                    || server.Equals(candidate.Guid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ToConnection(candidate, false, out auditType);
                }
            }
            Trace.WriteLine(string.Format("No audit database on server [{0}]", server), category);
            return string.Empty;
        }

        /// <summary>
        /// The name of a store database, empty when it is unknown.
        /// </summary>
        public string GetDbName(Guid dbGuid)
        {
            using (CSLocalCache cache = new CSLocalCache())
            {
                CSDatabases store;
                try
                {
                    store = cache.Store;
                }
                catch (ConfigurationException ex)
                {
                    Trace.WriteLine("Warning: store settings loaded in safe mode: " + ex.Message, category);
                    store = cache.GetSafeStore();
                }
                if (store != null && store.Databases != null)
                {
                    foreach (Database database in store.Databases)
                    {
                        if (database != null && string.Equals(database.Guid, dbGuid.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            return database.DatabaseName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The Security section from its XML, as the configuration service stores it.
        /// </summary>
        public CSSecurity LoadXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            XmlSerializer serializer = new XmlSerializer(typeof(CSSecurity));
            using (StringReader reader = new StringReader(xml))
            {
                return (CSSecurity)serializer.Deserialize(reader);
            }
        }

        private CSAuditing LoadAuditing()
        {
            using (CSLocalCache cache = new CSLocalCache())
            {
                try
                {
                    return cache.Auditing;
                }
                catch (ConfigurationException ex)
                {
                    Trace.WriteLine("Warning: auditing settings loaded in safe mode: " + ex.Message, category);
                    return cache.GetSafeAuditing();
                }
            }
        }

        private string ToConnection(AuditDatabase database, bool browse, out AuditType auditType)
        {
            auditType = AuditType.None;
            if (database == null)
                return string.Empty;

            switch (database.DatabaseType)
            {
                case DatabaseType.MsSql:
                    auditType = AuditType.MsSql;
                    break;
                case DatabaseType.FireBird:
                    auditType = AuditType.FireBird;
                    break;
                default:
                    auditType = AuditType.Text;
                    break;
            }

            XmlElement config = browse && database.ConfigBrowse != null ? database.ConfigBrowse : database.ConfigArchive;
            if (config == null)
            {
                // The text provider needs no connection; the database Guid names its file.
                return auditType == AuditType.Text ? database.Guid : string.Empty;
            }
            return config.OuterXml;
        }

        private static string ConfigValue(XmlElement config, string name)
        {
            if (config == null)
                return string.Empty;
            foreach (XmlNode node in config.GetElementsByTagName(name))
                return node.InnerText;
            foreach (XmlNode node in config.GetElementsByTagName(name, "*"))
                return node.InnerText;
            return string.Empty;
        }
    }
}
