/*
 * Reads and writes archived email messages in a Firebird database through stored procedures, on
 * one connection passed in by the caller that this class never opens or closes, so the connection
 * must already be open before any query runs. Most read methods take a token array and a
 * fullAccess flag. With full access, only the first token goes as a 64-bit @HASH to the procedure
 * whose name ends in FA; otherwise all tokens go as one @HASHLIST string to the plain procedure.
 * Frequently used commands are built once by the Prepare methods, cached in fields and rebuilt
 * when the cached procedure name does not match the requested mode; the remaining commands are
 * created and disposed within each call. Range and incremental reads first load message rows into
 * a dictionary keyed by message id, then attach addresses, attachments, owners and tags fetched by
 * helper gateways over the same bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using System.Data;

using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;

using System.Diagnostics;

using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;

using Store.UpdatesNotification;


namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Gateway for email message rows. Each instance keeps the connection and command timeout given
    /// at construction, plus a set of lazily built stored-procedure commands. One instance can
    /// therefore serve many calls on the same connection, and its cached commands keep the
    /// parameter values of the previous call until they are overwritten. The helper gateways it
    /// creates (EmailAddress, EmailAttachment, TagGw, EmailTag) receive the same connection.
    /// </summary>
    public class EmailMessage : IDisposable
    {

        /// <summary>
        /// FbException.ErrorCode value that the incremental GetDetailedMessages overload compares
        /// against; a match only changes what is traced before the exception is rethrown.
        /// </summary>
        private const int PARAMETER_MISMATCH = -2147467259;
        
        /// <summary>
        /// Connection every command is created on. It is null after the parameterless constructor,
        /// and then creating a command fails in any query method.
        /// </summary>
        private FbConnection sqlConnection;
        /// <summary>
        /// Cached ADDEMAILMESSAGE command, built on first use by PrepareAddMessage and refilled
        /// with new values on each AddMessage call.
        /// </summary>
        private FbCommand addMessageCommand;
        /// <summary>
        /// Cached ADDEMAILHASH command from PrepareAddMessageHash; it has a single variant.
        /// </summary>
        private FbCommand addMessageHashCommand;
        /// <summary>
        /// Cached folder-assignment command holding either ADDITEMTOFOLDERFA or ADDITEMTOFOLDER,
        /// whichever the last access mode required.
        /// </summary>
        private FbCommand addItemToFolderCommand;
        /// <summary>
        /// Cached header-browse command used by GetMessage, holding the FA or the plain procedure
        /// according to the last fullAccess value.
        /// </summary>
        private FbCommand getMessageCommand;
        /// <summary>
        /// Cached single-message detail command used by GetDetailedMessage and by the id-array
        /// GetDetailedMessages; GetDetailedMessage resets it to null after disposing it.
        /// </summary>
        private FbCommand getDetailedMessageCommand;
        /// <summary>
        /// Shared slot for five different procedures: PrepareGetDetailedMessages,
        /// PrepareGetBulkMessageUpdates, PrepareGetMessageUpdates, PrepareGetDeletedMessageUpdates
        /// and PrepareGetTagUpdates all store their command here. Each of them rebuilds the command
        /// whenever the stored procedure name is not its own, so alternating between them creates a
        /// new command on every switch.
        /// </summary>
        private FbCommand getDetailedMessagesCommand;
        /// <summary>
        /// Cached folder listing command used by GetFolderMessages.
        /// </summary>
        private FbCommand getFolderMessagesCommand;



        /// <summary>
        /// Cached read-state command used by UpdateReadStatus.
        /// </summary>
        private FbCommand changeReadStateCommand;

        /// <summary>
        /// Timeout copied onto each command built by the Prepare methods and most per-call
        /// commands. The count queries, GetMessageThreads, GetMessagesDS and the parameterless
        /// GetLatestTimeStamp do not set it and keep the driver's default.
        /// </summary>
        private int commandTimeout;

        private bool disposed;

        /// <summary>
        /// Leaves the connection null and the timeout at 0; only the other two constructors set
        /// both, through Init.
        /// </summary>
        public EmailMessage()
            : base()
        {
            sqlConnection = null;
        }


        /// <summary>
        /// Reads the timeout in seconds from the CommandTimeout app setting. It falls back to 120
        /// when the value is missing, not an integer, zero or negative. Example: a missing key
        /// hands TryParse a null string, which fails and leaves 0, so 120 is used; a setting of 45
        /// is used as is.
        /// </summary>
        public EmailMessage(FbConnection connection) 
        {
            int timeout = 0;

            Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommandTimeout"], out timeout);
            if (timeout <= 0)
                timeout = 120;

            Init(connection, timeout);
        }

        /// <summary>
        /// Uses the given timeout with no range check, so a zero or negative value is copied onto
        /// each command unchanged.
        /// </summary>
        public EmailMessage(FbConnection connection, int commandTimeout)
        {
            Init(connection, commandTimeout);
        }

        /// <summary>
        /// Shared by both connection constructors so that field setup lives in one place.
        /// </summary>
        private void Init(FbConnection connection, int commandTimeout)
        {
            sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Finalizer path: calls Dispose(false), which releases nothing because the FbCommand
        /// objects are only disposed when disposing is true.
        /// </summary>
        ~EmailMessage()
        {
            Dispose(false);
        }



        private FbCommand PrepareAddMessage()
        {
            if (addMessageCommand == null)
            {
                addMessageCommand = sqlConnection.CreateCommand();
                addMessageCommand.CommandText = "ADDEMAILMESSAGE";
                addMessageCommand.CommandType = CommandType.StoredProcedure;
                addMessageCommand.CommandTimeout = commandTimeout;

                addMessageCommand.Parameters.Add("@THREAD_ID", FbDbType.Integer);
                addMessageCommand.Parameters.Add("@THREAD_INDEX", FbDbType.VarChar, 500);
                addMessageCommand.Parameters.Add("@DATE", FbDbType.TimeStamp);
                addMessageCommand.Parameters.Add("@RECEIVED_DATE", FbDbType.TimeStamp);
                addMessageCommand.Parameters.Add("@PRIORITY", FbDbType.Integer);
                addMessageCommand.Parameters.Add("@SIZE", FbDbType.Integer);
                addMessageCommand.Parameters.Add("@FULL_SUBJECT", FbDbType.VarChar, 255);
                addMessageCommand.Parameters.Add("@ATTACH_COUNT", FbDbType.Integer);
                addMessageCommand.Parameters.Add("@ENCRYPTED", FbDbType.Char, 1);
                addMessageCommand.Parameters.Add("@SIGNED", FbDbType.Char, 1);
                addMessageCommand.Parameters.Add("@RECIPIENTS", FbDbType.VarChar, 512);
                addMessageCommand.Parameters.Add("@ARCH_DATE", FbDbType.TimeStamp);
                addMessageCommand.Parameters.Add("@MESSAGE_ID", FbDbType.VarChar, 255);
                addMessageCommand.Parameters.Add("@CLEAN_SUBJECT", FbDbType.VarChar, 255);
                addMessageCommand.Parameters.Add("@ID", FbDbType.Integer);

                // The subject, recipient and message-id parameters are sent as UTF-8.
                // @THREAD_INDEX and the one-character flags use the connection's default character
                // set.
                addMessageCommand.Parameters["@FULL_SUBJECT"].Charset = FbCharset.Utf8;
                addMessageCommand.Parameters["@RECIPIENTS"].Charset = FbCharset.Utf8;
                addMessageCommand.Parameters["@MESSAGE_ID"].Charset = FbCharset.Utf8;
                addMessageCommand.Parameters["@CLEAN_SUBJECT"].Charset = FbCharset.Utf8;

                // The procedure fills @ID with the id of the inserted row; AddMessage reads it
                // back after execution.
                addMessageCommand.Parameters["@ID"].Direction = ParameterDirection.Output;
            }

            return addMessageCommand;
        }

        private FbCommand PrepareGetMessage(bool fullAccess)
        {
            // The two mode clauses exclude each other: for full access only the FA name counts as
            // a match, otherwise only the plain name does. Every Prepare method with a fullAccess
            // flag uses this same test.
            if (getMessageCommand == null || 
                (getMessageCommand.CommandText.CompareTo("BROWSEEMAILMESSAGEHEADERSFA") != 0 && (fullAccess)) ||
                (getMessageCommand.CommandText.CompareTo("BROWSEEMAILMESSAGEHEADERS") != 0 && (!fullAccess))
                )
            {
                // A fresh command is created so that the parameter set matches the chosen
                // procedure: @HASH for the FA variant, @HASHLIST for the plain one.
                getMessageCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getMessageCommand.CommandText = "BROWSEEMAILMESSAGEHEADERSFA";
                    getMessageCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getMessageCommand.CommandText = "BROWSEEMAILMESSAGEHEADERS";
                    getMessageCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getMessageCommand.CommandType = CommandType.StoredProcedure;
                getMessageCommand.CommandTimeout = commandTimeout;
                // @ID is added after the access parameter in both branches; callers always address
                // parameters by name, so the order does not matter to them.
                getMessageCommand.Parameters.Add("@ID", FbDbType.Integer);
            }

            return getMessageCommand;
        }

        /// <summary>
        /// Same cache-and-rebuild logic as PrepareGetMessage, for the single detailed-header
        /// procedure GETDETAILEDEMAILMESSAGEHDR with or without the FA suffix.
        /// </summary>
        private FbCommand PrepareGetDetailedMessage(bool fullAccess)
        {
            if (getDetailedMessageCommand == null ||
                (getDetailedMessageCommand.CommandText.CompareTo("GETDETAILEDEMAILMESSAGEHDRFA") != 0 && (fullAccess)) ||
                (getDetailedMessageCommand.CommandText.CompareTo("GETDETAILEDEMAILMESSAGEHDR") != 0 && (!fullAccess))
                )
            {
                getDetailedMessageCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessageCommand.CommandText = "GETDETAILEDEMAILMESSAGEHDRFA";
                    getDetailedMessageCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessageCommand.CommandText = "GETDETAILEDEMAILMESSAGEHDR";
                    getDetailedMessageCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessageCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessageCommand.CommandTimeout = commandTimeout;
                getDetailedMessageCommand.Parameters.Add("@ID", FbDbType.Integer);
            }

            return getDetailedMessageCommand;
        }


        /// <summary>
        /// Builds the folder listing command for either access mode. Besides the access parameter,
        /// it carries the user, folder, sort column and paging inputs that GetFolderMessages sets
        /// on each call.
        /// </summary>
        private FbCommand PrepareGetFolderMessages(bool fullAccess)
        {
           
            if (getFolderMessagesCommand == null ||
                (getFolderMessagesCommand.CommandText.CompareTo("BROWSEMESSAGESTAGSFA") != 0 && (fullAccess)) ||
                (getFolderMessagesCommand.CommandText.CompareTo("BROWSEMESSAGESTAGS") != 0 && (!fullAccess))
                )
            {
                getFolderMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getFolderMessagesCommand.CommandText = "BROWSEMESSAGESTAGSFA";
                    getFolderMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getFolderMessagesCommand.CommandText = "BROWSEMESSAGESTAGS";
                    getFolderMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getFolderMessagesCommand.CommandType = CommandType.StoredProcedure;
                getFolderMessagesCommand.CommandTimeout = commandTimeout;
                getFolderMessagesCommand.Parameters.Add("@USERGUID", FbDbType.VarChar, 4000);
                // Only @USERGUID is sent as UTF-8; @FOLDERID uses the default character set.
                getFolderMessagesCommand.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
                getFolderMessagesCommand.Parameters.Add("@FOLDERID", FbDbType.VarChar, 7000);
                getFolderMessagesCommand.Parameters.Add("@SORTCOLUMN", FbDbType.Integer);
                getFolderMessagesCommand.Parameters.Add("@STARTROWINDEX", FbDbType.Integer);
                getFolderMessagesCommand.Parameters.Add("@MAXROWS", FbDbType.Integer);
            }

            return getFolderMessagesCommand;
        }

        private FbCommand PrepareGetDetailedMessages(bool fullAccess)
        {
            if (getDetailedMessagesCommand == null ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETDETAILEDEMAILMESSAGESHDRFA") != 0 && (fullAccess)) ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETDETAILEDEMAILMESSAGESHDR") != 0 && (!fullAccess))
                )
            {
                getDetailedMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessagesCommand.CommandText = "GETDETAILEDEMAILMESSAGESHDRFA";
                    getDetailedMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessagesCommand.CommandText = "GETDETAILEDEMAILMESSAGESHDR";
                    getDetailedMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessagesCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessagesCommand.CommandTimeout = commandTimeout;
                getDetailedMessagesCommand.Parameters.Add("@START", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@END", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return getDetailedMessagesCommand;
        }

        private FbCommand PrepareGetBulkMessageUpdates(bool fullAccess)
        {
            if (getDetailedMessagesCommand == null ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESHEADERSFA") != 0 && (fullAccess)) ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESHEADERS") != 0 && (!fullAccess))
                )
            {
                getDetailedMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessagesCommand.CommandText = "GETBULKMESSAGEUPDATESHEADERSFA";
                    getDetailedMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessagesCommand.CommandText = "GETBULKMESSAGEUPDATESHEADERS";
                    getDetailedMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessagesCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessagesCommand.CommandTimeout = commandTimeout;
                getDetailedMessagesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@ENDTS", FbDbType.BigInt);
                // The date parameters receive DBNull when the caller gives no date, as
                // GetDetailedMessages does.
                getDetailedMessagesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                getDetailedMessagesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
                getDetailedMessagesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
            }

            return getDetailedMessagesCommand;
        }

        /// <summary>
        /// Shared-slot variant for incremental message updates. It takes a start timestamp, a row
        /// limit, a transaction time frame and optional date bounds, and is the first of three
        /// queries in the incremental GetDetailedMessages overload.
        /// </summary>
        private FbCommand PrepareGetMessageUpdates(bool fullAccess)
        {
            if (getDetailedMessagesCommand == null ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETMESSAGEUPDATESHDRFA") != 0 && (fullAccess)) ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETMESSAGEUPDATESHDR") != 0 && (!fullAccess))
                )
            {
                getDetailedMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessagesCommand.CommandText = "GETMESSAGEUPDATESHDRFA";
                    getDetailedMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessagesCommand.CommandText = "GETMESSAGEUPDATESHDR";
                    getDetailedMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessagesCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessagesCommand.CommandTimeout = commandTimeout;
                getDetailedMessagesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
                getDetailedMessagesCommand.Parameters.Add("@TXTIMEFRAME", FbDbType.Integer);
                getDetailedMessagesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                getDetailedMessagesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
            }

            return getDetailedMessagesCommand;
        }

        private FbCommand PrepareGetDeletedMessageUpdates(bool fullAccess)
        {
            if (getDetailedMessagesCommand == null ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETDELETEDMESSAGEUPDATESFA") != 0 && (fullAccess)) ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETDELETEDMESSAGEUPDATES") != 0 && (!fullAccess))
                )
            {
                getDetailedMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessagesCommand.CommandText = "GETDELETEDMESSAGEUPDATESFA";
                    getDetailedMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessagesCommand.CommandText = "GETDELETEDMESSAGEUPDATES";
                    getDetailedMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessagesCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessagesCommand.CommandTimeout = commandTimeout;
                getDetailedMessagesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
                getDetailedMessagesCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                getDetailedMessagesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
            }

            return getDetailedMessagesCommand;
        }

        /// <summary>
        /// Shared-slot variant for tag updates, with the same inputs as the deleted-message query.
        /// The incremental GetDetailedMessages overload calls it last, so the slot holds this
        /// procedure afterward.
        /// </summary>
        private FbCommand PrepareGetTagUpdates(bool fullAccess)
        {
            if (getDetailedMessagesCommand == null ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETTAGUPDATESFA") != 0 && (fullAccess)) ||
                (getDetailedMessagesCommand.CommandText.CompareTo("GETTAGUPDATES") != 0 && (!fullAccess))
                )
            {
                getDetailedMessagesCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getDetailedMessagesCommand.CommandText = "GETTAGUPDATESFA";
                    getDetailedMessagesCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getDetailedMessagesCommand.CommandText = "GETTAGUPDATES";
                    getDetailedMessagesCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }

                getDetailedMessagesCommand.CommandType = CommandType.StoredProcedure;
                getDetailedMessagesCommand.CommandTimeout = commandTimeout;
                getDetailedMessagesCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
                getDetailedMessagesCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
                getDetailedMessagesCommand.Parameters.Add("@STARTDATE", FbDbType.TimeStamp);
                getDetailedMessagesCommand.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
            }

            return getDetailedMessagesCommand;
        }

        /// <summary>
        /// Builds the ADDEMAILHASH command once. It has no access-mode variants, so only a null
        /// field causes a rebuild.
        /// </summary>
        private FbCommand PrepareAddMessageHash()
        {
            if (addMessageHashCommand == null)
            {
                addMessageHashCommand = sqlConnection.CreateCommand();
                addMessageHashCommand.CommandText = "ADDEMAILHASH";
                addMessageHashCommand.CommandType = CommandType.StoredProcedure;
                addMessageHashCommand.CommandTimeout = commandTimeout;
                addMessageHashCommand.Parameters.Add("@MSGID", FbDbType.BigInt);
                addMessageHashCommand.Parameters.Add("@MSGDATE", FbDbType.TimeStamp);
                // @MSGHASH is a fixed 64-character field, and AddMessageHash passes that size to
                // Globals.Truncate.
                addMessageHashCommand.Parameters.Add("@MSGHASH", FbDbType.Char, 64);
            }

            return addMessageHashCommand;
        }

        private FbCommand PrepareChangeReadState(bool fullAccess)
        {
            if (changeReadStateCommand == null ||
                (changeReadStateCommand.CommandText.CompareTo("CHANGEREADSTATEFA") != 0 && (fullAccess)) ||
                (changeReadStateCommand.CommandText.CompareTo("CHANGEREADSTATE") != 0 && (!fullAccess))
                )
            {
                changeReadStateCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    changeReadStateCommand.CommandText = "CHANGEREADSTATEFA";
                    changeReadStateCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    changeReadStateCommand.CommandText = "CHANGEREADSTATE";
                    changeReadStateCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }


                changeReadStateCommand.CommandType = CommandType.StoredProcedure;
                changeReadStateCommand.CommandTimeout = commandTimeout;
                changeReadStateCommand.Parameters.Add("@TAGID", FbDbType.BigInt);
                changeReadStateCommand.Parameters.Add("@MSGID", FbDbType.BigInt);
                changeReadStateCommand.Parameters.Add("@UNREAD", FbDbType.Char, 1);
            }

            return changeReadStateCommand;
        }

        private FbCommand PrepareAddItemToFolder(bool fullAccess)
        {
            if (addItemToFolderCommand == null ||
                (addItemToFolderCommand.CommandText.CompareTo("ADDITEMTOFOLDERFA") != 0 && (fullAccess)) ||
                (addItemToFolderCommand.CommandText.CompareTo("ADDITEMTOFOLDER") != 0 && (!fullAccess))
                )
            {
                addItemToFolderCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    addItemToFolderCommand.CommandText = "ADDITEMTOFOLDERFA";
                    addItemToFolderCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    addItemToFolderCommand.CommandText = "ADDITEMTOFOLDER";
                    addItemToFolderCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }


                addItemToFolderCommand.CommandType = CommandType.StoredProcedure;
                addItemToFolderCommand.CommandTimeout = commandTimeout;
                addItemToFolderCommand.Parameters.Add("@MSGID", FbDbType.BigInt);
                addItemToFolderCommand.Parameters.Add("@TAGID", FbDbType.BigInt);
                addItemToFolderCommand.Parameters.Add("@ITEMKEY", FbDbType.Char, 44);
                addItemToFolderCommand.Parameters.Add("@CONTAINERKEY", FbDbType.Char, 44);
                addItemToFolderCommand.Parameters.Add("@ADDMSGFOLDER", FbDbType.Char, 1);
                addItemToFolderCommand.Parameters.Add("@UNREAD", FbDbType.Char, 1);
            }

            return addItemToFolderCommand;
        }



        /// <summary>
        /// Copies the dictionary values into a new array in ascending key order, the order
        /// SortedDictionary enumerates in, so results come out sorted by message id. An empty
        /// dictionary gives a zero-length array, not null.
        /// </summary>
        private DeletedMessage[] ConvertToArray(SortedDictionary<int, DeletedMessage> messages)
        {
            DeletedMessage[] newMessages = new DeletedMessage[messages.Count];
            messages.Values.CopyTo(newMessages, 0);

            return newMessages;

        }

        /// <summary>
        /// Same copy for tag updates, ordered by message id.
        /// </summary>
        private TagUpdate[] ConvertToArray(SortedDictionary<int, TagUpdate> messages)
        {
            TagUpdate[] newMessages = new TagUpdate[messages.Count];
            messages.Values.CopyTo(newMessages, 0);

            return newMessages;

        }

        /// <summary>
        /// Same copy for new messages. Callers run it again after each enrichment step. The arrays
        /// hold references to the same message objects, so collections assigned later also show
        /// through arrays made earlier.
        /// </summary>
        private GenericMessage[] ConvertToArray(SortedDictionary<int, GenericMessage> messages)
        {
            GenericMessage[] newMessages = new GenericMessage[messages.Count];
            messages.Values.CopyTo(newMessages, 0);

            return newMessages;

        }




        /// <summary>
        /// With disposing true, disposes each cached command that has been built. With false, the
        /// finalizer path, it touches nothing, because the commands are managed objects that may
        /// already have been finalized. The connection is left alone in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (addMessageCommand != null)
                    addMessageCommand.Dispose();
                if (getMessageCommand != null)
                    getMessageCommand.Dispose();
                if (getDetailedMessageCommand != null)
                    getDetailedMessageCommand.Dispose();
                if (getDetailedMessagesCommand != null)
                    getDetailedMessagesCommand.Dispose();
                if (addMessageHashCommand != null)
                    addMessageHashCommand.Dispose();
                if (changeReadStateCommand != null)
                    changeReadStateCommand.Dispose();
                if (addItemToFolderCommand != null)
                    addItemToFolderCommand.Dispose();
            }
        }

        public int AddMessage(
            int id,
            int threadId,
            string threadIndex,
            DateTime date,
            DateTime receivedDate,
            int priority,
            int size,
            string fullSubject,
            int attachmentsCount,
            Boolean encrypted,
            Boolean signed,
            string recipients,
            DateTime? archiveDate,
            string messageId,
            string cleanSubject,
            FbTransaction transaction
            )
        {
            int messageIdUsed = 0;

            FbCommand command = PrepareAddMessage();

            if (transaction != null)
                command.Transaction = transaction;

            command.Parameters["@THREAD_ID"].Value = threadId;
            command.Parameters["@THREAD_INDEX"].Value = Globals.Truncate(threadIndex, command.Parameters["@THREAD_INDEX"].Size);
            command.Parameters["@DATE"].Value = date;
            command.Parameters["@RECEIVED_DATE"].Value = receivedDate;
            command.Parameters["@PRIORITY"].Value = priority;
            command.Parameters["@SIZE"].Value = size;
            command.Parameters["@FULL_SUBJECT"].Value = Globals.Truncate(fullSubject, command.Parameters["@FULL_SUBJECT"].Size);
            command.Parameters["@ATTACH_COUNT"].Value = attachmentsCount;
            command.Parameters["@ENCRYPTED"].Value = (encrypted) ? '1' : '0';
            command.Parameters["@SIGNED"].Value = (signed) ? '1' : '0';
            command.Parameters["@RECIPIENTS"].Value = Globals.Truncate(recipients, command.Parameters["@RECIPIENTS"].Size);

            // A missing archive date is replaced with the local current time, so @ARCH_DATE is
            // always set for the inserted row.
            if (archiveDate.HasValue)
            {
                command.Parameters["@ARCH_DATE"].Value = archiveDate.Value;
            }
            else
            {
                command.Parameters["@ARCH_DATE"].Value = DateTime.Now;
            }



            command.Parameters["@MESSAGE_ID"].Value = Globals.Truncate(messageId, command.Parameters["@MESSAGE_ID"].Size);
            command.Parameters["@CLEAN_SUBJECT"].Value = Globals.Truncate(cleanSubject, command.Parameters["@CLEAN_SUBJECT"].Size);

            // Runs the procedure; the output parameter only holds the new id after this returns.
            command.ExecuteNonQuery();

            // The unboxing cast needs an integer: a DBNull from the procedure would make it throw
            // InvalidCastException.
            messageIdUsed = (int)command.Parameters["@ID"].Value;

            return messageIdUsed;
        }

        public void AddMessageHash(int messageId, DateTime messageDate, byte[] messageHash, FbTransaction transaction)
        {
            FbCommand command = PrepareAddMessageHash();

            if (transaction != null)
                command.Transaction = transaction;

            command.Parameters["@MSGID"].Value = messageId;
            command.Parameters["@MSGDATE"].Value = messageDate;
            command.Parameters["@MSGHASH"].Value = Globals.Truncate(Encoding.UTF8.GetString(messageHash), command.Parameters["@MSGHASH"].Size);

            command.ExecuteNonQuery();
        }


        /// <summary>
        /// Sets the read flag of one message within one tag through CHANGEREADSTATE or its FA
        /// variant.
        /// </summary>
        public void UpdateReadStatus(int messageId, int tagId, bool read, AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = PrepareChangeReadState(fullAccess);

            // Full access identifies the caller by the first token alone, converted with ToInt64,
            // so an empty token array throws IndexOutOfRangeException here. Limited access turns
            // every token into one hash-list string through Utils.TokensToHashList and passes it
            // through Globals.Truncate with the 7000-character parameter size. The same pattern
            // appears in every token-based method below.
            if (fullAccess)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }


            command.Parameters["@TAGID"].Value = tagId;
            command.Parameters["@MSGID"].Value = messageId;
            // The procedure takes an unread flag, so the value is inverted: read true sends "0"
            // and read false sends "1".
            command.Parameters["@UNREAD"].Value = (read) ? "0" : "1";


            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Links a message and an item key to a tag and container through ADDITEMTOFOLDER or its FA
        /// variant, inside the given transaction when one is passed.
        /// </summary>
        public void AddItemToFolder(int? messageId, int tagId, string itemKey, string containerKey, bool addMsgFolder, bool read, AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
        {
            FbCommand command = PrepareAddItemToFolder(fullAccess);

            if (transaction != null)
                command.Transaction = transaction;

            if (fullAccess)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }

            // A null messageId becomes DBNull, so the procedure sees SQL NULL for @MSGID rather
            // than 0.
            if (messageId.HasValue)
            {
                command.Parameters["@MSGID"].Value = messageId;
            }
            else
            {
                command.Parameters["@MSGID"].Value = DBNull.Value;
            }

            command.Parameters["@TAGID"].Value = tagId;
            command.Parameters["@ITEMKEY"].Value = Globals.Truncate(itemKey, command.Parameters["@ITEMKEY"].Size);
            command.Parameters["@CONTAINERKEY"].Value = Globals.Truncate(containerKey, command.Parameters["@CONTAINERKEY"].Size);
            // Both flags are one-character strings: addMsgFolder true sends "1", and @UNREAD is
            // the inverse of read, as in UpdateReadStatus.
            command.Parameters["@ADDMSGFOLDER"].Value = (addMsgFolder) ? "1" : "0"; ;
            command.Parameters["@UNREAD"].Value = (read) ? "0" : "1";


            command.ExecuteNonQuery();
            
        }


        /// <summary>
        /// Counts messages per name and user across everything visible to one full-access token,
        /// using CALCULATEMESSAGESTOTAL. The command is created and disposed within the call, and
        /// an empty result gives an empty array.
        /// </summary>
        public MessagesCount[] GetMessagesCountAll(AdaToken faToken)
        {
            List<MessagesCount> newMessagesCount = new List<MessagesCount>();

            Trace.WriteLine("(FB) GetMessagesCountAll()", "EmailMessageGateway");


            FbCommand command = null;

            try
            {
                command = sqlConnection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "CALCULATEMESSAGESTOTAL";
                command.Parameters.Add("@HASH", FbDbType.BigInt);
                command.Parameters["@HASH"].Value = faToken.ToInt64();

                // SingleResult tells the reader that only the first result set is needed.
                using (FbDataReader rdr = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    // Column ordinals are looked up once before the loop and reused for every row.
                    if (rdr.HasRows)
                    {
                        int posName = rdr.GetOrdinal("NAME");
                        int posCount = rdr.GetOrdinal("COUNTER");
                        int posUser = rdr.GetOrdinal("USERNAME");


                        while (rdr.Read())
                        {
                            // COUNTER, NAME and USERNAME are read without null checks here, so a
                            // NULL in any of them throws. The per-owner overload below maps a NULL
                            // COUNTER to 0.
                            MessagesCount mc = new MessagesCount(
                                rdr.GetString(posName),
                                rdr.GetString(posUser),
                                rdr.GetInt32(posCount)
                                );

                            newMessagesCount.Add(mc);
                        }
                    }
                }

                Trace.WriteLine("(FB) GetMessagesCountAll. Counts retrieved: " + newMessagesCount.Count, "EmailMessageGateway");

                return newMessagesCount.ToArray();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// Counts messages per name and user for the owners behind the token list, sent as one hash
        /// list to CALCULATEMESSAGESBYOWNERS. A null token array throws at the trace line before
        /// any query runs.
        /// </summary>
        public MessagesCount[] GetMessagesCount(AdaToken[] tokens)
        {
            List<MessagesCount> newMessagesCount = new List<MessagesCount>();

            Trace.WriteLine("(FB) GetMessagesCount, tokens passed: " + tokens.Length, "EmailMessageGateway");


            FbCommand command = null;

            try
            {
                command = sqlConnection.CreateCommand();
                command.CommandText = "CALCULATEMESSAGESBYOWNERS";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);

                using (FbDataReader rdr = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    if (rdr.HasRows)
                    {
                        int posName = rdr.GetOrdinal("NAME");
                        int posCount = rdr.GetOrdinal("COUNTER");
                        int posUser = rdr.GetOrdinal("USERNAME");


                        while (rdr.Read())
                        {
                            // A NULL COUNTER becomes 0 instead of throwing.
                            MessagesCount mc = new MessagesCount(
                                rdr.GetString(posName),
                                rdr.GetString(posUser),
                                rdr.IsDBNull(posCount) ? 0 : rdr.GetInt32(posCount)
                                );

                            newMessagesCount.Add(mc);
                        }
                    }
                }

                Trace.WriteLine("(FB) GetMessagesCount. Counts retrieved: " + newMessagesCount.Count, "EmailMessageGateway");

                return newMessagesCount.ToArray();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }


        /// <summary>
        /// Returns the message count for one email address under one token. CALCULATEMESSAGES is
        /// run with ExecuteScalar, which reads the first column of the first row.
        /// </summary>
        public int GetMessagesCount(string email, AdaToken token)
        {

            int msgCount = 0;

            Trace.WriteLine("(FB) GetMessagesCount. Email: " + email, "EmailMessageGateway");

            FbCommand command = null;

            try
            {
                command = sqlConnection.CreateCommand();
                command.CommandText = "CALCULATEMESSAGES";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@HASH", FbDbType.BigInt);
                command.Parameters["@HASH"].Value = token.ToInt64();
                command.Parameters.Add("@EMAIL", FbDbType.VarChar, 255);
                command.Parameters["@EMAIL"].Charset = FbCharset.Utf8;
                command.Parameters["@EMAIL"].Value = email;

                Object result = command.ExecuteScalar();

                // Both null (no row at all) and DBNull (a NULL value) give 0. Any other value is
                // unboxed as int, so the procedure must return an INTEGER.
                if (result != DBNull.Value && result != null)
                {
                    msgCount = (int)result;
                }
                else
                {
                    msgCount = 0;
                }
                Trace.WriteLine("(FB) GetMessagesCount. Count: " + msgCount, "EmailMessageGateway");
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return msgCount;
        }


        /// <summary>
        /// Returns one page of message threads plus the total thread count, through BROWSETHREADS
        /// or BROWSETHREADSFA. The procedure mixes two kinds of rows: thread rows, whose
        /// TOTAL_THREADS column is NULL, and a row whose TOTAL_THREADS is set and which only
        /// supplies total. total stays 0 when no such row arrives.
        /// </summary>
        public MessageThread[] GetMessageThreads(int pageNo, int count, AdaToken[] tokens, bool fullAccess, out int total)
        {
            total = 0;

            FbCommand command = null;

            List<MessageThread> newThread = new List<MessageThread>();

            try
            {
                command = sqlConnection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetMessageThreads - FA. pageNo: " + pageNo +
                        ", count: " + count, "EmailMessageGateway");

                    command.CommandText = "BROWSETHREADSFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = tokens[0].ToInt64();
                }
                else
                {
                    Trace.WriteLine("(FB) GetMessageThreads. Tokens passed: " + tokens.Length +
                        ", pageNo: " + pageNo +
                        ", count: " + count, "EmailMessageGateway");

                    command.CommandText = "BROWSETHREADS";
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                // The paging values go to the procedure without adjustment or validation.
                command.Parameters.Add("@PAGE_NO", FbDbType.Integer);
                command.Parameters.Add("@PAGE_SIZE", FbDbType.Integer);

                command.Parameters["@PAGE_NO"].Value = pageNo;
                command.Parameters["@PAGE_SIZE"].Value = count;


                using (FbDataReader rdr = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    if (rdr.HasRows)
                    {
                        int posTotal = rdr.GetOrdinal("TOTAL_THREADS");
                        int posId = rdr.GetOrdinal("THREADID");
                        int posTopic = rdr.GetOrdinal("TOPIC");
                        int posArcTopic = rdr.GetOrdinal("ARCTHREADTOPIC");
                        int posCount = rdr.GetOrdinal("COUNTER");
                        int posDate = rdr.GetOrdinal("LASTDATE");

                        while (rdr.Read())
                        {
                            // Example: rows with TOTAL_THREADS NULL, NULL and 42 give two threads
                            // and total = 42. If several count rows came back, the last one read
                            // would win.
                            if (rdr.IsDBNull(posTotal))
                            {
                                // The topic prefers ARCTHREADTOPIC, then TOPIC, then an empty
                                // string. THREADID, COUNTER and LASTDATE are read without null
                                // checks.
                                MessageThread mc = new MessageThread(
                                    rdr.GetInt32(posId),
                                    string.Empty,
                                    rdr.IsDBNull(posArcTopic) ? (rdr.IsDBNull(posTopic) ? string.Empty : rdr.GetString(posTopic)) : rdr.GetString(posArcTopic),
                                    rdr.GetInt32(posCount),
                                    rdr.GetDateTime(posDate)
                                );

                                newThread.Add(mc);
                            }
                            else
                            {
                                total = rdr.GetInt32(posTotal);
                            }
                        }
                    }
                }

                Trace.WriteLine("(FB) GetMessageThreads. Threads retrieved: " + newThread.Count, "EmailMessageGateway");
                Trace.WriteLine("(FB) GetMessageThreads. Total threads: " + total, "EmailMessageGateway");

                return newThread.ToArray();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }


        /// <summary>
        /// Fills a typed MessageDataSet with the messages of one thread, filtered by user, tag type
        /// and tag name, through BROWSEMESSAGES or BROWSEMESSAGESFA. It uses an FbDataAdapter
        /// instead of a reader.
        /// </summary>
        public MessageDataSet GetMessagesDS(
            int threadId, 
            string threadIndex, 
            string userGuid,
            int tagType, 
            string tagName, 
            AdaToken[] tokens,
            bool fullAccess
            )
        {
            FbCommand command = null;

            MessageDataSet newMessagesCollection = new MessageDataSet();
            // Constraints are off while the adapter fills the table, so rows load without per-row
            // constraint checks; they are switched back on after Fill.
            newMessagesCollection.EnforceConstraints = false;

            try
            {
                command = sqlConnection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetMessagesDSFA. ThreadID:" + threadId, "EmailMessageGateway");

                    command.CommandText = "BROWSEMESSAGESFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = tokens[0].ToInt64();
                }
                else
                {
                    Trace.WriteLine("(FB) GetMessagesDS. ThreadID:" + threadId + ", tokens passed: " + tokens.Length, "EmailMessageGateway");

                    command.CommandText = "BROWSEMESSAGES";
                
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters.Add("@THREAD_ID", FbDbType.Integer);
                command.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                command.Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                command.Parameters.Add("@TAGNAME", FbDbType.VarChar, 100);
                command.Parameters.Add("@THREAD_INDEX", FbDbType.VarChar, 44);

                command.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
                command.Parameters["@TAGNAME"].Charset = FbCharset.Utf8;

                command.Parameters["@THREAD_ID"].Value = threadId;
                // A null or empty thread index is sent as SQL NULL instead of an empty string.
                if (string.IsNullOrEmpty(threadIndex))
                {
                    command.Parameters["@THREAD_INDEX"].Value = DBNull.Value;
                }
                else
                {


                    command.Parameters["@THREAD_INDEX"].Value = Globals.Truncate(threadIndex, command.Parameters["@THREAD_INDEX"].Size);
                }
                command.Parameters["@USERGUID"].Value = userGuid;
                command.Parameters["@TAGTYPE"].Value = tagType;
                command.Parameters["@TAGNAME"].Value = tagName;


                using (FbDataAdapter adapter = new FbDataAdapter(command))
                {
                    adapter.Fill(newMessagesCollection.MessageDataTable);
                    // Turning constraints back on validates all loaded rows at once. A violation
                    // throws ConstraintException, which reaches the caller after the finally block
                    // has disposed the command.
                    newMessagesCollection.EnforceConstraints = true;
                }

                Trace.WriteLine("(FB) GetMessagesDS. Messages retrieved: " + newMessagesCollection.MessageDataTable.Count, "EmailMessageGateway");


                return newMessagesCollection;
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            
        }

        /// <summary>
        /// Loads one message header, then its addresses, attachments and owners through helper
        /// gateways on the same connection. It returns null when the header query yields no row,
        /// and reads only the first row when it yields several.
        /// </summary>
        public Message GetMessage(int messageId, AdaToken[] tokens, bool fullAccess)
        {
            // The header command comes from the cache and is not disposed here, so it stays
            // available for the next GetMessage call.
            FbCommand command = PrepareGetMessage(fullAccess);

            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            Message newMessage = null;

            try
            {



                // Full access sends the first token's 64-bit value; limited access sends the whole
                // token list as a hash list.
                if (fullAccess)
                {
                    command.Parameters["@HASH"].Value = tokens[0].ToInt64();
                }
                else
                {
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@ID"].Value = messageId;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    // Returning inside the using block still runs the finally below; no helpers
                    // exist yet at that point.
                    if (!rdr.Read())
                    {
                        Trace.WriteLine("Warning: (FB) GetMessage. Message not found", "EmailMessageGateway");
                        return null;
                    }


                    int msgId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                    // A missing THREADID or PARENTID becomes 0.
                    int pId = (!rdr.IsDBNull(rdr.GetOrdinal("THREADID"))) ? rdr.GetInt32(rdr.GetOrdinal("THREADID")) : 0;
                    int parentId = (!rdr.IsDBNull(rdr.GetOrdinal("PARENTID"))) ? rdr.GetInt32(rdr.GetOrdinal("PARENTID")) : 0;
                    // The sent date falls back to ARCHDATE when DT is NULL. The received date on
                    // the next line falls back first to DT and then to ARCHDATE. Example: with
                    // RECEIVEDDATE and DT both NULL, both values equal ARCHDATE, which is read
                    // without a null check.
                    DateTime dt = (!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                    DateTime rDt = (!rdr.IsDBNull(rdr.GetOrdinal("RECEIVEDDATE"))) ? rdr.GetDateTime(rdr.GetOrdinal("RECEIVEDDATE")) : ((!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE")));
                    DateTime arcDt = rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                    // ENCRYPTED and SIGNED are one-character columns. Only the exact string "1"
                    // counts as true, and a NULL value throws from GetString.
                    int encrypted = (rdr.GetString(rdr.GetOrdinal("ENCRYPTED")).CompareTo("1") == 0) ? 1 : 0;
                    int signed = (rdr.GetString(rdr.GetOrdinal("SIGNED")).CompareTo("1") == 0) ? 1 : 0;
                    // PRIORITY is read with GetInt16 and widened to int, while TS is read as a
                    // 64-bit value.
                    int priority = rdr.GetInt16(rdr.GetOrdinal("PRIORITY"));
                    string sub = (!rdr.IsDBNull(rdr.GetOrdinal("SUBJECT"))) ? rdr.GetString(rdr.GetOrdinal("SUBJECT")) : String.Empty;
                    string msgIdInet = (!rdr.IsDBNull(rdr.GetOrdinal("INETMESSAGEID"))) ? rdr.GetString(rdr.GetOrdinal("INETMESSAGEID")) : string.Empty;
                    int size = rdr.GetInt32(rdr.GetOrdinal("SIZE"));
                    long time_stamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
                    // RULEID stays null rather than empty when the column is NULL, unlike the text
                    // columns above.
                    string ruleId = (rdr.IsDBNull(rdr.GetOrdinal("RULEID"))) ? null : rdr.GetString(rdr.GetOrdinal("RULEID"));

                    newMessage = new Message(
                        msgId,
                        pId,
                        parentId,
                        dt,
                        rDt,
                        arcDt,
                        encrypted != 0,
                        signed != 0,
                        priority,
                        sub,
                        msgIdInet,
                        size,
                        time_stamp,
                        ruleId);

                    // The address helper gets only the connection, while the attachment helper
                    // below also receives commandTimeout.
                    emailAddress = new EmailAddress(sqlConnection);

                    // The helper queries run while the header reader is still open on the same
                    // connection, and they use the requested messageId rather than the MSGID read
                    // from the row.
                    newMessage.AddressCollection = emailAddress.GetAddressCollection(messageId, tokens, fullAccess);

                    // An empty address list is only traced; the message is still returned.
                    if (newMessage.AddressCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No addresses found", "EmailMessageGateway");
                    }

                    emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                    newMessage.AttachmentCollection = emailAttachment.GetAttachments(messageId, tokens, fullAccess);

                    if (newMessage.AttachmentCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No attachments found", "EmailMessageGateway");
                    }

                    // The same EmailAddress instance serves both the address and the owner
                    // lookups.
                    newMessage.OwnersCollection = emailAddress.GetOwnerCollection(messageId, tokens, fullAccess);

                    if (newMessage.OwnersCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No primary owners found", "EmailMessageGateway");
                    }

                }

                Trace.WriteLine("(FB) GetMessage. Ready", "EmailMessageGateway");




            }
            finally
            {
                // The helpers are disposed on every path, including the not-found return and
                // exceptions; the cached header command is not disposed.
                if (emailAddress != null)
                    emailAddress.Dispose();

                if (emailAttachment != null)
                    emailAttachment.Dispose();

            }

            return newMessage;
        }


        /// <summary>
        /// Hands the ids of messages chosen by GETRETENTIONEMAILMESSAGES for an archive date and
        /// retention rule to callback, one call per row, and returns how many ids were handed on.
        /// Each call also says whether to use a distributed or a local transaction, according to
        /// distributedTransactions.
        /// </summary>
        public int GetMessages(DateTime archiveDate, string retentionRuleGuid, bool distributedTransactions, RetainMessageDelegate callback)
        {
            FbCommand command = null;

            int processedMessages = 0;

            try
            {
                command = sqlConnection.CreateCommand();

                command.CommandText = "GETRETENTIONEMAILMESSAGES";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = commandTimeout;
                command.Parameters.Add("@ARCHIVEDATE", FbDbType.TimeStamp);
                command.Parameters.Add("@RULEGUID", FbDbType.VarChar, 255);

                command.Parameters["@ARCHIVEDATE"].Value = archiveDate;
                command.Parameters["@RULEGUID"].Value = retentionRuleGuid;

                // The reader stays open while each callback runs, so any work the callback does on
                // this same connection happens while the result set is still being read.
                using (FbDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        int posMessageId = rdr.GetOrdinal("MSGID");

                        while (rdr.Read())
                        {
                            callback.Invoke(rdr.GetInt32(posMessageId),
                                distributedTransactions ? TransactionType.Distibuted : TransactionType.Local);
                            // The count only grows after the callback returns. An exception from
                            // the callback ends the loop and propagates, so no count is returned.
                            processedMessages++;
                        }
                    }
                }
            }
            finally
            {

                command.Dispose();
            }

            return processedMessages;
        }

        /// <summary>
        /// Same retention query as the overload above, but each id is handed to callback together
        /// with the source and destination ids. Here the command is only disposed when it was
        /// created.
        /// </summary>
        public int GetMessages(DateTime archiveDate, string retentionRuleGuid, Guid source, Guid destination, RetainMessageBetweenDBsDelegate callback)
        {
            FbCommand command = null;

            int processedMessages = 0;

            try
            {
                command = sqlConnection.CreateCommand();

                command.CommandText = "GETRETENTIONEMAILMESSAGES";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = commandTimeout;
                command.Parameters.Add("@ARCHIVEDATE", FbDbType.TimeStamp);
                command.Parameters.Add("@RULEGUID", FbDbType.VarChar, 255);

                command.Parameters["@ARCHIVEDATE"].Value = archiveDate;
                command.Parameters["@RULEGUID"].Value = retentionRuleGuid;

                using (FbDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        int posMessageId = rdr.GetOrdinal("MSGID");

                        while (rdr.Read())
                        {
                            callback.Invoke(source, destination, rdr.GetInt32(posMessageId));
                            processedMessages++;
                        }
                    }
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return processedMessages;
        }


        /// <summary>
        /// Returns the current value of generator GEN_TS without advancing it, because GEN_ID with
        /// an increment of 0 only reads the generator. RDB$DATABASE is Firebird's single-row system
        /// table, so exactly one value comes back.
        /// </summary>
        public long GetLatestTimeStamp()
        {
            long timeStamp = 0;

            FbCommand command = null;

            try
            {
                command = new FbCommand("SELECT GEN_ID(GEN_TS,  0) FROM RDB$DATABASE;", sqlConnection);
                command.CommandType = CommandType.Text;

                Object result = command.ExecuteScalar();

                // A DBNull result gives 0; any other value is unboxed as long, matching the 64-bit
                // generator.
                if (result != DBNull.Value)
                {
                    timeStamp = (long)result;
                }
                else
                {
                    timeStamp = 0;
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return timeStamp;
        }

        /// <summary>
        /// With no end date this behaves like the parameterless overload. With an end date, the
        /// value comes from the GETLATESTTIMESTAMP procedure given that date.
        /// </summary>
        public long GetLatestTimeStamp(DateTime? endDate)
        {
            long timeStamp = 0;

            FbCommand command = null;

            try
            {
                if (!endDate.HasValue)
                {
                    // The nested call creates and disposes its own command, so command stays null
                    // here and the finally block has nothing to dispose.
                    timeStamp = GetLatestTimeStamp();
                }
                else
                {
                    command = sqlConnection.CreateCommand();
                    command.CommandText = "GETLATESTTIMESTAMP";
                    command.Parameters.Add("@ENDDATE", FbDbType.TimeStamp);
                    command.Parameters["@ENDDATE"].Value = endDate;
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = commandTimeout;


                    Object result = command.ExecuteScalar();

                    if (result != DBNull.Value)
                    {
                        timeStamp = (long)result;
                    }
                    else
                    {
                        timeStamp = 0;
                    }
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return timeStamp;
        }

        /// <summary>
        /// Loads one detailed message. Header fields come from the cached
        /// GETDETAILEDEMAILMESSAGEHDR procedure, FA or plain, and addresses, owners, attachments
        /// and tags come from helper gateways. It returns null when no header row comes back, and
        /// stores a null AttachmentCollection instead of an empty array when the message has no
        /// attachments.
        /// </summary>
        public DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = null;

            DetailedMessage detailedMessage = new DetailedMessage();
            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            TagGw tag = null;

            try
            {
                command = PrepareGetDetailedMessage(fullAccess);

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetDetailedMessages - FA. messageId: " + messageId
                        , "EmailMessageGateway");

                    // Full access converts only the first token, using AdaToken's explicit Int64
                    // conversion.
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    Trace.WriteLine("(FB) GetDetailedMessages. Tokens passed: " + tokens.Length +
                        ", messageId: " + messageId
                        , "EmailMessageGateway");

                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@ID"].Value = messageId;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    if (!rdr.Read())
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. Message not found", "EmailMessageGateway");
                        return null;
                    }

                    int msgId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                    // THREADINDEX is read without a null check, so a NULL value throws here.
                    string threadIndex = rdr.GetString(rdr.GetOrdinal("THREADINDEX"));
                    // dt follows the received-date chain (RECEIVEDDATE, then DT, then ARCHDATE),
                    // and rDt two lines below follows the sent-date chain (DT, then ARCHDATE). The
                    // constructor takes dt third and rDt fifth, the same positions the range
                    // overloads fill with ReceivedDate and SentDate.
                    DateTime dt = (!rdr.IsDBNull(rdr.GetOrdinal("RECEIVEDDATE"))) ? rdr.GetDateTime(rdr.GetOrdinal("RECEIVEDDATE")) : ((!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE")));
                    DateTime? arcDt = rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                    DateTime rDt = (!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                    string sub = (!rdr.IsDBNull(rdr.GetOrdinal("SUBJECT"))) ? rdr.GetString(rdr.GetOrdinal("SUBJECT")) : String.Empty;
                    string topic = (!rdr.IsDBNull(rdr.GetOrdinal("TOPIC"))) ? rdr.GetString(rdr.GetOrdinal("TOPIC")) : string.Empty;
                    string msgIdInet = (!rdr.IsDBNull(rdr.GetOrdinal("INETMESSAGEID"))) ? rdr.GetString(rdr.GetOrdinal("INETMESSAGEID")) : string.Empty;
                    int size = rdr.GetInt32(rdr.GetOrdinal("SIZE"));
                    short priority = rdr.GetInt16(rdr.GetOrdinal("PRIORITY"));
                    int encrypted = (rdr.GetString(rdr.GetOrdinal("ENCRYPTED")).CompareTo("1") == 0) ? 1 : 0;
                    int signed = (rdr.GetString(rdr.GetOrdinal("SIGNED")).CompareTo("1") == 0) ? 1 : 0;

                    detailedMessage = new DetailedMessage(msgId, threadIndex, dt, arcDt, rDt, sub, topic, msgIdInet, size, priority, encrypted != 0, signed != 0, rdr.GetInt64(rdr.GetOrdinal("TS")));

                    emailAddress = new EmailAddress(sqlConnection, commandTimeout);
                    detailedMessage.AddressCollection = emailAddress.GetAddressCollection(messageId, tokens, fullAccess);
                    if (detailedMessage.AddressCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No addresses found", "EmailMessageGateway");
                    }

                    detailedMessage.OwnerCollection = emailAddress.GetOwnerCollection(messageId, tokens, fullAccess);
                    if (detailedMessage.OwnerCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No owners found", "EmailMessageGateway");
                    }

                    emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                    detailedMessage.AttachmentCollection = emailAttachment.GetAttachments(messageId, tokens, fullAccess);
                    if (detailedMessage.AttachmentCollection.Length == 0)
                    {
                        // Callers of this method see null, not an empty array, for a message
                        // without attachments; GetMessage keeps the empty array.
                        detailedMessage.AttachmentCollection = null;
                        Trace.WriteLine("(FB) GetMessage. No attachments found", "EmailMessageGateway");
                    }

                    // Tags come from TagGw here, while the range overloads use EmailTag.
                    tag = new TagGw(sqlConnection, commandTimeout);
                    detailedMessage.TagCollection = tag.GetTagsCollection(messageId, tokens, fullAccess);
                    if (detailedMessage.TagCollection.Length == 0)
                    {
                        Trace.WriteLine("(FB) GetMessage. No tags found", "EmailMessageGateway");
                    }

                }

                Trace.WriteLine("(FB) GetDetailedMessages. Ready", "EmailMessageGateway");
            }
            finally
            {

                // command is the cached getDetailedMessageCommand, so disposing it leaves the
                // cache unusable until the field is cleared below.
                if (command != null)
                    command.Dispose();

                if (emailAddress != null)
                    emailAddress.Dispose();

                if (emailAttachment != null)
                    emailAttachment.Dispose();

                if (tag != null)
                    tag.Dispose();

                // Clearing the field makes PrepareGetDetailedMessage build a fresh command on the
                // next call instead of returning the disposed one.
                getDetailedMessageCommand = null;
            }

            return detailedMessage;
        }

        /// <summary>
        /// Bulk read of messages whose timestamps lie between start and end, optionally limited by
        /// dates and capped at maxCount rows, through the GETBULKMESSAGEUPDATESHEADERS procedures.
        /// Full access yields DetailedMessage objects enriched with addresses, attachments and
        /// owners. Limited access yields SimpleMessage objects built from the sender, recipient and
        /// attachment-count columns of the same row. Both modes get tags, maxTS receives the
        /// largest TS seen, and null is returned when no row matches.
        /// </summary>
        public ResultSet GetDetailedMessages(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, bool fullAccess, out long maxTS)
        {
            FbCommand command = null;
            
            SortedDictionary<int, GenericMessage> detailedMessages = new SortedDictionary<int, GenericMessage>();
            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            EmailTag tag = null;
            // Starting at Int64.MinValue means any row's TS replaces it; if the method returns
            // null early, maxTS keeps this value. Example: TS values 10, 42 and 17 leave maxTS =
            // 42.
            maxTS = Int64.MinValue;
            ResultSet result = new ResultSet();
            // This overload fills only NewMessages; deleted messages and tag updates stay null.
            result.DeletedMessages = null;
            result.TagUpdates = null;

            object parStartDate;
            object parEndDate;

            // Nullable dates are turned into DBNull so the procedure receives SQL NULL for a
            // missing bound.
            if (!startDate.HasValue)
                parStartDate = DBNull.Value;
            else
                parStartDate = startDate;

            if (!endDate.HasValue)
                parEndDate = DBNull.Value;
            else
                parEndDate = endDate;


            try
            {
                // The bulk procedure takes over the shared getDetailedMessagesCommand slot,
                // replacing any range or update procedure held there.
                command = PrepareGetBulkMessageUpdates(fullAccess);

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetDetailedMessages - FA. start: " + start +
                    " end: " + end +
                    " maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    Trace.WriteLine("(FB) GetDetailedMessages. Tokens passed: " + tokens.Length +
                        " start: " + start +
                        " end: " + end +
                        " maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@STARTTS"].Value = start;
                command.Parameters["@ENDTS"].Value = end;
                command.Parameters["@STARTDATE"].Value = parStartDate;
                command.Parameters["@ENDDATE"].Value = parEndDate;
                command.Parameters["@MAXCOUNT"].Value = maxCount;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    // HasRows is checked before the ordinals are looked up. With no rows the
                    // method returns null, not an empty ResultSet.
                    if (!rdr.HasRows)
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. Messages not found", "EmailMessageGateway");
                        return null;
                    }

                    int pMsgId = rdr.GetOrdinal("MSGID");
                    int pThreadIndex = rdr.GetOrdinal("THREADINDEX");
                    int pRDt = rdr.GetOrdinal("RECEIVEDDATE");
                    int pArcDt = rdr.GetOrdinal("ARCHDATE");
                    int pDt = rdr.GetOrdinal("DT");
                    int pSubject = rdr.GetOrdinal("SUBJECT");
                    int pTopic = rdr.GetOrdinal("TOPIC");
                    int pArcTopic = rdr.GetOrdinal("ARCTHREADTOPIC");
                    int pInetId = rdr.GetOrdinal("INETMESSAGEID");
                    int pSize = rdr.GetOrdinal("SIZE");
                    int pPriority = rdr.GetOrdinal("PRIORITY");
                    int pTs = rdr.GetOrdinal("TS");

                    while (rdr.Read())
                    {
                        GenericMessage dm = new GenericMessage();

                        dm.ArchivedDate = rdr.GetDateTime(pArcDt);
                        dm.MessageId = rdr.GetInt32(pMsgId);
                        dm.Priority = rdr.GetInt16(pPriority);
                        // The received date falls back to DT and then ARCHDATE, and the sent date
                        // falls back to ARCHDATE, matching the single-message methods.
                        dm.ReceivedDate = (!rdr.IsDBNull(pRDt)) ? rdr.GetDateTime(pRDt) : ((!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt));
                        dm.SentDate = (!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt);
                        dm.Size = rdr.GetInt32(pSize);
                        dm.Subject = (!rdr.IsDBNull(pSubject)) ? rdr.GetString(pSubject) : string.Empty;
                        dm.ThreadIndex = (!rdr.IsDBNull(pThreadIndex)) ? rdr.GetString(pThreadIndex) : string.Empty;
                        // Here the archived thread topic wins over TOPIC, whereas
                        // GetDetailedMessage reads TOPIC only.
                        dm.ThreadTopic = (!rdr.IsDBNull(pArcTopic)) ? rdr.GetString(pArcTopic) : ((!rdr.IsDBNull(pTopic)) ? rdr.GetString(pTopic) : string.Empty);
                        dm.TimeStamp = rdr.GetInt64(pTs);

                        // The common fields are copied into the subtype for the access mode, so dm
                        // is replaced by a DetailedMessage or a SimpleMessage before it is stored.
                        // The DetailedMessage casts in the full-access enrichment loops below rely
                        // on this.
                        if (fullAccess)
                        {
                            int pEncrypted = rdr.GetOrdinal("ENCRYPTED");
                            int pSigned = rdr.GetOrdinal("SIGNED");
                            // ENCRYPTED and SIGNED are read only with full access, so
                            // limited-access results need not contain them. Likewise, RECIPIENTS,
                            // FROM, FROMNAME and ATTACHCOUNT are read only in the other branch.
                            DetailedMessage newDm = new DetailedMessage(
                                dm.MessageId,
                                dm.ThreadIndex,
                                dm.ReceivedDate,
                                dm.ArchivedDate,
                                dm.SentDate,
                                dm.Subject,
                                dm.ThreadTopic,
                                (!rdr.IsDBNull(pInetId)) ? rdr.GetString(pInetId) : string.Empty,
                                dm.Size,
                                dm.Priority,
                                rdr.GetString(rdr.GetOrdinal("ENCRYPTED")).CompareTo("1") == 0,
                                rdr.GetString(rdr.GetOrdinal("SIGNED")).CompareTo("1") == 0,
                                dm.TimeStamp);

                            dm = newDm;

                        }
                        else
                        {
                            int pRecipients = rdr.GetOrdinal("RECIPIENTS");
                            int pFrom = rdr.GetOrdinal("FROM");
                            int pFromName = rdr.GetOrdinal("FROMNAME");
                            int pAttachCount = rdr.GetOrdinal("ATTACHCOUNT");

                            // The first constructor argument is null, and HasAttachments comes
                            // from ATTACHCOUNT > 0: a count of 3 gives true and 0 gives false.
                            SimpleMessage sm = new SimpleMessage(
                                null,
                                rdr.GetInt16(pAttachCount) > 0,
                                (!rdr.IsDBNull(pRecipients)) ? rdr.GetString(pRecipients) : string.Empty,
                                (!rdr.IsDBNull(pFrom)) ? rdr.GetString(pFrom) : string.Empty,
                                (!rdr.IsDBNull(pFromName)) ? rdr.GetString(pFromName) : string.Empty,
                                dm.Size,
                                dm.Priority,
                                dm.SentDate,
                                dm.ReceivedDate,
                                dm.ArchivedDate,
                                dm.MessageId,
                                dm.Subject,
                                dm.ThreadIndex,
                                dm.ThreadTopic,
                                dm.TimeStamp);

                            dm = sm;

                        }


                        // Keys are message ids, so a duplicate MSGID in the result throws
                        // ArgumentException from SortedDictionary.Add.
                        detailedMessages.Add(rdr.GetInt32(pMsgId), dm);

                        if (dm.TimeStamp > maxTS)
                        {
                            maxTS = dm.TimeStamp;
                        }
                    }

                    // NewMessages holds the header-only messages at this point; each enrichment
                    // step below repeats the conversion.
                    result.NewMessages = ConvertToArray(detailedMessages);
                }


                // Addresses, attachments and owners are loaded only with full access, where every
                // entry is a DetailedMessage and the casts succeed.
                if (fullAccess)
                {
                    Trace.WriteLine(" (FB) GetDetailedMessages. Addresses", "EmailMessageGateway");
                    emailAddress = new EmailAddress(sqlConnection, commandTimeout);
                    // The helper gets the same timestamp, date and count bounds and returns
                    // collections keyed by message id. Each returned key must already be in
                    // detailedMessages, otherwise the indexer in the loop below throws
                    // KeyNotFoundException.
                    var addressCollection = emailAddress.GetBulkAddressCollection(start, end, startDate, endDate, maxCount, tokens, fullAccess);

                    foreach (var pair in addressCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).AddressCollection = addressCollection[pair.Key].ToArray();
                    }

                    result.NewMessages = ConvertToArray(detailedMessages);

                    Trace.WriteLine(" (FB) GetDetailedMessages. Attachments", "EmailMessageGateway");
                    emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                    var attachmentCollection = emailAttachment.GetBulkAttachmentsCollection(start, end, startDate, endDate, maxCount, tokens, fullAccess);

                    foreach (var pair in attachmentCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).AttachmentCollection = attachmentCollection[pair.Key].ToArray();
                    }

                    result.NewMessages = ConvertToArray(detailedMessages);

                    Trace.WriteLine(" (FB) GetDetailedMessages. Owners", "EmailMessageGateway");
                    // The owner lookup reuses the EmailAddress helper created for the addresses.
                    var ownerCollection = emailAddress.GetBulkOwnersCollection(start, end, startDate, endDate, maxCount, tokens, fullAccess);

                    foreach (var pair in ownerCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).OwnerCollection = ownerCollection[pair.Key].ToArray();
                    }

                    result.NewMessages = ConvertToArray(detailedMessages);
                }

                // Tags are set through the GenericMessage base property, so this step runs in both
                // access modes.
                Trace.WriteLine(" (FB) GetDetailedMessages. Tags", "EmailMessageGateway");
                tag = new EmailTag(sqlConnection, commandTimeout);
                var tagCollection = tag.GetBulkTagsCollection(start, end, startDate, endDate, maxCount, tokens, fullAccess);

                foreach (var pair in tagCollection)
                {
                    detailedMessages[pair.Key].TagCollection = tagCollection[pair.Key].ToArray();
                }

                // Final conversion; this array is the NewMessages the method returns.
                result.NewMessages = ConvertToArray(detailedMessages);

                Trace.WriteLine(string.Format("(FB) GetDetailedMessages. New Messages retrieved: {0} ",
                    result.NewMessages == null ? 0 : result.NewMessages.Length),
                    "EmailMessageGateway");

            }
            finally
            {

                if (command != null)
                    command.Dispose();

                if (emailAddress != null)
                    emailAddress.Dispose();

                if (emailAttachment != null)
                    emailAttachment.Dispose();

                if (tag != null)
                    tag.Dispose();

            }

            return result;
        }


        public ResultSet GetDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = null;
            
            SortedDictionary<int, GenericMessage> detailedMessages = new SortedDictionary<int, GenericMessage>();
            SortedDictionary<int, DeletedMessage> deletedMessages = new SortedDictionary<int, DeletedMessage>();
            SortedDictionary<int, TagUpdate> tagUpdates = new SortedDictionary<int, TagUpdate>();
            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            EmailTag tag = null;

            ResultSet rs = new ResultSet();

            object parStartDate = null;
            object parEndDate = null;

            // Stays 0 unless the message update query returns a row with a NULL MSGID carrying
            // MINTSTX.
            long minTs = 0;

            try
            {
                command = PrepareGetMessageUpdates(fullAccess);

                if (!startDate.HasValue)
                    parStartDate = DBNull.Value;
                else
                    parStartDate = startDate;

                if (!endDate.HasValue)
                    parEndDate = DBNull.Value;
                else
                    parEndDate = endDate;

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetDetailedMessages - FA. start: " + start +
                    ", txIdTimeFrame: " + transactionIdTimeFrame +
                    ", maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    Trace.WriteLine("(FB) GetDetailedMessages. Tokens passed: " + tokens.Length +
                        ", start: " + start +
                        ", txIdTimeFrame: " + transactionIdTimeFrame +
                        ", maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@STARTTS"].Value = start;
                command.Parameters["@MAXCOUNT"].Value = maxCount;
                // transactionIdTimeFrame is passed only to the message update query, not to the
                // deleted-message or tag queries.
                command.Parameters["@TXTIMEFRAME"].Value = transactionIdTimeFrame;
                command.Parameters["@STARTDATE"].Value = parStartDate;
                command.Parameters["@ENDDATE"].Value = parEndDate;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    if (!rdr.HasRows)
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. Messages not found", "EmailMessageGateway");
                        return null;
                    }

                    int pMsgId = rdr.GetOrdinal("MSGID");
                    int pThreadIndex = rdr.GetOrdinal("THREADINDEX");
                    int pRDt = rdr.GetOrdinal("RECEIVEDDATE");
                    int pArcDt = rdr.GetOrdinal("ARCHDATE");
                    int pDt = rdr.GetOrdinal("DT");
                    int pSubject = rdr.GetOrdinal("SUBJECT");
                    int pTopic = rdr.GetOrdinal("TOPIC");
                    int pArcTopic = rdr.GetOrdinal("ARCTHREADTOPIC");
                    int pInetId = rdr.GetOrdinal("INETMESSAGEID");
                    int pSize = rdr.GetOrdinal("SIZE");
                    int pPriority = rdr.GetOrdinal("PRIORITY");
                    int pTs = rdr.GetOrdinal("TS");

                    while (rdr.Read())
                    {
                        // Rows with a MSGID are messages; a row with a NULL MSGID carries MINTSTX
                        // instead. Example: rows with MSGID 5, MSGID 8 and MSGID NULL with MINTSTX
                        // 900 yield two messages and minTs = 900.
                        if (!rdr.IsDBNull(rdr.GetOrdinal("MSGID")))
                        {


                            GenericMessage dm = new GenericMessage();

                            dm.ArchivedDate = rdr.GetDateTime(pArcDt);
                            dm.MessageId = rdr.GetInt32(pMsgId);
                            dm.Priority = rdr.GetInt16(pPriority);
                            dm.ReceivedDate = (!rdr.IsDBNull(pRDt)) ? rdr.GetDateTime(pRDt) : ((!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt));
                            dm.SentDate = (!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt);
                            dm.Size = rdr.GetInt32(pSize);
                            dm.Subject = (!rdr.IsDBNull(pSubject)) ? rdr.GetString(pSubject) : string.Empty;
                            dm.ThreadIndex = (!rdr.IsDBNull(pThreadIndex)) ? rdr.GetString(pThreadIndex) : string.Empty;
                            dm.ThreadTopic = (!rdr.IsDBNull(pArcTopic)) ? rdr.GetString(pArcTopic) : ((!rdr.IsDBNull(pTopic)) ? rdr.GetString(pTopic) : string.Empty);
                            dm.TimeStamp = rdr.GetInt64(pTs);

                            if (fullAccess)
                            {
                                int pEncrypted = rdr.GetOrdinal("ENCRYPTED");
                                int pSigned = rdr.GetOrdinal("SIGNED");
                                DetailedMessage newDm = new DetailedMessage(
                                    dm.MessageId, 
                                    dm.ThreadIndex,
                                    dm.ReceivedDate,
                                    dm.ArchivedDate,
                                    dm.SentDate,
                                    dm.Subject,
                                    dm.ThreadTopic,
                                    (!rdr.IsDBNull(pInetId)) ? rdr.GetString(pInetId) : string.Empty,
                                    dm.Size,
                                    dm.Priority,
                                    rdr.GetString(rdr.GetOrdinal("ENCRYPTED")).CompareTo("1") == 0, 
                                    rdr.GetString(rdr.GetOrdinal("SIGNED")).CompareTo("1") == 0,
                                    dm.TimeStamp);

                                dm = newDm;
                            }
                            else
                            {
                                int pRecipients = rdr.GetOrdinal("RECIPIENTS");
                                int pFrom = rdr.GetOrdinal("FROM");
                                int pFromName = rdr.GetOrdinal("FROMNAME");
                                int pAttachCount = rdr.GetOrdinal("ATTACHCOUNT");

                                SimpleMessage sm = new SimpleMessage(
                                    null,
                                    rdr.GetInt16(pAttachCount) > 0,
                                    (!rdr.IsDBNull(pRecipients)) ? rdr.GetString(pRecipients) : string.Empty,
                                    (!rdr.IsDBNull(pFrom)) ? rdr.GetString(pFrom) : string.Empty,
                                    (!rdr.IsDBNull(pFromName)) ? rdr.GetString(pFromName) : string.Empty,
                                    dm.Size,
                                    dm.Priority,
                                    dm.SentDate,
                                    dm.ReceivedDate,
                                    dm.ArchivedDate,
                                    dm.MessageId,
                                    dm.Subject,
                                    dm.ThreadIndex,
                                    dm.ThreadTopic,
                                    dm.TimeStamp);

                                dm = sm;
                            }

                            detailedMessages.Add(rdr.GetInt32(pMsgId), dm);
                        }
                        else
                        {
                            // If more than one such row appears, the last value read is kept.
                            minTs = rdr.GetInt64(rdr.GetOrdinal("MINTSTX"));
                        }
                    }

                    // The header-only messages are already in rs.NewMessages at this point.
                    rs.NewMessages = ConvertToArray(detailedMessages);
                }


                if (fullAccess)
                {
                    Trace.WriteLine(" (FB) GetDetailedMessages. Addresses", "EmailMessageGateway");
                    emailAddress = new EmailAddress(sqlConnection, commandTimeout);
                    // The helpers' Normal methods take minTs along with the same start, date and
                    // count bounds as the message query. Each key they return must be present in
                    // detailedMessages, otherwise the indexer throws KeyNotFoundException.
                    var addressCollection = emailAddress.GetNormalAddressCollection(start, startDate, endDate, minTs, maxCount, tokens, fullAccess);

                    foreach (var pair in addressCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).AddressCollection = addressCollection[pair.Key].ToArray();
                    }

                    rs.NewMessages = ConvertToArray(detailedMessages);

                    Trace.WriteLine(" (FB) GetDetailedMessages. Attachments", "EmailMessageGateway");
                    emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                    var attachmentCollection = emailAttachment.GetNormalAttachmentsCollection(start, startDate, endDate, minTs, maxCount, tokens, fullAccess);

                    foreach (var pair in attachmentCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).AttachmentCollection = attachmentCollection[pair.Key].ToArray();
                    }

                    rs.NewMessages = ConvertToArray(detailedMessages);

                    Trace.WriteLine(" (FB) GetDetailedMessages. Owners", "EmailMessageGateway");
                    var ownerCollection = emailAddress.GetNormalOwnersCollection(start, startDate, endDate, minTs, maxCount, tokens, fullAccess);

                    foreach (var pair in ownerCollection)
                    {
                        ((DetailedMessage)detailedMessages[pair.Key]).OwnerCollection = ownerCollection[pair.Key].ToArray();
                    }

                    rs.NewMessages = ConvertToArray(detailedMessages);
                }

                Trace.WriteLine(" (FB) GetDetailedMessages. Tags", "EmailMessageGateway");
                tag = new EmailTag(sqlConnection, commandTimeout);
                // Tags are attached in both access modes.
                var tagCollection = tag.GetNormalTagsCollection(start, startDate, endDate, minTs, maxCount, tokens, fullAccess);

                foreach (var pair in tagCollection)
                {
                    detailedMessages[pair.Key].TagCollection = tagCollection[pair.Key].ToArray();
                }

                rs.NewMessages = ConvertToArray(detailedMessages);

                // Reassigning command switches the shared slot to the deleted-message procedure.
                // Since this is a new command, every parameter is set again below.
                command = PrepareGetDeletedMessageUpdates(fullAccess);
                if (fullAccess)
                {
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@STARTTS"].Value = start;
                command.Parameters["@MAXCOUNT"].Value = maxCount;
                // minTs read by the first query is passed here, and to the tag query, as
                // @TXTIMESTAMP.
                command.Parameters["@TXTIMESTAMP"].Value = minTs;
                command.Parameters["@STARTDATE"].Value = parStartDate;
                command.Parameters["@ENDDATE"].Value = parEndDate;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    // No rows is not an error here: the warning is traced, the loop reads nothing,
                    // and DeletedMessages becomes an empty array.
                    if (!rdr.HasRows)
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. No Deleted Messages", "EmailMessageGateway");
                    }
                    
                    Trace.WriteLine(" (FB) GetDetailedMessages. Deleted Messages", "EmailMessageGateway");
                    while (rdr.Read())
                    {
                        DeletedMessage msg = new DeletedMessage();
                        msg.MessageId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                        msg.TimeStamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
                        // Keyed by message id, so a message listed twice throws ArgumentException.
                        deletedMessages.Add(rdr.GetInt32(rdr.GetOrdinal("MSGID")), msg);
                    }
                }

                rs.DeletedMessages = ConvertToArray(deletedMessages);

                // Third query; the shared slot now holds the tag update procedure, and that is the
                // command the finally block disposes.
                command = PrepareGetTagUpdates(fullAccess);
                if (fullAccess)
                {
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters["@STARTTS"].Value = start;
                command.Parameters["@MAXCOUNT"].Value = maxCount;
                command.Parameters["@TXTIMESTAMP"].Value = minTs;
                command.Parameters["@STARTDATE"].Value = parStartDate;
                command.Parameters["@ENDDATE"].Value = parEndDate;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    if (!rdr.HasRows)
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. No Tag Updates", "EmailMessageGateway");
                    }
                    
                    Trace.WriteLine(" (FB) GetDetailedMessages. Tag Updates", "EmailMessageGateway");
                    // Gathers every TagOwner seen so far for each message id, so a message with
                    // several tag rows ends up with all of them.
                    Dictionary<int, List<TagOwner>> tagUpdatesTmp = new Dictionary<int, List<TagOwner>>();

                    while (rdr.Read())
                    {
                        // USERGUID and TAGTYPE are read without null checks; a NULL TAGNAME,
                        // TAGVALUE or FOLDERID becomes an empty string.
                        TagOwner tagOwner = new TagOwner(
                            rdr.GetString(rdr.GetOrdinal("USERGUID")),
                            new Tag(
                                (TagType)rdr.GetInt16(rdr.GetOrdinal("TAGTYPE")),
                                (rdr.IsDBNull(rdr.GetOrdinal("TAGNAME"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("TAGNAME")),
                                (rdr.IsDBNull(rdr.GetOrdinal("TAGVALUE"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("TAGVALUE"))
                            ),
                            (rdr.IsDBNull(rdr.GetOrdinal("FOLDERID"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("FOLDERID")));

                        if (!tagUpdatesTmp.ContainsKey(rdr.GetInt32(rdr.GetOrdinal("MSGID"))))
                        {
                            tagUpdatesTmp.Add(
                                rdr.GetInt32(rdr.GetOrdinal("MSGID")),
                                new List<TagOwner>()
                            );
                        }

                        tagUpdatesTmp[rdr.GetInt32(rdr.GetOrdinal("MSGID"))].Add(tagOwner);

                        // A TagUpdate is built for every row, but it is stored only the first time
                        // a message id appears. Later rows for that id only replace Tags with the
                        // longer list. Example: rows (message 5, TS 100, tag A) then (message 5,
                        // TS 120, tag B) give one TagUpdate for message 5 with TimeStamp 100 and
                        // Tags [A, B].
                        TagUpdate newTag = new TagUpdate();
                        newTag.MessageId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                        newTag.TimeStamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
                        if (!tagUpdates.ContainsKey(rdr.GetInt32(rdr.GetOrdinal("MSGID"))))
                        {
                            newTag.Tags = tagUpdatesTmp[rdr.GetInt32(rdr.GetOrdinal("MSGID"))].ToArray();
                            tagUpdates.Add(
                                rdr.GetInt32(rdr.GetOrdinal("MSGID")),
                                newTag
                            );
                        }
                        else
                        {
                            tagUpdates[rdr.GetInt32(rdr.GetOrdinal("MSGID"))].Tags = tagUpdatesTmp[rdr.GetInt32(rdr.GetOrdinal("MSGID"))].ToArray();
                        }
                    }
                }

                // Ordered by message id through the SortedDictionary.
                rs.TagUpdates = ConvertToArray(tagUpdates);


                Trace.WriteLine(string.Format("(FB) GetDetailedMessages. New Messages retrieved: {0}, Tag Updates: {1}, Deleted Messages: {2}",
                    rs.NewMessages == null ? 0 : rs.NewMessages.Length,
                    rs.TagUpdates == null ? 0 : rs.TagUpdates.Length,
                    rs.DeletedMessages == null ? 0 : rs.DeletedMessages.Length),
                    "EmailMessageGateway");

            }
            catch (FbException e)
            {
                // Only the error code is inspected: a match with PARAMETER_MISMATCH adds a
                // schema-update trace. Every FbException is then rethrown with a bare throw, which
                // keeps the original stack trace.
                if (e.ErrorCode == PARAMETER_MISMATCH)
                {
                    Trace.WriteLine("error: (FB) GetDetailedMessages - Schema update required. " + e.Message, "EmailMessageGateway");
                }
                throw;
            }
            finally
            {
                if (command != null)
                    command.Dispose();
                if (emailAddress != null)
                    emailAddress.Dispose();
                if (emailAttachment != null)
                    emailAttachment.Dispose();
                if (tag != null)
                    tag.Dispose();
            }

            return rs;
        }


        /// <summary>
        /// Returns one page of messages in a user's folder, sorted by the given column, through
        /// BROWSEMESSAGESTAGS or its FA variant, and reports the total row count in totalRows. Each
        /// returned SimpleMessage is stamped with databaseId, which is never sent to the database.
        /// </summary>
        public SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId, AdaToken[] tokens, bool fullAccess, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            FbCommand command = null;

            List<SimpleMessage> newMessages = new List<SimpleMessage>();

            // totalRows stays 0 when the procedure returns no count row.
            totalRows = 0;

            try
            {
                // The folder command comes from the cache built for the requested access mode.
                command = PrepareGetFolderMessages(fullAccess);

                if (fullAccess)
                {
                    String str = "(FB) GetFolderMessages - FA. start: {0}, maxRows: {1}, userGuid: {2}, folderId: {3}, sortColumn: {4}";
                    Trace.WriteLine(
                        String.Format(str, 
                            startRowIndex, 
                            maxRows, 
                            userGuid, 
                            folderId,
                            sortColumn.ToString()
                        ), "EmailMessageGateway");


                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    string str = "(FB) GetFolderMessages. Tokens passed: {0}, start: {1}, maxRows: {2}, userGuid: {3}, folderId: {4}, sortColumn: {5}";
                    Trace.WriteLine(
                        String.Format(str, 
                            tokens.Length, 
                            startRowIndex, 
                            maxRows, 
                            userGuid, 
                            folderId, 
                            sortColumn.ToString()
                        ), "EmailMessageGateway");


                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }


                command.Parameters["@USERGUID"].Value = userGuid;

                // A null or empty folderId is sent as SQL NULL.
                if (string.IsNullOrEmpty(folderId))
                {
                    command.Parameters["@FOLDERID"].Value = DBNull.Value;
                }
                else
                {
                    command.Parameters["@FOLDERID"].Value = folderId;
                }
                command.Parameters["@SORTCOLUMN"].Value = sortColumn;
                command.Parameters["@STARTROWINDEX"].Value = startRowIndex;
                command.Parameters["@MAXROWS"].Value = maxRows;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // As in the thread and update queries, a row with a NULL MSGID carries
                            // TOTALROWS instead of a message. Example: 20 message rows and a count
                            // row of 135 give 20 messages and totalRows = 135.
                            if (!rdr.IsDBNull(rdr.GetOrdinal("MSGID")))
                            {
                                SimpleMessage sm = new SimpleMessage();
                                sm.DatabaseId = databaseId;
                                sm.MessageId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                                sm.Recipients = (rdr.IsDBNull(rdr.GetOrdinal("RECIPIENTS"))) ? string.Empty :  rdr.GetString(rdr.GetOrdinal("RECIPIENTS"));
                                // The received date falls back to DT and then ARCHDATE; the sent
                                // date falls back to ARCHDATE.
                                sm.ReceivedDate = (rdr.IsDBNull(rdr.GetOrdinal("RECEIVEDDATE"))) ? ((rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE")) : rdr.GetDateTime(rdr.GetOrdinal("DT"))) : rdr.GetDateTime(rdr.GetOrdinal("RECEIVEDDATE"));
                                sm.Sender = (rdr.IsDBNull(rdr.GetOrdinal("FROM"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("FROM"));
                                sm.SenderName = (rdr.IsDBNull(rdr.GetOrdinal("FROMNAME"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("FROMNAME"));
                                sm.SentDate = (rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE")) : rdr.GetDateTime(rdr.GetOrdinal("DT"));
                                sm.Size = rdr.GetInt32(rdr.GetOrdinal("SIZE"));
                                sm.Subject = (rdr.IsDBNull(rdr.GetOrdinal("SUBJECT"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("SUBJECT"));
                                // ATTACHCOUNT is read with GetInt16, and any count above 0 marks
                                // the message as having attachments.
                                sm.HasAttachments = rdr.GetInt16(rdr.GetOrdinal("ATTACHCOUNT")) > 0;
                                sm.ThreadIndex = (rdr.IsDBNull(rdr.GetOrdinal("THREADINDEX"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("THREADINDEX"));
                                sm.ThreadTopic = (rdr.IsDBNull(rdr.GetOrdinal("ARCTHREADTOPIC"))) ? ((rdr.IsDBNull(rdr.GetOrdinal("TOPIC"))) ? string.Empty : rdr.GetString(rdr.GetOrdinal("TOPIC"))) : rdr.GetString(rdr.GetOrdinal("ARCTHREADTOPIC"));
                                sm.TimeStamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
                                sm.ArchivedDate = rdr.IsDBNull(rdr.GetOrdinal("ARCHDATE")) ? DateTime.Now : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                                sm.Priority = rdr.GetInt16(rdr.GetOrdinal("PRIORITY"));
                                newMessages.Add(sm);
                            }
                            else
                            {
                                totalRows = rdr.GetInt32(rdr.GetOrdinal("TOTALROWS"));
                            }
                        }
                    }
                }

                Trace.WriteLine("(FB) GetFolderMessages. Messages retrieved: " + newMessages.Count, "EmailMessageGateway");

                return newMessages.ToArray();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// Loads detailed messages one id at a time, running the cached single-message detail
        /// command once per id, followed each time by address, owner, attachment and tag lookups.
        /// If any id has no header row, the whole call returns null and the messages already loaded
        /// are discarded. An empty id array gives an empty array.
        /// </summary>
        public DetailedMessage[] GetDetailedMessages(int[] messageIds, AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = null;

            List<DetailedMessage> detailedMessagesList = new List<DetailedMessage>();
            DetailedMessage detailedMessage = new DetailedMessage();
            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            TagGw tag = null;

            try
            {
                // The access parameters are set once before the loop; only @ID changes per
                // iteration.
                command = PrepareGetDetailedMessage(fullAccess);

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetDetailedMessages - FA. messageIda: |" + messageIds.Length +"|"
                        , "EmailMessageGateway");
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    Trace.WriteLine("(FB) GetDetailedMessages. Tokens passed: " + tokens.Length +
                        ", messageIds: |" + messageIds.Length + "|"
                        , "EmailMessageGateway");
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                for (int i = 0; i < messageIds.Length; i++)
                {

                    command.Parameters["@ID"].Value = messageIds[i];

                    using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        if (!rdr.Read())
                        {
                            Trace.WriteLine("Warning: (FB) GetDetailedMessages. Message not found", "EmailMessageGateway");
                            return null;
                        }

                        int msgId = rdr.GetInt32(rdr.GetOrdinal("MSGID"));
                        string threadIndex = rdr.GetString(rdr.GetOrdinal("THREADINDEX"));
                        DateTime dt = (!rdr.IsDBNull(rdr.GetOrdinal("RECEIVEDDATE"))) ? rdr.GetDateTime(rdr.GetOrdinal("RECEIVEDDATE")) : ((!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE")));
                        DateTime? arcDt = rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                        DateTime rDt = (!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ? rdr.GetDateTime(rdr.GetOrdinal("DT")) : rdr.GetDateTime(rdr.GetOrdinal("ARCHDATE"));
                        string sub = (!rdr.IsDBNull(rdr.GetOrdinal("SUBJECT"))) ? rdr.GetString(rdr.GetOrdinal("SUBJECT")) : String.Empty;
                        string topic = (!rdr.IsDBNull(rdr.GetOrdinal("TOPIC"))) ? rdr.GetString(rdr.GetOrdinal("TOPIC")) : string.Empty;
                        string msgIdInet = (!rdr.IsDBNull(rdr.GetOrdinal("INETMESSAGEID"))) ? rdr.GetString(rdr.GetOrdinal("INETMESSAGEID")) : string.Empty;
                        int size = rdr.GetInt32(rdr.GetOrdinal("SIZE"));
                        short priority = rdr.GetInt16(rdr.GetOrdinal("PRIORITY"));
                        int encrypted = (rdr.GetString(rdr.GetOrdinal("ENCRYPTED")).CompareTo("1") == 0) ? 1 : 0;
                        int signed = (rdr.GetString(rdr.GetOrdinal("SIGNED")).CompareTo("1") == 0) ? 1 : 0;

                        // Same field mapping as GetDetailedMessage, including the received and
                        // sent date chains and the null AttachmentCollection for messages without
                        // attachments.
                        detailedMessage = new DetailedMessage(msgId, threadIndex, dt, arcDt, rDt, sub, topic, msgIdInet, size, priority, encrypted != 0, signed != 0, rdr.GetInt64(rdr.GetOrdinal("TS")));

                        emailAddress = new EmailAddress(sqlConnection, commandTimeout);
                        detailedMessage.AddressCollection = emailAddress.GetAddressCollection(messageIds[i], tokens, fullAccess);
                        if (detailedMessage.AddressCollection.Length == 0)
                        {
                            Trace.WriteLine("(FB) GetMessage. No addresses found", "EmailMessageGateway");
                        }

                        detailedMessage.OwnerCollection = emailAddress.GetOwnerCollection(messageIds[i], tokens, fullAccess);
                        if (detailedMessage.OwnerCollection.Length == 0)
                        {
                            Trace.WriteLine("(FB) GetMessage. No owners found", "EmailMessageGateway");
                        }

                        emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                        detailedMessage.AttachmentCollection = emailAttachment.GetAttachments(messageIds[i], tokens, fullAccess);
                        if (detailedMessage.AttachmentCollection.Length == 0)
                        {
                            detailedMessage.AttachmentCollection = null;
                            Trace.WriteLine("(FB) GetMessage. No attachments found", "EmailMessageGateway");
                        }

                        tag = new TagGw(sqlConnection, commandTimeout);
                        detailedMessage.TagCollection = tag.GetTagsCollection(messageIds[i], tokens, fullAccess);
                        if (detailedMessage.TagCollection.Length == 0)
                        {
                            Trace.WriteLine("(FB) GetMessage. No tags found", "EmailMessageGateway");
                        }
                    }

                    // The results keep the order of messageIds.
                    detailedMessagesList.Add(detailedMessage);
                }
                Trace.WriteLine("(FB) GetDetailedMessages. Ready", "EmailMessageGateway");
            }
            finally
            {

                if (command != null)
                    command.Dispose();

                if (emailAddress != null)
                    emailAddress.Dispose();

                if (emailAttachment != null)
                    emailAttachment.Dispose();

                if (tag != null)
                    tag.Dispose();

            }

            return detailedMessagesList.ToArray();
        }

        /// <summary>
        /// Range read of detailed messages between start and end, capped at maxCount, using the
        /// GETDETAILEDEMAILMESSAGESHDR procedures. Unlike the date-bounded overload, it builds
        /// DetailedMessage objects in both access modes and loads addresses, owners, attachments
        /// and tags for all of them. maxTS receives the largest TS, and null is returned when the
        /// range has no rows.
        /// </summary>
        public DetailedMessage[] GetDetailedMessages(long start, long end, int maxCount, AdaToken[] tokens, bool fullAccess, out long maxTS)
        {
            FbCommand command = null;


            // A plain Dictionary keyed by message id. Unlike the SortedDictionary in the ResultSet
            // overloads, no sorting is applied to the returned array.
            Dictionary<int, DetailedMessage> detailedMessages = new Dictionary<int, DetailedMessage>();
            EmailAddress emailAddress = null;
            EmailAttachment emailAttachment = null;
            EmailTag tag = null;
            maxTS = Int64.MinValue;

            try
            {
                command = PrepareGetDetailedMessages(fullAccess);

                if (fullAccess)
                {
                    Trace.WriteLine("(FB) GetDetailedMessages - FA. start: " + start +
                    " end: " + end +
                    " maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    Trace.WriteLine("(FB) GetDetailedMessages. Tokens passed: " + tokens.Length +
                        " start: " + start +
                        " end: " + end +
                        " maxCount: " + maxCount
                        , "EmailMessageGateway");

                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                // Only the timestamp bounds and maxCount are sent; this procedure has no date
                // parameters.
                command.Parameters["@START"].Value = start;
                command.Parameters["@END"].Value = end;
               
                
                command.Parameters["@MAXCOUNT"].Value = maxCount;

                using (FbDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    if (!rdr.HasRows)
                    {
                        Trace.WriteLine("Warning: (FB) GetDetailedMessages. Messages not found", "EmailMessageGateway");
                        return null;
                    }

                    // All ordinals, including ENCRYPTED and SIGNED, are resolved before the loop,
                    // so the result set must contain these columns in both access modes or
                    // GetOrdinal throws.
                    int pMsgId = rdr.GetOrdinal("MSGID");
                    int pThreadIndex = rdr.GetOrdinal("THREADINDEX");
                    int pRDt = rdr.GetOrdinal("RECEIVEDDATE");
                    int pArcDt = rdr.GetOrdinal("ARCHDATE");
                    int pDt = rdr.GetOrdinal("DT");
                    int pSubject = rdr.GetOrdinal("SUBJECT");
                    int pTopic = rdr.GetOrdinal("TOPIC");
                    int pInetId = rdr.GetOrdinal("INETMESSAGEID");
                    int pSize = rdr.GetOrdinal("SIZE");
                    int pPriority = rdr.GetOrdinal("PRIORITY");
                    int pEncrypted = rdr.GetOrdinal("ENCRYPTED");
                    int pSigned = rdr.GetOrdinal("SIGNED");
                    int pTs = rdr.GetOrdinal("TS");

                    while (rdr.Read())
                    {
                        int msgId = rdr.GetInt32(pMsgId);
                        // THREADINDEX is read without a null check here, unlike the date-bounded
                        // overloads, which map NULL to an empty string.
                        string threadIndex = rdr.GetString(pThreadIndex);
                        DateTime dt = (!rdr.IsDBNull(pRDt)) ? rdr.GetDateTime(pRDt) : ((!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt));
                        DateTime? arcDt = rdr.GetDateTime(pArcDt);
                        DateTime rDt = (!rdr.IsDBNull(pDt)) ? rdr.GetDateTime(pDt) : rdr.GetDateTime(pArcDt);
                        string sub = (!rdr.IsDBNull(pSubject)) ? rdr.GetString(pSubject) : String.Empty;
                        string topic = (!rdr.IsDBNull(pTopic)) ? rdr.GetString(pTopic) : string.Empty;
                        string msgIdInet = (!rdr.IsDBNull(pInetId)) ? rdr.GetString(pInetId) : string.Empty;
                        int size = rdr.GetInt32(pSize);
                        short priority = rdr.GetInt16(pPriority);
                        int encrypted = (rdr.GetString(pEncrypted).CompareTo("1") == 0) ? 1 : 0;
                        int signed = (rdr.GetString(pSigned).CompareTo("1") == 0) ? 1 : 0;


                        DetailedMessage newDm = new DetailedMessage(
                            msgId,
                            threadIndex,
                            dt,
                            arcDt,
                            rDt,
                            sub,
                            topic,
                            msgIdInet,
                            size,
                            priority,
                            encrypted != 0, signed != 0,
                            rdr.GetInt64(pTs));

                        // A duplicate message id throws ArgumentException from Dictionary.Add.
                        detailedMessages.Add(rdr.GetInt32(pMsgId), newDm);

                        if (newDm.TimeStamp > maxTS)
                        {
                            maxTS = newDm.TimeStamp;
                        }
                    }

                }


                Trace.WriteLine(" (FB) GetDetailedMessages. Addresses", "EmailMessageGateway");
                emailAddress = new EmailAddress(sqlConnection, commandTimeout);
                // The helper range queries take only start, end and maxCount. Each key they return
                // is looked up in detailedMessages and must be present there.
                var addressCollection = emailAddress.GetAddressCollection(start, end, maxCount, tokens, fullAccess);

                foreach (var pair in addressCollection)
                {
                    detailedMessages[pair.Key].AddressCollection = addressCollection[pair.Key].ToArray();
                }

                Trace.WriteLine(" (FB) GetDetailedMessages. Owners", "EmailMessageGateway");
                var ownerCollection = emailAddress.GetOwnersCollection(start, end, maxCount, tokens, fullAccess);

                foreach (var pair in ownerCollection)
                {
                    detailedMessages[pair.Key].OwnerCollection = ownerCollection[pair.Key].ToArray();
                }

                Trace.WriteLine(" (FB) GetDetailedMessages. Attachments", "EmailMessageGateway");
                emailAttachment = new EmailAttachment(sqlConnection, commandTimeout);
                var attachmentCollection = emailAttachment.GetAttachmentsCollection(start, end, maxCount, tokens, fullAccess);

                foreach (var pair in attachmentCollection)
                {
                    detailedMessages[pair.Key].AttachmentCollection = attachmentCollection[pair.Key].ToArray();
                }

                Trace.WriteLine(" (FB) GetDetailedMessages. Tags", "EmailMessageGateway");
                tag = new EmailTag(sqlConnection, commandTimeout);
                var tagCollection = tag.GetTagsCollection(start, end, maxCount, tokens, fullAccess);

                foreach (var pair in tagCollection)
                {
                    detailedMessages[pair.Key].TagCollection = tagCollection[pair.Key].ToArray();
                }

                Trace.WriteLine("(FB) GetDetailedMessages. Ready", "EmailMessageGateway");
            }
            finally
            {
                if (command != null)
                    command.Dispose();

                if (emailAddress != null)
                    emailAddress.Dispose();

                if (emailAttachment != null)
                    emailAttachment.Dispose();

                if (tag != null)
                    tag.Dispose();
            }

            // The array is built after the finally block, so this point is reached only when every
            // query succeeded.
            List<DetailedMessage> newMessageCollection = new List<DetailedMessage>(detailedMessages.Count);
            foreach (KeyValuePair<int, DetailedMessage> pair in detailedMessages)
            {
                newMessageCollection.Add(pair.Value);
            }

            return newMessageCollection.ToArray();
        }



        /// <summary>
        /// Removes all messages matched by archive date and retention rule through
        /// REMOVEEMAILMESSAGES, inside the given transaction when one is passed. It returns the
        /// integer the procedure yields in its first column.
        /// </summary>
        public int DeleteMessages(DateTime archiveDate, string retentionRuleGuid, FbTransaction transaction)
        {
            FbCommand command = null;

            try
            {
                command = sqlConnection.CreateCommand();

                if (transaction != null)
                    command.Transaction = transaction;

                command.CommandText = "REMOVEEMAILMESSAGES";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = commandTimeout;
                command.Parameters.Add("@ARCHIVEDATE", FbDbType.TimeStamp);
                command.Parameters.Add("@RULEGUID", FbDbType.VarChar, 255);

                command.Parameters["@ARCHIVEDATE"].Value = archiveDate;
                command.Parameters["@RULEGUID"].Value = retentionRuleGuid;

                // The unboxing cast needs a non-null INTEGER result from the procedure.
                return (int)command.ExecuteScalar();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// Removes one message by id through REMOVEEMAILMESSAGE; no token or access parameter is
        /// sent.
        /// </summary>
        public void DeleteMessage(int messageId, FbTransaction transaction)
        {
            FbCommand command = null;

            try
            {
                command = sqlConnection.CreateCommand();

                if (transaction != null)
                    command.Transaction = transaction;

                command.CommandText = "REMOVEEMAILMESSAGE";
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = commandTimeout;
                command.Parameters.Add("@ID", FbDbType.Integer);
                command.Parameters["@ID"].Value = messageId;

                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

        }

        public int DeleteMessage(int messageId, FbTransaction transaction, AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = null;

            int result = 0;

            try
            {
                command = sqlConnection.CreateCommand();

                if (transaction != null)
                    command.Transaction = transaction;

                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = commandTimeout;
                if (fullAccess)
                {
                    command.CommandText = "DELETEEMAILMESSAGEFA";
                    command.Parameters.Add("@HASH", FbDbType.BigInt);
                    command.Parameters["@HASH"].Value = (Int64)tokens[0];
                }
                else
                {
                    command.CommandText = "DELETEEMAILMESSAGE";
                    command.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }

                command.Parameters.Add("@ID", FbDbType.Integer);
                command.Parameters["@ID"].Value = messageId;
                command.Parameters.Add("@RETURN_CODE", FbDbType.Integer);
                command.Parameters["@RETURN_CODE"].Direction = ParameterDirection.Output;

                // ExecuteScalar only runs the procedure; its return value is ignored, and the
                // result is read from the output parameter.
                command.ExecuteScalar();
                result = (int)command.Parameters["@RETURN_CODE"].Value;
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return result;
        }


        /// <summary>
        /// Public disposal entry point: runs Dispose(true) to release the cached commands and
        /// suppresses the finalizer, which would otherwise call Dispose(false).
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
