/*
 * Runs lookup and maintenance stored procedures against a Firebird connection supplied by the
 * caller: database statistics, a user list, key- and hash-based message and folder lookups, an
 * ownership check, creating and deleting transaction rows, and a check that files exist on disk
 * for message ids from GETRANDOMIDS. Every method builds its own FbCommand on the shared
 * sqlConnection, applies commandTimeout and disposes the command before returning, so the
 * connection and timeout fixed at construction are the only state kept between calls.
 * VerifyArbitraryFSMessages is the one method that chains work: it fetches ids through
 * GetArbitraryIds, then checks each on the file system, optionally while impersonating another
 * account.
 */
using System;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Configuration;
using System.Security.Principal;
using FirebirdSql.Data.FirebirdClient;
using System.Collections.Generic;
using Store.Dal.Elements;
using BradaTro.Ada.Security;

namespace Store.Dal.Gateway.FB {
    public class MiscGw : IDisposable {

        #region Private members
        /// <summary>
        /// Owned by the caller: neither Dispose path closes or disposes it, so it has to stay open
        /// for as long as this gateway runs queries.
        /// </summary>
        private FbConnection sqlConnection;
        /// <summary>
        /// Seconds applied to every command this class creates; it is 0 only when the parameterless
        /// constructor is used.
        /// </summary>
        private int commandTimeout;
        private bool disposed;
        #endregion


        // *********************************************************************
        //  Constructor / Dispose Methods
        // *********************************************************************
        #region CONSTRUCTOR
        public MiscGw() {
            // Leaves sqlConnection null and commandTimeout at 0, while every query method
            // dereferences sqlConnection.
            sqlConnection = null;
        }

        public MiscGw(FbConnection connection) {
            Int32 timeOut = 0;
            // A missing or unparsable setting makes TryParse yield 0, and any result of 0 or below
            // falls back to 120 seconds: "abc" or "-5" gives 120, while "30" gives 30.
            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeOut);
            if (timeOut <= 0) { timeOut = 120; }
            Init(connection, timeOut);
        }

        public MiscGw(FbConnection connection, Int32 commandTimeout) {
            Init(connection, commandTimeout);
        }

        private void Init(FbConnection connection, Int32 commandTimeout) {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// The finalizer passes false so that managed objects are not touched; with the empty
        /// Dispose(bool) below, this has no effect.
        /// </summary>
        ~MiscGw() {
            Dispose(false);
        }
        #endregion CONSTRUCTOR


        #region DISPOSE METHODS
        /// <summary>
        /// Holds nothing to release here, because commands are disposed inside each method and the
        /// connection belongs to the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
        }
        #endregion DISPOSE METHODS

        /// <summary>
        /// Reads the first column of every row GETRANDOMIDS returns, skips NULLs, and returns the
        /// ids in read order, so an empty result gives an empty array rather than null. The reader
        /// is closed by its using block, and the command is disposed in finally even when
        /// ExecuteReader throws.
        /// </summary>
        private Int32[] GetArbitraryIds() {
            FbCommand command = null;
            List<Int32> ids = new List<int>(0);
            try {
                command = sqlConnection.CreateCommand();
                command.CommandText = "GETRANDOMIDS";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                Trace.WriteLine("(FB) GetArbitraryIds() calling SPROC", "EmailMessageGateway");
                using (FbDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            Int32 id = reader.GetInt32(0);
                            Trace.WriteLine("(FB) GetArbitraryIds() " + id, "EmailMessageGateway");
                            ids.Add(id);
                        }
                    }
                }
                Trace.WriteLine("(FB) GetArbitraryIds() SPROC called", "EmailMessageGateway");
            } finally {
                if (command != null) {
                    command.Dispose();
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Returns null when DATABASESTATS yields no row, and otherwise a DBStatistics built from
        /// the first row only. size is treated as bytes and shown in whole megabytes by integer
        /// division: 5,000,000 / 1,048,576 = 4, rendered as "4 MB". dbDate is passed through
        /// unchanged, and the database name comes from the command's connection.
        /// </summary>
        public DBStatistics GetStats(Int64 size, DateTime dbDate) {
            FbCommand command = null;
            DBStatistics databaseStatistics = null;
            try {
                command = sqlConnection.CreateCommand();
                command.CommandText = "DATABASESTATS";
                command.CommandTimeout = this.commandTimeout;
                command.CommandType = CommandType.StoredProcedure;
                using (FbDataReader reader = command.ExecuteReader()) {
                    if (reader.Read()) {
                        // FIRSTMESSAGE and LASTMESSAGE may be NULL and then map to null DateTime?
                        // values; MSGCOUNT is read without a NULL check.
                        DateTime? firstMessage = (reader.IsDBNull(reader.GetOrdinal("FIRSTMESSAGE"))) ?
                            (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("FIRSTMESSAGE"));
                        DateTime? lastMessage = (reader.IsDBNull(reader.GetOrdinal("LASTMESSAGE"))) ?
                            (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("LASTMESSAGE"));
                        databaseStatistics = new DBStatistics(command.Connection.Database, ((size / 1048576) + " MB"),
                            dbDate, reader.GetInt32(reader.GetOrdinal("MSGCOUNT")), firstMessage, lastMessage
                        );
                    } else {
                        Trace.WriteLine("warning: No database statistics are loaded.", "EmailMessageGateway");
                    }
                }
            } finally {
                if (command != null) {
                    command.Dispose();
                }
            }
            return databaseStatistics;
        }

        /// <summary>
        /// Returns true only if every fetched id has a .bix file under path or, failing that, a
        /// .bin file, and stops at the first id that has neither. With ids {5, 9}, where 5 has only
        /// a .bin and 9 has no file, 5 passes and the call returns false after checking 9. An empty
        /// id list leaves success at true.
        /// </summary>
        public Boolean VerifyArbitraryFSMessages(String path, String userid, String password) {
            Trace.WriteLine(">> (FB) VerifyArbitraryFSMessages " + path, "EmailMessageGateway");
            Boolean success = true;
            Int32[] ids = GetArbitraryIds();
            if (ids == null) {
                Trace.WriteLine("  (FB) VerifyArbitraryFSMessages retrieved no messages.", "EmailMessageGateway");
            } else {
                Trace.WriteLine("  (FB) VerifyArbitraryFSMessages retrieved " + ids.Length + " message id(s).", "EmailMessageGateway");
            }

            FSDirStructure fsdir;
            WindowsImpersonationContext iCtx = null;
            try {
                // Impersonation happens only when userid is non-null; the file checks then run
                // under that identity, and the finally block undoes it even if a check throws.
                if (userid != null) {
                    Trace.WriteLine(String.Format("  (MsSql) VerifyArbitraryFSMessages - Impersonating to {0}", userid), "EmailMessageGateway");
                    AdaFormsIdentity identity = new AdaFormsIdentity(userid, password);
                    iCtx = identity.ImpersonateUser();
                }
                // The loop condition ends the scan as soon as success turns false, so later ids
                // are never checked.
                for(Int32 id = 0; id < ids.Length && success != false; id++) {
                    fsdir = new FSDirStructure(path, ids[id]);
                    // The .bin check runs only when the .bix check fails.
                    success = fsdir.Exists(".bix");
                    if(!success) {
                        success = fsdir.Exists(".bin");
                    }
                    Trace.WriteLine(String.Format("  (FB) Verified [{0}] - {1}", ids[id], ((success) ? "ok" : "failed")), "EmailMessageGateway");
                }
            } finally {
                if(iCtx != null) {
                    iCtx.Undo();
                    iCtx.Dispose();
                }
            }
            Trace.WriteLine("<< (FB) VerifyArbitraryFSMessages.", "EmailMessageGateway");
            return success;
        }

        public User[] GetUsers(AdaToken token) {
            List<User> users = new List<User>();
            using(FbCommand command = new FbCommand("GETALLUSERS", sqlConnection)) {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@HASH", FbDbType.BigInt);
                command.Parameters["@HASH"].Value = token.ToInt64();
                using (FbDataReader reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        Int32 displayName = reader.GetOrdinal("DISPLAYNAME");
                        Int32 userId = reader.GetOrdinal("USERID");
                        while(reader.Read()) {
                            users.Add(new User(reader.GetString(displayName), reader.GetString(userId)));
                        }
                    }
                }
            }
            return users.ToArray();
        }

        /// <summary>
        /// Returns true, with tagId taken from TAGID, only when the procedure yields a first row
        /// whose TAGID is non-NULL; otherwise tagId is 0 and the result is false. Only the first
        /// row is read. A return from inside the using blocks still disposes the reader and the
        /// command.
        /// </summary>
        public Boolean FindFolderIdFromKey(String userGuid, String folderKey, AdaToken[] tokens, Boolean fullAccess, out Int32 tagId) {
            using(FbCommand command = this.sqlConnection.CreateCommand()) {
                // Full access sends only tokens[0] as one BIGINT to the FA procedure, so tokens
                // needs at least one element. Otherwise the whole token set goes through
                // Utils.TokensToHashList and is passed, with the 7000 size, to Globals.Truncate.
                if(fullAccess) {
                    command.CommandText = "FINDTAGIDFROMKEYFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                } else {
                    command.CommandText = "FINDTAGIDFROMKEY";
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = (
                        Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size)
                    );
                }
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                // @USERGUID is a VARCHAR(255) in UNICODE_FSS and @CONTAINERKEY a fixed CHAR(44);
                // each value is passed to Globals.Truncate together with its parameter's Size.
                command.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                command.Parameters["@USERGUID"].Charset = FbCharset.UnicodeFss;
                command.Parameters.Add("@CONTAINERKEY", FbDbType.Char , 44);
                command.Parameters["@USERGUID"].Value = (
                    Globals.Truncate(userGuid, command.Parameters["@USERGUID"].Size)
                );
                command.Parameters["@CONTAINERKEY"].Value = (
                    Globals.Truncate(folderKey, command.Parameters["@CONTAINERKEY"].Size)
                );
                using(FbDataReader reader = command.ExecuteReader()) {
                    if(reader.HasRows) {
                        reader.Read();
                        if(!reader.IsDBNull(reader.GetOrdinal("TAGID"))) {
                            tagId = reader.GetInt32(reader.GetOrdinal("TAGID"));
                            return true;
                        }
                    }
                }
            }
            tagId = 0;
            return false;
        }

        /// <summary>
        /// Uses the same access-mode split as FindFolderIdFromKey, but looks up an item key
        /// together with a container key. It succeeds only when the first row has both MSGID and
        /// TAGID non-NULL; if either is NULL, both outputs are 0 and the result is false.
        /// </summary>
        public Boolean FindMatch(String userGuid, String itemKey, String containerKey, AdaToken[] tokens, Boolean fullAccess, out Int32 messageId, out Int32 tagId) {
            using (FbCommand command = this.sqlConnection.CreateCommand()) {
                if (fullAccess) {
                    command.CommandText = "FINDMESSAGEIDFROMKEYFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                } else {
                    command.CommandText = "FINDMESSAGEIDFROMKEY";
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = (
                        Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size)
                    );
                }
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@ITEMKEY", FbDbType.Char, 44);
                command.Parameters.Add("@CONTAINERKEY", FbDbType.Char, 44);
                command.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                command.Parameters["@USERGUID"].Charset = FbCharset.UnicodeFss;
                command.Parameters["@ITEMKEY"].Value = (
                    Globals.Truncate(itemKey, command.Parameters["@ITEMKEY"].Size)
                );
                command.Parameters["@CONTAINERKEY"].Value = (
                    Globals.Truncate(containerKey, command.Parameters["@CONTAINERKEY"].Size)
                );
                command.Parameters["@USERGUID"].Value = (
                    Globals.Truncate(userGuid, command.Parameters["@USERGUID"].Size)
                );
                using (FbDataReader reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();
                        if (!reader.IsDBNull(reader.GetOrdinal("MSGID")) && !reader.IsDBNull(reader.GetOrdinal("TAGID"))) {
                            messageId = reader.GetInt32(reader.GetOrdinal("MSGID"));
                            tagId = reader.GetInt32(reader.GetOrdinal("TAGID"));
                            return true;
                        }
                    }
                }
            }
            messageId = 0;
            tagId = 0;
            return false;
        }

        /// <summary>
        /// Finds a message by a 64-character hash and its date instead of by keys; the date goes in
        /// as a TIMESTAMP without truncation. messageId is 0 whenever the result is false.
        /// </summary>
        public Boolean FindMatch(String userGuid, String messageHash, DateTime messageDate, AdaToken[] tokens, Boolean fullAccess, out Int32 messageId) {
            using (FbCommand command = this.sqlConnection.CreateCommand()) {
                if (fullAccess) {
                    command.CommandText = "FINDMESSAGEIDFROMHASHFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                } else {
                    command.CommandText = "FINDMESSAGEIDFROMHASH";
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = (
                        Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size)
                    );
                }
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@MSGHASH", FbDbType.Char, 64);
                command.Parameters.Add("@MSGDATE", FbDbType.TimeStamp);
                command.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                command.Parameters["@USERGUID"].Charset = FbCharset.UnicodeFss;
                command.Parameters["@USERGUID"].Value = (
                    Globals.Truncate(userGuid, command.Parameters["@USERGUID"].Size)
                );
                command.Parameters["@MSGHASH"].Value = (
                    Globals.Truncate(messageHash, command.Parameters["@MSGHASH"].Size)
                );
                command.Parameters["@MSGDATE"].Value = messageDate;
                using (FbDataReader reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();
                        if (!reader.IsDBNull(reader.GetOrdinal("MSGID"))) {
                            messageId = reader.GetInt32(reader.GetOrdinal("MSGID"));
                            return true;
                        }
                    }
                }
            }
            messageId = 0;
            return false;
        }

        /// <summary>
        /// True only when the first row's OWNED column equals 1; no row, a NULL, or any other value
        /// such as 0 or 2 gives false. msgId is widened into a BIGINT parameter.
        /// </summary>
        public Boolean VerifyMessageOwnership(Int32 msgId, String userGuid) {
            using (FbCommand command = this.sqlConnection.CreateCommand()) {
                command.CommandText = "VERIFYOWNERSHIP";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@MSGID", FbDbType.BigInt);
                command.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                command.Parameters["@MSGID"].Value = msgId;
                command.Parameters["@USERGUID"].Charset = FbCharset.UnicodeFss;
                command.Parameters["@USERGUID"].Value = (
                    Globals.Truncate(userGuid, command.Parameters["@USERGUID"].Size)
                );
                using (FbDataReader reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();
                        if (!reader.IsDBNull(reader.GetOrdinal("OWNED"))) {
                            return (reader.GetInt32(reader.GetOrdinal("OWNED")) == 1);
                        }
                    }
                }
            }
            return false;
        }

        public Int64 AddTransaction() {
            Int64 id = long.MaxValue;

            using(FbCommand command = new FbCommand("ADDTRANSACTION", this.sqlConnection)) {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@ID", FbDbType.BigInt);
                command.Parameters["@ID"].Direction = ParameterDirection.Output;

                // The output parameter holds its value only after ExecuteNonQuery completes.
                command.ExecuteNonQuery();
                id = (Int64)command.Parameters["@ID"].Value;
                if(id == long.MaxValue) {
                    Trace.WriteLine("warning: (FB) no rows were added during transaction initialisation.", "EmailMessageGateway");
                }
            }
            return id;
        }

        /// <summary>
        /// Deletes the row for transactionId through DELETETRANSACTION; it returns nothing and does
        /// not report whether a row existed.
        /// </summary>
        public void RemoveTransaction(Int64 transactionId) {
            using(FbCommand command = new FbCommand("DELETETRANSACTION", this.sqlConnection)) {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = this.commandTimeout;
                command.Parameters.Add("@ID", SqlDbType.BigInt);
                command.Parameters["@ID"].Value = transactionId;

                command.ExecuteNonQuery();            
            }
        }

        /// <summary>
        /// Runs the disposing path and suppresses finalization; the connection stays open for its
        /// owner.
        /// </summary>
        public void Dispose() {
            if (!this.disposed) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }   
}
