using System;
using System.Security.Principal;

namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// Internal representation of a MailArchiver Server database.
    /// </summary>
    internal class Database
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Database(Guid dbGuid)
        {
            // A database is identified by its GUID, and a new instance always starts unprocessed.
            databaseGuid = dbGuid;
            processed = false;
        }

        /// <summary>
        /// Get/Set the GUID of the database.
        /// </summary>
        public Guid DatabaseGuid
        {
            get { return databaseGuid; }
            set { databaseGuid = value; }
        }

        /// <summary>
        /// Get/Set whether the database has been processed.
        /// </summary>
        public bool Processed
        {
            get { return processed; }
            set { processed = value; }
        }

        private Guid databaseGuid = Guid.Empty;
        private bool processed;
    }
}
