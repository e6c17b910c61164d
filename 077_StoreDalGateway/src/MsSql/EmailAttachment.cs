using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using BradaTro.Ada.Security;
using System.Configuration;

namespace Store.Dal.Gateway.MsSql
{
    /// <summary>
    /// Both SQL commands are cached per instance and get new parameter values on every call, so one
    /// instance should serve one caller at a time.
    /// </summary>
    public class EmailAttachment : IDisposable
    {
        #region Members
        /// <summary>
        /// Stores a SQL Server connection object.
        /// </summary>
        private SqlConnection sqlConnection;

        /// <summary>
        /// Store a SQL Server command object used for EMAIL messages adding.
        /// </summary>
        private SqlCommand addSqlCommand;

        /// <summary>
        /// Store a SQL server command objects used in attachment
        /// messages retrieving.
        /// </summary>
        private SqlCommand readAttachmentsSqlCommand;

        /// <summary>
        /// Command timeout for SQL commands.
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// Keeps track of whether we have disposed of our object or not.
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructors

        /// <summary>
        /// Default object constructor.
        /// </summary>
        public EmailAttachment()
        {
            // With no connection, preparing either command throws NullReferenceException, so this
            // instance cannot run queries.
            sqlConnection = null;
        }

        /// <summary>
        /// Create a new EmailAttachment object using the specified
        /// SqlConnection object and the configured command timeout (120 sec by default).
        /// </summary>
        /// <param name="connection">SQL Server connection object.</param>
        public EmailAttachment(SqlConnection connection)
        {
            // A missing, non-numeric, zero or negative setting falls back to 120 seconds: "abc" or
            // "-5" gives 120, and "30" gives 30.
            int lTimeout = 0;
            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out lTimeout);
            if (lTimeout <= 0)
            {
                lTimeout = 120;
            }

            Init(connection, lTimeout);
        }

        /// <summary>
        /// Create a new EmailAttachment object using the specified
        /// SqlConnection object and command timeout.
        /// </summary>
        /// <param name="connection">SQL Server connection object.</param>
        /// <param name="commandTimeout">Command timeout in seconds.</param>
        public EmailAttachment(SqlConnection connection, int commandTimeout)
        {
            // The timeout is used as given with no fallback. SqlCommand treats 0 as no limit and
            // rejects negative values when the commands are prepared.
            Init(connection, commandTimeout);
        }

        /// <summary>
        /// Initialize an instance of the object.
        /// </summary>
        /// <param name="connection">SQL Server connection object.</param>
        /// <param name="timeout">Command execution timeout.</param>
        private void Init(SqlConnection connection, int timeout)
        {
            sqlConnection = connection;
            commandTimeout = timeout;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~EmailAttachment()
        {
            // The finalizer passes false, so the managed command objects are not touched during
            // finalization.
            Dispose(false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Add archived email message attachment record.
        /// </summary>
        /// <param name="id">Archive email message record id.</param>
        /// <param name="attachment_id">Attachment id to archive.</param>
        /// <param name="filename">Attachment filename.</param>
        /// <param name="attachment_size">Attachment size.</param>
        /// <param name="contentId">Content-ID header value.</param>
        /// <param name="contentLocation">Content-Location header value.</param>
        /// <param name="transaction">SQL Server transaction in which scope we should
        /// perform operation.</param>
        /// <returns>True if succeed, false otherwise.</returns>
        public bool AddAttachment(int id, int attachment_id, string filename, int attachment_size, 
            string contentId, string contentLocation, SqlTransaction transaction)
        {
            // The add command is built on first use and then reused, with only parameter values
            // replaced per call.
            if (addSqlCommand == null) PrepareArchiveCommands();

            // The command is reused, so once a transaction is attached, a later call with null
            // leaves that earlier transaction on the command.
            if (transaction != null)
                addSqlCommand.Transaction = transaction;

            addSqlCommand.Parameters["@id"].Value            = id;
            addSqlCommand.Parameters["@attId"].Value         = attachment_id;
            addSqlCommand.Parameters["@fileName"].Value      = filename;
            addSqlCommand.Parameters["@attSize"].Value       = attachment_size;
            addSqlCommand.Parameters["@contentId"].Value     = contentId;
            addSqlCommand.Parameters["@contentLocation"].Value = contentLocation;

            addSqlCommand.ExecuteNonQuery();

            // The result is always true, and a failure surfaces as an exception from
            // ExecuteNonQuery.
            return true;
        }

        /// <summary>
        /// Returns archived email message attachments visible to the calling user tokens.
        /// </summary>
        /// <param name="messageId">Message id.</param>
        /// <param name="tokens">Calling user tokens.</param>
        /// <param name="fullAccess">In case your token is a Full-Access token set as <code>true</code>
        /// to receive attachments for messages.</param>
        /// <returns>An array of attachments (possibly it's empty if nothing found).</returns>
        public Attachment[] GetAttachments(int messageId, AdaToken[] tokens, bool fullAccess)
        {
            Attachment[] attachments = null;

            // The cached read command is built for one mode only, and @hash exists only in
            // full-access mode while @hashList exists only otherwise. Switching modes between
            // calls therefore disposes the old command and builds the other stored procedure.
            if (readAttachmentsSqlCommand == null ||
                !readAttachmentsSqlCommand.Parameters.Contains(fullAccess ? "@hash" : "@hashList"))
            {
                if (readAttachmentsSqlCommand != null) readAttachmentsSqlCommand.Dispose();
                PrepareBrowseCommands(fullAccess);
            }

            // Full access sends only the first token, so tokens must hold at least one element.
            // Otherwise tokens[0] throws IndexOutOfRangeException, and a null array fails in both
            // branches.
            if (fullAccess)
            {
                Trace.WriteLine("(MsSql) GetAttachments - FA. messageId: " + messageId, "EmailMessageGateway");
                // Full-Access token, using FA call.
                readAttachmentsSqlCommand.Parameters["@hash"].Value = (long) tokens[0];
            }
            else
            {
                Trace.WriteLine("(MsSql) GetAttachments. Tokens passed: " + tokens.Length +
                    ", messageId: " + messageId, "EmailMessageGateway");

                readAttachmentsSqlCommand.Parameters["@hashList"].Value =
                    Utils.TokensToHashList(tokens);
            }

            readAttachmentsSqlCommand.Parameters["@id"].Value = messageId;

            // The reader is fully consumed and closed before returning, so the command can be
            // executed again on the next call.
            using (SqlDataReader reader = readAttachmentsSqlCommand.ExecuteReader(CommandBehavior.Default))
            {
                attachments = GetAttachmentCollection(reader);
            }

            return attachments;
        }
                
        /// <summary>
        /// Return an attachments list.
        /// </summary>
        /// <param name="reader">Data reader object.</param>
        /// <returns>Attachments list.</returns>
        public Attachment[] GetAttachmentCollection(SqlDataReader reader)
        {
            List<Attachment> attachmentCollection = new List<Attachment>();
            // An empty result set yields an empty array, never null.
            if (reader.HasRows)
            {
                // Column ordinals are resolved once, before the row loop.
                int id = reader.GetOrdinal("attID");
                int fileName = reader.GetOrdinal("fileName");
                int attSize = reader.GetOrdinal("attSize");
                int contentId = reader.GetOrdinal("contentId");
                int contentLocation = reader.GetOrdinal("contentLocation");

                while (reader.Read())
                {
                    // attID must be a smallint column, since GetInt16 does not convert other
                    // types. A NULL in attID or attSize throws, a NULL file name becomes an empty
                    // string, and the two header columns stay null.
                    Attachment message = new Attachment(reader.IsDBNull(fileName) ? String.Empty : reader.GetString(fileName),
                                                        reader.GetInt16(id),
                                                        reader.GetInt32(attSize),
                                                        reader.IsDBNull(contentId) ? null : reader.GetString(contentId),
                                                        reader.IsDBNull(contentLocation) ? null : reader.GetString(contentLocation)
                                                        );
                    attachmentCollection.Add(message);
                }
            }

            return attachmentCollection.ToArray();
        }

        /// <summary>
        /// Return a collection of dictionaries (mapped to email ids).
        /// </summary>
        /// <param name="reader">Data reader.</param>
        /// <returns>Collection of dictionaries containing an ordered by email id attachment collections.</returns>
        public SortedDictionary<long, List<Attachment>> GetAttachmentCollections(SqlDataReader reader)
        {
            SortedDictionary<long, List<Attachment>> attachmentCollection = new SortedDictionary<long, List<Attachment>>();
            // An empty result set yields an empty dictionary.
            if (reader.HasRows)
            {
                int iId = reader.GetOrdinal("id");
                int id = reader.GetOrdinal("attID");
                int fileName = reader.GetOrdinal("fileName");
                int attSize = reader.GetOrdinal("attSize");
                int contentId = reader.GetOrdinal("contentId");
                int contentLocation = reader.GetOrdinal("contentLocation");

                while (reader.Read())
                {
                    Attachment message = new Attachment(reader.IsDBNull(fileName) ? String.Empty : reader.GetString(fileName),
                                                        reader.GetInt16(id),
                                                        reader.GetInt32(attSize),
                                                        reader.IsDBNull(contentId) ? null : reader.GetString(contentId),
                                                        reader.IsDBNull(contentLocation) ? null : reader.GetString(contentLocation)
                                                        );

                    // The message id is read as Int32 and widened to the long key. Rows are
                    // appended in reader order, while the dictionary orders keys ascending: rows
                    // with ids 7, 3, 7 give {3: [a], 7: [b, c]}.
                    if (!attachmentCollection.ContainsKey(reader.GetInt32(iId)))
                    {
                        attachmentCollection.Add(reader.GetInt32(iId), new List<Attachment>());
                    }

                    attachmentCollection[reader.GetInt32(iId)].Add(message);
                }
            }

            return attachmentCollection;
        }

        /// <summary>
        /// Return an attachments list.
        /// </summary>
        /// <param name="reader">Data reader object.</param>
        /// <returns>Attachments list.</returns>
        public Attachment[] GetAttachmentCollection3(SqlDataReader reader)
        {
            List<Attachment> attachmentCollection = new List<Attachment>();
            if (reader.HasRows)
            {
                int id = reader.GetOrdinal("attID");
                int fileName = reader.GetOrdinal("fileName");
                int attSize = reader.GetOrdinal("attSize");

                while (reader.Read())
                {
                    // Only three columns are required here, and Content-ID and Content-Location
                    // are always null.
                    Attachment message = new Attachment(reader.IsDBNull(fileName) ? String.Empty : reader.GetString(fileName),
                                                        reader.GetInt16(id),
                                                        reader.GetInt32(attSize),
                                                        null,
                                                        null
                                                        );
                    attachmentCollection.Add(message);
                }
            }

            return attachmentCollection.ToArray();
        }

        /// <summary>
        /// Prepare SQL Server commands used for message adding.
        /// </summary>
        private void PrepareArchiveCommands()
        {
            addSqlCommand = sqlConnection.CreateCommand();
            addSqlCommand.CommandText = "AddEmailAttachment";
            addSqlCommand.CommandType = CommandType.StoredProcedure;
            addSqlCommand.CommandTimeout = commandTimeout;

            addSqlCommand.Parameters.Add("@id", SqlDbType.Int);
            addSqlCommand.Parameters.Add("@attId", SqlDbType.Int);
            addSqlCommand.Parameters.Add("@fileName", SqlDbType.NVarChar, 255);
            addSqlCommand.Parameters.Add("@attSize", SqlDbType.Int);
            addSqlCommand.Parameters.Add("@contentId", SqlDbType.NVarChar, 255);
            addSqlCommand.Parameters.Add("@contentLocation", SqlDbType.NVarChar, 255);
        }

        /// <summary>
        /// Prepare SQL Server command used for message retrieving.
        /// </summary>
        /// <param name="fullAccess">In case your token is a Full-Access token set as <code>true</code>
        /// to receive attachments for messages.</param>
        private void PrepareBrowseCommands(bool fullAccess)
        {
            readAttachmentsSqlCommand = sqlConnection.CreateCommand();

            if (fullAccess)
            {
                readAttachmentsSqlCommand.CommandText = "dbo.GetEmailMessageAttachmentsFA";
                readAttachmentsSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt, 0);
            }
            else
            {
                readAttachmentsSqlCommand.CommandText = "dbo.GetEmailMessageAttachments";
                readAttachmentsSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 0);
            }

            readAttachmentsSqlCommand.CommandType = CommandType.StoredProcedure;
            readAttachmentsSqlCommand.CommandTimeout = commandTimeout;
            // @id is common to both procedures and is added after the mode-specific parameter.
            readAttachmentsSqlCommand.Parameters.Add("@id", SqlDbType.Int);
        }

        /// <summary>
        /// Only the two commands are released, and the connection is never disposed here, so it
        /// stays owned by whoever supplied it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (addSqlCommand != null) addSqlCommand.Dispose();
                if (readAttachmentsSqlCommand != null) readAttachmentsSqlCommand.Dispose();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                // After an explicit dispose, the finalizer is no longer needed.
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
