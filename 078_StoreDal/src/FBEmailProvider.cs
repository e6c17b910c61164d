using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Transactions;

using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.UMPolling.ComputeHash;
using BradaTro.Utilities;

using Store.Dal.Gateway.FB;
using Store.UpdatesNotification;
using Store.Exceptions;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;


namespace Store.Dal
{
    /// <summary>
    /// FireBird implementation of the IDalEmailProvider
    /// </summary>
    /// 
    public sealed class FBEmailProvider : IDalEmailProvider, IDalMaintenance
    {
        /// <summary>
        /// Besides the upload paths, this code is also checked in GetBulkDetailedMessages (range
        /// overloads), GetFolderMessages, GetLatestTimeStamp(DateTime?) and ListAllFolders, which
        /// report a match as DalError.DatabaseDeadlock. SaveEmail and SaveEmailFS report it as
        /// UploadFailedLocked.
        /// </summary>
        private const int DEADLOCK_ERROR = 335544336; // isc_deadlock (update conflicts report it as their primary code); was 0x80004005, which FirebirdClient no longer returns
        private const Int32 TIMEOUT_ERROR = -2;
        private const Int32 SPROC_NOT_FOUND = -2147467259;

        /// <summary>
        /// Filled by Init through ConfigParser. CreateConnection reads AuthenticationType, Login
        /// and Password from the matching one to decide whether to impersonate, and
        /// GetDatabaseStats reads browseConfig.File to find the database file on disk.
        /// </summary>
        private SqlConfiguration archiveConfig;
        private SqlConfiguration browseConfig;
        /// <summary>
        /// Shared by the upload sequence and null until BeginTransaction(StartUpload) sets them.
        /// SaveEmail, SaveEmailFS, SavePolicy and UpdateMessage hand both to gateways.
        /// EndTransaction commits or rolls back, sets the transaction to null and closes and
        /// disposes the connection, so every new batch of uploads needs a new StartUpload.
        /// </summary>
        private FirebirdSql.Data.FirebirdClient.FbConnection uploadConnection;
        private FirebirdSql.Data.FirebirdClient.FbTransaction uploadTransaction;
        /// <summary>
        /// Set once by Init and exposed through DBGUID. GetRetentionMessages and the timestamp
        /// Maintenance overload parse it with new Guid(...), so a value that is not in GUID form
        /// makes those calls fail with a FormatException wrapped as DalError.Unknown.
        /// </summary>
        private String dbGuid;

        /// <summary>
        /// Connection strings returned by ConfigParser.ParseFBConfiguration. The archive string is
        /// used with archive = true in CreateConnection, the browse string with archive = false, so
        /// each one is paired with its own impersonation settings.
        /// </summary>
        private String archiveConnString;
        private String browseConnString;

        /// <summary>
        /// Id returned by MiscGw.AddTransaction in BeginTransaction and passed to RemoveTransaction
        /// in EndTransaction. It is one field, so each EndTransaction removes the entry from the
        /// latest BeginTransaction on this instance, whatever operation that was.
        /// </summary>
        private long transactionId;

        /// <summary>
        /// Set up in Init from the SettingsDir application setting. UploadMeta calls ComputeHashS
        /// on it to build the stored message hash from sender, subject, sent and received dates and
        /// the Internet message id.
        /// </summary>
        private ComputeHash hash;

        /// <summary>
        /// Property exposed for the dbguid of the database the provider is attached to
        /// </summary>
        public string DBGUID
        {
            get { return dbGuid; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbGuid"></param>
        /// <param name="archiveConfig"></param>
        /// <param name="browseConfig"></param>
        /// 
        public FBEmailProvider(string dbGuid, string archiveConfig, string browseConfig)
        {
            // All setup is in Init. An exception there, such as a null configuration string or a
            // parse failure, reaches the caller of the constructor as is, not as a DalException.
            Init(dbGuid, archiveConfig, browseConfig);
        }

        /// <summary>
        /// Stores the database id, turns both raw configurations into connection strings plus
        /// parsed settings, and prepares the hash helper. Init must finish before any other method
        /// runs, because every connection is built from the strings and settings it fills.
        /// </summary>
        private void Init(string dbGuid, string archiveConfig, string browseConfig)
        {
            TraceSwitch globalSwitch = new TraceSwitch("Global", "All purpose switch");

            // The full configuration strings are traced only when the Global switch is at verbose
            // level. Otherwise only their lengths are written, so the string contents stay out of
            // normal traces.
            if (globalSwitch.TraceVerbose)
            {
                Trace.WriteLine("(FB) Creating archiving connection from: " + archiveConfig, "EmailMessageProvider");
                Trace.WriteLine("(FB) Creating browsing connection from: " + browseConfig, "EmailMessageProvider");
            }
            else
            {
                // Reading Length here makes a null configuration string throw
                // NullReferenceException before anything is parsed. The verbose branch
                // concatenates without dereferencing, so there the failure would only come later.
                Trace.WriteLine("(FB) Creating archiving connection from: *** (" + archiveConfig.Length + ")", "EmailMessageProvider");
                Trace.WriteLine("(FB) Creating browsing connection from: *** (" + browseConfig.Length + ")", "EmailMessageProvider");
            }

            this.dbGuid = dbGuid;

            // ParseFBConfiguration returns the connection string and fills the parsed settings
            // through the out argument. The this. prefix is needed because the parameters have the
            // same names as the fields.
            archiveConnString = ConfigParser.ParseFBConfiguration(archiveConfig, out this.archiveConfig);
            browseConnString = ConfigParser.ParseFBConfiguration(browseConfig, out this.browseConfig);

            hash = new ComputeHash();
            // The SettingsDir key is read from the application configuration. The value is passed
            // on as read, and no check is made here for a missing key.
            hash.Init( System.Configuration.ConfigurationManager.AppSettings["SettingsDir"] );
        }

        #region Helpers
        /// <summary>
        /// Turns a string into a 32-bit int. The string's UTF-16 bytes go through CRC32, and the
        /// result bytes are packed with result[0] as the lowest byte. For result bytes {0x01, 0x02,
        /// 0x03, 0x04} the loop adds 0x01 + 0x0200 + 0x030000 + 0x04000000 = 0x04030201 = 67305985.
        /// A last byte of 0x80 or more gives a negative int. UploadMeta uses the value as a key
        /// derived from the thread index.
        /// </summary>
        private int Generate8bHash(string source)
        {
            // UnicodeEncoding.GetBytes writes no byte-order mark, so the hash depends only on the
            // characters. For example "AB" becomes the four bytes 0x41 0x00 0x42 0x00.
            UnicodeEncoding encoding = new UnicodeEncoding();

            byte[] hashBase = encoding.GetBytes(source);

            Crc32Managed crc = new Crc32Managed();
            byte[] result = crc.ComputeHash(hashBase);

            // convert CRC32 result (4 bytes) -> int (32bit)
            int hash = 0;
            // Each shifted byte fills its own 8 bits, so the sum never carries between bytes and
            // equals a bitwise OR. A result above int.MaxValue wraps silently because arithmetic
            // is unchecked by default.
            for (int i = 0; i < result.Length; i++)
                hash = hash + (result[i] << (i * 8));

            return hash;
        }
        
        /// <summary>
        /// Builds a connection for the given string but does not open it; the callers open it
        /// themselves. When the matching settings (archiveConfig if archive is true, otherwise
        /// browseConfig) use WindowsCredentials, the thread impersonates that login while the
        /// connection object is built. The finally undoes and disposes the impersonation whether
        /// construction succeeded or threw, so the thread never leaves this method still
        /// impersonating.
        /// </summary>
        private FirebirdSql.Data.FirebirdClient.FbConnection CreateConnection(String cnxString, bool archive)
        {
            System.Security.Principal.WindowsImpersonationContext impContext = null;

            try
            {
                #region Impersonate if applicable
                if (archive)
                {
                    // Only WindowsCredentials triggers impersonation. Any other authentication
                    // type builds the connection under the caller's own identity, and the
                    // credentials are then expected to be carried by the connection string.
                    if (archiveConfig.AuthenticationType == SqlAuthentication.WindowsCredentials)
                    {
                        AdaFormsIdentity identity = new AdaFormsIdentity(archiveConfig.Login, archiveConfig.Password);
                        impContext = identity.ImpersonateUser();
                    }
                }
                else
                {
                    if (browseConfig.AuthenticationType == SqlAuthentication.WindowsCredentials)
                    {
                        AdaFormsIdentity identity = new AdaFormsIdentity(browseConfig.Login, browseConfig.Password);
                        impContext = identity.ImpersonateUser();
                    }
                }
                #endregion

                return new FirebirdSql.Data.FirebirdClient.FbConnection(cnxString);
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "CreateConnection", exp);
                throw new DalException(DalError.ConnectionFailed, exp);
            }
            finally
            {
                if (impContext != null)
                {
                    impContext.Undo();
                    impContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the source record for messageId. When storeBinary is true the stream content is
        /// stored as well; otherwise only the Compressed flag and Signature are written and the
        /// stream is not passed to the gateway. Every path that returns gives true. Any failure is
        /// thrown as UploadMessageSourceFailed, wrapping the original exception, which SaveEmail
        /// later inspects for the deadlock code.
        /// </summary>
        private bool UploadSource(int messageId, Store.Dal.Elements.Email.Source source, Stream sourceStream, bool storeBinary, FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection, FirebirdSql.Data.FirebirdClient.FbTransaction transaction)
        {
            Trace.WriteLine("(FB) Upload email source meta with" + (storeBinary ? "" : "out") + " binary", Globals.EmailProviderCategory());

            bool success = true;
            try
            {
                // transaction is null when called from SaveSource, which relies on its
                // TransactionScope instead. It is the shared uploadTransaction when called from
                // SaveEmail or SaveEmailFS.
                EmailSource gateway = new EmailSource(sqlArchivingConnection);
                if (storeBinary)
                {
                    gateway.AddEmailSource(messageId, sourceStream, source.Compressed, source.Signature, transaction);
                }
                else
                {
                    gateway.AddEmailSource(messageId, source.Compressed, source.Signature, transaction);
                }
            }
            catch (System.Exception exp)
            {
                success = false;
                Trace.WriteLine("warning: (FB) Upload of email source failed - " + exp.Message, Globals.EmailProviderCategory());
                throw new DalException(DalError.UploadMessageSourceFailed, exp);
            }

            return success;
        }

        /// <summary>
        /// Stores the body's Charset and Type with the stream content for messageId. Like
        /// UploadSource, it returns true whenever it returns. Failures are thrown as
        /// UploadMessageBodyFailed, with the driver exception kept as the inner exception.
        /// </summary>
        private bool UploadBody(int messageId, Store.Dal.Elements.Email.Body body, Stream bodyStream, FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection, FirebirdSql.Data.FirebirdClient.FbTransaction transaction)
        {
            Trace.WriteLine("(FB) Upload email body", Globals.EmailProviderCategory());

            bool success = true;
            try
            {
                EmailBody gateway = new EmailBody(sqlArchivingConnection);
                gateway.AddBody(messageId, body.Charset, body.Type, bodyStream, transaction);
            }
            catch (System.Exception exp)
            {
                success = false;
                Trace.WriteLine("warning: (FB) Upload of email body failed - " + exp.Message, Globals.EmailProviderCategory());
                throw new DalException(DalError.UploadMessageBodyFailed, exp);
            }

            return success;
        }

        /// <summary>
        /// Links the message id to a retention rule. A null ruleId writes nothing and still returns
        /// true. Exceptions are not caught here, so the callers (SavePolicy and UpdateMessage)
        /// choose how to wrap them.
        /// </summary>
        private bool UploadPolicy(int id, string ruleId, FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection, FirebirdSql.Data.FirebirdClient.FbTransaction transaction)
        {
            if (ruleId != null)
            {
                EmailPolicy gateway = new EmailPolicy(sqlArchivingConnection);
                gateway.AddEmailRetention(id, ruleId, transaction);
            }

            return true;
        }

        /// <summary>
        /// Uploader wrapper of email metadata
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ruleId"></param>
        /// <param name="sqlArchivingConnection"></param>
        /// <param name="transaction"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        private bool UploadMeta(Store.Dal.Elements.Email.DetailedMessage message, string ruleId, FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection, FirebirdSql.Data.FirebirdClient.FbTransaction transaction, out int messageId)
        {
            // Writes every metadata row of one message on the caller's connection and transaction.
            // SqlErrorCode is moved forward before each stage (details, addresses, hash, owners,
            // attachments, tagging, policy), so the DalException thrown by the catch names the
            // stage that failed. For example, a failing AddAddress call surfaces as
            // UploadMessageAddressesFailed.
            DalError SqlErrorCode = DalError.BadParam;
            bool success = true;
            // messageId stays 0 until AddMessage returns. If the first stage fails, the caller's
            // out value is still 0.
            messageId = 0;
            // The gateways are declared outside the try so the finally can dispose whichever of
            // them were created before a failure.
            EmailMessage emailGateway = null;
            Gateway.FB.EmailAddress addressGateway = null;
            EmailAttachment attachmentGateway = null;
            EmailPolicy policyGateway = null;
            TagGw tagGateway = null;
            EmailTag emailTagGateway = null;

            try
            {

                #region Meta

                SqlErrorCode = DalError.UploadMessageDetailsFailed;

                Trace.WriteLine("(FB) Upload email message", Globals.EmailProviderCategory());

                // message
                emailGateway = new EmailMessage(sqlArchivingConnection);

                // The first 44 characters of ThreadIndex feed Generate8bHash. A ThreadIndex
                // shorter than 44 characters, or null, throws here, and the error is reported as
                // UploadMessageDetailsFailed.
                int hashInt = Generate8bHash( message.ThreadIndex.Substring(0,44));

                // AddMessage must run first because its returned id keys every row written after
                // it. The attachment count comes from AttachmentCollection.Length, and the
                // recipient string is built by Globals.GetRecipients from the address list.
                messageId = emailGateway.AddMessage(
                                                0,
                                                hashInt,
                                                message.ThreadIndex,
                                                message.SentDate,
                                                message.ReceivedDate,
                                                message.Priority,
                                                message.Size,
                                                message.Subject,
                                                message.AttachmentCollection.Length,
                                                message.Encrypted,
                                                message.Signed,
                                                Globals.GetRecipients(message.AddressCollection),
                                                message.ArchivedDate,
                                                message.InetMessageId,
                                                message.ThreadTopic,
                                                transaction
                                                );

                Trace.WriteLine("(FB) Uploaded email message: " + messageId, Globals.EmailProviderCategory());

                // Stays empty when no address has type From. When several From addresses exist,
                // the last one in the collection wins. The value is only used for the message hash
                // below.
                string sender = string.Empty;

                SqlErrorCode = DalError.UploadMessageAddressesFailed;

                // addresses
                Trace.WriteLine("(FB) Upload email addresses", Globals.EmailProviderCategory());

                addressGateway = new Gateway.FB.EmailAddress(sqlArchivingConnection);

                // Every address is stored, whatever its type, with its email, type and display
                // name. From addresses are stored as well as remembered as the sender.
                for (int i = 0; i < message.AddressCollection.Length; i++)
                {
                    if (message.AddressCollection[i].Type == Store.Dal.Elements.Email.AddressType.From)
                    {
                        sender = message.AddressCollection[i].Email;
                    }

                    addressGateway.AddAddress(
                                            messageId,
                                            message.AddressCollection[i].Email,     // email
                                            message.AddressCollection[i].Type,      // email type
                                            message.AddressCollection[i].DisplayName, // display name
                                            transaction
                                            );
                }

                SqlErrorCode = DalError.UploadMessageHashFailed;
                Trace.WriteLine("(FB) Upload email hash", Globals.EmailProviderCategory());
                // The hash stage must follow the address loop because it needs the sender found
                // there. ComputeHashS returns a string, which is stored as its UTF-8 bytes
                // together with the sent date.
                emailGateway.AddMessageHash(
                            messageId,
                            message.SentDate,
                            UTF8Encoding.UTF8.GetBytes(hash.ComputeHashS(sender, message.Subject, message.SentDate, message.ReceivedDate, message.InetMessageId)),
                            transaction
                            );

                SqlErrorCode = DalError.UploadMessageOwnersFailed;
                // Outbound messages get at most one owner: the first entry whose type is EFrom,
                // after which the loop stops. If no entry has that type, no owner row is written
                // for the message.
                if (message.Direction == MessageDirection.Outbound)
                {
                    Trace.WriteLine("(FB) Upload email owner", Globals.EmailProviderCategory());

                    for (int i = 0; i < message.OwnerCollection.Length; i++)
                    {
                        if (message.OwnerCollection[i].Type == Store.Dal.Elements.Email.AddressType.EFrom)
                        {

                            addressGateway.AddOwner(
                                                messageId,
                                                message.OwnerCollection[i].Name,        // display name
                                                message.OwnerCollection[i].UserName,    // account name
                                                message.OwnerCollection[i].IsPrimary,
                                                transaction
                                                );
                            break; // consider one
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("(FB) Upload email users", Globals.EmailProviderCategory());
                    // For any other direction each distinct Name is written once. Comparison is by
                    // exact, case-sensitive string equality, and the first occurrence's UserName
                    // and IsPrimary are kept. Owners named A, B, A give rows for A and B only.
                    List<string> users = new List<string>();

                    for (int i = 0; i < message.OwnerCollection.Length; i++)
                    {
                        if (!users.Contains(message.OwnerCollection[i].Name)) // avoid duplicates in CC and To
                        {
                            addressGateway.AddOwner(
                                                messageId,
                                                message.OwnerCollection[i].Name,        // display name
                                                message.OwnerCollection[i].UserName,    // account name
                                                message.OwnerCollection[i].IsPrimary,
                                                transaction
                                                );
                            users.Add(message.OwnerCollection[i].Name);
                        }
                    }
                }

                SqlErrorCode = DalError.UploadMessageAttachmentsFailed;

                // attachements
                Trace.WriteLine("(FB) Upload email attachments", Globals.EmailProviderCategory());

                // Attachment rows carry only metadata (file name, size, content id and location),
                // keyed by the message id and the zero-based position of the attachment.
                attachmentGateway = new EmailAttachment(sqlArchivingConnection);

                for (int i = 0; i < message.AttachmentCollection.Length; i++)
                {
                    attachmentGateway.AddAttachment(
                                                messageId,
                                                i, // flat index starting from zero,
                                                message.AttachmentCollection[i].FileName,
                                                message.AttachmentCollection[i].Size,
                                                message.AttachmentCollection[i].ContentId,
                                                message.AttachmentCollection[i].ContentLocation,
                                                transaction
                                                );
                }

                // A null TagCollection skips tagging completely and an empty array writes nothing.
                // In both cases the error code stays at TaggingFailed until a rule is given.
                SqlErrorCode = DalError.TaggingFailed;

                // tags
                if (message.TagCollection != null)
                {
                    Trace.WriteLine("(FB) Upload [" + message.TagCollection.Length + "] tags", Globals.EmailProviderCategory());

                    // tag gateway
                    tagGateway = new TagGw(sqlArchivingConnection);
                    emailTagGateway = new EmailTag(sqlArchivingConnection);
                    int generatedTag;

                    // let's get the full access token
                    AdaToken fullAccess = AdaAuthentication.CreateInstance().FullAccessToken;

                    // Each tag is passed to TagGw.AddTag under the full-access token, and the id
                    // it returns is used either to assign the tag or to place the message in a
                    // folder below.
                    for (int i = 0; i < message.TagCollection.Length; i++)
                    {
                        generatedTag = tagGateway.AddTag(null,
                                                            message.TagCollection[i],
                                                            0,
                                                            "",
                                                            new AdaToken[] { fullAccess },
                                                            true,
                                                            transaction);

                        // A tag without a FolderId becomes a plain tag assignment. A tag with one
                        // puts the message into that folder through AddItemToFolder instead, with
                        // an empty item key.
                        if (String.IsNullOrEmpty(message.TagCollection[i].FolderId))
                        {
                            emailTagGateway.AssignTag(messageId,
                                                        generatedTag,
                                                        new AdaToken[] { fullAccess },
                                                        true,
                                                        transaction);
                        }
                        else
                        {
                            // A FolderId ending in _MSG, in any case, loses those four characters
                            // and is passed with the fifth argument true; other ids pass false.
                            // The sixth argument is true when the id starts with S_, in any case.
                            // Example: S_Inbox_MSG becomes S_Inbox, with both flags true.
                            if (message.TagCollection[i].FolderId.EndsWith("_MSG", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This changes the caller's message object: after the upload its
                                // TagCollection holds the shortened FolderId, not the original
                                // one.
                                message.TagCollection[i].FolderId = message.TagCollection[i].FolderId.Remove(message.TagCollection[i].FolderId.Length - 4, 4);
                                emailGateway.AddItemToFolder(messageId,
                                                                generatedTag,
                                                                string.Empty,
                                                                message.TagCollection[i].FolderId,
                                                                true,
                                                                message.TagCollection[i].FolderId.StartsWith("S_", StringComparison.InvariantCultureIgnoreCase),
                                                                new AdaToken[] { fullAccess },
                                                                true,
                                                                transaction);

                            }
                            else
                            {
                                emailGateway.AddItemToFolder(messageId,
                                                                generatedTag,
                                                                string.Empty,
                                                                message.TagCollection[i].FolderId,
                                                                false,
                                                                message.TagCollection[i].FolderId.StartsWith("S_", StringComparison.InvariantCultureIgnoreCase),
                                                                new AdaToken[] { fullAccess },
                                                                true,
                                                                transaction);
                            }

                        }
                    }
                }


                // rule policy
                if (ruleId != null)
                {
                    // The policy stage runs only when a rule is given. Its failures are reported
                    // as UploadMessagePolicyFailed.
                    SqlErrorCode = DalError.UploadMessagePolicyFailed;

                    Trace.WriteLine("(FB) Upload email rule", Globals.EmailProviderCategory());

                    policyGateway = new EmailPolicy(sqlArchivingConnection);
                    policyGateway.AddEmailRetention(messageId,
                                                    ruleId,
                                                    transaction
                                                    );
                }
                else
                {
                    Trace.WriteLine("(FB) No email rule is specified", Globals.EmailProviderCategory());
                }
                #endregion
            }
            catch (System.Exception exp)
            {
                success = false;
                Trace.WriteLine("warning: (FB) Upload of email message failed - " + exp.Message, Globals.EmailProviderCategory());
                // A DalException thrown by a gateway is also caught here and wrapped again with
                // the current stage code, so callers see the stage and not the gateway's own code.
                throw new DalException(SqlErrorCode, exp);
            }
            finally
            {
                // The connection and transaction belong to the caller and are not touched here;
                // only the gateways created above are disposed.
                if (emailGateway != null)
                    emailGateway.Dispose();

                if (addressGateway != null)
                    addressGateway.Dispose();

                if (attachmentGateway != null)
                    attachmentGateway.Dispose();

                if (policyGateway != null)
                    policyGateway.Dispose();

                if (tagGateway != null)
                    tagGateway.Dispose();

                if (emailTagGateway != null)
                    emailTagGateway.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Shared by both public GetMessage overloads. They open the browse connection and choose
        /// tokens and fullAccess; this method runs the gateway on that connection and disposes the
        /// gateway before returning.
        /// </summary>
        private Store.Dal.Elements.Email.Message GetMessage(int messageId, AdaToken[] tokens, bool fullAccess, FirebirdSql.Data.FirebirdClient.FbConnection sqlBrowsingConnection)
        {
            EmailMessage messageGateway = null;
            Store.Dal.Elements.Email.Message message = null;
            try
            {
                messageGateway = new EmailMessage(sqlBrowsingConnection);
                message = messageGateway.GetMessage(messageId, tokens, fullAccess);
            }
            finally
            {
                if (messageGateway != null)
                    messageGateway.Dispose();
            }

            return message;
        }
        #endregion

        public override string ToString()
        {
            // The text includes the database id, so trace lines that print the provider can tell
            // several databases apart.
            return "Store.Dal.FBEmailProvider: [" + dbGuid + "]";
        }

        /// <summary>
        /// Returns the database provider type
        /// </summary>
        public DatabaseType ProviderType
        {
            get { return DatabaseType.FireBird; }
        }

        // statistics
        public DBStatistics GetDatabaseStats()
        {
            // Runs in a suppressed scope, so the read is not enlisted in any ambient transaction.
            // The size and creation time of the local file named in browseConfig.File are passed
            // to MiscGw.GetStats. info.Length is read after the connection opens, so a missing
            // file fails at that point and is reported as DalError.Unknown.
            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    FileInfo info = new FileInfo(browseConfig.File);

                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();
                        return new MiscGw(browseConnection).GetStats(info.Length, info.CreationTime);
                    }
                }
            }
            catch (DalException)
            {
                // A ConnectionFailed error from CreateConnection passes through unchanged; only
                // other exceptions are mapped to Unknown.
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetDatabaseStats", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Asks MiscGw to check messages stored at path, using the given user id and password, and
        /// returns the gateway's answer. The result is also traced.
        /// </summary>
        public bool VerifyFS(String path, String userid, String password)
        {
            Trace.WriteLine("(FB) VerifyArbitraryMessages() - [" + path + "]", Globals.EmailProviderCategory());

            bool status = true;

            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder cnxStringBuilder = new FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder(browseConnString);
                    // Pooling is turned off only for this copy of the browse string, so the
                    // connection used for the check is neither taken from nor returned to the
                    // pool. The shared browseConnString is left unchanged.
                    cnxStringBuilder.Pooling = false;
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(cnxStringBuilder.ConnectionString, false))
                    {
                        browseConnection.Open();
                        status = new MiscGw(browseConnection).VerifyArbitraryFSMessages(path, userid, password);
                        Trace.WriteLine("(FB) VerifyArbitraryMessages() - " + status, Globals.EmailProviderCategory());
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "VerifyArbitraryMessages", exp);
                // There is no separate DalException clause here, so even ConnectionFailed from
                // CreateConnection is wrapped again as MaintenanceFailed.
                throw new DalException(DalError.MaintenanceFailed, exp);
            }

            return status;
        }

        // list of users
        public User[] GetAllUsers(AdaToken faToken)
        {
            // Lists users through MiscGw on a fresh browse connection, using the full-access
            // token. The gateway is disposed in finally after the using block has already disposed
            // the connection.
            Trace.WriteLine("(FB) >>GetAllUsers()", Globals.EmailProviderCategory());

            MiscGw gateway = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new MiscGw(browseConnection);
                    User[] users = gateway.GetUsers(faToken);

                    // The gateway may return null instead of an empty array. The null is traced
                    // and handed back to the caller as is.
                    if (users == null)
                    {
                        Trace.WriteLine("(FB) <<GetAllUsers() returned no users.", Globals.EmailProviderCategory());
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("(FB) <<GetAllUsers() returned {0} users.", users.Length), Globals.EmailProviderCategory());
                    }

                    return users;
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetAllUsers", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Adds categorisation tags and an optional retention rule to an already uploaded message.
        /// It writes through uploadConnection and uploadTransaction, so
        /// BeginTransaction(StartUpload) must come first, and nothing is permanent until
        /// EndTransaction(Commit).
        /// </summary>
        public void UpdateMessage(int messageId, ref Dictionary<string, int?> categorizationTags, string ruleId)
        {
            Trace.WriteLine("(FB) UpdateMessage [" + messageId + "] tags[|" + (categorizationTags == null ? "-" : categorizationTags.Count.ToString()) + "|] rule[" + ruleId + "].", Globals.EmailProviderCategory());

            try
            {
                // A null dictionary skips tagging and goes straight to the policy step.
                if (categorizationTags != null)
                {
                    Dictionary<string, int> processedCategories = new Dictionary<string, int>();

                    // add and assign categorization tags
                    EmailTag gatewayEmailTag = null;
                    TagGw gatewayTag = null;
                    int newTag;


                    gatewayEmailTag = new EmailTag(uploadConnection);
                    foreach (KeyValuePair<string, int?> kvp in categorizationTags)
                    {
                        // TagGw is created only the first time an entry without an id is met. A
                        // dictionary whose entries all carry ids never creates one.
                        if (kvp.Value == null && gatewayTag == null)
                        {
                            gatewayTag = new TagGw(uploadConnection);
                        }

                        // if tagId is not provided the the tag needs to be created
                        if (kvp.Value == null)
                        {
                            // A missing id means the tag is created here. It is built from
                            // TagType.System, the RETENTION owner and name, and the dictionary
                            // key, under the global full-access token and inside
                            // uploadTransaction.
                            newTag = gatewayTag.AddTag(null, new TagOwner("RETENTION", new Tag(TagType.System, "RETENTION", kvp.Key)), 0, "",
                                                            new AdaToken[] { Globals.FullAccessToken }, true, uploadTransaction);
                            processedCategories.Add(kvp.Key, newTag);
                        }
                        else // the tagId is provided, it is assumed that the tag is already created
                        {
                            // A given id is assigned as is, without checking here that the tag
                            // exists.
                            newTag = (int)kvp.Value;
                        }

                        gatewayEmailTag.AssignTag(messageId,
                                                    newTag,
                                                    new AdaToken[] { Globals.FullAccessToken },
                                                    true,
                                                    uploadTransaction);
                    }
                    // updating back categories list with their respective ids
                    foreach (KeyValuePair<string, int> kvp in processedCategories)
                    {
                        // New ids are written back only after the loop, so categorizationTags is
                        // never changed while it is being enumerated. Example: {Legal: null, HR:
                        // 12} becomes {Legal: 57, HR: 12} when the new tag gets id 57, and both
                        // tags are assigned to the message.
                        categorizationTags[kvp.Key] = kvp.Value;
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "UpdateMessage - tags", exp);
                // Any non-Dal failure during tagging becomes TaggingFailed, and the policy step
                // below is then skipped.
                throw new DalException(DalError.TaggingFailed, exp);
            }

            // The policy step has its own try so that its failures carry UploadMessagePolicyFailed
            // instead of TaggingFailed.
            try
            {
                UploadPolicy(messageId, ruleId, uploadConnection, uploadTransaction);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "UpdateMessage - rule", exp);
                throw new DalException(DalError.UploadMessagePolicyFailed, exp);
            }
        }

        /// <summary>
        /// Records a transaction-log entry and keeps its id in transactionId. For StartUpload it
        /// also opens the shared upload connection and begins uploadTransaction. Both branches run
        /// in a suppressed scope, so neither the log entry nor the upload transaction joins an
        /// ambient transaction.
        /// </summary>
        public void BeginTransaction(TransactionOperation transactionOperation)
        {
            Trace.WriteLine(">>(FB) Start transaction [" + transactionOperation.ToString() + "]", Globals.EmailProviderCategory());

            MiscGw gateway = null;

            try
            {
                if (transactionOperation == TransactionOperation.StartUpload)
                {
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                    {
                        // These fields stay open after this method returns. Only EndTransaction
                        // with a non-Distributed operation closes them.
                        uploadConnection = CreateConnection(archiveConnString, true);
                        uploadConnection.Open();

                        gateway = new MiscGw(uploadConnection);
                        // AddTransaction runs before uploadTransaction is begun. EndTransaction
                        // removes the entry after the commit or rollback.
                        transactionId = gateway.AddTransaction();
                        uploadTransaction = uploadConnection.BeginTransaction();
                    }
                }
                else
                {
                    // Any other operation only records the log entry on a short-lived connection.
                    // It sets no shared connection or transaction, so SaveEmail and the other
                    // upload writers still need a StartUpload.
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress)) // distributed
                    {
                        using (FirebirdSql.Data.FirebirdClient.FbConnection Ticonnection = CreateConnection(archiveConnString, true))
                        {
                            Ticonnection.Open();

                            gateway = new MiscGw(Ticonnection);
                            transactionId = gateway.AddTransaction();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "BeginTransaction", exp);
                // Every failure, including ConnectionFailed from CreateConnection, is reported as
                // BadParam.
                throw new DalException(DalError.BadParam, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Ends what BeginTransaction started. Distributed only removes the log entry through a new
        /// connection. Other operations also finish and close the shared upload connection.
        /// </summary>
        public void EndTransaction(TransactionOperation transactionOperation)
        {
            Trace.WriteLine("<<(FB) End transaction [" + transactionOperation.ToString() + "]", Globals.EmailProviderCategory());

            MiscGw gateway = null;

            try
            {
                // This branch leaves uploadConnection and uploadTransaction alone. It only opens a
                // separate archive connection to remove the log entry.
                if (transactionOperation == TransactionOperation.Distributed)
                {
                    // this is a single SQL database transaction
                    // transaction management is done through
                    // transaction scopes
                    try
                    {
                        using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress)) // distributed
                        {
                            using (FirebirdSql.Data.FirebirdClient.FbConnection Ticonnection = CreateConnection(archiveConnString, true))
                            {
                                Ticonnection.Open();

                                gateway = new MiscGw(Ticonnection);
                                gateway.RemoveTransaction(transactionId);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failed removal is only traced as a warning, and the method still
                        // returns normally.
                        Trace.WriteLine("warning: (FB) End transaction failed to remove transaction entry. This will be removed automatically later. [" + transactionId + "] - " + exp.Message, "EmailMessageProvider");
                    }
                }
                else
                {
                    try
                    {
                        // perfrom the ADO or ODBC transaction here
                        switch (transactionOperation)
                        {
                            // Commit and Rollback act on uploadTransaction. Any other operation
                            // value skips both, yet still removes the log entry and closes the
                            // shared connection.
                            case TransactionOperation.Commit:
                                uploadTransaction.Commit();
                                break;
                            case TransactionOperation.Rollback:
                                uploadTransaction.Rollback();
                                break;
                        }
                        try
                        {
                            #region Transaction log

                            // The removal runs on uploadConnection after the commit or rollback,
                            // so it is not part of uploadTransaction.
                            gateway = new MiscGw(uploadConnection);
                            gateway.RemoveTransaction(transactionId);

                            #endregion
                        }
                        catch (Exception exp)
                        {
                            // The commit or rollback has already finished at this point, so a
                            // failed removal does not undo it and is only traced.
                            Trace.WriteLine("warning: (FB) End transaction failed to remove transaction entry. This will be removed automatically later. [" + transactionId + "] - " + exp.Message, "EmailMessageProvider");
                        }
                    }
                    finally
                    {
                        // Runs even when Commit or Rollback throws, so the shared connection is
                        // closed and the transaction reference cleared before the error is wrapped
                        // as BadParam.
                        uploadConnection.Close();
                        uploadTransaction = null;
                        uploadConnection.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "EndTransaction", exp);
                throw new DalException(DalError.BadParam, exp);
            }
            finally
            {
                if (gateway != null) 
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Writes the policy through the shared upload connection and transaction. It therefore
        /// needs BeginTransaction(StartUpload) first and only lasts once EndTransaction commits. It
        /// returns true even when ruleId is null and nothing was written.
        /// </summary>
        public bool SavePolicy(int messageId, string ruleId)
        {
            bool success = false;

            try
            {
                success = UploadPolicy(messageId, ruleId, uploadConnection, uploadTransaction);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "SavePolicy", exp);
                throw new DalException(DalError.BadParam, exp);
            }

            return success;
        }

        public bool SaveSource(int messageId, Store.Dal.Elements.Email.Source source, Stream sourceStream, bool storeBinary)
        {
            // The type check is exact, so only a plain FileStream has its file name traced; a
            // subclass of FileStream is logged with empty parentheses. A null sourceStream throws
            // here, before the try, so it is not wrapped.
            if (sourceStream.GetType() == typeof(FileStream))
            {
                Trace.WriteLine(">(FB) Save source (" + ((FileStream)sourceStream).Name + ")", Globals.EmailProviderCategory());
            }
            else
            {
                Trace.WriteLine(">(FB) Save source ()", Globals.EmailProviderCategory());
            }

            bool success;

            try
            {
                // A Required scope joins the caller's ambient transaction or starts a new one.
                // Complete is reached whenever UploadSource returns, because it returns true or
                // throws. Leaving the scope without Complete after an exception rolls the scope's
                // work back.
                using (TransactionScope trans = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        // No Firebird transaction is passed; the TransactionScope alone decides
                        // whether the write lasts.
                        success = UploadSource(messageId, source, sourceStream, storeBinary, sqlArchivingConnection, null);
                    }
                    // just for quick signal of a commit
                    if (success)
                    {
                        trans.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "SaveSource", exp);
                throw new DalException(DalError.BadParam, exp);
            }

            return success;
        }

        /// <summary>
        /// Stores a body outside the shared upload transaction, on its own archive connection,
        /// under a Required TransactionScope. It follows the same pattern as SaveSource.
        /// </summary>
        public bool SaveBody(int messageId, Store.Dal.Elements.Email.Body body, Stream bodyStream)
        {
            // The check is exact, as in SaveSource: only a plain FileStream has its name traced,
            // and a null bodyStream throws before the try.
            if (bodyStream.GetType() == typeof(FileStream))
            {
                Trace.WriteLine(">(FB) Save body (" + ((FileStream)bodyStream).Name + ")", Globals.EmailProviderCategory());
            }
            else
            {
                Trace.WriteLine(">(FB) Save body ()", Globals.EmailProviderCategory());
            }

            bool success;

            try
            {
                // Complete is reached whenever UploadBody returns true, which is whenever it
                // returns.
                using (TransactionScope trans = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        success = UploadBody(messageId, body, bodyStream, sqlArchivingConnection, null);
                    }
                    // just for quick signal of a commit
                    if (success)
                    {
                        trans.Complete();
                    }

                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "SaveBody", exp);
                throw new DalException(DalError.BadParam, exp);
            }

            return success;
        }

        /// <summary>
        /// Stores only the metadata of a message on its own archive connection under a Required
        /// scope, and returns the new message id.
        /// </summary>
        public bool SaveMeta(Store.Dal.Elements.Email.DetailedMessage message, string ruleId, out int messageId)
        {
            bool success;

            // A null message throws NullReferenceException in this trace call, before the try, so
            // it is not wrapped.
            Trace.WriteLine(">(FB) Save meta data (" + message.InetMessageId + ") and policy (" + (ruleId == null ? "n/a" : ruleId) + ")", Globals.EmailProviderCategory());

            try
            {
                using (TransactionScope trans = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        // UploadMeta sets messageId through its out parameter. If it throws, the
                        // scope is disposed without Complete.
                        success = UploadMeta(message, ruleId, sqlArchivingConnection, null, out messageId);
                    }
                    // just for quick signal of a commit
                    if (success)
                    {
                        trans.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "SaveMeta", exp);
                throw new DalException(DalError.BadParam, exp);
            }
            return success;
        }

        /// <summary>
        /// Writes a whole message through the shared upload connection and transaction. Metadata
        /// goes first because it produces messageId, then body and source are stored under that id.
        /// Nothing is committed here; the rows last only when EndTransaction(Commit) runs. The
        /// suppressed scope means no ambient transaction is in effect during these calls.
        /// </summary>
        public bool SaveEmail(DetailedMessage message, Body body, Stream bodyStream, Source source, Stream sourceStream, string ruleId, bool storeBinary, out int messageId)
        {
            bool success = true;

            Trace.WriteLine(">(FB) Save meta and source data (" + message.InetMessageId + ")", Globals.EmailProviderCategory());
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                try
                {
                    UploadMeta(message, ruleId, uploadConnection, uploadTransaction, out messageId);
                    UploadBody(messageId, body, bodyStream, uploadConnection, uploadTransaction);
                    UploadSource(messageId, source, sourceStream, storeBinary, uploadConnection, uploadTransaction);
                }
                catch (DalException deExc)
                {
                    Globals.TraceError("FB", "SaveEmail - de", deExc);
                    // The upload helpers wrap the driver error once, so an FbException is expected
                    // as the direct inner exception. The exact type comparison means a subclass
                    // would not match. A deadlock code is reported as UploadFailedLocked, which
                    // wraps the original DalException; any other DalException passes on unchanged.
                    if (deExc.InnerException != null && deExc.InnerException.GetType() == typeof(FirebirdSql.Data.FirebirdClient.FbException))
                    {
                        int iErrorCode = ((FirebirdSql.Data.FirebirdClient.FbException)deExc.InnerException).ErrorCode;
                        if (iErrorCode == DEADLOCK_ERROR)
                        {
                            throw new DalException(DalError.UploadFailedLocked, deExc);
                        }
                        else
                            throw;
                    }
                    else
                        throw;
                }
                catch (Exception exp)
                {
                    success = false;
                    Globals.TraceError("FB", "SaveEmail", exp);
                    throw new DalException(DalError.BadParam, exp);
                }
            }
            return success;
        }

        /// <summary>
        /// Stores a message in the shared upload transaction like SaveEmail, except that the source
        /// binary goes to the file system at binPath through FSEmailProvider, using login and
        /// password, while the database gets only the source metadata.
        /// </summary>
        public bool SaveEmailFS(Store.Dal.Elements.Email.DetailedMessage message, Body body, Stream bodyStream, Store.Dal.Elements.Email.Source source, Stream sourceStream, string ruleId, string login, string password, string binPath, out int messageId)
        {
            bool success = false;
            // messageId starts at 0 so the out value is set even if UploadMeta throws before
            // assigning it.
            messageId = 0;
            Trace.WriteLine(">(FBFS) Save meta and source data (" + message.InetMessageId + ")", Globals.EmailProviderCategory());

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                bool FSsave = false;

                try
                {
                    UploadMeta(message, ruleId, uploadConnection, uploadTransaction, out messageId);
                    UploadBody(messageId, body, bodyStream, uploadConnection, uploadTransaction);
                    // Passing false keeps the binary out of the database, and the stream is not
                    // read by this call.
                    UploadSource(messageId, source, sourceStream, false, uploadConnection, uploadTransaction);

                    // attempt to store the source in a FS
                    FSsave = Store.Dal.FSEmailProvider.SaveSource(messageId, sourceStream, login, password, binPath);

                    // success becomes true only when the file-system save reports true. When it
                    // reports false, false is returned, while the rows already written stay
                    // pending in uploadTransaction until EndTransaction.
                    if (FSsave)
                    {
                        // this means source file is saved in the archive path. We can commit the metadata
                        success = true;
                    }

                }
                catch (DalException deExc)
                {
                    Globals.TraceError("FB", "SaveEmailFS - de", deExc);
                    if (deExc.InnerException != null && deExc.InnerException.GetType() == typeof(FirebirdSql.Data.FirebirdClient.FbException))
                    {
                        int iErrorCode = ((FirebirdSql.Data.FirebirdClient.FbException)deExc.InnerException).ErrorCode;
                        // Same deadlock handling as SaveEmail: only a direct FbException inner
                        // exception with the deadlock code becomes UploadFailedLocked.
                        if (iErrorCode == DEADLOCK_ERROR)
                        {
                            throw new DalException(DalError.UploadFailedLocked, deExc);
                        }
                        else
                            throw;
                    }
                    else
                        throw;
                }
                catch (Exception exp)
                {
                    Globals.TraceError("FB", "SaveEmailFS", exp);
                    throw new DalException(DalError.BadParam, exp);
                }
            }

            return success;
        }

        /// <summary>
        /// Reads one message under the caller's token array with fullAccess false. tokens.Length in
        /// the trace line is evaluated before the try, so a null array throws
        /// NullReferenceException unwrapped.
        /// </summary>
        public Store.Dal.Elements.Email.Message GetMessage(int messageId, AdaToken[] tokens)
        {
            Trace.WriteLine("(FB) GetMessage(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection sqlBrowsingConnection = CreateConnection(browseConnString, false))
                {
                    sqlBrowsingConnection.Open();

                    return GetMessage(messageId, tokens, false, sqlBrowsingConnection);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessage", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Reads one message under a single full-access token, passed to the gateway as a
        /// one-element array with fullAccess true.
        /// </summary>
        public Store.Dal.Elements.Email.Message GetMessage(int messageId, AdaToken faToken)
        {
            Trace.WriteLine("GetMessage(" + messageId + ", fa)", Globals.EmailProviderCategory());

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    return GetMessage(messageId, new AdaToken[] { faToken }, true, browseConnection);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessage", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Full-access form of the data-set query. The token is wrapped in a one-element array and
        /// fullAccess is true. Thread id, thread index, user, tag type and tag name are passed
        /// through unchanged.
        /// </summary>
        public Store.Dal.Elements.Email.MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, AdaToken faToken)
        {
            const string msg = "(FB) GetMessagesDS({0}, {1}, {2}, {3}, fa)";

            Trace.WriteLine(string.Format(msg, threadId, userGuid, tagType, tagName), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessageDataSet result = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage gateway = new EmailMessage(browseConnection);
                    // (int)tagType passes the enum's numeric value, since the gateway takes the
                    // tag type as an int.
                    result = gateway.GetMessagesDS(threadId, threadIndex, userGuid, (int)tagType, tagName, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessagesDS", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;
        }

        /// <summary>
        /// Token-array form of the data-set query with fullAccess false. Apart from the access
        /// check it behaves the same as the full-access overload.
        /// </summary>
        public Store.Dal.Elements.Email.MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, AdaToken[] tokens)
        {
            const string msg = "(FB) GetMessagesDS({0}, {1}, {2}, {3}, |{4}|)";

            Trace.WriteLine(string.Format(msg, threadId, userGuid, tagType, tagName, tokens.Length), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessageDataSet result = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage gateway = new EmailMessage(browseConnection);
                    result = gateway.GetMessagesDS(threadId, threadIndex, userGuid, (int)tagType, tagName, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessagesDS", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;

        }

        /// <summary>
        /// Returns the message counts the gateway computes under a full-access token. The gateway
        /// created here is left to the connection's using block and is not disposed explicitly.
        /// </summary>
        public Store.Dal.Elements.Email.MessagesCount[] GetMessagesCountAll(AdaToken faToken)
        {
            Trace.WriteLine("(FB) GetMessagesCountAll()", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessagesCount[] result = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection gatewayReader = CreateConnection(browseConnString, false))
                {
                    gatewayReader.Open();

                    EmailMessage messageGateway = new EmailMessage(gatewayReader);
                    result = messageGateway.GetMessagesCountAll(faToken);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessagesCountAll", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;
        }

        /// <summary>
        /// Token-array form of the counts query. A null tokens array fails in the trace line before
        /// the try.
        /// </summary>
        public Store.Dal.Elements.Email.MessagesCount[] GetMessagesCount(AdaToken[] tokens)
        {
            Trace.WriteLine("(FB) GetMessagesCount(|" + tokens.Length + "|)", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessagesCount[] result = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection gatewayReader = CreateConnection(browseConnString, false))
                {
                    gatewayReader.Open();

                    EmailMessage messageGateway = new EmailMessage(gatewayReader);
                    result = messageGateway.GetMessagesCount(tokens);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessagesCount", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;
            
        }

        /// <summary>
        /// Counts the messages for one email address under a single token. The token is
        /// concatenated into the trace, so its ToString output appears in the log.
        /// </summary>
        public int GetMessagesCount(string email, AdaToken token)
        {
            Trace.WriteLine("(FB) GetMessagesCount(" + email + ", " + token + ")", Globals.EmailProviderCategory());

            int result = 0;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage gateway = new EmailMessage(browseConnection);
                    result = gateway.GetMessagesCount(email, token);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetMessagesCount", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;

        }

        /// <summary>
        /// Lists the attachment metadata of a message under a token array with fullAccess false.
        /// The gateway is disposed in finally after the connection.
        /// </summary>
        public Store.Dal.Elements.Email.Attachment[] GetAttachments(int messageId, AdaToken[] tokens)
        {
            Trace.WriteLine("(FB) GetAttachments(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            EmailAttachment gateway = null;
            Store.Dal.Elements.Email.Attachment[] attachments;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailAttachment(browseConnection);
                    attachments = gateway.GetAttachments(messageId, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetAttachments", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return attachments;
        }

        /// <summary>
        /// Full-access form: the token goes in a one-element array with fullAccess true, and
        /// failures are traced with the FA marker.
        /// </summary>
        public Store.Dal.Elements.Email.Attachment[] GetAttachments(int messageId, AdaToken faToken)
        {
            Trace.WriteLine("(FB) GetAttachments(" + messageId + ", fa)", Globals.EmailProviderCategory());

            EmailAttachment gateway = null;
            Store.Dal.Elements.Email.Attachment[] attachments;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailAttachment(browseConnection);
                    attachments = gateway.GetAttachments(messageId, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetAttachments", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return attachments;
        }

        /// <summary>
        /// Reads part of the stored source starting at offset. size is passed by reference to the
        /// gateway, so the caller's variable holds whatever length the gateway sets. source is null
        /// until the gateway fills it.
        /// </summary>
        public byte[] GetSourceStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Store.Dal.Elements.Email.Source source)
        {
            Trace.WriteLine("(FB) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            EmailSource gatewayReader = null;
            byte[] bufferStream = null;
            source = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailSource(browseConnection);
                    bufferStream = gatewayReader.GetSourceStream(messageId, offset, ref size, tokens, false, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetSourceStream", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return bufferStream;
        }

        /// <summary>
        /// Full-access form of the chunked source read. offset, size and source are handled as in
        /// the token-array overload.
        /// </summary>
        public byte[] GetSourceStream(int messageId, int offset, ref int size, AdaToken faToken, out Store.Dal.Elements.Email.Source source)
        {
            Trace.WriteLine("(FB) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", fa)", Globals.EmailProviderCategory());

            EmailSource gatewayReader = null;
            byte[] bufferStream = null;
            source = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailSource(browseConnection);
                    bufferStream = gatewayReader.GetSourceStream(messageId, offset, ref size, new AdaToken[] { faToken }, true, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetSourceStream", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return bufferStream;
        }


        /// <summary>
        /// Returns the stored source as a Stream, with decompress passed to the gateway unchanged.
        /// The stream is returned after both the browse connection and the gateway have been
        /// disposed.
        /// </summary>
        public Stream GetSourceStream(int messageId, AdaToken[] tokens, bool decompress, out Store.Dal.Elements.Email.Source source)
        {
            Trace.WriteLine("(FB) GetSourceStream(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            EmailSource gatewayReader = null;
            Stream stream;
            source = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailSource(browseConnection);
                    stream = gatewayReader.GetSourceStream(messageId, tokens, false, decompress, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetSourceStream", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return stream;
        }

        /// <summary>
        /// Full-access form of the stream read. The token is wrapped in a one-element array with
        /// fullAccess true.
        /// </summary>
        public Stream GetSourceStream(int messageId, AdaToken faToken, bool decompress, out Store.Dal.Elements.Email.Source source)
        {
            Trace.WriteLine("(FB) GetSourceStream(" + messageId + ", fa)", Globals.EmailProviderCategory());

            EmailSource gatewayReader = null;
            Stream stream;
            source = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailSource(browseConnection);
                    stream = gatewayReader.GetSourceStream(messageId, new AdaToken[] { faToken }, true, decompress, out source);
                }

            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetSourceStream", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return stream;
        }

        /// <summary>
        /// Reads part of the stored body starting at offset. size goes in by reference and may be
        /// changed by the gateway, and body is null until the gateway sets it.
        /// </summary>
        public byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Body body)
        {
            Trace.WriteLine("(FB) GetBodyStream(" + messageId + ", " + offset + ", " + size + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            EmailBody gatewayReader = null;
            byte[] bufferStream = null;
            body = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailBody(browseConnection);
                    bufferStream = gatewayReader.GetBodyStream(messageId, offset, ref size, tokens, false, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBodyStream", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return bufferStream;

        }

        /// <summary>
        /// Full-access form of the chunked body read, otherwise the same as the token-array
        /// overload.
        /// </summary>
        public byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken faToken, out Body body)
        {
            Trace.WriteLine("(FB) GetBodyStream(" + messageId + ", " + offset + ", " + size + ", fa)", Globals.EmailProviderCategory());

            EmailBody gatewayReader = null;
            byte[] bufferStream = null;
            body = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailBody(browseConnection);
                    bufferStream = gatewayReader.GetBodyStream(messageId, offset, ref size, new AdaToken[] { faToken }, true, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBodyStream", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return bufferStream;

        }

        /// <summary>
        /// Returns the whole stored body as a Stream under a token array. No decompress option is
        /// offered here, unlike the source reads.
        /// </summary>
        public Stream GetBodyStream(int messageId, AdaToken[] tokens, out Body body)
        {
            Trace.WriteLine("(FB) GetBodyStream(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            EmailBody gatewayReader = null;
            Stream stream;
            body = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailBody(browseConnection);
                    stream = gatewayReader.GetBodyStream(messageId, tokens, false, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBodyStream", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return stream;

        }

        /// <summary>
        /// Full-access form of the body stream read. The stream is returned after the connection
        /// and gateway have been disposed.
        /// </summary>
        public Stream GetBodyStream(int messageId, AdaToken faToken, out Body body)
        {
            Trace.WriteLine("(FB) GetBodyStream(" + messageId + ", fa)", Globals.EmailProviderCategory());

            EmailBody gatewayReader = null;
            Stream stream;
            body = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gatewayReader = new EmailBody(browseConnection);
                    stream = gatewayReader.GetBodyStream(messageId, new AdaToken[] { faToken }, true, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBodyStream", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return stream;

        }

        /// <summary>
        /// Returns one page of message threads. pageNo and count go to the gateway, and total is 0
        /// unless the gateway sets the overall thread count.
        /// </summary>
        public Store.Dal.Elements.Email.MessageThread[] GetThreads(int pageNo, int count, AdaToken[] tokens, out int total)
        {
            Trace.WriteLine("(FB) GetThreads(|" + tokens.Length + "|)", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessageThread[] result = null;
            total = 0;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection gatewayReader = CreateConnection(browseConnString, false))
                {
                    gatewayReader.Open();

                    EmailMessage messageGateway = new EmailMessage(gatewayReader);
                    result = messageGateway.GetMessageThreads(pageNo, count, tokens, false, out total);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetThreads", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;
        }

        /// <summary>
        /// Full-access form of the thread paging, with total set to 0 first in the same way.
        /// </summary>
        public Store.Dal.Elements.Email.MessageThread[] GetThreadsAll(int pageNo, int count, AdaToken faToken, out int total)
        {
            Trace.WriteLine("(FB) GetThreadsAll", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.MessageThread[] result = null;
            total = 0;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection gatewayReader = CreateConnection(browseConnString, false))
                {
                    gatewayReader.Open();

                    EmailMessage messageGateway = new EmailMessage(gatewayReader);
                    result = messageGateway.GetMessageThreads(pageNo, count, new AdaToken[] { faToken }, true, out total);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetThreadsAll", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return result;
        }

        /// <summary>
        /// Passes the start and end values, the optional dates and maxCount to the gateway under a
        /// full-access token. maxTS is 0 unless the gateway sets it. Only a thrown FbException
        /// whose own ErrorCode is the deadlock code becomes DatabaseDeadlock; any other non-Dal
        /// failure becomes Unknown.
        /// </summary>
        public Store.Dal.Elements.Email.ResultSet GetBulkDetailedMessages(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken faToken, out long maxTS)
        {
            const string msg = "(FB) GetBulkDetailedMessages({0}, {1}, {2}, {3}, {4}, fa)";

            Trace.WriteLine(string.Format(msg, start, end, startDate, endDate, maxCount), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.ResultSet result = null;
            EmailMessage messageGateway = null;

            maxTS = 0;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    messageGateway = new EmailMessage(browseConnection);
                    result = messageGateway.GetDetailedMessages(start, end, startDate, endDate, maxCount, new AdaToken[] { faToken }, true, out maxTS);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                // The check looks at the exception itself, not at an inner exception. A deadlock
                // that reaches this catch wrapped in another exception is reported as Unknown.
                FirebirdSql.Data.FirebirdClient.FbException feception = exp as FirebirdSql.Data.FirebirdClient.FbException;
                if (feception != null && feception.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetBulkDetailedMessages", "FA", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (messageGateway != null)
                    messageGateway.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Token-array form of the range query. The error mapping is the same, but failures are
        /// traced without the FA marker.
        /// </summary>
        public Store.Dal.Elements.Email.ResultSet GetBulkDetailedMessages(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, out long maxTS)
        {
            const string msg = "(FB) GetBulkDetailedMessages({0}, {1}, {2}, {3}, {4}, |{5}|)";

            Trace.WriteLine(string.Format(msg, start, end, startDate, endDate, maxCount, tokens.Length), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.ResultSet result = null;
            EmailMessage messageGateway = null;

            maxTS = 0;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    messageGateway = new EmailMessage(browseConnection);
                    result = messageGateway.GetDetailedMessages(start, end, startDate, endDate, maxCount, tokens, false, out maxTS);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException feception = exp as FirebirdSql.Data.FirebirdClient.FbException;
                if (feception != null && feception.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetBulkDetailedMessages", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (messageGateway != null)
                    messageGateway.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Variant that takes a transaction-id time frame instead of an end value, with no maxTS
        /// output. The full-access token is wrapped with fullAccess true.
        /// </summary>
        public Store.Dal.Elements.Email.ResultSet GetBulkDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken faToken)
        {
            Trace.WriteLine(string.Format("(FB) GetBulkDetailedMessages({0}, {1}, {2}, fa)", start, transactionIdTimeFrame, maxCount), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.ResultSet result = null;
            EmailMessage messageGateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    messageGateway = new EmailMessage(browseConnection);
                    result = messageGateway.GetDetailedMessages(start, startDate, endDate, transactionIdTimeFrame, maxCount, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException mssqlex = exp as FirebirdSql.Data.FirebirdClient.FbException;
                if (mssqlex != null && mssqlex.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetBulkDetailedMessages", "FA", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (messageGateway != null)
                    messageGateway.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Token-array form of the time-frame query. Deadlock errors are mapped as in the other
        /// bulk reads.
        /// </summary>
        public Store.Dal.Elements.Email.ResultSet GetBulkDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken[] tokens)
        {
            const string msg = "(FB) GetBulkDetailedMessages({0}, {1}, {2}, |{3}|)";

            Trace.WriteLine(string.Format(msg, start, transactionIdTimeFrame, maxCount, tokens.Length), Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.ResultSet result = null;
            EmailMessage messageGateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    messageGateway = new EmailMessage(browseConnection);
                    result = messageGateway.GetDetailedMessages(start, startDate, endDate, transactionIdTimeFrame, maxCount, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException mssqlex = exp as FirebirdSql.Data.FirebirdClient.FbException;
                if (mssqlex != null && mssqlex.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetBulkDetailedMessages", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (messageGateway != null)
                    messageGateway.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Returns one page of a folder's messages. The database id, sort column, start row and row
        /// limit are passed through unchanged, and totalRows comes from the gateway. The connection
        /// is disposed in finally rather than by a using block.
        /// </summary>
        public Store.Dal.Elements.Email.SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId, AdaToken[] tokens, bool fullAccess, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            Trace.WriteLine("(FB) GetForlderMessages(" + folderId + ", |" + userGuid + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            FirebirdSql.Data.FirebirdClient.FbConnection gateway = null;
            Store.Dal.Elements.Email.SimpleMessage[] messages;

            try
            {
                gateway = CreateConnection(browseConnString, false);
                gateway.Open();

                EmailMessage gatewayMessage = new EmailMessage(gateway);
                messages = gatewayMessage.GetFolderMessages(databaseId, userGuid, folderId, tokens, fullAccess, sortColumn, startRowIndex, maxRows, out totalRows);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException mssqlex = exp as FirebirdSql.Data.FirebirdClient.FbException;

                // A deadlock reported directly by the driver becomes DatabaseDeadlock; all other
                // non-Dal errors become Unknown.
                if (mssqlex != null && mssqlex.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetFolderMessages", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return messages;
        }

        /// <summary>
        /// Loads full details for the given message ids under a full-access token. Unlike the range
        /// queries, this overload maps no deadlock code: every non-Dal failure is Unknown.
        /// </summary>
        public Store.Dal.Elements.Email.DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken faToken)
        {
            Trace.WriteLine("(FB) GetBulkDetailedMessages(|" + messageIds.Length + "|, fa)", Globals.EmailProviderCategory());

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage messageGateway = new EmailMessage(browseConnection);

                    AdaToken[] tokens = new AdaToken[] { faToken };
                    return messageGateway.GetDetailedMessages(messageIds, tokens, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBulkDetailedMessages", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Token-array form of the id-list read. The connection is closed in finally, and a
        /// DalException from CreateConnection passes through unchanged.
        /// </summary>
        public Store.Dal.Elements.Email.DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken[] tokens)
        {
            Trace.WriteLine("(FB) GetBulkDetailedMessages(|" + messageIds.Length + "|, |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            FirebirdSql.Data.FirebirdClient.FbConnection gatewayReader = null;
            Store.Dal.Elements.Email.DetailedMessage[] messages;
            try
            {
                gatewayReader = CreateConnection(browseConnString, false);
                gatewayReader.Open();

                EmailMessage messageGateway = new EmailMessage(gatewayReader);
                messages = messageGateway.GetDetailedMessages(messageIds, tokens, false);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetBulkDetailedMessages", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gatewayReader != null)
                    gatewayReader.Dispose();
            }

            return messages;
        }

        /// <summary>
        /// Reads the full details of one message under a token array with fullAccess false.
        /// </summary>
        public Store.Dal.Elements.Email.DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens)
        {
            Trace.WriteLine("(FB) GetDetailedMessage(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.DetailedMessage message = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage gateway = new EmailMessage(browseConnection);
                    message = gateway.GetDetailedMessage(messageId, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetDetailedMessage", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return message;
        }

        /// <summary>
        /// Full-access form of the detailed read. Its trace names the call GetSearchMessage, so
        /// search the logs for that name when following this overload.
        /// </summary>
        public Store.Dal.Elements.Email.DetailedMessage GetDetailedMessage(int messageId, AdaToken faToken)
        {
            Trace.WriteLine("(FB) GetSearchMessage(" + messageId + ", fa)", Globals.EmailProviderCategory());

            Store.Dal.Elements.Email.DetailedMessage message = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    EmailMessage gateway = new EmailMessage(browseConnection);
                    message = gateway.GetDetailedMessage(messageId, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetDetailedMessage", "FA", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return message;
        }

        /// <summary>
        /// Returns the latest timestamp the gateway reports, or 0 if the gateway returns nothing
        /// larger. The value is traced before returning.
        /// </summary>
        public long GetLatestTimeStamp()
        {
            Trace.WriteLine("(FB) GetLatestTimeStamp()", Globals.EmailProviderCategory());

            EmailMessage gateway = null;
            long timestamp = 0;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailMessage(browseConnection);
                    timestamp = gateway.GetLatestTimeStamp();

                    Trace.WriteLine("(FB) GetLatestTimeStamp: " + timestamp, Globals.EmailProviderCategory());
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetLatestTimeStamp", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return timestamp;
        }

        /// <summary>
        /// Same as the parameterless overload, but passes endDate to the gateway and maps a direct
        /// deadlock error to DatabaseDeadlock.
        /// </summary>
        public long GetLatestTimeStamp(DateTime? endDate)
        {
            Trace.WriteLine(string.Format("(FB) GetLatestTimeStamp endDate [{0}]", endDate), Globals.EmailProviderCategory());

            EmailMessage gateway = null;
            long timestamp = 0;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailMessage(browseConnection);
                    timestamp = gateway.GetLatestTimeStamp(endDate);

                    Trace.WriteLine("(FB) GetLatestTimeStamp: " + timestamp, Globals.EmailProviderCategory());
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException mssqlex = exp as FirebirdSql.Data.FirebirdClient.FbException;

                if (mssqlex != null && mssqlex.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "GetLatestTimeStamp", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return timestamp;
        }

        /// <summary>
        /// Creates a tag on the browse connection. With distributedTransactions the connection
        /// opens inside a Required scope and the work lasts only if the scope completes. Without it
        /// the scope is suppressed, and a local Firebird transaction is begun and committed here.
        /// An exception skips both Complete and Commit, and the finally disposes the uncommitted
        /// transaction.
        /// </summary>
        public int AddTag(int? tagId, Tag tag, string userGuid, long userHash, string userName, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            // tokens.Length is read only when fullAccess is false, so full-access callers can pass
            // a null token array without breaking this trace. A null tag still throws here, before
            // the try.
            string msg = "(FB) AddTag(" + (tagId.HasValue ? tagId.ToString() : "n/a") + ", " + tag.ToString() + ", " + userGuid + ", " + userHash + ", " + userName + (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") + distributedTransactions + "])";

            Trace.WriteLine(msg, Globals.EmailProviderCategory());

            int newTag = 0;
            TransactionScopeOption transactionOption= TransactionScopeOption.Required;
            FirebirdSql.Data.FirebirdClient.FbTransaction sqlTransaction = null;
            TagGw gateway = null;
            if (!distributedTransactions)
                transactionOption = TransactionScopeOption.Suppress;
            try
            {
                using (TransactionScope scope = new TransactionScope(transactionOption)) //distributed
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (!distributedTransactions)
                        {
                            sqlTransaction = browseConnection.BeginTransaction();
                        }

                        gateway = new TagGw(browseConnection);
                        // tagId may be null; it is passed to the gateway as given, along with the
                        // owner built from userGuid and tag. sqlTransaction is null in the
                        // distributed case.
                        newTag = gateway.AddTag(tagId, new TagOwner(userGuid, tag), userHash, userName, tokens, fullAccess, sqlTransaction);

                        if (distributedTransactions)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            sqlTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // There is no separate DalException clause, so even ConnectionFailed from
                // CreateConnection is wrapped again as Unknown.
                Globals.TraceError("FB", "AddTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }

            return newTag;
        }

        /// <summary>
        /// Deletes a tag on the browse connection, using the same choice between a completed
        /// Required scope and a locally committed Firebird transaction as AddTag.
        /// </summary>
        public void DeleteTag(int tagId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            Trace.WriteLine("(FB) DeleteTag(" + tagId.ToString() + (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") + distributedTransactions + "])", Globals.EmailProviderCategory());

            TransactionScopeOption transactionOption = TransactionScopeOption.Required;
            FirebirdSql.Data.FirebirdClient.FbTransaction sqlTransaction = null;
            TagGw gateway = null;

            if (!distributedTransactions)
                transactionOption = TransactionScopeOption.Suppress;

            try
            {
                using (TransactionScope scope = new TransactionScope(transactionOption)) // distributed
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (!distributedTransactions)
                        {
                            sqlTransaction = browseConnection.BeginTransaction();
                        }

                        gateway = new TagGw(browseConnection);
                        gateway.DeleteTag(tagId, tokens, fullAccess, sqlTransaction);

                        if (distributedTransactions)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            sqlTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "DeleteTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Returns all tags in the database as a Tag[] and a tagIds[] to identify each entry in the first list
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="tagType"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public Tag[] ListAllTags(string userGuid, TagType tagType, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            // The out array is filled by the gateway. Every failure, including a DalException, is
            // rewrapped as Unknown.
            Trace.WriteLine("(FB) ListAllTags(" + userGuid + ", " + tagType.ToString() + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            Tag[] list = null;
            TagGw gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new TagGw(browseConnection);
                    list = gateway.ListAllTags(userGuid, tagType, tokens, fullAccess, out tagIds);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "ListAllTags", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return list;
        }

        /// <summary>
        /// Lists the user's folders on the browse connection. A direct deadlock error becomes
        /// DatabaseDeadlock; anything else, including a DalException, becomes Unknown.
        /// </summary>
        public Folder[] ListAllFolders(string userGuid, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine("(FB) ListAllFolders(" + userGuid + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            Folder[] list = null;
            TagGw gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new TagGw(browseConnection);
                    list = gateway.ListAllFolders(userGuid, tokens, fullAccess);
                }
            }
            catch (Exception exp)
            {
                DalError error = DalError.Unknown;
                FirebirdSql.Data.FirebirdClient.FbException mssqlex = exp as FirebirdSql.Data.FirebirdClient.FbException;

                if (mssqlex != null && mssqlex.ErrorCode == DEADLOCK_ERROR)
                    error = DalError.DatabaseDeadlock;

                Globals.TraceError("FB", "ListAllFolders", fullAccess ? "FA" : "", exp);
                throw new DalException(error, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return list;
        }

        /// <summary>
        /// Returns one tag's details, or whatever the gateway returns when the tag is not visible
        /// to the tokens, on a fresh browse connection.
        /// </summary>
        public Store.Dal.Elements.Tag GetTagInfo(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine("(FB) GetTagInfo(" + tagId + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            Store.Dal.Elements.Tag tag = null;
            TagGw gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new TagGw(browseConnection);
                    tag = gateway.GetTagInfo(tagId, tokens, fullAccess);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetTagInfo", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return tag;
        }

        /// <summary>
        /// Links a tag to a message, with the same transaction choice as AddTag. This method takes
        /// tagId before messageId, while EmailTag.AssignTag receives messageId first.
        /// </summary>
        public void AssignTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            Trace.WriteLine("(FB) AssignTag(" + tagId.ToString() + ", " + messageId.ToString() + (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") + distributedTransactions + "])", Globals.EmailProviderCategory());

            TransactionScopeOption transactionOption = TransactionScopeOption.Required;
            FirebirdSql.Data.FirebirdClient.FbTransaction sqlTransaction = null;
            EmailTag gateway = null;

            if (!distributedTransactions)
                transactionOption = TransactionScopeOption.Suppress;

            try
            {
                using (TransactionScope scope = new TransactionScope(transactionOption)) // distributed
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (!distributedTransactions)
                        {
                            sqlTransaction = browseConnection.BeginTransaction();
                        }

                        gateway = new EmailTag(browseConnection);
                        gateway.AssignTag(messageId, tagId, tokens, fullAccess, sqlTransaction);

                        if (distributedTransactions)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            sqlTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "AssignTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Unlinks a tag from a message, with the same transaction pattern as AssignTag and the
        /// same reversed argument order toward the gateway.
        /// </summary>
        public void RemoveTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            Trace.WriteLine("(FB) RemoveTag(" + tagId.ToString() + ", " + messageId.ToString() + (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") + distributedTransactions + "])", Globals.EmailProviderCategory());

            TransactionScopeOption transactionOption = TransactionScopeOption.Required;
            FirebirdSql.Data.FirebirdClient.FbTransaction sqlTransaction = null;
            EmailTag gateway = null;

            if (!distributedTransactions)
                transactionOption = TransactionScopeOption.Suppress;

            try
            {
                using (TransactionScope scope = new TransactionScope(transactionOption)) // distributed
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (!distributedTransactions)
                        {
                            sqlTransaction = browseConnection.BeginTransaction();
                        }

                        gateway = new EmailTag(browseConnection);
                        gateway.RemoveTag(messageId, tagId, tokens, fullAccess, sqlTransaction);

                        if (distributedTransactions)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            sqlTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }

        }

        /// <summary>
        /// Same as RemoveTag, but calls the gateway's spam-specific removal and also passes
        /// spamRuleGuid. Note that spamRuleGuid is not included in the trace line.
        /// </summary>
        public void RemoveSpamTag(int spamTagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions, string spamRuleGuid)
        {
            Trace.WriteLine("(FB) RemoveSpamTag(" + spamTagId.ToString() + ", " + messageId.ToString() + (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") + distributedTransactions + "])", Globals.EmailProviderCategory());

            TransactionScopeOption transactionOption = TransactionScopeOption.Required;
            FirebirdSql.Data.FirebirdClient.FbTransaction sqlTransaction = null;
            EmailTag gateway = null;

            if (!distributedTransactions)
                transactionOption = TransactionScopeOption.Suppress;

            try
            {
                using (TransactionScope scope = new TransactionScope(transactionOption)) // distributed
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (!distributedTransactions)
                        {
                            sqlTransaction = browseConnection.BeginTransaction();
                        }

                        gateway = new EmailTag(browseConnection);
                        gateway.RemoveSpamTag(messageId, spamTagId, tokens, fullAccess, sqlTransaction, spamRuleGuid);

                        if (distributedTransactions)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            sqlTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveSpamTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }

        }

        /// <summary>
        /// Returns the tags on a message visible to userGuid. tagIds is filled by the gateway to
        /// match the returned list.
        /// </summary>
        public Store.Dal.Elements.Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            Trace.WriteLine("(FB) GetTags(" + messageId + ", " + userGuid + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            Store.Dal.Elements.Tag[] list = null;
            EmailTag gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailTag(browseConnection);
                    list = gateway.GetTags(messageId, userGuid, tokens, fullAccess, out tagIds);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetTags", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return list;
        }

        /// <summary>
        /// Hands the archive connection to the gateway together with the archived date, rule, this
        /// database's id and the destination id, plus the callback. The count the gateway returns
        /// is traced and returned. The suppressed scope keeps any ambient transaction out of this
        /// work.
        /// </summary>
        public int GetRetentionMessages(DateTime archivedDate, string retentionRuleGuid, System.Guid destination, RetainMessageBetweenDBsDelegate callback)
        {
            Trace.WriteLine("(FB) GetRetentionMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " + retentionRuleGuid + "], " + destination + ")", Globals.EmailProviderCategory());

            int count = 0;

            try
            {
                using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        EmailMessage gateway = new EmailMessage(sqlArchivingConnection);
                        count = gateway.GetMessages(archivedDate, retentionRuleGuid, new Guid(dbGuid), destination, callback);

                        Trace.WriteLine("(FB) GetRetentionMessages() - affected [" + count + "] message(s).", Globals.EmailProviderCategory());
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "GetRetentionMessages", exp);
                throw new DalException(DalError.Unknown, exp);
            }


            return count;
        }

        /// <summary>
        /// transType picks the transaction. Local uses a suppressed scope plus a Firebird
        /// transaction committed here. Distibuted uses a Required scope, completed after the
        /// connection is disposed, with no Firebird transaction. Any other value keeps the Required
        /// scope without a Firebird transaction and never calls Complete.
        /// </summary>
        public void DeleteMessage(int messageId, TransactionType transType)
        {
            Trace.WriteLine("(FB) DeleteMessage(" + messageId + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            FirebirdSql.Data.FirebirdClient.FbTransaction trans = null;

            try
            {
                TransactionScopeOption transactionOption = TransactionScopeOption.Required;

                // suppress when user required a separate transaction. We need independent
                // ado.net transaction like rollback functionality.
                if (transType == TransactionType.Local)
                    transactionOption = TransactionScopeOption.Suppress;

                using (TransactionScope scope = new TransactionScope(transactionOption))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        if (transType == TransactionType.Local)
                        {
                            trans = sqlArchivingConnection.BeginTransaction();
                        }

                        EmailMessage gateway = new EmailMessage(sqlArchivingConnection);
                        // trans is null unless transType is Local, in which case the gateway runs
                        // inside it.
                        gateway.DeleteMessage(messageId, trans);

                        if (transType == TransactionType.Local)
                        {
                            trans.Commit();
                        }
                    }

                    // Complete is called after the using block, once the connection has been
                    // disposed.
                    if (transType == TransactionType.Distibuted)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "DeleteMessage", exp);
                // Only non-Dal failures are mapped here, to DeleteFailed. A DalException from
                // CreateConnection or the gateway passes through unchanged.
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }

        }

        /// <summary>
        /// This follows the same transaction rules as the overload above, except that None (the
        /// user's delete without distributed transactions) runs in a suppressed scope without a
        /// Firebird transaction, so the delete commits on its own. It runs on the browse
        /// connection with access checks. The return value is what the gateway reports as deleted.
        /// </summary>
        public int DeleteMessage(int messageId, TransactionType transType, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine("(FB) DeleteMessage(" + messageId + ", " + transType.ToString() + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            EmailMessage gateway = null;
            FirebirdSql.Data.FirebirdClient.FbTransaction trans = null;
            int bytesDeleted = -2;

            try
            {
                TransactionScopeOption transactionOption = TransactionScopeOption.Required;

                // suppress when user required a separate transaction, or none. We need independent
                // ado.net transaction like rollback functionality.
                if (transType != TransactionType.Distibuted)
                    transactionOption = TransactionScopeOption.Suppress;

                using (TransactionScope scope = new TransactionScope(transactionOption))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                    {
                        browseConnection.Open();

                        if (transType == TransactionType.Local)
                        {
                            trans = browseConnection.BeginTransaction();
                        }

                        gateway = new EmailMessage(browseConnection);
                        // The gateway checks access with tokens or fullAccess, so this overload
                        // can refuse a delete that the unchecked archive overload above would
                        // carry out.
                        bytesDeleted = gateway.DeleteMessage(messageId, trans, tokens, fullAccess);

                        if (transType == TransactionType.Local)
                        {
                            trans.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (Exception exp)
            {
                // There is no DalException clause here, so every failure, ConnectionFailed
                // included, is rewrapped as DeleteFailed.
                Globals.TraceError("FB", "DeleteMessage", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();

                if (gateway != null)
                    gateway.Dispose();
            }

            return bytesDeleted;
        }

        /// <summary>
        /// Runs in a suppressed scope whatever transType is. The transaction type only reaches the
        /// gateway as a bool (true for Distibuted), together with the callback. The count the
        /// gateway returns is traced as deleted messages.
        /// </summary>
        public int DeleteMessages(DateTime archivedDate, string retentionRuleGuid, TransactionType transType, RetainMessageDelegate callback)
        {
            Trace.WriteLine("(FB) DeleteMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " + retentionRuleGuid + "], [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            int count = 0;
            EmailMessage gateway = null;

            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        // there cannot be an await of task because the transaction is in this thread.
                        // We just cannot skip callback on error because its either we commit all or none.

                        gateway = new EmailMessage(sqlArchivingConnection);
                        count = gateway.GetMessages(archivedDate, retentionRuleGuid, (transType == TransactionType.Distibuted), callback);

                        Trace.WriteLine("(FB) DeleteMessages() - [" + count + "] message(s) deleted.", Globals.EmailProviderCategory());
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "DeleteMessages", exp);
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }

            return count;
        }

        /// <summary>
        /// Deletes by archived date and rule in one gateway call, with the same transType handling
        /// as DeleteMessage(int, TransactionType): Local commits a Firebird transaction, and
        /// Distibuted completes a Required scope.
        /// </summary>
        public int DeleteMessages(DateTime archivedDate, string retentionRuleGuid, TransactionType transType)
        {
            Trace.WriteLine("(FB) DeleteMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " + retentionRuleGuid + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());
            Trace.WriteLine("(FB) DeleteMessages() - MsSql only backend detected, executing optimised version.", Globals.EmailProviderCategory());

            FirebirdSql.Data.FirebirdClient.FbTransaction trans = null;
            EmailMessage gateway = null;
            int count = 0;

            try
            {
                TransactionScopeOption transactionOption = TransactionScopeOption.Required;

                // suppress when user required a separate transaction. We need independent
                // ado.net transaction like rollback functionality.
                if (transType == TransactionType.Local)
                    transactionOption = TransactionScopeOption.Suppress; // distributed transaction is for composability only.

                using (TransactionScope scope = new TransactionScope(transactionOption))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        if (transType == TransactionType.Local)
                        {
                            trans = sqlArchivingConnection.BeginTransaction();
                        }

                        gateway = new EmailMessage(sqlArchivingConnection);
                        count = gateway.DeleteMessages(archivedDate, retentionRuleGuid, trans);

                        Trace.WriteLine("(FB) DeleteMessages() - [" + count + "] message(s) deleted.", Globals.EmailProviderCategory());

                        if (transType == TransactionType.Local)
                        {
                            trans.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "DeleteMessages", exp);
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
                if (gateway != null)
                    gateway.Dispose();
            }

            return count;
        }

        /// <summary>
        /// Passes the rule list to the policy gateway, which removes what it finds invalid, and
        /// returns the affected-row count. A null ruleList is sent as an empty string. transType
        /// works as in DeleteMessage.
        /// </summary>
        public int RemoveInvalidRules(string ruleList, TransactionType transType)
        {
            Trace.WriteLine(">>(FB) RemoveInvalidRules(" + ruleList + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            int affectedRows = 0;

            EmailPolicy gateway = null;
            FirebirdSql.Data.FirebirdClient.FbTransaction trans = null;

            try
            {
                TransactionScopeOption transactionOption = TransactionScopeOption.Required;

                // suppress when user required a separate transaction. We need independent
                // ado.net transaction like rollback functionality.
                if (transType == Store.Dal.TransactionType.Local)
                    transactionOption = TransactionScopeOption.Suppress; // distributed transaction is for composability only.

                using (TransactionScope scope = new TransactionScope(transactionOption))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        if (transType == Store.Dal.TransactionType.Local)
                        {
                            trans = sqlArchivingConnection.BeginTransaction();
                        }

                        gateway = new EmailPolicy(sqlArchivingConnection);
                        // The null check keeps a null ruleList from reaching the gateway; it
                        // receives String.Empty instead.
                        affectedRows = gateway.RemoveInvalidRules(((ruleList == null) ? String.Empty : ruleList), trans);

                        Trace.WriteLine("<<(FB) RemoveInvalidRules()", Globals.EmailProviderCategory());

                        if (transType == Store.Dal.TransactionType.Local)
                        {
                            trans.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveInvalidRules", exp);
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
                if (gateway != null)
                    gateway.Dispose();
            }

            return affectedRows;
        }

        /// <summary>
        /// Removes the retention policy of one message on an archive connection. No
        /// TransactionScope is created and the gateway gets a null transaction, so nothing here
        /// suppresses or completes a transaction.
        /// </summary>
        public void RemoveRetentionRule(int messageId)
        {
            Trace.WriteLine("(FB) RemoveRetentionRule(" + messageId + ")", Globals.EmailProviderCategory());

            EmailPolicy gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                {
                    sqlArchivingConnection.Open();

                    gateway = new EmailPolicy(sqlArchivingConnection);
                    gateway.RemovePolicy(messageId, null);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveRetentionRule", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Has the policy gateway apply the tag to messages of the given retention rule and archive
        /// date. transType works as in DeleteMessage, and failures are reported as DeleteFailed.
        /// </summary>
        public void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate, Tag tag, TransactionType transType)
        {
            Trace.WriteLine("(FB) SetEmailRetentionTags(" + retentionRuleGuid + ", " + archiveDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " + tag.ToString() + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            FirebirdSql.Data.FirebirdClient.FbTransaction trans = null;
            EmailPolicy gateway = null;

            try
            {
                TransactionScopeOption transactionOption = TransactionScopeOption.Required;

                // suppress when user required a separate transaction. We need independent
                // ado.net transaction like rollback functionality.
                if (transType == TransactionType.Local)
                    transactionOption = TransactionScopeOption.Suppress;

                using (TransactionScope scope = new TransactionScope(transactionOption))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                    {
                        sqlArchivingConnection.Open();

                        if (transType == TransactionType.Local)
                        {
                            trans = sqlArchivingConnection.BeginTransaction();
                        }

                        gateway = new EmailPolicy(sqlArchivingConnection);
                        gateway.SetEmailRetentionTags(retentionRuleGuid, archiveDate, tag, trans);

                        if (transType == TransactionType.Local)
                        {
                            trans.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "SetEmailRetentionTags", exp);
                throw new DalException(DalError.DeleteFailed, exp);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Asks MiscGw whether a stored message matches the user, hash and received date. The bool
        /// is returned from inside the using block, and messageId is whatever the gateway sets.
        /// </summary>
        public bool FindMatch(string userGuid, string messageHash, System.DateTime receivedDate, AdaToken[] tokens, bool fullAccess, out int messageId)
        {
            string msg = "(FB) FindMatch({0}, {1}, {2}, {3}";
            Trace.WriteLine(string.Format(msg, userGuid, messageHash, receivedDate.ToString("yyyy-MM-dd HH:mm:ss"),fullAccess ? "fa" : "|" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            MiscGw gateway = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new MiscGw(browseConnection);
                    return gateway.FindMatch(userGuid, messageHash, receivedDate, tokens, fullAccess, out messageId);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "FindMatch", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Looks up a message by item and container key. messageId and tagId are both filled by the
        /// gateway.
        /// </summary>
        public bool FindMatch(string userGuid, string itemKey, string containerKey, AdaToken[] tokens, bool fullAccess, out int messageId, out int tagId)
        {
            string msg = "(FB) FindMatch({0}, {1}, {2}, {3}";
            Trace.WriteLine(string.Format(msg, userGuid, itemKey, containerKey, fullAccess ? "fa" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            MiscGw gateway = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new MiscGw(browseConnection);
                    return gateway.FindMatch(userGuid, itemKey, containerKey, tokens, fullAccess, out messageId, out tagId);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "FindMatch", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Finds the tag id of a folder from its key. The gateway's answer is returned unchanged,
        /// and every failure becomes Unknown.
        /// </summary>
        public bool FindFolder(string userGuid, string folderKey, AdaToken[] tokens, bool fullAccess, out int tagId)
        {
            Trace.WriteLine(string.Format("(FB) FindFolder({0}, {1}, {2}", userGuid, folderKey, (fullAccess ? "fa" : ", |" + tokens.Length + "|)")), Globals.EmailProviderCategory());

            MiscGw gateway = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new MiscGw(browseConnection);
                    return gateway.FindFolderIdFromKey(userGuid, folderKey, tokens, fullAccess, out tagId);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "FindFolder", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Checks through MiscGw whether userGuid owns the message. No tokens are involved, so the
        /// answer rests only on the gateway's ownership check.
        /// </summary>
        public bool VerifyMessageOwner(int messageId, string userGuid)
        {
            Trace.WriteLine(string.Format("(FB) VerifyMessageOwner({0}, {1})", messageId, userGuid), Globals.EmailProviderCategory());

            MiscGw gateway = null;
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new MiscGw(browseConnection);
                    return gateway.VerifyMessageOwnership(messageId, userGuid);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "FindFolder", string.Empty, exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Places an item in a folder, creating folder tags on the way. All writes use the browse
        /// connection with null transactions, so each gateway call stands alone. If a later call
        /// fails, tags and links written earlier are not undone here.
        /// </summary>
        public int AddItemToFolder(int? messageId, string ownerGuid, long userHash, string userName, string folderName, string folderType, string itemKey, string containerKey, List<Folder> additionalFolders, bool readStatus, AdaToken[] tokens, bool fullAccess)
        {
            const string msg = "(FB) AddItemToFolder({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})";

            Trace.WriteLine(string.Format(msg, messageId, ownerGuid, userHash, userName, folderName, folderType, itemKey, containerKey, (fullAccess ? "fa" : "|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            int tagId;
            TagGw tagGateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    tagGateway = new TagGw(browseConnection);
                    EmailMessage gateway = new EmailMessage(browseConnection);

                    if (additionalFolders != null)
                    {
                        foreach (Folder folder in additionalFolders)
                        {
                            // Each additional folder gets a system tag built from FolderName and
                            // FolderValue, then a link with a null item key and the fifth argument
                            // false.
                            tagId = tagGateway.AddTag(null, new TagOwner(ownerGuid, new Tag(TagType.System, folder.FolderName, folder.FolderValue)), userHash, userName, tokens, fullAccess, null);
                            gateway.AddItemToFolder(messageId, tagId, null, folder.FolderId, false, readStatus, tokens, fullAccess, null);
                        }
                    }
                    // add tags
                    tagId = tagGateway.AddTag(null, new TagOwner(ownerGuid, new Tag(TagType.System, folderType, folderName)), userHash, userName, tokens, fullAccess, null);

                    // if itemkey and container are the same does not mean it is a regular email
                    // _containers are system folders, items inside them may have itemkey = containerkey
                    gateway.AddItemToFolder(messageId, tagId, itemKey, containerKey, true, readStatus, tokens, fullAccess, null);
                    // The returned id is that of the main folder tag, built from folderType and
                    // folderName in that order, not the tag of any additional folder.
                    return tagId;
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("(FB)", "AddItemToFolder", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (tagGateway != null)
                    tagGateway.Dispose();
            }
        }

        /// <summary>
        /// Creates a folder tag from FolderName and FolderValue and registers it through
        /// AddItemToFolder, passing 0 as the message id and a null item key. It returns the new tag
        /// id.
        /// </summary>
        public int AddFolder(string ownerGuid, long userHash, string userName, Folder folder, AdaToken[] tokens, bool fullAccess)
        {
            TagGw tagGateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    tagGateway = new TagGw(browseConnection);
                    EmailMessage gateway = new EmailMessage(browseConnection);

                    int tagId = tagGateway.AddTag(null, new TagOwner(ownerGuid, new Tag(TagType.System, folder.FolderName, folder.FolderValue)), userHash, userName, tokens, fullAccess, null);
                    gateway.AddItemToFolder(0, tagId, null, folder.FolderId, false, false, tokens, fullAccess, null);

                    return tagId;
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("(FB)", "AddFolder", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (tagGateway != null)
                    tagGateway.Dispose();
            }
        }

        /// <summary>
        /// Removes one message from the folder tag on a browse connection, checking tokens or
        /// fullAccess in the gateway.
        /// </summary>
        public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine(string.Format("(FB) RemoveItemFromFolder({0}, {1}, {2})", messageId, tagId, (fullAccess ? "fa" : "|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            EmailTag gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailTag(browseConnection);
                    gateway.RemoveItemFromFolder(messageId, tagId, tokens, fullAccess);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveItemFromFolder", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Removes every message from the folder identified by tagId through one gateway call, with
        /// no transaction of its own.
        /// </summary>
        public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine(string.Format("(FB) RemoveAllMessagesFromFolder({0}, {1})", tagId, (fullAccess ? "fa" : "|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            EmailTag gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new EmailTag(browseConnection);
                    gateway.RemoveAllMessagesFromFolder(tagId, tokens, fullAccess);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RemoveAllMessagesFromFolder", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Renames a tag to newTag. A null newTag throws in the trace line before the try.
        /// </summary>
        public void RenameTag(int tagId, Tag newTag, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine(string.Format("(FB) RenameTag({0}, {1}, {2})", tagId, newTag.ToString(), (fullAccess ? "fa" : "|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            TagGw gateway = null;

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection browseConnection = CreateConnection(browseConnString, false))
                {
                    browseConnection.Open();

                    gateway = new TagGw(browseConnection);
                    gateway.RenameTag(tagId, newTag, tokens, fullAccess);
                }
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "RenameTag", fullAccess ? "FA" : "", exp);
                throw new DalException(DalError.Unknown, exp);
            }
            finally
            {
                if (gateway != null)
                    gateway.Dispose();
            }
        }

        /// <summary>
        /// Unlike the other user-driven folder calls, this runs on the archive connection.
        /// DalExceptions pass through unchanged, and other failures become Unknown.
        /// </summary>
        public void UpdateReadStatus(int messageId, int tagId, bool readStatus, AdaToken[] tokens, bool fullAccess)
        {
            string msg = "(FB) UpdateReadStatus(msg: {0}, tag: {1}, {2}, {3})";
            Trace.WriteLine(string.Format(msg, messageId, tagId, (readStatus ? "Read" : "Unread"), (fullAccess ? "fa" : "|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection sqlArchivingConnection = CreateConnection(archiveConnString, true))
                {
                    sqlArchivingConnection.Open();

                    EmailMessage gateway = new EmailMessage(sqlArchivingConnection);
                    gateway.UpdateReadStatus(messageId, tagId, readStatus, tokens, fullAccess);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "UpdateReadStatus", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Removes old stored bodies. The age in days comes from the BodyAge application setting,
        /// and the cleanup runs with the given timeout. The connection is opened only after the age
        /// has been worked out and logged.
        /// </summary>
        public void DailyMaintenance(int timeout)
        {
            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection connection1 = CreateConnection(archiveConnString, true))
                {
                    int bodyAge;
                    // A missing or unparseable setting falls back to 30, and so does a negative
                    // one. Examples: "abc" gives 30, "-5" gives 30, "90" gives 90, and "0" gives
                    // 0, which skips the cleanup.
                    if (!Int32.TryParse(ConfigurationManager.AppSettings["BodyAge"], out bodyAge)) bodyAge = 30;
                    if (bodyAge < 0) bodyAge = 30;

                    if (bodyAge > 0)
                    {
                        Trace.WriteLine("(FB) DailyMaintenance() - bodies older than " + bodyAge + " day(s) from [" + dbGuid + "] will be removed", Globals.EmailProviderCategory());
                    }
                    else
                    {
                        Trace.WriteLine("(FB) DailyMaintenance() - body maintenance will be skipped.", Globals.EmailProviderCategory());
                    }

                    connection1.Open();

                    EmailMaintenance gateway = new EmailMaintenance(connection1, timeout);
                    if (bodyAge > 0)
                    {
                        gateway.EmailBodyCleanUpMaintenance(bodyAge);
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "DailyMaintenance", exp);
                throw new DalException(DalError.Unknown, exp);
            }
        }

        /// <summary>
        /// Runs the thread maintenance on an archive connection with the given timeout, in a
        /// suppressed scope so it does not join an ambient transaction.
        /// </summary>
        public void Maintenance(int timeout)
        {
            try
            {
                using (TransactionScope scope1 = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (FirebirdSql.Data.FirebirdClient.FbConnection connection1 = CreateConnection(archiveConnString, true))
                    {
                        connection1.Open();

                        EmailMaintenance gateway = new EmailMaintenance(connection1, timeout);
                        gateway.EmailThreadsMaintenance();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (FirebirdSql.Data.FirebirdClient.FbException exp2)
            {
                // Driver errors are traced together with their ErrorCode, which the general catch
                // below cannot show. Both catches report MaintenanceFailed.
                Globals.TraceError("FB", "ErrorCode: " + exp2.ErrorCode + "; Maintenance", exp2);
                throw new DalException(DalError.MaintenanceFailed, exp2);
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "Maintenance", exp);
                throw new DalException(DalError.MaintenanceFailed, exp);
            }
        }

        /// <summary>
        /// Returns null when nothing changed since the caller's timestamp. Otherwise it runs the
        /// updates maintenance and returns its collection. Example: the caller passes 100; if the
        /// database reports 100 the result is null and the value stays 100, and if it reports 130
        /// the caller's variable becomes 130 and the collection is returned.
        /// </summary>
        public Store.UpdatesNotification.UserTimestampCollection Maintenance(ref long databaseTimestamp, AdaToken[] tokens, int transactionIdTimeframe, int timeout)
        {
            UserTimestampCollection collection = new UserTimestampCollection();

            try
            {
                using (FirebirdSql.Data.FirebirdClient.FbConnection connection1 = CreateConnection(archiveConnString, true))
                {
                    connection1.Open();

                    EmailMessage messageGateway = new EmailMessage(connection1, timeout);
                    long dbTimestamp = messageGateway.GetLatestTimeStamp();
                    // Equal timestamps mean no new data, so the costly maintenance call is skipped
                    // and null, not an empty collection, is returned.
                    if (dbTimestamp == databaseTimestamp)
                    {
                        collection = null;
                    }
                    else
                    {
                        // The ref value changes before UpdatesMaintenance runs, so it already
                        // holds the new timestamp if that call throws.
                        databaseTimestamp = dbTimestamp;
                        EmailMaintenance gateway = new EmailMaintenance(connection1, timeout);
                        collection = gateway.UpdatesMaintenance(tokens, transactionIdTimeframe, new Guid(DBGUID));
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Globals.TraceError("FB", "Maintenance", exp);
                throw new DalException(DalError.Unknown, exp);
            }

            return collection;
        }
    }
}
