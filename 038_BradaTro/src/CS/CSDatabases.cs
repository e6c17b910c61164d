/*3.0.0.1*/ using System;
using System.Xml.Serialization;
using BradaTro.Utilities;

namespace BradaTro.CS
{
    /// <summary>
    /// Provides additional information on configured databases
    /// This class contains, among other, information regarding currently
    /// active databases ('where data is being archived to') per message type
    /// (currently configured via Database class instances)
    /// </summary>
    [Serializable]
    public class CSDatabases
    {
        /// <summary>
        /// These fixed guids are constants that can sit where a database guid is expected. They
        /// must not change, because stored settings compare against them as text.
        /// </summary>
        public const string DELETE_MESSAGE_GUID = "65046387-ED06-429b-B4D1-65A9D1A4FB05";
        public const string UKNOWN_DESTINATION_GUID = "65D67A9F-E4B7-41d6-A200-6E52BD5056C5";

        private Database[] databases;
        private ActiveDatabase[] activeDatabases;

        private bool distributedTransactions = false;

        /// <summary>
        /// Gets or Sets the known, configured, databases
        /// </summary>
        public Database[] Databases
        {
            get { return databases; }
            set { databases = value; }
        }

        /// <summary>
        /// Gets or sets the currently active databases per message type
        /// </summary>
        [XmlArray("ActiveDatabases")]
        public ActiveDatabase[] ActiveDatabases
        {
            get { return activeDatabases; }
            set { activeDatabases = value; }
        }

        /// <summary>
        /// If true, signifies that Service runs in distributed transaction
        /// mode which affects the wirting behaviour of the databases.
        /// </summary>
        [XmlAttribute("DistributedTransactions")]
        public bool DistributedTransactions
        {
            get { return distributedTransactions; }
            set { distributedTransactions = value; }
        }

        /// <summary>
        /// Creates a new instance and initializes the arrays
        /// </summary>
        public CSDatabases()
        {
            // Both arrays start out empty rather than null, so GetActiveDatabase and the copy
            // constructor can read Length on a new instance.
            databases = new Database[0] { };

            activeDatabases = new ActiveDatabase[0];
        }

        /// <summary>
        /// Creates a copy of the CSDatabases object specified
        /// </summary>
        /// <param name="source">The source CSDatabases used for copying</param>
        public CSDatabases(CSDatabases source)
        {
            // The active database list is shared with the source rather than copied, so changing
            // an element in one object changes it in the other. Only the Database entries are
            // copied one by one.
            activeDatabases = source.activeDatabases;
            // Throws if the source has a null Databases array, which can happen when it was set to
            // null through the property.
            databases = new Database[source.databases.Length];

            for (int i = 0; i < source.databases.Length; i++)
                databases[i] = new Database(source.databases[i]);

            distributedTransactions = source.DistributedTransactions;
        }

        /// <summary>
        /// Determines the database guid associated with a specific message type
        /// </summary>
        /// <param name="messageType">Type of the message for which the associated guid is needed</param>
        /// <returns>Guid of the database associated with the specific message type</returns>
        public string GetActiveDatabase(MessageType messageType)
        {
            // An empty string means no active database is configured for this message type. If the
            // type appears more than once, the first match wins.
            string guid = string.Empty;

            // Throws if ActiveDatabases has been set to null. The constructors never leave it
            // null.
            for (int i = 0; i < this.ActiveDatabases.Length; i++)
                if (messageType == this.ActiveDatabases[i].MessageType)
                {
                    guid = this.ActiveDatabases[i].DatabaseGuid;
                    break;
                }

            return guid;
        }
    }
}
