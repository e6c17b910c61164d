namespace Store.Dal.Gateway.MsSql
{
    using BradaTro.Ada.Security;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Security.Principal;
    using System.Text;
    using Store.Dal.Elements;

    /// <summary>
    /// Miscellaneous data gateway.
    /// </summary>
    public class MiscGw : IDisposable
    {
        private SqlConnection sqlConnection;
        /// <summary>
        /// This value, in seconds, is copied to every command's CommandTimeout.
        /// </summary>
        private int commandTimeout;
        private bool disposed;

        // #########################################################################

        /// <summary>
        /// Creates a new instance of the <see cref="MiscGw"/> class.
        /// </summary>
        public MiscGw()
        {
            // Only the connection is cleared; commandTimeout keeps its default of 0.
            this.sqlConnection = null;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MiscGw"/> class using a specific <see
        /// cref="SqlConnection"/> and assigns the CommandTimeout from the appsettings.config file.
        /// </summary>
        /// <param name="connection">The database connection</param>
        public MiscGw(SqlConnection connection)
        {
            // TryParse leaves 0 when the setting is missing or not a number, and the check below
            // then applies the default.
            int timeout = 0;
            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeout);

            // if the timeout is <= 0, the default will be used
            if (timeout <= 0)
            {
                // This default is in seconds and applies to every command this instance creates.
                timeout = 120;
            }

            // initialize
            this.Init(connection, timeout);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MiscGw"/> class using a specific <see
        /// cref="SqlConnection"/> and command timeout.
        /// </summary>
        /// <param name="connection">The database connection</param>
        public MiscGw(SqlConnection connection, int commandTimeout)
        {
            // The timeout is used as given. ADO.NET treats 0 as no limit and rejects negative
            // values when the command is built.
            this.Init(connection, commandTimeout);
        }

        /// <summary>
        /// The connection is stored as given. This class never opens or closes it, so the caller
        /// must open it before any query and dispose it afterwards.
        /// </summary>
        private void Init(SqlConnection connection, int commandTimeout)
        {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MiscGw"/> class.
        /// </summary>
        ~MiscGw()
        {
            // Passes false so that an override releases only unmanaged resources during
            // finalization.
            this.Dispose(false);
        }

        // #########################################################################

        private int[] GetArbitraryIds()
        {
            SqlCommand comm = null;
            var ids = new List<int>();
            try
            {
                comm = this.sqlConnection.CreateCommand();
                comm.CommandText = "dbo.GetRandomIDs";
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                // Only the first column is read. NULL values are skipped, so the array can be
                // shorter than the row count, and it is empty rather than null when there are no
                // rows.
                using (var reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            ids.Add(reader.GetInt32(0));
                        }
                    }
                }
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases the managed
        /// resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets usage statistics from the database (titled 'xStore Stats' in the reporting).
        /// </summary>
        /// <returns>Usage statistics for the database</returns>
        public DBStatistics GetStats()
        {
            SqlCommand comm = null;
            DBStatistics dbs = null;
            try
            {
                comm = this.sqlConnection.CreateCommand();
                comm.CommandText = "dbo.DatabaseStats";
                comm.CommandTimeout = this.commandTimeout;
                comm.CommandType = CommandType.StoredProcedure;
                using (var reader = comm.ExecuteReader())
                {
                    // Only the first row is used. When there is no row, the method logs a warning
                    // and returns null.
                    if (reader.Read())
                    {
                        DateTime? first;
                        // NULL first and last dates stay null, but a NULL dbDate becomes
                        // DateTime.MinValue because DBStatistics takes a non-nullable date.
                        if (reader.IsDBNull(reader.GetOrdinal("firstDate")))
                        {
                            first = null;
                        }
                        else
                        {
                            first = reader.GetDateTime(reader.GetOrdinal("firstDate"));
                        }
                        DateTime? last;
                        if (reader.IsDBNull(reader.GetOrdinal("lastDate")))
                        {
                            last = null;
                        }
                        else
                        {
                            last = reader.GetDateTime(reader.GetOrdinal("lastDate"));
                        }
                        DateTime dbDate;
                        if (reader.IsDBNull(reader.GetOrdinal("dbDate")))
                        {
                            dbDate = DateTime.MinValue;
                        }
                        else
                        {
                            dbDate = reader.GetDateTime(reader.GetOrdinal("dbDate"));
                        }
                        // dbName, dbSize and messagesCount must not be NULL, or the typed getters
                        // throw. dbSize is read as text, not as a number.
                        dbs = new DBStatistics(
                            reader.GetString(reader.GetOrdinal("dbName")),
                            reader.GetString(reader.GetOrdinal("dbSize")),
                            dbDate,
                            reader.GetInt32(reader.GetOrdinal("messagesCount")),
                            first,
                            last);
                    }
                    else
                    {
                        Trace.WriteLine("warning: (MsSql) No database statistics are loaded.", "EmailMessageGateway");
                    }
                }
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }
            }
            return dbs;
        }

        /// <summary>
        /// Gets usage statistics from the database (titled 'xStore Stats' in the reporting).
        /// </summary>
        /// <returns>Usage statistics for the database</returns>
        public DBStatistics GetStatsMAR3()
        {
            SqlCommand comm = null;
            DBStatistics dbs = null;
            try
            {
                comm = this.sqlConnection.CreateCommand();
                comm.CommandText = "dbo.DatabaseStats2";
                comm.CommandTimeout = this.commandTimeout;
                comm.CommandType = CommandType.StoredProcedure;
                using (var reader = comm.ExecuteReader())
                {
                    // Same mapping as GetStats, but read from dbo.DatabaseStats2: the first row
                    // only, null on no row, and MinValue for a NULL dbDate.
                    if (reader.Read())
                    {
                        DateTime? first;
                        if (reader.IsDBNull(reader.GetOrdinal("firstDate")))
                        {
                            first = null;
                        }
                        else
                        {
                            first = reader.GetDateTime(reader.GetOrdinal("firstDate"));
                        }
                        DateTime? last;
                        if (reader.IsDBNull(reader.GetOrdinal("lastDate")))
                        {
                            last = null;
                        }
                        else
                        {
                            last = reader.GetDateTime(reader.GetOrdinal("lastDate"));
                        }
                        DateTime dbDate;
                        if (reader.IsDBNull(reader.GetOrdinal("dbDate")))
                        {
                            dbDate = DateTime.MinValue;
                        }
                        else
                        {
                            dbDate = reader.GetDateTime(reader.GetOrdinal("dbDate"));
                        }
                        dbs = new DBStatistics(
                            reader.GetString(reader.GetOrdinal("dbName")),
                            reader.GetString(reader.GetOrdinal("dbSize")),
                            dbDate,
                            reader.GetInt32(reader.GetOrdinal("messagesCount")),
                            first,
                            last);
                    }
                    else
                    {
                        Trace.WriteLine("warning: (MsSql) No database statistics are loaded.", "EmailMessageGateway");
                    }
                }
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }
            }
            return dbs;
        }

        /// <summary>
        /// Verifies that message objects exist for arbitrary MsgIDs retrieved from the database.
        /// </summary>
        /// <param name="path">Message store path</param>
        /// <param name="userid">User's domain name (user who is logged in).</param>
        /// <param name="password">User's password.</param>
        /// <returns>Success/Failure</returns>
        public bool VerifyArbitraryFSMessages(string path, string userid, string password)
        {
            Trace.WriteLine(">> (MsSql) VerifyArbitraryFSMessages " + path, "EmailMessageGateway");
            WindowsImpersonationContext impersonatedUser = null;
            bool returnValue = true;

            // get an array of MsgIDs to test
            int[] messageIds = this.GetArbitraryIds();
            if (messageIds == null)
            {
                Trace.WriteLine("  (MsSql) VerifyArbitraryFSMessages retrieved no messages.", "EmailMessageGateway");
            }
            else
            {
                Trace.WriteLine(string.Format("  (MsSql) VerifyArbitraryFSMessages retrieved {0} message id(s).", messageIds.Length), "EmailMessageGateway");
            }

            FSDirStructure filestore;
            try
            {
                // Impersonation happens only when a userid is given; otherwise the files are
                // checked under the process identity. The ids are read before this point, so the
                // database call is never impersonated.
                if (userid != null)
                {
                    Trace.WriteLine(string.Format("  (MsSql) VerifyArbitraryFSMessages - Impersonating to {0}", userid), "EmailMessageGateway");
                    var user = new AdaFormsIdentity(userid, password);
                    impersonatedUser = user.ImpersonateUser();
                }

                // test each one on the filesystem
                for (int i = 0; i < messageIds.Length && returnValue != false; i++)
                {
                    // A new FSDirStructure is built for each id, from the store path and that
                    // message id.
                    filestore = new FSDirStructure(path, messageIds[i]);

                    // first check .bix
                    returnValue = filestore.Exists(".bix");
                    if (!returnValue)
                    {
                        returnValue = filestore.Exists(".bin");
                    }
                    Trace.WriteLine(string.Format("  (MsSql) Verified [{0}] - {1}", messageIds[i], (returnValue ? "ok" : "failed")), "EmailMessageGateway");
                }
            }
            finally
            {
                // revert impersonation
                if (impersonatedUser != null)
                {
                    impersonatedUser.Undo();
                    impersonatedUser.Dispose();
                }
            }
            Trace.WriteLine("<< (MsSql) VerifyArbitraryFSMessages.", "EmailMessageGateway");

            return returnValue;
        }

        /// <summary>
        /// Retrieves all registered ada users from the database.
        /// </summary>
        /// <returns>Array of user objects</returns>
        public User[] GetUsers(AdaToken token)
        {
            var users = new List<User>(0);
            using (var comm = new SqlCommand("dbo.GetAllUsers", this.sqlConnection))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@hash", SqlDbType.BigInt);
                // The single token's 64-bit value is the only filter sent with this call.
                comm.Parameters["@hash"].Value = token.ToInt64();
                using (var reader = comm.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Ordinals are looked up once, not on each row.
                        var dispOrdinal = reader.GetOrdinal("displayName");
                        var userOrdinal = reader.GetOrdinal("userId");
                        var dispStr = string.Empty;
                        while (reader.Read())
                        {
                            // A NULL display name becomes an empty string, but userId must not be
                            // NULL. No rows gives an empty array.
                            if (reader.IsDBNull(dispOrdinal))
                            {
                                dispStr = string.Empty;
                            }
                            else
                            {
                                dispStr = reader.GetString(dispOrdinal);
                            }
                            users.Add(
                                new User(
                                    dispStr,
                                    reader.GetString(userOrdinal)));
                        }
                    }
                }
            }
            return users.ToArray();
        }

        /// <summary>
        /// Finds and retrieves an identifier for a specific tag element matching parameters.
        /// </summary>
        /// <param name="userGuid">The unique user identifier portion of the msg key stored in ada.tags</param>
        /// <param name="folderKey">The container key of the msg key stored in ada.tags</param>
        /// <param name="tokens">Datum to be used in the properties filtering.</param>
        /// <param name="fullAccess">If 'FA' is provided by the current user principal for the
        /// access_rights token for this container.</param>
        /// <remarks>This action requires that the user have a token according to the Ada Authentication
        /// document.</remarks>
        /// <returns>True/False</returns>
        public bool FindFolderIdFromKey(string userGuid, string folderKey, AdaToken[] tokens,
            bool fullAccess, out int tagId)
        {
            using (SqlCommand comm = this.sqlConnection.CreateCommand())
            {
                // With full access, only tokens[0] is sent, as a single hash, so the array must
                // hold at least one token. Without it, every token goes into one delimited list,
                // and the parameter is declared at 7000 characters.
                if (fullAccess)
                {
                    comm.CommandText = "dbo.FindTagFromKeyFA";
                    comm.Parameters.Add("@hash", SqlDbType.BigInt);
                    comm.Parameters["@hash"].Value = (Int64)tokens[0];
                }
                else
                {
                    comm.CommandText = "dbo.FindTagFromKey";
                    comm.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                    comm.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
                }
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
                comm.Parameters.Add("@containerKey", SqlDbType.Binary, 44);
                comm.Parameters["@userGuid"].Value = userGuid;
                // The key text is sent as its UTF-8 bytes in a parameter declared as 44-byte
                // binary. The match is therefore on exact bytes, not on text collation; for
                // example, 44 ASCII characters give 44 bytes.
                comm.Parameters["@containerKey"].Value = System.Text.Encoding.UTF8.GetBytes(folderKey);

                using (var reader = comm.ExecuteReader())
                {
                    // Only the first matching row is read; any further rows are ignored.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        tagId = reader.GetInt32(reader.GetOrdinal("tagId"));
                        return true;
                    }
                }
            }
            // tagId is set to 0 whenever no row matched.
            tagId = 0;
            return false;
        }

        /// <summary>
        /// Find the matching message via the encoded message item key and container key.
        /// </summary>
        /// <param name="itemKey">Encoded message item key. Use <see cref="Message.Key.Encode"/>
        /// method.</param>
        /// <param name="containerKey">Encoded container key.</param>
        /// <param name="fullAccess">If 'FA' is provided by the current user principal for the
        /// access_rights token for this container.</param>
        /// <remarks>This action requires that the user have a token according to the Ada Authentication
        /// document.</remarks>
        /// <returns>Success/Failure</returns>
        public bool FindMatch(string userGuid, string itemKey, string containerKey, AdaToken[] tokens,
            bool fullAccess, out int messageId, out int tagId)
        {
            using (SqlCommand comm = this.sqlConnection.CreateCommand())
            {
                // Same token rule as FindFolderIdFromKey: full access sends only tokens[0],
                // otherwise all tokens go as a hash list.
                if (fullAccess)
                {
                    comm.CommandText = "dbo.FindMessageIDFromKeyFA";
                    comm.Parameters.Add("@hash", SqlDbType.BigInt);
                    comm.Parameters["@hash"].Value = (Int64)tokens[0];
                }
                else
                {
                    comm.CommandText = "dbo.FindMessageIDFromKey";
                    comm.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                    comm.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
                }
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
                comm.Parameters.Add("@itemKey", SqlDbType.Binary, 44);
                comm.Parameters.Add("@containerKey", SqlDbType.Binary, 44);
                comm.Parameters["@userGuid"].Value = userGuid;
                comm.Parameters["@itemKey"].Value = System.Text.Encoding.UTF8.GetBytes(itemKey);
                comm.Parameters["@containerKey"].Value = System.Text.Encoding.UTF8.GetBytes(containerKey);
                using (var reader = comm.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // msgId and tagId both come from the first row and must be non-NULL.
                        messageId = reader.GetInt32(reader.GetOrdinal("msgId"));
                        tagId = reader.GetInt32(reader.GetOrdinal("tagId"));
                        return true;
                    }
                }
            }
            // Both out values are 0 whenever the method returns false.
            messageId = 0;
            tagId = 0;
            return false;
        }

                /// <summary>
        /// Find the matching message via the encoded message item key (hash) and container key.
        /// </summary>
        /// <param name="messageHash">Encoded message item key. Use <see cref="Message.Key.Encode"/> method.</param>
        /// <param name="msgDate">Message's Date timestamp</param>
        /// <param name="fullAccess">If 'FA' is provided by the current user principal for the access_rights token for this container.</param>
        /// <returns>Success/Failure</returns>
        public bool FindMatch(string userGuid, string messageHash, DateTime msgDate, AdaToken[] tokens, bool fullAccess, out int messageId)
        {
            using (SqlCommand comm = this.sqlConnection.CreateCommand())
            {
                if (fullAccess)
                {
                    comm.CommandText = "dbo.FindMessageIDFromHashFA";
                    comm.Parameters.Add("@hash", SqlDbType.BigInt);
                    comm.Parameters["@hash"].Value = (Int64)tokens[0];
                }
                else
                {
                    comm.CommandText = "dbo.FindMessageIDFromHash";
                    comm.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                    comm.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
                }
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
                comm.Parameters.Add("@msgHash", SqlDbType.VarBinary, 100);
                comm.Parameters.Add("@msgDate", SqlDbType.DateTime);
                comm.Parameters["@userGuid"].Value = userGuid;
                // The hash text is sent as UTF-8 bytes, up to 100 bytes, and compared as binary.
                comm.Parameters["@msgHash"].Value = System.Text.Encoding.UTF8.GetBytes(messageHash);
                // The parameter is SQL Server datetime, which starts at the year 1753, so a
                // msgDate such as DateTime.MinValue cannot be sent.
                comm.Parameters["@msgDate"].Value = msgDate;
                using (var reader = comm.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        messageId = reader.GetInt32(reader.GetOrdinal("msgId"));
                        return true;
                    }
                }
            }
            // messageId is 0 whenever no row matched.
            messageId = 0;
            return false;
        }

        /// <summary>
        /// Verifies that message is owned by a user. Usefull to verify access rights to the message object.
        /// </summary>
        /// <param name="msgId">Message Identifier</param>
        /// <param name="userGuid">User Guid</param>
        /// <returns>Success/Failure</returns>
        public bool VerifyMessageOwnership(int msgId, string userGuid)
        {
            using (SqlCommand comm = this.sqlConnection.CreateCommand())
            {
                comm.CommandText = "dbo.VerifyOwnership";
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@msgId", SqlDbType.Int);
                comm.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
                comm.Parameters["@msgId"].Value = msgId;
                comm.Parameters["@userGuid"].Value = userGuid;
                using (var reader = comm.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // Ownership is true only when the first row has owned equal to 1. No row,
                        // or any other value, means not owned.
                        if (reader.GetInt32(reader.GetOrdinal("owned")) == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a new tansaction to the transaction controller.
        /// </summary>
        /// <returns>The new transaction id.</returns>
        public long AddTransaction()
        {
            long transactionId = 0;

            using (var comm = new SqlCommand("dbo.AddTransaction", this.sqlConnection))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@id", SqlDbType.BigInt);
                comm.Parameters["@id"].Direction = ParameterDirection.Output;
                var rowsAffected = comm.ExecuteNonQuery();
                // The output value is read only after ExecuteNonQuery has completed. The cast
                // requires the procedure to set @id; a NULL output would fail here.
                transactionId = (Int64)comm.Parameters["@id"].Value;
                // A low count only logs a warning and the id is still returned. ExecuteNonQuery
                // also returns -1 when the procedure suppresses row counts.
                if (rowsAffected < 1)
                {
                    Trace.WriteLine("warning: (MsSql) no rows were added during transaction initialisation.", "EmailMessageGateway");
                }
            }

            return transactionId;
        }

        /// <summary>
        /// Removes a transaction record from the transaction controler.
        /// </summary>
        /// <param name="transactionId"></param>
        public void RemoveTransaction(long transactionId)
        {
            using (var comm = new SqlCommand("dbo.DeleteTransaction", this.sqlConnection))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandTimeout = this.commandTimeout;
                comm.Parameters.Add("@id", SqlDbType.BigInt);
                comm.Parameters["@id"].Value = transactionId;
                var rowsAffected = comm.ExecuteNonQuery();
                // Deleting nothing is not an error: it only logs a warning with the id, and the
                // method returns normally.
                if (rowsAffected < 1)
                {
                    Trace.WriteLine("warning: (MsSql) transaction was not removed. [" + transactionId + "]", "EmailMessageGateway");
                }
            }
        }

        /// <summary>
        /// Disposes of this instance, gives ready for GC.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.Dispose(true);
                // Get rid of the finalizer as it's already been done
                GC.SuppressFinalize(this);
            }
        }
    }
}
