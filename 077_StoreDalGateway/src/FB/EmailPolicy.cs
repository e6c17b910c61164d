/*
 * Wraps four Firebird stored procedures. They attach a retention rule to a message, write
 * retention tags for a rule, remove a message's retention entry and remove rules named in a list,
 * all over one connection the caller hands in. Each of the four operation methods builds its
 * command once through its Prepare method and caches it in a field. Later calls only swap in the
 * transaction and parameter values before executing. The timeout is fixed at construction and
 * copied onto each command as it is built. Dispose releases only the cached commands, never the
 * connection.
 */
using System;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using System.Configuration;
using Store.Dal.Elements;

namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Email retention implements the classes needed to work with email retention
    /// </summary>
    public class EmailPolicy : IDisposable
    {
        /// <summary>
        /// Connection supplied by the caller; every command is created from it, so it has to be set
        /// by one of the connection-taking constructors before any operation runs.
        /// </summary>
        private FbConnection sqlConnection;

        /// <summary>
        /// Cached commands, one per stored procedure, each built on first use and reused with new
        /// parameter values on every later call.
        /// </summary>
        private FbCommand addPolicyCommand;
        private FbCommand setRetentionTagsSqlCommand;
        private FbCommand removeRuleSqlCommand;
        private FbCommand removeRulesSqlCommand;
        /// <summary>
        /// Seconds copied onto each command when it is first built.
        /// </summary>
        private int commandTimeout;

        private bool disposed = false;


        /// <summary>
        /// Leaves the connection null and the timeout at 0, so no command can be built from this
        /// instance.
        /// </summary>
        public EmailPolicy() {
            sqlConnection = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">SQL connection</param>
        public EmailPolicy(FbConnection connection) {
            int timeout = 0;

            // TryParse yields 0 when the CommandTimeout setting is missing or not a number, so
            // "abc", "0" and "-5" all fall back to 120 seconds, while "30" is kept as 30.
            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeout);
            if (timeout <= 0) {
                timeout = 120;
            }

            Init(connection, timeout);
        }


        /// <summary>
        /// Takes the given timeout as is, with no fallback for zero or negative values.
        /// </summary>
        public EmailPolicy(FbConnection connection, int commandTimeout) {
            Init(connection, commandTimeout);
        }

        /// <summary>
        /// Shared by both connection-taking constructors so the connection and timeout are stored
        /// in one place.
        /// </summary>
        private void Init (
            FbConnection connection, 
            int commandTimeout
        ) {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }


        /// <summary>
        /// The finalizer passes false, so Dispose touches none of the managed commands, which may
        /// already have been finalized themselves.
        /// </summary>
        ~EmailPolicy() {
            Dispose(false);
        }




        /// <summary>
        /// Builds ADDEMAILRETENTION once, with an integer message id and a rule id of up to 255
        /// characters sent in UNICODE_FSS.
        /// </summary>
        private FbCommand PrepareAddPolicy()
        {
            if (addPolicyCommand == null)
            {
                addPolicyCommand = sqlConnection.CreateCommand();

                addPolicyCommand.CommandText = "ADDEMAILRETENTION";
                addPolicyCommand.CommandType = CommandType.StoredProcedure;
                addPolicyCommand.CommandTimeout = this.commandTimeout;
                addPolicyCommand.Parameters.Add("@ID", FbDbType.Integer);
                addPolicyCommand.Parameters.Add("@RULEID", FbDbType.VarChar, 255);
                addPolicyCommand.Parameters["@RULEID"].Charset = FbCharset.UnicodeFss;
            }
            return addPolicyCommand;
        }


        /// <summary>
        /// Builds SETEMAILRETENTIONTAGS once: rule id up to 255 characters, a timestamp, a SMALLINT
        /// tag type, tag name up to 100 and tag value up to 4000 characters, with all three text
        /// parameters in UNICODE_FSS.
        /// </summary>
        private FbCommand PrepareSetRetentionTagsCommands()
        {
            if (setRetentionTagsSqlCommand == null)
            {
                setRetentionTagsSqlCommand = sqlConnection.CreateCommand();

                setRetentionTagsSqlCommand.CommandText = "SETEMAILRETENTIONTAGS";
                setRetentionTagsSqlCommand.CommandType = CommandType.StoredProcedure;
                setRetentionTagsSqlCommand.CommandTimeout = this.commandTimeout;
                setRetentionTagsSqlCommand.Parameters.Add("@RULEID", FbDbType.VarChar, 255);
                setRetentionTagsSqlCommand.Parameters.Add("@RETENTIONDATE", FbDbType.TimeStamp);
                setRetentionTagsSqlCommand.Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                setRetentionTagsSqlCommand.Parameters.Add("@TAGNAME", FbDbType.VarChar, 100);
                setRetentionTagsSqlCommand.Parameters.Add("@TAGVALUE", FbDbType.VarChar, 4000);
                setRetentionTagsSqlCommand.Parameters["@RULEID"].Charset = FbCharset.UnicodeFss;
                setRetentionTagsSqlCommand.Parameters["@TAGNAME"].Charset = FbCharset.UnicodeFss;
                setRetentionTagsSqlCommand.Parameters["@TAGVALUE"].Charset = FbCharset.UnicodeFss;
            }
            return setRetentionTagsSqlCommand;
        }

        /// <summary>
        /// Builds REMOVEEMAILRETENTION once, taking only the integer id of the message whose entry
        /// is removed.
        /// </summary>
        private FbCommand PrepareDeleteCommands()
        {
            if (removeRuleSqlCommand == null)
            {
                removeRuleSqlCommand = sqlConnection.CreateCommand();

                removeRuleSqlCommand.CommandText = "REMOVEEMAILRETENTION";
                removeRuleSqlCommand.CommandType = CommandType.StoredProcedure;
                removeRuleSqlCommand.CommandTimeout = this.commandTimeout;
                removeRuleSqlCommand.Parameters.Add("@ID", FbDbType.Integer);
            }
            return removeRuleSqlCommand;
        }

        /// <summary>
        /// Builds REMOVEINVALIDRULES once; the whole rule list travels as one string of up to 4000
        /// characters, and no charset is set on it.
        /// </summary>
        private FbCommand PrepareRemoveRulesCommands() {
            if (removeRulesSqlCommand == null) {
                removeRulesSqlCommand = sqlConnection.CreateCommand();
                removeRulesSqlCommand.CommandText = "REMOVEINVALIDRULES";
                removeRulesSqlCommand.CommandType = CommandType.StoredProcedure;
                removeRulesSqlCommand.CommandTimeout = this.commandTimeout;
                removeRulesSqlCommand.Parameters.Add("@RULELIST", FbDbType.VarChar, 4000);
            }

            return removeRulesSqlCommand;
        }


        /// <summary>
        /// Implement the dispose pattern
        /// </summary>
        /// <param name="disposing">Explicit disposing request</param>
        protected virtual void Dispose(bool disposing)
        {
            // Commands are disposed only on an explicit Dispose call; the connection stays with
            // its owner.
            if (disposing)
            {
                if (addPolicyCommand != null) addPolicyCommand.Dispose();
                if (setRetentionTagsSqlCommand != null) setRetentionTagsSqlCommand.Dispose();
                if (removeRuleSqlCommand != null) removeRuleSqlCommand.Dispose();
                if (removeRulesSqlCommand != null) removeRulesSqlCommand.Dispose();
            }
        }

        /// <summary>
        /// The transaction is set only when one is given, so passing null keeps whatever
        /// transaction the cached command was given on an earlier call.
        /// </summary>
        public void AddEmailRetention(int messageId, string ruleid, FbTransaction transaction)
        {
            PrepareAddPolicy();
            
            if (transaction != null)
            {
                addPolicyCommand.Transaction = transaction;
            }
            addPolicyCommand.Parameters["@ID"].Value = messageId;
            addPolicyCommand.Parameters["@RULEID"].Value = ruleid;

            addPolicyCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes one tag per call for the given rule and date; tag.Type is cast to short to match
        /// the SMALLINT parameter.
        /// </summary>
        public void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate, Tag tag, FbTransaction transaction)
        {
            PrepareSetRetentionTagsCommands();

            if (transaction != null)
            {
                setRetentionTagsSqlCommand.Transaction = transaction;
            }
            setRetentionTagsSqlCommand.Parameters["@RULEID"].Value = retentionRuleGuid;
            setRetentionTagsSqlCommand.Parameters["@RETENTIONDATE"].Value = archiveDate;
            setRetentionTagsSqlCommand.Parameters["@TAGTYPE"].Value = (short)tag.Type;
            setRetentionTagsSqlCommand.Parameters["@TAGNAME"].Value = tag.Name;
            setRetentionTagsSqlCommand.Parameters["@TAGVALUE"].Value = tag.Value;

            setRetentionTagsSqlCommand.ExecuteNonQuery();
        }

        
        /// <summary>
        /// Returns true whenever execution completes; a failing procedure surfaces as an exception,
        /// not as false.
        /// </summary>
        public bool RemovePolicy (
            int messageId,
            FbTransaction transaction) {

            PrepareDeleteCommands();

            if (transaction != null) {
                removeRuleSqlCommand.Transaction = transaction;
            }

            removeRuleSqlCommand.Parameters["@id"].Value = messageId;

            removeRuleSqlCommand.ExecuteNonQuery();

            return true;
        }


        /// <summary>
        /// ExecuteScalar returns the first column of the procedure's first row. Null or DBNull
        /// gives 0, and any other value is unboxed as int, so the procedure must return an integer.
        /// </summary>
        public int RemoveInvalidRules (
            string ruleList, 
            FbTransaction transaction
        ) {
            int rowsAffected = 0;
            PrepareRemoveRulesCommands();

            if (transaction != null) {
                removeRulesSqlCommand.Transaction = transaction;
            }

            removeRulesSqlCommand.Parameters["@RULELIST"].Value = ruleList;

            object result = removeRulesSqlCommand.ExecuteScalar();

            if (result != DBNull.Value && result != null) {
                rowsAffected = (int)result;
            }
            return rowsAffected;
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize keeps the finalizer from running Dispose(false) after the commands
            // have already been released.
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
