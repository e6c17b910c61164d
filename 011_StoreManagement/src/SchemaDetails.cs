/*
 * Serializable record of one store's schema: its identifiers, message kind, storage and metadata
 * engines, classification, version data, read-only flag, and the first and last message id with a
 * total count. Each of the three constructors fills a different subset of fields and leaves the
 * rest at their defaults. Every value can be changed later through a plain getter and setter that
 * does no checks.
 */
using System;
using System.Data;

namespace Store.Management
{
    [Serializable]
    public class SchemaDetails
    {
        private string schemaGuid;
        private MessageType msgType;
        private DatabaseType dbType;
        private DatabaseType metaEngine;
        private SchemaTypes schemaType;
        private string productVersion;
        private string dleTable;
        private int dbVersion;
        private bool readOnly;
        private string schemaName;
        private string dbGuid;
        /// <summary>
        /// These three are public fields that are also wrapped by properties below, so writing
        /// through either route changes the same value; the ids stay null until set and the total
        /// starts at 0.
        /// </summary>
        public int? firstMsgId;
        public int? lastMsgId;
        public int totalMessages;

        /// <summary>
        /// Leaves every enum at its zero value, so DbType and MetaEngine read MsSql, not None, and
        /// SchemaType reads NotSupported.
        /// </summary>
        public SchemaDetails()
        {
        }

        public SchemaDetails(MessageType msgType, DatabaseType dbType, DatabaseType metaEngine)
        {
            this.msgType = msgType;
            this.dbType = dbType;
            this.metaEngine = metaEngine;
        }

        /// <summary>
        /// Sets both engines to None explicitly, because leaving them at the default would read as
        /// MsSql; dbVersion 0 and readOnly false only restate the defaults.
        /// </summary>
        public SchemaDetails(string schemaGuid, MessageType msgType, SchemaTypes schemaType, string productVersion, string dleTable, string schemaName, string dbGuid)
        {
            this.schemaGuid = schemaGuid;
            this.msgType = msgType;
            this.dbType = DatabaseType.None;
            this.metaEngine = DatabaseType.None;
            this.schemaType = schemaType;
            this.productVersion = productVersion;
            this.dleTable = dleTable;
            this.dbVersion = 0;
            this.readOnly = false;
            this.schemaName = schemaName;
            this.dbGuid = dbGuid;
        }

        public string SchemaGuid
        {
            get { return schemaGuid; }
            set { schemaGuid = value; }
        }

        public MessageType MsgType
        {
            get { return msgType; }
            set { msgType = value; }
        }

        public DatabaseType DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }

        public DatabaseType MetaEngine
        {
            get { return metaEngine; }
            set { metaEngine = value; }
        }

        public SchemaTypes SchemaType
        {
            get { return schemaType; }
            set { schemaType = value; }
        }

        public string ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        public string DleTable
        {
            get { return dleTable; }
            set { dleTable = value; }
        }

        public int DbVersion
        {
            get { return dbVersion; }
            set { dbVersion = value; }
        }

        /// <summary>
        /// This flag is kept apart from SchemaType; nothing here keeps it in step with
        /// SchemaTypes.ReadOnly.
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        public string SchemaName
        {
            get { return schemaName; }
            set { schemaName = value; }
        }

        public string DbGuid
        {
            get { return dbGuid; }
            set { dbGuid = value; }
        }

        public int? FirstMsgID
        {
            get { return firstMsgId; }
            set { firstMsgId = value; }
        }

        public int? LastMsgID
        {
            get { return lastMsgId; }
            set { lastMsgId = value; }

        }

        /// <summary>
        /// Stored as given; nothing here derives it from the first and last message ids.
        /// </summary>
        public int TotalMessages
        {
            get { return totalMessages; }
            set { totalMessages = value; }
        }

    }
}
