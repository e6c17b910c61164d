#region references

    using System;
    using System.Transactions;
    using System.Data;
    using System.Configuration;

    using FirebirdSql.Data.FirebirdClient;

    using BradaTro.Ada.Security;
    using Store.UpdatesNotification;
#endregion

namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Data access logic for database maintenance
    /// </summary>
    public class EmailMaintenance
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private FbConnection sqlConnection;

        /// <summary>
        /// Command thread timeout
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailMaintenance"/>
        /// class without a DB connection
        /// </summary>
        public EmailMaintenance()
        {
            this.sqlConnection = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailMaintenance"/>
        /// class with a DB connection
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <remarks>
        /// The command trhead timeout is validate from the configuration file
        /// and if it is invalid fixed to 2 minutes
        /// </remarks>
        public EmailMaintenance(FbConnection connection)
        {
            // TryParse leaves this at 0 when the setting is missing or not a number, so the check
            // below also covers those cases.
            int commandTimeout = 0;

            Int32.TryParse(
                ConfigurationManager.AppSettings["CommandTimeout"],
                out commandTimeout);
			
            // A missing, unparsable, zero or negative setting becomes 120 seconds.
            if (commandTimeout <= 0) commandTimeout = 120;

            this.Init(connection, commandTimeout);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailMaintenance"/>
        /// class with a DB connection and a thread timeout
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <param name="commandTimeout">Thread timeout</param>
        public EmailMaintenance(
            FbConnection connection, 
            int commandTimeout)
        {
            this.Init(connection, commandTimeout);
        }

        /// <summary>
        /// Variable initializer
        /// </summary>
        /// <param name="connection">Database connection</param>
        private void Init(FbConnection connection, int commandTimeout)
        {            
            this.sqlConnection = connection;            
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Clean up deleted messages' database tables
        /// </summary>        
        public void EmailThreadsMaintenance()
        {
            // Declared outside the try so the finally block can dispose it; it stays null if
            // CreateCommand throws.
            FbCommand maintenanceCommand = null;
            try
            {
                maintenanceCommand = this.sqlConnection.CreateCommand();
                // The configured commandTimeout is applied here instead of the provider's default.
                maintenanceCommand.CommandTimeout = this.commandTimeout;
                maintenanceCommand.CommandText = "MAINTENANCE";
                maintenanceCommand.CommandType = CommandType.StoredProcedure;
                maintenanceCommand.ExecuteNonQuery();
            }
            finally
            {
                if (maintenanceCommand != null) maintenanceCommand.Dispose();
            }
        }

        /// <summary>
        /// Clean up the bodies of messages defined in database more than
        /// some days ago
        /// </summary>
        /// <param name="days">Minimun days since message creation by what
        /// the bodies are deleted</param>
        public void EmailBodyCleanUpMaintenance(int days)
        {
            FbCommand maintenanceCommand = null;
            
            try
            {
                maintenanceCommand = this.sqlConnection.CreateCommand();
                maintenanceCommand.CommandTimeout = this.commandTimeout;
                maintenanceCommand.CommandText = "MAINTENANCEBODIES";
                maintenanceCommand.CommandType = CommandType.StoredProcedure;
                // The cutoff is local time minus the given days. For example, days = 30 on a run
                // at 10:00 gives the same hour 30 days earlier. Zero days gives the current
                // moment.
                maintenanceCommand.Parameters.Add("@DATE", FbDbType.TimeStamp);
                maintenanceCommand.Parameters["@DATE"].Value = 
                    DateTime.Now.AddDays(-1 * days);
                
                maintenanceCommand.ExecuteNonQuery();
            }
            finally
            {
                if (maintenanceCommand != null) maintenanceCommand.Dispose();
            }
        }

        /// <summary>
        /// Gets the update timestamps of the users owning the given tokens
        /// </summary>
        /// <param name="tokens">Security tokens of the users</param>
        /// <param name="transactionIdTimeframe">Transaction id time frame</param>
        /// <param name="databaseId">Database identifier</param>
        /// <returns>Collection of user timestamps</returns>
        public UserTimestampCollection UpdatesMaintenance(
            AdaToken[] tokens, 
            int transactionIdTimeframe, 
            Guid databaseId)
        {
            // Stays empty when no page of tokens returns rows.
            UserTimestampCollection res = new UserTimestampCollection();
            string hashlist;
            
            using (FbCommand createCommand = sqlConnection.CreateCommand())
            {
                createCommand.CommandTimeout = this.commandTimeout;
                createCommand.CommandText = "GETUSERSTIMESTAMP";
                createCommand.CommandType = CommandType.StoredProcedure;
                createCommand.Parameters.Add("@HASHLIST", 
                    FbDbType.VarChar, 7000);
                createCommand.Parameters.Add("@TXTIMEFRAME", FbDbType.Integer, 0);

                // Page index passed to TokensToHashList together with FB_HASHLIST_PAGE_SIZE. The
                // loop stops when a page comes back null or empty.
                int i = 0;

                hashlist = Utils.TokensToHashList(
                    tokens, i, Globals.FB_HASHLIST_PAGE_SIZE);
                // The time frame is the same for every page, so it is set once outside the loop.
                createCommand.Parameters["@TXTIMEFRAME"].Value =
                    transactionIdTimeframe;
                
                while (!String.IsNullOrEmpty(hashlist))
                {
                    // The hash list is cut to the 7000-character size declared for @HASHLIST.
                    createCommand.Parameters["@HASHLIST"].Value = 
                        Globals.Truncate(
                        hashlist, 
                        createCommand.Parameters["@HASHLIST"].Size);
                           
                    using (FbDataReader reader = createCommand.ExecuteReader())
                    {
                        // Ordinals are looked up once per result set and reused for every row.
                        if (reader.HasRows)
                        {
                            int countField = reader.GetOrdinal("TS");
                            int userNameField = reader.GetOrdinal("NAME");
                                                               
                            while (reader.Read())
                            {
                                // Rows from all pages are appended as they come, with no merging
                                // of repeated names. Each stamp is tagged with the caller's
                                // databaseId.
                                res.Add(
                                    new UserTimestamp(
                                        reader.GetString(userNameField),
                                        databaseId,
                                        reader.GetInt64(countField)));
                            }
                        }
                    }
                    // Moves on to the next page of tokens. The loop ends when that page is empty.
                    i++;
                    hashlist = Utils.TokensToHashList(
                        tokens,
                        i,
                        Globals.FB_HASHLIST_PAGE_SIZE);
                }
            }
            
            return res;
        }

    }
}
