/*
 * Runs tag-related stored procedures for messages on a SQL Server connection that the caller
 * supplies: assigning and removing tags, removing spam tags, reading a message's tags, and
 * clearing folders. Each public operation asks its Prepare method for a cached command, sets the
 * access parameter and the ids, and then executes it. The Prepare methods build one command per
 * access mode and keep it in a field. They rebuild it when the mode switches between full access
 * and token list. Dispose releases those cached commands. The connection stays with its owner and
 * must be open before any operation runs.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using BradaTro.Ada.Security;
using Store.Dal.Elements;

namespace Store.Dal.Gateway.MsSql
{
    public class EmailTag : IDisposable
    {
        #region Internal Vars
        /// <summary>
        /// Connection supplied by the caller. Every cached command is created from it, and Dispose
        /// neither closes nor disposes it.
        /// </summary>
        SqlConnection sqlConnection;

        /// <summary>
        /// Cached commands, one per stored procedure family. Each starts null and is built lazily
        /// by its Prepare method. At any time it holds either the full-access variant or the
        /// token-list variant.
        /// </summary>
        SqlCommand setMessageTagSqlCommand;
        SqlCommand removeMessageTagSqlCommand;
        SqlCommand removeMessageSpamTagSqlCommand;
        SqlCommand getMessageTagsSqlCommand;
        SqlCommand removeMessagesFromFolderSqlCommand;
        SqlCommand removeItemFromFolderSqlCommand;

        /// <summary>
        /// Timeout in seconds, given to each command when its Prepare method builds it.
        /// </summary>
        int commandTimeout;
        #endregion

        /// <summary>
        /// Sets no connection and leaves the timeout at zero. The Prepare methods call
        /// CreateCommand on the connection, so operations need an instance built with one of the
        /// other constructors.
        /// </summary>
        public EmailTag()
        {
            this.sqlConnection = null;
        }
        /// <summary>
        /// Takes the timeout from the CommandTimeout app setting and falls back to 120 seconds.
        /// </summary>
        public EmailTag(SqlConnection connection)
        {
            int to;
            // TryParse sets to to 0 when the key is missing or not a number, so a missing key or
            // "abc" gives 0, and "-5" gives -5. Both cases then become 120 on the next line.
            Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out to);
            if (to <= 0) to = 120;

            Init(connection, to);
        }

        /// <summary>
        /// Uses the given timeout without checking it. For SqlCommand, zero means no time limit,
        /// and a negative value makes building a command throw.
        /// </summary>
        public EmailTag(SqlConnection connection, int commandTimeout)
        {
            Init(connection, commandTimeout);
        }

        void Init(SqlConnection connection, int commandTimeout)
        {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        #region PrepareXXX functions
        SqlCommand PrepareSetMessageTag(bool fullAccess)
        {
            // Rebuild test: when fullAccess is true the cached text must be dbo.SetEmailTagFA, and
            // when it is false it must be dbo.SetEmailTag. For example, the next full-access call
            // reuses a command built by a full-access call. A following call with false sees the
            // FA name, fails the match and gets a fresh command.
            if ((setMessageTagSqlCommand == null) ||
                ((setMessageTagSqlCommand.CommandText.CompareTo("dbo.SetEmailTagFA") != 0 && fullAccess) ||
                (setMessageTagSqlCommand.CommandText.CompareTo("dbo.SetEmailTag") != 0 && fullAccess != true)))
            {
                // The previous command is replaced rather than edited, so its parameter set always
                // matches the chosen procedure.
                setMessageTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    setMessageTagSqlCommand.CommandText = "dbo.SetEmailTagFA";
                    setMessageTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    setMessageTagSqlCommand.CommandText = "dbo.SetEmailTag";
                    setMessageTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                setMessageTagSqlCommand.CommandType = CommandType.StoredProcedure;
                setMessageTagSqlCommand.CommandTimeout = commandTimeout;

                setMessageTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
                setMessageTagSqlCommand.Parameters.Add("@msgId", SqlDbType.Int);
            }

            return setMessageTagSqlCommand;
        }
        SqlCommand PrepareRemoveMessageTag(bool fullAccess)
        {
            if ((removeMessageTagSqlCommand == null) ||
                ((removeMessageTagSqlCommand.CommandText.CompareTo("dbo.RemoveEmailTagFA") != 0 && fullAccess) ||
                (removeMessageTagSqlCommand.CommandText.CompareTo("dbo.RemoveEmailTag") != 0 && fullAccess != true)))
            {
                removeMessageTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    removeMessageTagSqlCommand.CommandText = "dbo.RemoveEmailTagFA";
                    removeMessageTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    removeMessageTagSqlCommand.CommandText = "dbo.RemoveEmailTag";
                    removeMessageTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }
                removeMessageTagSqlCommand.CommandType = CommandType.StoredProcedure;
                removeMessageTagSqlCommand.CommandTimeout = commandTimeout;

                removeMessageTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int); ;
                removeMessageTagSqlCommand.Parameters.Add("@msgId", SqlDbType.Int);
            }

            return removeMessageTagSqlCommand;
        }

        SqlCommand PrepareRemoveMessageSpamTag(bool fullAccess)
        {
            if ((removeMessageSpamTagSqlCommand == null) ||
                ((removeMessageSpamTagSqlCommand.CommandText.CompareTo("dbo.RemoveEmailSpamTagFA") != 0 && fullAccess) ||
                (removeMessageSpamTagSqlCommand.CommandText.CompareTo("dbo.RemoveEmailSpamTag") != 0 && fullAccess != true)))
            {
                removeMessageSpamTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    removeMessageSpamTagSqlCommand.CommandText = "dbo.RemoveEmailSpamTagFA";
                    removeMessageSpamTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    removeMessageSpamTagSqlCommand.CommandText = "dbo.RemoveEmailSpamTag";
                    removeMessageSpamTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }
                removeMessageSpamTagSqlCommand.CommandType = CommandType.StoredProcedure;
                removeMessageSpamTagSqlCommand.CommandTimeout = commandTimeout;

                removeMessageSpamTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int); ;
                removeMessageSpamTagSqlCommand.Parameters.Add("@msgId", SqlDbType.Int);
                removeMessageSpamTagSqlCommand.Parameters.Add("@spamRuleGuid", SqlDbType.NVarChar, 255);
            }

            return removeMessageSpamTagSqlCommand;
        }

        SqlCommand PrepareGetMessageTag(bool fullAccess)
        {
            if ((getMessageTagsSqlCommand == null) ||
                ((getMessageTagsSqlCommand.CommandText.CompareTo("dbo.GetEmailTagFA") != 0 && fullAccess) ||
                (getMessageTagsSqlCommand.CommandText.CompareTo("dbo.GetEmailTag") != 0 && fullAccess != true)))
            {
                getMessageTagsSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getMessageTagsSqlCommand.CommandText = "dbo.GetEmailTagFA";
                    getMessageTagsSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    getMessageTagsSqlCommand.CommandText = "dbo.GetEmailTag";
                    getMessageTagsSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }
                getMessageTagsSqlCommand.CommandType = CommandType.StoredProcedure;
                getMessageTagsSqlCommand.CommandTimeout = commandTimeout;

                getMessageTagsSqlCommand.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255); ;
                getMessageTagsSqlCommand.Parameters.Add("@msgId", SqlDbType.Int);
            }

            return getMessageTagsSqlCommand;
        }

        SqlCommand PrepareRemoveMessagesFromFolder(bool fullAccess)
        {
            if ((removeMessagesFromFolderSqlCommand == null) ||
                ((removeMessagesFromFolderSqlCommand.CommandText.CompareTo("dbo.RemoveAllMessagesFromFolderFA") != 0 && fullAccess) ||
                (removeMessagesFromFolderSqlCommand.CommandText.CompareTo("dbo.RemoveAllMessagesFromFolder") != 0 && fullAccess != true)))
            {
                removeMessagesFromFolderSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    removeMessagesFromFolderSqlCommand.CommandText = "dbo.RemoveAllMessagesFromFolderFA";
                    removeMessagesFromFolderSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    removeMessagesFromFolderSqlCommand.CommandText = "dbo.RemoveAllMessagesFromFolder";
                    removeMessagesFromFolderSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }
                removeMessagesFromFolderSqlCommand.CommandType = CommandType.StoredProcedure;
                removeMessagesFromFolderSqlCommand.CommandTimeout = commandTimeout;
      
                removeMessagesFromFolderSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
            }

            return removeMessagesFromFolderSqlCommand;
        }

        SqlCommand PrepareRemoveItemFromFolder(bool fullAccess)
        {
            if ((removeItemFromFolderSqlCommand == null) ||
                ((removeItemFromFolderSqlCommand.CommandText.CompareTo("dbo.RemoveItemFromFolderFA") != 0 && fullAccess) ||
                (removeItemFromFolderSqlCommand.CommandText.CompareTo("dbo.RemoveItemFromFolder") != 0 && fullAccess != true)))
            {
                removeItemFromFolderSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    removeItemFromFolderSqlCommand.CommandText = "dbo.RemoveItemFromFolderFA";
                    removeItemFromFolderSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    removeItemFromFolderSqlCommand.CommandText = "dbo.RemoveItemFromFolder";
                    removeItemFromFolderSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }
                removeItemFromFolderSqlCommand.CommandType = CommandType.StoredProcedure;
                removeItemFromFolderSqlCommand.CommandTimeout = commandTimeout;

                removeItemFromFolderSqlCommand.Parameters.Add("@tagId", SqlDbType.Int); ;
                removeItemFromFolderSqlCommand.Parameters.Add("@msgId", SqlDbType.Int);
            }

            return removeItemFromFolderSqlCommand;
        }
        #endregion
        
        #region Operations
        public void RemoveTag(int messageId, int tagId, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction)
        {
            SqlCommand sqlCmd = PrepareRemoveMessageTag(fullAccess);

            // A null transaction leaves the property unchanged, so a reused command keeps the
            // transaction set by an earlier call.
            if (transaction != null) sqlCmd.Transaction = transaction;
            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@tagId"].Value = tagId;
            sqlCmd.Parameters["@msgId"].Value = messageId;

            sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Works like RemoveTag, but runs the spam-tag procedure and also passes spamRuleGuid.
        /// </summary>
        public void RemoveSpamTag(int messageId, int spamTagId, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction, string spamRuleGuid)
        {
            SqlCommand sqlCmd = PrepareRemoveMessageSpamTag(fullAccess);

            if (transaction != null) sqlCmd.Transaction = transaction;
            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@tagId"].Value = spamTagId;
            sqlCmd.Parameters["@msgId"].Value = messageId;
            sqlCmd.Parameters["@spamRuleGuid"].Value = spamRuleGuid;

            sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Assigns tagId to messageId, setting the parameters the same way as RemoveTag.
        /// </summary>
        public void AssignTag(int messageId, int tagId, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction)
        {
            SqlCommand sqlCmd = PrepareSetMessageTag(fullAccess);

            if (transaction != null) sqlCmd.Transaction = transaction;
            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@tagId"].Value = tagId;
            sqlCmd.Parameters["@msgId"].Value = messageId;

            sqlCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Reads the tags of messageId as seen by userGuid, with no transaction. It passes the
        /// reader to TagGw.GetTags, which also supplies tagIds.
        /// </summary>
        public Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            Tag[] tags = null;
            SqlCommand sqlCmd = PrepareGetMessageTag(fullAccess);

            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@msgId"].Value = messageId;
            sqlCmd.Parameters["@userGuid"].Value = userGuid;

            // Disposing the reader here closes it, so the shared connection can run its next
            // command.
            using (SqlDataReader reader = sqlCmd.ExecuteReader())
            {
                tags = TagGw.GetTags(reader, out tagIds);
            }

            return tags;
        }

        /// <summary>
        /// Removes all messages from the folder given by tagId. It takes no message id and sets no
        /// transaction.
        /// </summary>
        public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            SqlCommand sqlCmd = PrepareRemoveMessagesFromFolder(fullAccess);

            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@tagId"].Value = tagId;

            sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes messageId from the folder tagId, without a transaction.
        /// </summary>
        public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
        {
            SqlCommand sqlCmd = PrepareRemoveItemFromFolder(fullAccess);

            if (fullAccess) sqlCmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else sqlCmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);
            sqlCmd.Parameters["@msgId"].Value = messageId;
            sqlCmd.Parameters["@tagId"].Value = tagId;

            sqlCmd.ExecuteNonQuery();
        }
        #endregion

        /// <summary>
        /// Disposes only the commands that were built; the null checks skip Prepare methods that
        /// were never called. The connection is left open and undisposed.
        /// </summary>
        public void Dispose()
        {
            if (setMessageTagSqlCommand != null)
                setMessageTagSqlCommand.Dispose();
            if (removeMessageTagSqlCommand != null)
                removeMessageTagSqlCommand.Dispose();
            if (removeMessageSpamTagSqlCommand != null)
                removeMessageSpamTagSqlCommand.Dispose();
            if (getMessageTagsSqlCommand != null)
                getMessageTagsSqlCommand.Dispose();
            if (removeMessagesFromFolderSqlCommand != null)
                removeMessagesFromFolderSqlCommand.Dispose();
            if (removeItemFromFolderSqlCommand != null)
                removeItemFromFolderSqlCommand.Dispose();

        }
    }
}
