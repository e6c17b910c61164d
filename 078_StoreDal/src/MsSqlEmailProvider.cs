/*
 * Stores and reads archived email in SQL Server behind the IDalEmailProvider and IDalMaintenance
 * interfaces. Two connection strings are kept: the archive one serves mainly uploads, maintenance
 * and retention work, and the browse one serves queries and tag and folder edits. Every connection
 * this class opens goes through CreateConnection, which impersonates as the matching configuration
 * requires and reports failures as DalException. An upload is a fixed sequence of calls on one
 * instance: BeginTransaction(StartUpload) opens a connection and a SQL transaction kept in fields,
 * SaveEmail or SaveEmailFS (and optionally UpdateMessage or SavePolicy) write through them, and
 * EndTransaction commits or rolls back and closes. All other public methods open a connection per
 * call and use a TransactionScope to choose between joining the caller's ambient transaction and
 * staying outside it. Errors come back as DalException, carrying a DalError that names the failed
 * stage or maps a known SQL error number.
 */
namespace Store.Dal
{
    using BradaTro.Ada.Security;
    using System;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Principal;
    using System.Transactions;
    using Store.Dal.Elements;
    using Store.Dal.Elements.Email;
    using Store.Dal.Gateway.MsSql;
    using Store.Dal.Gateway;
    using Store.Exceptions;
    using Store.UpdatesNotification;
    using BradaTro.Utilities;
    using BradaTro.CS;
    


    /// <summary>
    /// Ms SQL specific email provider operations
    /// </summary>
    public sealed class MsSqlEmailProvider : IDalEmailProvider, IDalMaintenance
    {
        /// <summary>
        /// SQL error numbers tested on a SqlException. 1205 is the number SQL Server gives the
        /// session it picks as a deadlock victim, 2812 means a stored procedure could not be found,
        /// and -2 is the number SqlClient uses for a client-side command timeout. SaveEmail and
        /// SaveEmailFS map -2 to Timeout and 1205 to UploadFailedLocked, and several read methods
        /// map 2812 to OldArchiveStoreSchema.
        /// </summary>
        private const int DEADLOCK_ERROR = 1205;
        private const int TIMEOUT_ERROR = -2;
        private const int SPROC_NOT_FOUND = 2812;

        /// <summary>
        /// Parsed settings for each side. Only AuthenticationType, Login and Password are read, all
        /// in CreateConnection, to decide how to impersonate before a connection is opened; the
        /// connection string itself is kept separately in archiveConnString and browseConnString.
        /// </summary>
        private SqlConfiguration archiveConfig;
        private SqlConfiguration browseConfig;
        /// <summary>
        /// Upload state shared between calls. BeginTransaction(StartUpload) sets both fields,
        /// SaveEmail, SaveEmailFS, UpdateMessage and SavePolicy write through them, and
        /// EndTransaction commits or rolls back and then closes the connection. One instance
        /// therefore carries at most one upload at a time, and a second StartUpload before
        /// EndTransaction replaces both fields.
        /// </summary>
        private SqlConnection uploadConnection;
        private SqlTransaction uploadTransaction;

        /// <summary>
        /// Database identifier given to the constructor and returned by DBGUID. Maintenance(ref
        /// long) and GetRetentionMessages parse it with new Guid, so those calls fail, wrapped as
        /// DalException, unless it holds GUID text.
        /// </summary>
        private string dbGuid;
        /// <summary>
        /// Connection strings as returned by ConfigParser and used by every CreateConnection call.
        /// The browse one also seeds the non-pooled string built in VerifyFS and the unopened
        /// second connections handed to EmailSource and EmailBody.
        /// </summary>
        private string archiveConnString;
        private string browseConnString;

        /// <summary>
        /// Id of the tracking row written by MiscGw.AddTransaction in BeginTransaction and removed
        /// in EndTransaction. Every BeginTransaction overwrites it, whatever operation it was
        /// called with.
        /// </summary>
        private long transactionId;
        /// <summary>
        /// Component that turns sender, subject, dates and Internet message id into the hash string
        /// stored for each message in UploadMeta. It is set up once in Init and reused for every
        /// upload.
        /// </summary>
        private BradaTro.UMPolling.ComputeHash.ComputeHash hash;

        /// <summary>
        /// Gets provider type
        /// </summary>
        public DatabaseType ProviderType
        {
            get { return DatabaseType.MsSql; }
        }

        /// <summary>
        /// Gets Database ID
        /// </summary>
        public string DBGUID
        {
            get { return dbGuid; }
        }

        /// <summary>
        /// Initializes
        /// </summary>
        /// <param name="dbGuid"></param>
        /// <param name="archiveConfig"></param>
        /// <param name="browseConfig"></param>
        public MsSqlEmailProvider(string dbGuid, string archiveConfig, string browseConfig)
        {
            // All setup is delegated to Init. The second and third arguments are raw configuration
            // strings, which Init parses into connection strings and SqlConfiguration objects.
            this.Init(dbGuid, archiveConfig, browseConfig);
        }

        /// <summary>
        /// Initializes
        /// </summary>
        /// <param name="dbGuid"></param>
        /// <param name="archiveConnString"></param>
        /// <param name="browseConnString"></param>
        private void Init(string dbGuid, string archiveConnString, string browseConnString)
        {
            // Only the length of each configuration string is traced and its content is masked. A
            // null string throws NullReferenceException here, before any field is set, and the
            // exception reaches the caller of the constructor unwrapped.
            Trace.WriteLine(string.Concat("(MsSql) Creating archiving connection from: *** (", archiveConnString.Length, ")"), "EmailMessageProvider");
            Trace.WriteLine(string.Concat("(MsSql) Creating browsing connection from: *** (", browseConnString.Length, ")"), "EmailMessageProvider");

            this.dbGuid = dbGuid;
            // ParseMsSqlConfiguration returns the connection string to use and fills the matching
            // SqlConfiguration through the out parameter. Both results are kept, because
            // CreateConnection opens with the string but chooses impersonation from the
            // configuration.
            this.archiveConnString = ConfigParser.ParseMsSqlConfiguration(archiveConnString, out this.archiveConfig);
            this.browseConnString = ConfigParser.ParseMsSqlConfiguration(browseConnString, out this.browseConfig);
            
            // this is used to generate message hash
            hash = new BradaTro.UMPolling.ComputeHash.ComputeHash();
            // The hash component reads its settings from the directory named by the SettingsDir
            // application setting. It must be ready before the first UploadMeta, which calls
            // ComputeHashS on it for every stored message.
            hash.Init(System.Configuration.ConfigurationManager.AppSettings["SettingsDir"]);
        }

        /// <summary>
        /// Overrides base ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Including the database id lets trace lines and debugger views tell providers for
            // different databases apart.
            return "Store.Dal.MsSqlEmailProvider: [" + this.dbGuid + "]";
        }

        /// <summary>
        /// Generates a CRC32 based hash from a thread index prefix
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private int Generate8bHash(string source)
        {
            // get the bytes of the source
            System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
            // UnicodeEncoding is UTF-16 little-endian with two bytes per character, so the
            // 44-character prefix passed in by UploadMeta becomes 88 bytes before hashing.
            byte[] byteArray = encoding.GetBytes(source);
            
            // hash the bytes using the standard crc32 Hash
            BradaTro.Utilities.Crc32Managed managedCrc32 = new BradaTro.Utilities.Crc32Managed();
            // CRC32 produces four bytes. The loop below packs them into one int so the value fits
            // the integer parameter of AddMessage.
            byte[] byteHash = managedCrc32.ComputeHash(byteArray);
            
            // convert the hash to an int value
            int intVal = 0;                        
            // Each byte is shifted left by 8 bits per position, so byte 0 becomes the lowest byte:
            // hash bytes 01 02 03 04 give 0x04030201. The shifted values never share bits, so the
            // sum equals a bitwise OR and cannot carry. A fourth byte of 0x80 or more lands in the
            // sign bit, so the result can be negative.
            for (int i = 0; i < byteHash.Length; i++ )
            {
                intVal += (int)byteHash[i] << (i * 8);
            }

            return intVal;
        }

        /// <summary>
        /// Creates administrator (arbitrary) connection
        /// </summary>
        /// <returns></returns>
        private SqlConnection CreateConnection(string cnxString, bool archive)
        {
            // This method impersonates only while the SqlConnection object is built and opened.
            // The finally block below reverts the identity on success and on failure alike.
            WindowsImpersonationContext impersonationContext = null;

            // The archive flag alone decides which configuration governs impersonation; the string
            // in cnxString is opened as given. Authentication types other than the two handled in
            // each switch leave the current thread identity in place, and the connection opens
            // under it.
            try
            {
                // The two switches are identical apart from the configuration they read. The
                // archive switch reads archiveConfig and the browse switch reads browseConfig.
                if (archive)
                {
                    switch (archiveConfig.AuthenticationType)
                    {
                        case SqlAuthentication.WindowsCredentials:
                            {
                                // WindowsCredentials: an identity is built from the configured
                                // login and password and impersonated, so the database login is
                                // made as that account rather than as the thread's own identity.
                                AdaFormsIdentity formsIdentity = new AdaFormsIdentity(archiveConfig.Login, archiveConfig.Password);
                                impersonationContext = formsIdentity.ImpersonateUser();
                                break;
                            }
                        case SqlAuthentication.WindowsImpersonation:
                            {
                                // Both casts are tried because the thread principal can carry
                                // either identity type. A Windows identity is impersonated through
                                // its underlying system identity, and a forms identity through its
                                // own ImpersonateUser. If the identity is neither type,
                                // impersonationContext stays null and no impersonation takes
                                // place.
                                AdaWindowsIdentity windowsIdentity = System.Threading.Thread.CurrentPrincipal.Identity as AdaWindowsIdentity;
                                AdaFormsIdentity formsIdentity = System.Threading.Thread.CurrentPrincipal.Identity as AdaFormsIdentity;
                                if (windowsIdentity != null)
                                {
                                    impersonationContext = windowsIdentity.SystemIdentity.Impersonate();
                                }
                                else if (formsIdentity != null)
                                {
                                    impersonationContext = formsIdentity.ImpersonateUser();
                                }
                                break;
                            }
                    }
                }
                else
                {
                    switch (browseConfig.AuthenticationType)
                    {
                        case SqlAuthentication.WindowsCredentials:
                            {
                                // Same as the archive case, using the browse configuration's login
                                // and password.
                                AdaFormsIdentity formsIdentity = new AdaFormsIdentity(browseConfig.Login, browseConfig.Password);
                                impersonationContext = formsIdentity.ImpersonateUser();
                                break;
                            }
                        case SqlAuthentication.WindowsImpersonation:
                            {
								// Same choice between the two identity types as in the archive
								// branch.
								AdaWindowsIdentity windowsIdentity = System.Threading.Thread.CurrentPrincipal.Identity as AdaWindowsIdentity;
								AdaFormsIdentity formsIdentity = System.Threading.Thread.CurrentPrincipal.Identity as AdaFormsIdentity;
								if (windowsIdentity != null)
								{
									impersonationContext = windowsIdentity.SystemIdentity.Impersonate();
								}
								else if (formsIdentity != null)
								{
									impersonationContext = formsIdentity.ImpersonateUser();
								}
                                break;
                            }
                    }
                }

                // The connection is opened here, before the impersonation is undone: integrated
                // security logs in with the identity current at Open.
                SqlConnection connection = new SqlConnection(cnxString);
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                // Every failure is traced and reported as ConnectionFailed, whether it comes from
                // logon, impersonation, building the connection or Open, and the finally block
                // still reverts impersonation. Callers that rethrow DalException pass
                // ConnectionFailed upward unchanged. Callers that catch only Exception wrap it
                // again, for example as QueryFailed or DeleteFailed, with ConnectionFailed as the
                // inner exception.
                Globals.TraceError("MsSql", "CreateConnection", ex);
                throw new DalException(DalError.ConnectionFailed, ex);
            }
            finally
            {
                // Undo runs after the return value has been computed. The opened connection
                // therefore keeps the login made under the impersonated identity, while the thread
                // returns to the identity it had before. The context is disposed only after it has
                // been undone.
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                    impersonationContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Upload the source
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="source"></param>
        /// <param name="sourceStream"></param>
        /// <param name="storeBinary"></param>
        /// <param name="sqlArchivingConnection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private bool UploadSource(int messageId, Source source, Stream sourceStream, bool storeBinary, SqlConnection sqlArchivingConnection, SqlTransaction transaction)
        {
            // storeBinary chooses between the two AddSource overloads. With it, the stream content
            // is passed along with the compression flag and signature; without it, only the flag
            // and signature are passed. The connection and transaction belong to the caller and
            // stay open; only the EmailSource gateway is disposed here.
            Trace.WriteLine("(MsSql) Upload email source meta with" + (storeBinary ? "" : "out") + " binary", Globals.EmailProviderCategory());
            EmailSource source2 = null;
            bool saved = false;
            try
            {
                // Writing needs only the archive connection, so the second connection argument is
                // null. The read methods that build an EmailSource pass a second connection
                // instead.
                source2 = new EmailSource(sqlArchivingConnection, null);
                if (storeBinary == true)
                {
                    saved = source2.AddSource(messageId, sourceStream, source.Compressed, source.Signature, transaction);
                }
                else
                {
                    saved = source2.AddSource(messageId, source.Compressed, source.Signature, transaction);
                }                
            }
            catch (Exception ex)
            {
                // Any failure is wrapped as UploadMessageSourceFailed, with the original exception
                // kept as InnerException. SaveEmail and SaveEmailFS look at that inner exception
                // for SQL error numbers. The method either returns AddSource's result or throws.
                saved = false;
                Trace.WriteLine("warning: (MsSql) Upload of email source failed - " + ex.Message, Globals.EmailProviderCategory());
                throw new DalException(DalError.UploadMessageSourceFailed, ex);
            }
            finally
            {
                if (source2 != null)
                {
                    source2.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Upload the message body
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="body"></param>
        /// <param name="bodyStream"></param>
        /// <param name="sqlArchivingConnection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private bool UploadBody(int messageId, Body body, Stream bodyStream, SqlConnection sqlArchivingConnection, SqlTransaction transaction)
        {
            // Mirrors UploadSource for the body: the charset and content type go with the stream,
            // a null second connection is passed, and any failure becomes UploadMessageBodyFailed
            // with the original exception inside.
            Trace.WriteLine("(MsSql) Upload email body", Globals.EmailProviderCategory());
            EmailBody body2 = null;
            bool saved = false;
            try
            {
                body2 = new EmailBody(sqlArchivingConnection, null);
                // The return value is AddBody's own result. SaveBody completes its scope only when
                // that result is true.
                saved = body2.AddBody(messageId, body.Charset, body.Type, bodyStream, transaction);
            }
            catch (Exception ex)
            {
                saved = false;
                Trace.WriteLine("warning: (MsSql) Upload of email body failed - " + ex.Message, Globals.EmailProviderCategory());
                throw new DalException(DalError.UploadMessageBodyFailed, ex);
            }
            finally
            {
                if (body2 != null)
                {
                    body2.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Upload the email message policy
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ruleId"></param>
        /// <param name="sqlArchivingConnection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private bool UploadPolicy(int id, string ruleId, SqlConnection sqlArchivingConnection, SqlTransaction transaction)
        {
            // A null ruleId means there is no rule, and nothing is written; an empty string is
            // still passed to AddPolicy. The method returns true whenever it does not throw.
            // Unlike the other upload helpers it lets gateway exceptions pass unwrapped, so
            // UpdateMessage and SavePolicy wrap them themselves.
            if (ruleId != null)
            {
                EmailPolicy policy = null;
                try
                {                    
                    policy = new EmailPolicy(sqlArchivingConnection);
                    // Runs on the caller's connection and transaction. During an upload this means
                    // the rule row commits or rolls back together with the message.
                    policy.AddPolicy(id, ruleId, transaction);
                }
                finally
                {
                    if (policy != null)
                    {
                        policy.Dispose();
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Upload the email message meta-data
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ruleId"></param>
        /// <param name="sqlArchivingConnection"></param>
        /// <param name="transaction"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        private bool UploadMeta(DetailedMessage message, 
            string ruleId, 
            SqlConnection sqlArchivingConnection, 
            SqlTransaction transaction, 
            out int messageId)
        {
            // saved starts true and is returned unchanged on every path that does not throw, so
            // callers see either true or an exception. error is advanced before each stage, so the
            // DalException thrown in the catch names the stage that failed: a failing address
            // insert gives UploadMessageAddressesFailed, and a failing attachment insert gives
            // UploadMessageAttachmentsFailed.
            bool saved = true;
            DalError error = DalError.UploadFailed;

            // Gateways are declared before the try so the finally block can dispose whichever ones
            // were created before a failure.
            Gateway.MsSql.EmailAddress address = null;
            EmailAttachment attachment = null;
            EmailPolicy policy = null;
            EmailTag tag = null;
            TagGw tagGw = null;

            // messageId is zeroed first so the out parameter is assigned even when AddMessage
            // throws.
            messageId = 0;

            try
            {
                #region email message
                error = DalError.UploadMessageDetailsFailed;
                Trace.WriteLine("(MsSql) Upload email message", Globals.EmailProviderCategory());
                EmailMessage msg = new EmailMessage(sqlArchivingConnection);
                // The message row is written first because every later insert is keyed by the id
                // it returns. The thread hash uses the first 44 characters of ThreadIndex, and a
                // shorter ThreadIndex throws ArgumentOutOfRangeException, which ends up as
                // UploadMessageDetailsFailed. The attachment count is the array length, so it
                // matches the number of attachment rows added below.
                messageId = msg.AddMessage(  0, 
                                             this.Generate8bHash(message.ThreadIndex.Substring(0, 44)),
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
                                             transaction );
                // Filled by the address loop below and fed into the message hash. It stays empty
                // when the message has no From address.
                string senderEmail = String.Empty;
                #endregion

                #region addresses
                error = DalError.UploadMessageAddressesFailed;
                Trace.WriteLine("(MsSql) Upload email addresses", Globals.EmailProviderCategory());
                address = new Gateway.MsSql.EmailAddress(sqlArchivingConnection);
                // Every address is stored, in collection order, with its type and display name. If
                // several addresses are of type From, the last one becomes senderEmail.
                for (int i = 0; i < message.AddressCollection.Length; i++)
                {
                    if (message.AddressCollection[i].Type == AddressType.From)
                    {
                        senderEmail = message.AddressCollection[i].Email;
                    }

                    // Each address row is keyed by the new message id and runs in the caller's
                    // transaction, so a failure part way leaves no partial rows once that
                    // transaction rolls back.
                    address.AddAddress(messageId,
                        message.AddressCollection[i].Email,
                        message.AddressCollection[i].Type,
                        message.AddressCollection[i].DisplayName,
                        transaction);
                }
                #endregion

                #region hash
                error = DalError.UploadMessageHashFailed;
                Trace.WriteLine("(MsSql) Upload email hash", Globals.EmailProviderCategory());
                // Must come after the address loop, because the hash depends on senderEmail. The
                // hash string is stored as UTF-8 bytes and keyed by message id and sent date.
                msg.AddMessageHash(messageId,
                        message.SentDate,
                        System.Text.Encoding.UTF8.GetBytes(hash.ComputeHashS(senderEmail, message.Subject, message.SentDate,
                            message.ReceivedDate, message.InetMessageId)),
                        transaction);
                #endregion

                #region owners
                error = DalError.UploadMessageOwnersFailed;
                // Inbound messages store only one owner: the first whose Type is To, after which
                // the loop stops. If no owner has type To, no owner row is written. Every other
                // direction stores all owners, skipping any Name already stored.
                if (message.Direction == MessageDirection.Inbound)
                {
                    Trace.WriteLine("(MsSql) Upload email owner", Globals.EmailProviderCategory());
                    for (int i = 0; i < message.OwnerCollection.Length; i++)
                    {
                        if (message.OwnerCollection[i].Type == AddressType.To)
                        {
                            // The owner's name, user name and primary flag are written through the
                            // address gateway created for the address stage.
                            address.AddOwner(messageId,
                                message.OwnerCollection[i].Name,
                                message.OwnerCollection[i].UserName,                                
                                message.OwnerCollection[i].IsPrimary,
                                transaction);
                            break;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("(MsSql) Upload email users", Globals.EmailProviderCategory());
                    // List.Contains compares strings ordinally and case-sensitively. Owners named
                    // a, b, a give two rows, a and b, while a and A also give two rows.
                    List<string> storedAccounts = new List<string>();
                    for (int i = 0; i < message.OwnerCollection.Length; i++)
                    {
                        if (!storedAccounts.Contains(message.OwnerCollection[i].Name))
                        {
                            address.AddOwner(messageId,
                                message.OwnerCollection[i].Name,
                                message.OwnerCollection[i].UserName,
                                message.OwnerCollection[i].IsPrimary,
                                transaction);
                            storedAccounts.Add(message.OwnerCollection[i].Name);
                        }                        
                    }
                }
                #endregion

                #region attachments
                error = DalError.UploadMessageAttachmentsFailed;
                Trace.WriteLine("(MsSql) Upload email attachments", Globals.EmailProviderCategory());
                attachment = new EmailAttachment(sqlArchivingConnection);
                // Each attachment is numbered by its array position, starting at 0, together with
                // its file name, size, content id and content location.
                for (int i = 0; i < message.AttachmentCollection.Length; i++)
                {
                    attachment.AddAttachment( messageId,
                                              i,
                                              message.AttachmentCollection[i].FileName,
                                              message.AttachmentCollection[i].Size,
                                              message.AttachmentCollection[i].ContentId,
                                              message.AttachmentCollection[i].ContentLocation,
                                              transaction );
                }
                #endregion

                #region tag
                error = DalError.UploadMessageTagFailed;
                // A null TagCollection skips the tag stage completely. An empty collection still
                // creates the two gateways but adds nothing.
                if (message.TagCollection != null)
                {
                    Trace.WriteLine("(MsSql) Upload [" + message.TagCollection.Length + "] tags", Globals.EmailProviderCategory());
                    tagGw = new TagGw(sqlArchivingConnection);
                    tag = new EmailTag(sqlArchivingConnection);
                    int tagId = 0;
                    // due to restrictions we know this will always be passed as admin
                    AdaToken fullAccess = AdaAuthentication.CreateInstance().FullAccessToken;
                    // One full-access token is reused for every call in this loop. For each tag,
                    // AddTag returns its id, and FolderId then decides the placement. A null or
                    // empty FolderId assigns the tag directly. A FolderId ending in _MSG, in any
                    // letter case, places the message in that folder with the first flag true. Any
                    // other FolderId places it with that flag false.
                    for (int i = 0; i < message.TagCollection.Length; i++)
                    {
                        // if the tag doesnt exist, add it                        
                        tagId = tagGw.AddTag(null, message.TagCollection[i], 0, "", new AdaToken[] { fullAccess }, true, transaction);

                        // if its a normal tag, just add it
                        if (String.IsNullOrEmpty(message.TagCollection[i].FolderId))
                        {
                            // assign tag
                            tag.AssignTag(messageId, tagId, new AdaToken[] { fullAccess }, true, transaction);
                        }
                        else if (message.TagCollection[i].FolderId.EndsWith("_MSG", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The four-character _MSG suffix is removed in place on the caller's
                            // tag object, so the message's TagCollection is changed after this
                            // call: INBOX_MSG becomes INBOX. The S_ test in the call below runs on
                            // the shortened value, so S_Sent_MSG becomes S_Sent and passes true.
                            message.TagCollection[i].FolderId = message.TagCollection[i].FolderId.Remove(message.TagCollection[i].FolderId.Length - 4, 4);
                            // add to folder with readstatus
                            msg.AddItemToFolder(messageId, tagId, string.Empty, message.TagCollection[i].FolderId, true, message.TagCollection[i].FolderId.StartsWith("S_", StringComparison.InvariantCultureIgnoreCase), new AdaToken[] { fullAccess }, true, transaction);
                        }
                        else
                        {
                            // add to folder hierarchy
                            msg.AddItemToFolder(messageId, tagId, string.Empty, message.TagCollection[i].FolderId, false, message.TagCollection[i].FolderId.StartsWith("S_", StringComparison.InvariantCultureIgnoreCase), new AdaToken[] { fullAccess }, true, transaction);
                        }
                    }
                }
                #endregion

                #region rule
                // The rule is written last, in the same transaction as everything above. A null
                // ruleId only writes a trace line.
                if (ruleId != null)
                {
                    error = DalError.UploadMessagePolicyFailed;
                    Trace.WriteLine("(MsSql) Upload email rule", Globals.EmailProviderCategory());                    
                    policy = new EmailPolicy(sqlArchivingConnection);
                    policy.AddPolicy(messageId, ruleId, transaction);
                }
                else
                {
                    Trace.WriteLine("(MsSql) No email rule is specified", Globals.EmailProviderCategory());
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The gateways created above are disposed in finally whichever stage failed. The
                // connection and transaction belong to the caller and stay open, so the caller
                // decides whether the rows written before the failure are rolled back.
                saved = false;
                Trace.WriteLine("warning: (MsSql) Upload of email message failed - " + ex.Message, Globals.EmailProviderCategory());
                throw new DalException(error, ex);
            }
            finally
            {
                if (address != null)
                {
                    address.Dispose();
                }

                if (attachment != null)
                {
                    attachment.Dispose();
                }

                if (policy != null)
                {
                    policy.Dispose();
                }

                if (tag != null)
                {
                    tag.Dispose();
                }

                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
            return saved;            
        }

        /// <summary>
        /// Gets a message
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="sqlBrowsingConnection"></param>
        /// <returns></returns>
        private Message GetMessage(int messageId,            
            AdaToken[] tokens, 
            bool fullAccess,
            SqlConnection sqlBrowsingConnection)
        {
            // Shared by both public GetMessage overloads, which differ only in the token array and
            // the fullAccess flag they pass. The caller owns the connection and closes it.
            EmailMessage msg = new EmailMessage(sqlBrowsingConnection);
            Message message = new Message();
            message = msg.GetMessage(messageId, tokens, fullAccess);                        
            return message;
        }

        /// <summary>
        /// The suppressed scope keeps this read out of any ambient transaction, so the statistics
        /// connection never enlists in a caller's distributed transaction. DalExceptions from
        /// CreateConnection pass through unchanged, and any other failure becomes QueryFailed.
        /// </summary>
        public DBStatistics GetDatabaseStats()
        {
            try
            {
				using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        MiscGw miscGw = new MiscGw(sqlBrowsingConnection);
                        return miscGw.GetStats();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetDatabaseStats", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
        }

        public bool VerifyFS(string path, string userid, string password)
        {
            // The result comes only from VerifyArbitraryFSMessages. The initial true is never
            // returned by itself, because any exception leaves through the catch.
            Trace.WriteLine("(MsSql) VerifyArbitraryMessages() - [" + path + "]", Globals.EmailProviderCategory());
            bool found = true;
			try
			{
				using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
				{// this is only used to check for broken message path

					// A separate connection string is derived from the browse one, with its own
					// application name and pooling turned off. This check therefore opens a fresh
					// physical connection instead of taking one from the pool. Impersonation still
					// follows the browse configuration.
					SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder(this.browseConnString);
					connBuilder.ApplicationName = "LANDETRO MailArchiver";
					connBuilder.Pooling = false;
					using (SqlConnection sqlBrowsingConnection = this.CreateConnection(connBuilder.ConnectionString, false))
					{
						MiscGw miscGw = new MiscGw(sqlBrowsingConnection);
						found = miscGw.VerifyArbitraryFSMessages(path, userid, password);
						Trace.WriteLine(string.Concat("(MsSql) VerifyArbitraryMessages() - ", found), Globals.EmailProviderCategory());
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure becomes MaintenanceFailed, including a ConnectionFailed
				// DalException from CreateConnection, which is kept as the inner exception.
				Globals.TraceError("MsSql", "VerifyArbitraryMessages", ex);
				throw new DalException(DalError.MaintenanceFailed, ex);
			}
			return found;
        }

        public User[] GetAllUsers(AdaToken faToken)
        {
            // A null result and an empty array are both returned as they are; they differ only in
            // the trace line. The using block closes the connection before the finally block
            // disposes the gateway.
            Trace.WriteLine("(MsSql) >>GetAllUsers()", Globals.EmailProviderCategory());
            MiscGw miscGw = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    miscGw = new MiscGw(sqlBrowsingConnection);
                    User[] users = miscGw.GetUsers(faToken);
                    if (users == null || users.Length == 0)
                    {
                        Trace.WriteLine("(MsSql) <<GetAllUsers() returned no users.", Globals.EmailProviderCategory());
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("(MsSql) <<GetAllUsers() returned {0} users.", users.Length), Globals.EmailProviderCategory());
                    }
                    return users;
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetAllUsers", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (miscGw != null)
                {
                    miscGw.Dispose();
                }
            }
        }

        public void UpdateMessage(int messageId, ref Dictionary<string, int?> categorizationTags, string ruleId)
        {
            // Works on the open upload connection and transaction, so it must run between
            // BeginTransaction(StartUpload) and EndTransaction. The tags and rule written here
            // commit or roll back together with the rest of that upload.
            Trace.WriteLine("(MsSql) UpdateMessage [" + messageId + "] tags[|" + (categorizationTags == null ? "-" : categorizationTags.Count.ToString()) +
                "|] rule[" + ruleId + "].", Globals.EmailProviderCategory());

            // TAGS            
            try
            {
                // Each key is a tag value. A non-null entry is the id of an existing tag and is
                // assigned directly. A null entry means the tag is first created as a RETENTION
                // system tag, and its new id is then assigned.
                if (categorizationTags != null)
                {
                    // in order to update the dictionary we can't rely on an enumator
                    Dictionary<string, int> updatedTags = new Dictionary<string,int>();
                    EmailTag tag = null;
                    TagGw tagGw = null;
                    
                    // One EmailTag gateway serves every assignment in the loop, and every call
                    // passes the full-access token with fullAccess true.
                    tag = new EmailTag(uploadConnection);
                    foreach (KeyValuePair<string, int?> tagPair in categorizationTags)
                    {
                        // TagGw is created only when the first null entry appears. A dictionary
                        // that holds only ids never creates it.
                        if (tagPair.Value == null && tagGw == null)
                        {
                            tagGw = new TagGw(uploadConnection);
                        }

                        // if the tag doesnt exist, add it
                        int tagId;
                        if (tagPair.Value == null)
                        {
                            // The new tag's id is recorded in updatedTags instead of being written
                            // back at once, because assigning to categorizationTags while its
                            // foreach is running would throw InvalidOperationException.
                            tagId = tagGw.AddTag(null, new 
                                TagOwner("RETENTION", new Tag(TagType.System, "RETENTION", tagPair.Key)), 
                                0, "", new AdaToken[] { Globals.FullAccessToken }, true, uploadTransaction);

                            updatedTags.Add(tagPair.Key, tagId);
                        }
                        else
                        {
                            // An existing id is taken from the int? as it is; it is not checked
                            // against the database here.
                            tagId = (int)tagPair.Value;
                        }

                        // assign tag
                        tag.AssignTag(messageId, tagId, new AdaToken[] { Globals.FullAccessToken }, true, uploadTransaction);
                    }

                    // update within the dictionary
                    foreach (KeyValuePair<string, int> tagPair in updatedTags)
                    {
                        // Worked example: for {A: 5, B: null}, tag 5 is assigned, B is created
                        // (say as id 17) and assigned, and this loop then turns the dictionary
                        // into {A: 5, B: 17}. A caller that keeps the dictionary finds B's id
                        // already filled in on later calls.
                        categorizationTags[tagPair.Key] = tagPair.Value;
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any failure in the tag phase that is not already a DalException becomes
                // UploadMessageTagFailed. The rule phase below then does not run.
                Globals.TraceError("MsSql", "UpdateMessage - tags", ex);
                throw new DalException(DalError.UploadMessageTagFailed, ex);
            }

            try
            {
                // Writes the rule row in the same upload transaction when ruleId is not null.
                // Failures other than DalException become UploadMessagePolicyFailed.
                this.UploadPolicy(messageId, ruleId, uploadConnection, uploadTransaction);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "UpdateMessage - rule", ex);
                throw new DalException(DalError.UploadMessagePolicyFailed, ex);
            }
        }

        /// <summary>
        /// Begins upload transaction
        /// </summary>
        /// <param name="transactionOperation"></param>
        public void BeginTransaction(TransactionOperation transactionOperation)
        {
            // Both branches run inside a suppressed scope, so the connections opened here stay out
            // of any ambient transaction. The upload's atomicity comes from the SqlTransaction
            // alone.
            Trace.WriteLine(">>(MsSql) Start transaction [" + transactionOperation.ToString() + "]", Globals.EmailProviderCategory());
            MiscGw misc = null;
            try
            {
                // we are actually creating the transaction when upload operation is requested
                if (transactionOperation == TransactionOperation.StartUpload)
                {
					// StartUpload opens the long-lived upload connection, records a tracking row,
					// and only then begins the SQL transaction. Because the tracking row is
					// written before BeginTransaction, it is committed on its own and stays even
					// if the upload later rolls back; EndTransaction removes it.
					using (TransactionScope transactionScopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                    {
                        this.uploadConnection = this.CreateConnection(this.archiveConnString, true);
                        
                        misc = new MiscGw(this.uploadConnection);
                        this.transactionId = misc.AddTransaction();

                        this.uploadTransaction = this.uploadConnection.BeginTransaction();
                    }
                }
                else
                {
					// Any other operation only records a tracking row on a short-lived connection.
					// No upload connection or transaction is created, so SaveEmail and the other
					// upload writers need an earlier StartUpload.
					using (TransactionScope transactionScopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                    {
                        using (SqlConnection trackingConnection = this.CreateConnection(this.archiveConnString, true))
                        {
                            misc = new MiscGw(trackingConnection);
                            this.transactionId = misc.AddTransaction();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including ConnectionFailed from CreateConnection, is traced
                // and rethrown as UploadFailed. The gateway is disposed in finally.
                Globals.TraceError("MsSql", "BeginTransaction", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }
            finally
            {
                if (misc != null)
                {
                    misc.Dispose();
                }
            }
        }

        /// <summary>
        /// Ends upload transaction
        /// </summary>
        /// <param name="transactionOperation"></param>
        public void EndTransaction(TransactionOperation transactionOperation)
        {            
            // Must follow a BeginTransaction on the same instance. It relies on transactionId and,
            // for every operation except Distributed, on uploadConnection and uploadTransaction.
            Trace.WriteLine("<<(MsSql) End transaction [" + transactionOperation.ToString() + "]", Globals.EmailProviderCategory());
            MiscGw misc = null;
            try
            {
                // Distributed removes only the tracking row, on a fresh archive connection outside
                // any ambient transaction, and leaves the upload fields alone. A failure to remove
                // the row is traced as a warning and not thrown.
                if (transactionOperation == TransactionOperation.Distributed)
                {// some other agent handled the message
                    try
                    {
						using (TransactionScope transactionScopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                        {                            
                            using (SqlConnection trackingConnection = this.CreateConnection(this.archiveConnString, true))
                            {
                                misc = new MiscGw(trackingConnection);
                                misc.RemoveTransaction(transactionId);
                            }
                        }
                    }
                    catch (Exception sqlEx)
                    {
                        Trace.WriteLine("warning: (MsSql) End transaction failed to remove transaction entry. This will be removed automatically later. [" + transactionId + "] - " + sqlEx.Message, "EmailMessageProvider");
                    }
                }
                else
                {// upload complete or failed
                    // we are actually ending the transaction at this point
                    try
                    {
                        // Commit or Rollback decides the upload's outcome. Any other value does
                        // neither, but the connection is still closed below, and closing a
                        // SqlConnection rolls back a transaction that is still pending.
                        switch (transactionOperation)
                        {
                            case TransactionOperation.Commit:
                                this.uploadTransaction.Commit();
                                break;
                            case TransactionOperation.Rollback:
                                this.uploadTransaction.Rollback();
                                break;
                        }

                        try
                        {
                            // The tracking row is removed after the commit or rollback, on the
                            // same connection but outside the finished transaction, so its delete
                            // stands on its own. A failure here is only traced.
                            misc = new MiscGw(uploadConnection);
                            misc.RemoveTransaction(transactionId);
                        }
                        catch (Exception sqlEx)
                        {
                            Trace.WriteLine("warning: (MsSql) End transaction failed to remove transaction entry. This will be removed automatically later. [" + transactionId + "] - " + sqlEx.Message, "EmailMessageProvider");
                        }
                    }
                    finally
                    {
                        // Runs whether or not Commit or Rollback succeeded, so the upload
                        // connection is closed and released either way. An exception from Commit
                        // still reaches the outer catch and becomes UploadFailed.
                        this.uploadConnection.Close();
                        this.uploadTransaction = null;
                        this.uploadConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "EndTransaction", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }
            finally
            {
                if (misc != null)
                {
                    misc.Dispose();
                }
            }
        }

        public bool SavePolicy(int messageId, string ruleId)
        {
            // Uses the upload connection and transaction from BeginTransaction(StartUpload). It
            // returns true unless an exception is thrown, because UploadPolicy returns true on
            // every normal path.
            bool saved = false;            
            try
            {
                saved = UploadPolicy(messageId, ruleId, uploadConnection, uploadTransaction);
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "SavePolicy", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }
            return saved;
        }

        /// <summary>
        /// Saves an email source
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="source"></param>
        /// <param name="sourceStream"></param>
        /// <param name="storeBinary"></param>
        /// <returns></returns>
        public bool SaveSource(int messageId, Source source, Stream sourceStream, bool storeBinary)
        {            
            // The exact-type check logs a file name only for a plain FileStream; any other stream
            // logs empty parentheses. A null stream throws NullReferenceException here, before the
            // try, so that exception is not wrapped.
            if (sourceStream.GetType() == typeof(FileStream))
            {            
                Trace.WriteLine(">(MsSql) Save source (" + ((FileStream)sourceStream).Name + ")", Globals.EmailProviderCategory());
            }
            else
            {
                Trace.WriteLine(">(MsSql) Save source ()", Globals.EmailProviderCategory());
            }

            bool saved;

            try
            {
                // Unlike SaveEmail, this runs on its own connection inside a Required scope. The
                // scope joins the caller's ambient transaction if there is one, or starts a new
                // one, and the connection opened inside it enlists there. That is why UploadSource
                // receives a null SqlTransaction.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (SqlConnection sqlArchivingConnection = CreateConnection(this.archiveConnString, true))
                    {
                        saved = UploadSource(messageId, source, sourceStream, storeBinary, sqlArchivingConnection, null);
                    }

                    // Complete is called only when the gateway reported success. If it returned
                    // false, disposing the scope without Complete aborts the transaction,
                    // including an ambient one it joined, and false is returned.
                    if (saved == true)
                    {// we are done!
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "SaveSource", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }
            return saved;
        }

        /// <summary>
        /// Saves an email body
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="body"></param>
        /// <param name="bodyStream"></param>
        /// <returns></returns>
        public bool SaveBody(int messageId, Body body, Stream bodyStream)
        {
            // Same pattern as SaveSource, for the body: the exact FileStream check for logging, a
            // Required scope that enlists the fresh archive connection, and Complete only on a
            // true result.
            if (bodyStream.GetType() == typeof(FileStream))
            {
                Trace.WriteLine(">(MsSql) Save body (" + ((FileStream)bodyStream).Name + ")", Globals.EmailProviderCategory());
            }
            else
            {
                Trace.WriteLine(">(MsSql) Save body ()", Globals.EmailProviderCategory());
            }

            bool saved;
            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (SqlConnection sqlArchivingConnection = CreateConnection(this.archiveConnString, true))
                    {
                        saved = UploadBody(messageId, body, bodyStream, sqlArchivingConnection, null);
                    }

                    if (saved == true)
                    {// we are done!
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "SaveBody", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }
            return saved;
        }

        /// <summary>
        /// Saves email meta-data
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ruleId"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public bool SaveMeta(DetailedMessage message, string ruleId, out int messageId)
        {
            // A null message throws in this trace line, before the try. UploadMeta returns true or
            // throws, so the scope is completed on every normal path, and messageId then holds the
            // new row's id.
            Trace.WriteLine(">(MsSql) Save meta data (" + message.InetMessageId + ") and policy (" + (ruleId == null ? "n/a" : ruleId) + ")", Globals.EmailProviderCategory());
            bool saved;
            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (SqlConnection sqlArchivingConnection = CreateConnection(this.archiveConnString, true))
                    {
                        saved = UploadMeta(message, ruleId, sqlArchivingConnection, null, out messageId);
                    }

                    if (saved == true)
                    {// we are done!
                        scope.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "SaveMeta", ex);
                throw new DalException(DalError.UploadFailed, ex);
            }

            return saved;
        }

        /// <summary>
        /// Saves entire email message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="body"></param>
        /// <param name="bodyStream"></param>
        /// <param name="source"></param>
        /// <param name="sourceStream"></param>
        /// <param name="ruleId"></param>
        /// <param name="storeBinary">Used only if the message is MSSQL </param>
        /// <returns></returns>
        public bool SaveEmail(DetailedMessage message,
            Body body, Stream bodyStream,
            Source source, Stream sourceStream,
            string ruleId, bool storeBinary, out int messageId)
        {
            // Writes meta-data, body and source in that order, all on the shared upload connection
            // and transaction, so all three commit or roll back together at EndTransaction.
            // BeginTransaction(StartUpload) must have been called first. The messageId returned by
            // UploadMeta keys the body and source rows.
            bool saved = true;
            Trace.WriteLine(">(MsSql) Save meta and source data (" + message.InetMessageId + ")", Globals.EmailProviderCategory());

            using (TransactionScope scopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
            {
                try
                {                    
                    this.UploadMeta(message, ruleId, this.uploadConnection, this.uploadTransaction, out messageId);
                    this.UploadBody(messageId, body, bodyStream, this.uploadConnection, this.uploadTransaction);                    
                    this.UploadSource(messageId, source, sourceStream, storeBinary, this.uploadConnection, this.uploadTransaction);                    
                }
                catch (DalException dex)
                {
                    Globals.TraceError("MsSql", "SaveEmail - de", dex);
                    // Only a DalException whose InnerException is a SqlException is re-mapped.
                    // Number -2 becomes Timeout and 1205 becomes UploadFailedLocked, with the
                    // original DalException kept as the inner exception. Any other number or inner
                    // type is rethrown unchanged and keeps its stage-specific error, such as
                    // UploadMessageBodyFailed.
                    if (dex.InnerException != null && dex.InnerException.GetType() == typeof(SqlException))
                    {
                        int errNum = ((SqlException)dex.InnerException).Number;
                        if (errNum == TIMEOUT_ERROR)
                        {
                            throw new DalException(DalError.Timeout, dex);
                        }
                        else if (errNum == DEADLOCK_ERROR)
                        {
                            throw new DalException(DalError.UploadFailedLocked, dex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Anything that is not already a DalException becomes UploadFailed.
                    saved = false;
                    Globals.TraceError("MsSql", "SaveEmail", ex);
                    throw new DalException(DalError.UploadFailed, ex);
                }                
            }

            // true means only that no exception occurred; the rows stay uncommitted until
            // EndTransaction(Commit).
            return saved;
        }

        /// <summary>
        /// Saves file-stream
        /// </summary>
        /// <param name="message"></param>
        /// <param name="body"></param>
        /// <param name="bodyStream"></param>
        /// <param name="source"></param>
        /// <param name="sourceStream"></param>
        /// <param name="ruleId"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="binPath"></param>
        /// <returns></returns>
        public bool SaveEmailFS(DetailedMessage message,
            Body body, Stream bodyStream,
            Source source, Stream sourceStream,
            string ruleId, string login, string password, string binPath, out int messageId)
        {
            // Like SaveEmail, except that the source goes to the database without its binary and
            // its bytes go to the file store through FSEmailProvider.SaveSource, together with the
            // given login, password and path. The file-store call receives neither the upload
            // connection nor the upload transaction.
            bool saved = false;
            messageId = 0;
            Trace.WriteLine(">(MsSqlFS) Save meta and source data (" + message.InetMessageId + ")", Globals.EmailProviderCategory());            
            using (TransactionScope scopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
            {
                bool storedFS = false;
                try
                {                    
                    this.UploadMeta(message, ruleId, this.uploadConnection, this.uploadTransaction, out messageId);                    
                    this.UploadBody(messageId, body, bodyStream, this.uploadConnection, this.uploadTransaction);
                    this.UploadSource(messageId, source, sourceStream, false, this.uploadConnection, this.uploadTransaction);

                    // add to fs and update db flag message
                    storedFS = FSEmailProvider.SaveSource(
                        messageId, 
                        sourceStream, 
                        login, 
                        password,
                        binPath);

                    // saved becomes true only when the file-store call reports success. If that
                    // call returns false, the method returns false without throwing, the database
                    // rows are still pending in the upload transaction, and the caller decides
                    // through EndTransaction whether to commit or roll back.
                    if (storedFS == true)
                    {
                        saved = true;
                    }                    
                }
                catch (DalException dex)
                {
                    // Same error mapping as SaveEmail: an inner SqlException numbered -2 or 1205
                    // becomes Timeout or UploadFailedLocked, and anything else keeps its stage
                    // error.
                    Globals.TraceError("MsSql", "SaveEmailFS - de", dex);
                    if (dex.InnerException != null && dex.InnerException.GetType() == typeof(SqlException))
                    {
                        int errNum = ((SqlException)dex.InnerException).Number;
                        if (errNum == TIMEOUT_ERROR)
                        {
                            throw new DalException(DalError.Timeout, dex);
                        }
                        else if (errNum == DEADLOCK_ERROR)
                        {
                            throw new DalException(DalError.UploadFailedLocked, dex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    Globals.TraceError("MsSql", "SaveEmailFS", ex);
                    throw new DalException(DalError.UploadFailed, ex);
                }                
            }

            return saved;
        }

        /// <summary>
        /// Gets a Message
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public Message GetMessage(int messageId, AdaToken faToken)
        {
            // Full-access variant. It wraps the single token in an array and passes fullAccess
            // true, while the token-array overload below passes false. Both open a browse
            // connection per call and close it before returning.
            Trace.WriteLine("GetMessage(" + messageId + ", fa)", Globals.EmailProviderCategory());            
            Message message;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    message = GetMessage(messageId, new AdaToken[] { faToken }, true, sqlBrowsingConnection);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessage", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return message;
        }

        /// <summary>
        /// Gets a message
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>
        public Message GetMessage(int messageId, 
            AdaToken[] tokens)
        {            
            // tokens.Length is read for the trace before the try, so a null token array throws
            // NullReferenceException unwrapped. The same holds for the other token-array readers
            // that trace the token count.
            Trace.WriteLine("(MsSql) GetMessage(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            Message message;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    message = GetMessage(messageId, tokens, false, sqlBrowsingConnection);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessage", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return message;
        }

        /// <summary>
        /// The tag type is passed to the gateway as its integer value. This overload passes the
        /// full-access token with fullAccess true; the next one passes the caller's tokens with
        /// false.
        /// </summary>
        public MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, AdaToken faToken)
        {
            string debugTrace = "(MsSql) GetMessagesDS({0}, {1}, {2}, {3}, {4}, fa)";
            MessageDataSet messages = null;
            System.Diagnostics.Trace.WriteLine(string.Format(debugTrace, threadId, threadIndex, userGuid, tagType, tagName), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetMessagesDS(threadId, threadIndex, userGuid, (int)tagType, tagName, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessagesDS", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messages;
        }

        /// <summary>
        /// Same query as above with the caller's tokens and fullAccess false. Only the token count
        /// appears in the trace.
        /// </summary>
        public MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, AdaToken[] tokens)
        {
            string debugTrace = "(MsSql) GetMessagesDS({0}, {1}, {2}, {3}, {4}, |{5}|)";
            MessageDataSet messages = null;
            System.Diagnostics.Trace.WriteLine(string.Format(debugTrace, threadId, threadIndex, userGuid, tagType, tagName, tokens.Length), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetMessagesDS(threadId, threadIndex, userGuid, (int)tagType, tagName, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessagesDS", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messages;
        }

        /// <summary>
        /// Gets all messages count - used in FTS reset (all users)
        /// </summary>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public MessagesCount[] GetMessagesCountAll(AdaToken faToken)
        {
            // The gateway receives the full-access token directly rather than wrapped in an array.
            Trace.WriteLine("(MsSql) GetMessagesCountAll()", Globals.EmailProviderCategory());
            MessagesCount[] messagesCount = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
                    
                    messagesCount = emailMessages.GetMessagesCountAll(faToken);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessagesCountAll", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messagesCount;
        }

        public MessagesCount[] GetMessagesCount(AdaToken[] tokens)
        {
            // Returns the gateway's per-token counts on a browse connection. A non-DAL failure
            // becomes QueryFailed.
            Trace.WriteLine("(MsSql) GetMessagesCount(|" + tokens.Length + "|)", Globals.EmailProviderCategory());
            MessagesCount[] messagesCount = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messagesCount = emailMessages.GetMessagesCount(tokens);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessagesCount", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messagesCount;
        }

        /// <summary>
        /// Returns the number of messages that email has been sent to / from
        /// </summary>
        /// <param name="email"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public int GetMessagesCount(string email, AdaToken token)
        {
            // The token object itself is concatenated into the trace text. The count comes from
            // the gateway and is 0 only if the gateway returns 0.
            Trace.WriteLine("(MsSql) GetMessagesCount(" + email + ", " + token + ")", Globals.EmailProviderCategory());
            int count = 0;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
                    count = emailMessages.GetMessagesCount(email, token);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetMessagesCount", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return count;
        }

        /// <summary>
        /// Gets message attachments
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>
        public Attachment[] GetAttachments(int messageId,
            AdaToken[] tokens)
        {
            // The boolean passed to GetAttachments is false here and true in the single-token
            // overload below. The gateway is disposed in finally, after the using block has
            // already closed the connection.
            Trace.WriteLine("(MsSql) GetAttachments(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            EmailAttachment attachments = null;
            Attachment[] items;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    attachments = new EmailAttachment(sqlBrowsingConnection);
                    items = attachments.GetAttachments(messageId, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetAttachments", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (attachments != null)
                {
                    attachments.Dispose();
                }
            }
            return items;
        }

        /// <summary>
        /// Gets message attachments
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public Attachment[] GetAttachments(int messageId, AdaToken faToken)
        {
            // Full-access counterpart of the token-array overload above.
            Trace.WriteLine("(MsSql) GetAttachments(" + messageId + ", fa)", Globals.EmailProviderCategory());
            EmailAttachment attachments = null;
            Attachment[] items;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    attachments = new EmailAttachment(sqlBrowsingConnection);
                    items = attachments.GetAttachments(messageId, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetAttachments", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (attachments != null)
                {
                    attachments.Dispose();
                }
            }
            return items;
        }

        /// <summary>
        /// Gets source stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>
        public byte[] GetSourceStream(int messageId, 
            int offset,            
            ref int size,
            AdaToken[] tokens, out Source source)
        {
            // Reads a slice of the stored source starting at offset. size is passed by reference
            // so the gateway can change it; the caller's variable holds whatever value the gateway
            // left.
            Trace.WriteLine("(MsSql) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            EmailSource sources = null;
            byte[] stream = null;
            // source is set to null first so the out parameter is assigned before any call that
            // might fail.
            source = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    // This second connection is built directly from the browse string, not through
                    // CreateConnection. It is not opened here, and none of the impersonation done
                    // in CreateConnection applies while it is built. EmailSource receives it
                    // alongside the opened connection.
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    sources = new EmailSource(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = sources.GetSourceStream(messageId, offset, ref size, tokens, false, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetSourceStream", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (sources != null)
                {
                    sources.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets source stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public byte[] GetSourceStream(int messageId, 
            int offset,            
            ref int size,
            AdaToken faToken, out Source source)
        {
            // Full-access counterpart of the slice reader above, with the same pair of
            // connections.
            Trace.WriteLine("(MsSql) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", fa)", Globals.EmailProviderCategory());
            EmailSource sources = null;
            byte[] stream = null;
            source = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    sources = new EmailSource(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = sources.GetSourceStream(messageId, offset, ref size, new AdaToken[] { faToken }, true, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetSourceStream", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (sources != null)
                {
                    sources.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets source FileStream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <param name="decompress"></param>
        /// <returns></returns>
        public Stream GetSourceStream(int messageId,
             AdaToken[] tokens, bool decompress, out Source source)
        {
            // Returns a Stream instead of a byte slice, and decompress is passed through to the
            // gateway. The stream is obtained while the browse connection is open and handed back
            // after that connection and the gateway have been disposed.
            Trace.WriteLine("(MsSql) GetSourceStream(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            EmailSource sources = null;
            Stream stream;
            source = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    sources = new EmailSource(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = sources.GetSourceStream(messageId, tokens, false, decompress, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetSourceStream", "stream", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (sources != null)
                {
                    sources.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets source FileStream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="faToken"></param>
        /// <param name="decompress"></param>
        /// <returns></returns>
        public Stream GetSourceStream(int messageId,
             AdaToken faToken, bool decompress, out Source source)
        {
            // Full-access counterpart of the Stream reader above.
            Trace.WriteLine("(MsSql) GetSourceStream(" + messageId + ", fa)", Globals.EmailProviderCategory());
            EmailSource sources = null;
            Stream stream;
            source = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    sources = new EmailSource(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = sources.GetSourceStream(messageId, new AdaToken[] { faToken }, true, decompress, out source);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetSourceStream", "stream FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (sources != null)
                {
                    sources.Dispose();
                }
            }

            return stream;
        }

        /// <summary>
        /// Gets body stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>       
        public byte[] GetBodyStream(int messageId, 
            int offset, 
            ref int size,
            AdaToken[] tokens,
            out Body body)
        {
            // Body counterpart of the byte-slice GetSourceStream. It uses the same ref size and
            // the same pair of connections, and the Body description comes back through the out
            // parameter.
            Trace.WriteLine("(MsSql) GetBodyStream(" + messageId + ", " + offset + ", " + size + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            EmailBody emailBody = null;
            byte[] stream = null;
            body = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    emailBody = new EmailBody(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = emailBody.GetBodyStream(messageId, offset, ref size, tokens, false, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBodyStream", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailBody != null)
                {
                    emailBody.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets body stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>       
        public byte[] GetBodyStream(int messageId, 
            int offset, 
            ref int size,
            AdaToken faToken,
            out Body body)
        {
            // Full-access counterpart; body is set to null before the try so the out parameter is
            // always assigned.
            Trace.WriteLine("(MsSql) GetBodyStream(" + messageId + ", " + offset + ", " + size + ", fa)", Globals.EmailProviderCategory());
            EmailBody emailBody = null;
            byte[] stream = null;
            body = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    emailBody = new EmailBody(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = emailBody.GetBodyStream(messageId, offset, ref size, new AdaToken[] { faToken }, true, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBodyStream", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailBody != null)
                {
                    emailBody.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets body stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>       
        public Stream GetBodyStream(int messageId,
             AdaToken[] tokens,
             out Body body)
        {
            // Whole-body Stream variant. The stream is obtained while the browse connection is
            // open and returned after that connection has been disposed.
            Trace.WriteLine("(MsSql) GetBodyStream(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            EmailBody emailBody = null;
            Stream stream;
            body = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    emailBody = new EmailBody(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = emailBody.GetBodyStream(messageId, tokens, false, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBodyStream", "stream", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailBody != null)
                {
                    emailBody.Dispose();
                }
            }
            return stream;
        }

        /// <summary>
        /// Gets body stream
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>       
        public Stream GetBodyStream(int messageId,
             AdaToken faToken,
             out Body body)
        {
            // Full-access counterpart of the Stream variant above.
            Trace.WriteLine("(MsSql) GetBodyStream(" + messageId + ", fa)", Globals.EmailProviderCategory());
            EmailBody emailBody = null;
            Stream stream;
            body = null;

            try
            {
                using (SqlConnection sqlBrowseConnection = this.CreateConnection(this.browseConnString, false))
                {
                    SqlConnection sqlBrowseConnectionFS = new SqlConnection(this.browseConnString);
                    emailBody = new EmailBody(sqlBrowseConnection, sqlBrowseConnectionFS);
                    stream = emailBody.GetBodyStream(messageId, new AdaToken[] { faToken }, true, out body);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBodyStream", "stream FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailBody != null)
                {
                    emailBody.Dispose();
                }
            }
            return stream;
        }

        public MessageThread[] GetThreads(int pageNo, int count, AdaToken[] tokens, out int total)
        {
            // Paged thread list. pageNo and count are passed through, and total receives the
            // overall count from the gateway. total is zeroed first so the out parameter is
            // assigned before the call.
            Trace.WriteLine("(MsSql) GetThreads(|" + tokens.Length + "|)", Globals.EmailProviderCategory());
            MessageThread[] messageThreads = null;
			total = 0;
			try
			{
				using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
				{
					EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
					messageThreads = emailMessages.GetMessageThreads(pageNo, count, tokens, false, out total);
				}

			}
			catch (DalException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Globals.TraceError("MsSql", "GetThreads", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}
            return messageThreads;
        }

        public MessageThread[] GetThreadsAll(int pageNo, int count, AdaToken faToken, out int total)
        {
            // Full-access counterpart of GetThreads. It wraps the single token in an array and
            // passes fullAccess true.
            Trace.WriteLine("(MsSql) GetThreadsAll", Globals.EmailProviderCategory());
            MessageThread[] messageThreads = null;
            total = 0;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
                    messageThreads = emailMessages.GetMessageThreads(pageNo, count, new AdaToken[] { faToken }, true, out total);
                }

            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetThreadsAll", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messageThreads;
        }

        /// <summary>
        /// Gets detailed messages that have been stored after the specified database TS
        /// and have transactionId <= than the specified max one
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end">Determines the max transactionId to retrieve</param>
        /// <param name="maxCount"></param>
        /// <param name="tokens"></param>
        /// <param name="maxTS">Holds max database TimeStamp retrieved</param>
        /// <returns></returns>
        public ResultSet GetBulkDetailedMessages(long start,
            long end,
            DateTime? startDate,
            DateTime? endDate,
            int maxCount,
            AdaToken[] tokens,
            out long maxTS)
        {
            // The whole range query is delegated to the gateway with fullAccess false. maxTS is
            // assigned only by the gateway, so it is set only when the gateway call completes.
            string traceString = "(MsSql) GetBulkDetailedMessages({0}, {1}, {2}, {3}, {4}, |{5}|)";
            ResultSet messages = null;
            Trace.WriteLine(string.Format(traceString, start, end, startDate, endDate, maxCount, tokens.Length), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetDetailedMessages(
                        start, 
                        end, 
                        startDate, 
                        endDate, 
                        maxCount,
                        tokens, 
                        false, 
                        out maxTS);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                // Only a SqlException thrown directly, not wrapped, with number 2812 becomes
                // OldArchiveStoreSchema, which tells the caller the database lacks the stored
                // procedure this query uses. Every other failure becomes QueryFailed.
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", ex);
                throw new DalException(error, ex);
            }
            return messages;
        }

        public ResultSet GetBulkDetailedMessages(long start,            
            long end,
            DateTime? startDate,
            DateTime? endDate,
            int maxCount,            
            AdaToken faToken, out long maxTS)
        {
            // Full-access counterpart of the previous overload, with the same mapping of error
            // 2812.
            string debugTrace = "(MsSql) GetBulkDetailedMessages({0}, {1}, {2}, {3}, {4}, fa)";
            ResultSet messages = null;
            System.Diagnostics.Trace.WriteLine(string.Format(debugTrace, start, end, startDate, endDate, maxCount), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetDetailedMessages(
                        start, 
                        end, 
                        startDate, 
                        endDate,
                        maxCount,
                        new AdaToken[] { faToken }, 
                        true, 
                        out maxTS);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", "FA", ex);
                throw new DalException(error, ex);
            }
            return messages;
        }

        public ResultSet GetBulkDetailedMessages(long start,
            DateTime? startDate,
            DateTime? endDate,
            int transactionIdTimeFrame,
            int maxCount,
            AdaToken[] tokens)
        {
            // Variant without an end value or maxTS; transactionIdTimeFrame goes to the gateway
            // instead. The trace shows start, the time frame, maxCount and the token count, but
            // not the dates.
            string debugTrace = "(MsSql) GetBulkDetailedMessages({0}, {1}, {2}, |{3}|)";
            ResultSet messages = null;
            System.Diagnostics.Trace.WriteLine(string.Format(debugTrace, start, transactionIdTimeFrame, maxCount, tokens.Length), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetDetailedMessages(
                        start, 
                        startDate,
                        endDate,
                        transactionIdTimeFrame,
                        maxCount,
                        tokens,
                        false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", ex);
                throw new DalException(error, ex);
            }
            return messages;
        }

        public ResultSet GetBulkDetailedMessages(long start,
            DateTime? startDate,
            DateTime? endDate,
            int transactionIdTimeFrame,
            int maxCount,
            AdaToken faToken)
        {
            // Full-access counterpart of the time-frame variant, with the same error mapping.
            Trace.WriteLine(string.Format("(MsSql) GetBulkDetailedMessages({0}, {1}, {2}, fa)", start, transactionIdTimeFrame, maxCount), Globals.EmailProviderCategory());
            ResultSet messages = null;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetDetailedMessages(
                        start, 
                        startDate,
                        endDate,
                        transactionIdTimeFrame,
                        maxCount,
                        new AdaToken[] { faToken }, 
                        true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", "FA", ex);
                throw new DalException(error, ex);
            }
            return messages;
        }

        /// <summary>
        /// Gets bulk detailed messages
        /// </summary>
        /// <param name="messageIds"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds,
            AdaToken faToken)
        {
            // Each id is fetched with its own gateway call on one shared connection. Ids for which
            // the gateway returns null are skipped, so the result can be shorter than messageIds.
            // The result keeps the input order, and an empty input gives an empty array after
            // opening and closing one connection.
            Trace.WriteLine("(MsSql) GetBulkDetailedMessages(|" + messageIds.Length + "|, fa)", Globals.EmailProviderCategory());
            List<DetailedMessage> messages = new List<DetailedMessage>();
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    // call stored procedurees
                    AdaToken[] tokens = new AdaToken[] { faToken };
                    DetailedMessage detailedMessage;
                    for (int i = 0; i < messageIds.Length; i++)
                    {
                        detailedMessage = emailMessages.GetDetailedMessage(messageIds[i], tokens, true);
                        if (detailedMessage != null)
                        {
                            messages.Add(detailedMessage);
                        }
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messages.ToArray();
        }

        /// <summary>
        /// Same per-id loop with the caller's tokens and fullAccess false.
        /// </summary>
        public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken[] tokens)
        {
            Trace.WriteLine("(MsSql) GetBulkDetailedMessages(|" + messageIds.Length + "|, |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            List<DetailedMessage> messages = new List<DetailedMessage>();
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    // call stored procedurees
                    DetailedMessage detailedMessage;
                    for (int i = 0; i < messageIds.Length; i++)
                    {
                        detailedMessage = emailMessages.GetDetailedMessage(messageIds[i], tokens, false);
                        if (detailedMessage != null)
                        {
                            messages.Add(detailedMessage);
                        }
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetBulkDetailedMessages", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return messages.ToArray();
        }

        public SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId, AdaToken[] tokens, bool fullAccess,
			SortColumn sortColumn,
			int startRowIndex,
			int maxRows,
			out int totalRows)
        {
            // Sorting by sortColumn and paging by startRowIndex and maxRows are left to the
            // gateway, and totalRows receives the full count. Here fullAccess comes from the
            // caller together with the token array, instead of being fixed by the overload.
            string debugTrace = "(MsSql) GetFolderMessages({0}, {1}, |{2}|, {3}, {4}, {5}{6})";
            SimpleMessage[] messages = null;
            Trace.WriteLine(string.Format(debugTrace,
				folderId,
				userGuid,
				tokens.Length,
                sortColumn,
                startRowIndex,
                maxRows,
                fullAccess ? ", fa" : string.Empty), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);

                    messages = emailMessages.GetFolderMessages(databaseId, userGuid, folderId, tokens, fullAccess,
                        sortColumn, startRowIndex, maxRows, false, out totalRows);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Same mapping as the bulk queries: a direct SqlException numbered 2812 becomes
                // OldArchiveStoreSchema.
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetFolderMessages", ex);
                throw new DalException(error, ex);
            }
            return messages;
        }

        /// <summary>
        /// Gets message body and source
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <returns></returns>
        public DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens)
        {
            // Single-message form of the detailed read; whatever the gateway returns, null
            // included, goes back to the caller.
            Trace.WriteLine("(MsSql) GetDetailedMessage(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());
            DetailedMessage message = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    // call internal method
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);                    
                    message = emailMessages.GetDetailedMessage(messageId, tokens, false);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetDetailedMessage", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return message;
        }

        /// <summary>
        /// Gets message body and source
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="faToken"></param>
        /// <returns></returns>
        public DetailedMessage GetDetailedMessage(int messageId, AdaToken faToken)
        {
            // Full-access counterpart, passing the token wrapped in an array and fullAccess true.
            Trace.WriteLine("(MsSql) GetDetailedMessage(" + messageId + ", fa)", Globals.EmailProviderCategory());            
            DetailedMessage message = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    // call internal method
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);                    
                    message = emailMessages.GetDetailedMessage(messageId, new AdaToken[] { faToken }, true);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetDetailedMessage", "FA", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return message;
        }

        /// <summary>
        /// Returns latest database Timestamp - used for checking database updates
        /// </summary>
        /// <returns></returns>
        public long GetLatestTimeStamp()
        {
            // Reads the current database timestamp on a browse connection. Maintenance(ref long)
            // reads the same value through the archive connection to detect changes.
            Trace.WriteLine("(MsSql) GetLatestTimeStamp ", Globals.EmailProviderCategory());
            long latestDBTS = 0;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
                    latestDBTS = emailMessages.GetLatestTimeStamp();
                    Trace.WriteLine("(MsSql) GetLatestTimeStamp " + latestDBTS, Globals.EmailProviderCategory());
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetLatestTimeStamp", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return latestDBTS;
        }

        /// <summary>
        /// Variant bounded by endDate. As with the bulk queries, a missing stored procedure is
        /// reported as OldArchiveStoreSchema.
        /// </summary>
        public long GetLatestTimeStamp(DateTime? endDate)
        {
            Trace.WriteLine(string.Format("(MsSql) GetLatestTimeStamp endDate {0} ", endDate), Globals.EmailProviderCategory());
            long latestDBTS = 0;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    EmailMessage emailMessages = new EmailMessage(sqlBrowsingConnection);
                    latestDBTS = emailMessages.GetLatestTimeStamp(endDate);
                    Trace.WriteLine("(MsSql) GetLatestTimeStamp: " + latestDBTS, Globals.EmailProviderCategory());
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "GetLatestTimeStamp", ex);
                throw new DalException(error, ex);
            }
            return latestDBTS;
        }


        /// <summary>
        /// Adds a tag
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <param name="userGuid"></param>
        /// <param name="userHash"></param>
        /// <param name="userName"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="distributedTransactions"></param>
        /// <returns></returns>
        public int AddTag(
            int? tagId,
            Tag tag,
            string userGuid,
            long userHash, string userName,
            AdaToken[] tokens, bool fullAccess,
            bool distributedTransactions)
        {
            
            // tag.ToString() runs in this trace line, so a null tag throws before the try.
            Trace.WriteLine("(MsSql) AddTag(" + (tagId.HasValue ? tagId.ToString() : "n/a") 
                + ", " + tag.ToString() + ", " + userGuid + ", " + userHash + ", " + userName + 
                (fullAccess ? ", fa" : ", |" + tokens.Length + "|") + ", [" + 
                distributedTransactions + "])", Globals.EmailProviderCategory());
            int assignedTagId = 0;

            TagGw tagGw = null;
            // distributedTransactions picks one of two modes. With true, the scope is Required,
            // the browse connection opened inside it enlists in the caller's ambient transaction
            // or a new one, and Complete votes to commit. With false, the scope is Suppress, the
            // connection stays outside any ambient transaction, and a local SqlTransaction is
            // begun and committed here.
            TransactionScopeOption transMode = TransactionScopeOption.Required;
            SqlTransaction transaction = null;
            if (distributedTransactions == false)
            {
                transMode = TransactionScopeOption.Suppress;
            }

            try
            {
                using (TransactionScope scope = new TransactionScope(transMode))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        if (distributedTransactions == false)
                        {
                            // BeginTransaction on a connection opened in a suppressed scope gives
                            // a purely local transaction. The gateway receives it so its commands
                            // run inside it.
                            transaction = sqlBrowsingConnection.BeginTransaction();
                        }
                        tagGw = new TagGw(sqlBrowsingConnection);
                        // The optional tagId and a TagOwner built from userGuid and tag go to the
                        // gateway, which returns the id the tag ends up with.
                        assignedTagId = tagGw.AddTag(tagId, new TagOwner(userGuid, tag), userHash, userName, tokens, fullAccess, transaction);
                        
                        // If the gateway throws, neither Complete nor Commit runs. The scope then
                        // aborts on dispose, and the local transaction is rolled back when the
                        // finally block disposes it.
                        if (distributedTransactions == true)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also takes DalExceptions such as ConnectionFailed and wraps them as
                // QueryFailed.
                Globals.TraceError("MsSql", "AddTag", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
            return assignedTagId;
        }

        /// <summary>
        /// Deletes a tag
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="distributedTransactions"></param>
        public void DeleteTag(int tagId,
            AdaToken[] tokens, bool fullAccess,
            bool distributedTransactions)
        {
            // Same two-mode transaction handling as AddTag. When distributedTransactions is false,
            // a local transaction is committed here; when it is true, the scope is Required and
            // Complete is called.
            Trace.WriteLine("(MsSql) DeleteTag(" + tagId.ToString() +
                (fullAccess ? ", fa" : ", |" + tokens.Length + "|") +
                ", [" + distributedTransactions + "])", Globals.EmailProviderCategory());
            TagGw tagGw = null;

            TransactionScopeOption transMode = TransactionScopeOption.Required;
            SqlTransaction transaction = null;
            if (distributedTransactions == false)
            {
                transMode = TransactionScopeOption.Suppress;
            }

            try
            {
                using (TransactionScope scope = new TransactionScope(transMode))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        if (distributedTransactions == false)
                        {
                            transaction = sqlBrowsingConnection.BeginTransaction();
                        }
                        tagGw = new TagGw(sqlBrowsingConnection);
                        // If DeleteTag throws, the local transaction is disposed uncommitted in
                        // finally, which rolls it back.
                        tagGw.DeleteTag(tagId, tokens, fullAccess, transaction);

                        if (distributedTransactions == true)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DeleteTag", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists all tags - attached and unattached
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="tagType"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public Tag[] ListAllTags(string userGuid, TagType tagType, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            // tagIds is filled by the gateway alongside the returned tags. No transaction is used;
            // the read runs on its own browse connection.
            Trace.WriteLine("(MsSql) ListAllTags(" + userGuid + ", " + tagType.ToString() +
                (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            TagGw tagGw = null;
            Tag[] tags = null;
            
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);

                    tags = tagGw.ListAllTags(userGuid, tagType, tokens, fullAccess, out tagIds);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "ListAllTags", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
            return tags;
        }

        public Folder[] ListAllFolders(string userGuid,
            AdaToken[] tokens, bool fullAccess)
        {
            // Like ListAllTags for folders, except that a direct SqlException numbered 2812
            // becomes OldArchiveStoreSchema.
            Trace.WriteLine("(MsSql) ListAllFolders(" + userGuid + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            TagGw tagGw = null;
            Folder[] folders = null;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);
                    folders = tagGw.ListAllFolders(userGuid, tokens, fullAccess);
                }
            }
            catch (Exception ex)
            {
                DalError error = DalError.QueryFailed;
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null && sqlEx.Number == SPROC_NOT_FOUND)
                {
                    error = DalError.OldArchiveStoreSchema;
                }
                Globals.TraceError("MsSql", "ListAllFolders", fullAccess ? "FA" : "", ex);
                throw new DalException(error, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
            return folders;
        }

        public Tag GetTagInfo(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            // Single-tag lookup on a browse connection; every failure, DalException included,
            // becomes QueryFailed.
            Trace.WriteLine("(MsSql) GetTagInfo(" + tagId + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());
          
            TagGw tagGw = null;
            Tag tag = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);
                    tag = tagGw.GetTagInfo(tagId, tokens, fullAccess);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetTagInfo", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
            return tag;
        }
        
        /// <summary>
        /// Assigns a tag to a message
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="distributedTransactions"></param>
        public void AssignTag(int tagId, int messageId,
            AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            // Same two-mode transaction handling as AddTag. The gateway takes messageId before
            // tagId, the reverse of this method's parameter order.
            Trace.WriteLine("(MsSql) AssignTag(" + tagId.ToString() + ", " +
                messageId.ToString() +
                (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") +
                distributedTransactions +
                "])", Globals.EmailProviderCategory());
            EmailTag emailTag = null;

            TransactionScopeOption transMode = TransactionScopeOption.Required;
            SqlTransaction transaction = null;
            if (distributedTransactions == false)
            {
                transMode = TransactionScopeOption.Suppress;
            }

            try
            {
                using (TransactionScope scope = new TransactionScope(transMode))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        if (distributedTransactions == false)
                        {
                            transaction = sqlBrowsingConnection.BeginTransaction();
                        }
                        emailTag = new EmailTag(sqlBrowsingConnection);
                        emailTag.AssignTag(messageId, tagId, tokens, fullAccess, transaction);

                        if (distributedTransactions == true)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "AssignTag", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailTag != null)
                {
                    emailTag.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes a tag from message
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="messageId"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="distributedTransactions"></param>
        public void RemoveTag(int tagId, int messageId,
            AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            // Same as AssignTag in reverse. The gateway again takes messageId before tagId.
            Trace.WriteLine("(MsSql) RemoveTag(" + tagId.ToString() + ", " +
                messageId.ToString() +
                (fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") +
                distributedTransactions +
                "])", Globals.EmailProviderCategory());
            EmailTag emailTag = null;

            TransactionScopeOption transMode = TransactionScopeOption.Required;
            SqlTransaction transaction = null;
            if (distributedTransactions == false)
            {
                transMode = TransactionScopeOption.Suppress;
            }

            try
            {
                using (TransactionScope scope = new TransactionScope(transMode))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        if (distributedTransactions == false)
                        {
                            transaction = sqlBrowsingConnection.BeginTransaction();
                        }
                        emailTag = new EmailTag(sqlBrowsingConnection);
                        emailTag.RemoveTag(messageId, tagId, tokens, fullAccess, transaction);

                        if (distributedTransactions == true)
                        {
                            scope.Complete();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RemoveTag", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailTag != null)
                {
                    emailTag.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

		/// <summary>
		/// Removes a spam tag from message
		/// </summary>
		/// <param name="spamTagId"></param>
		/// <param name="messageId"></param>
		/// <param name="tokens"></param>
		/// <param name="fullAccess"></param>
		/// <param name="distributedTransactions"></param>
		/// <param name="spamRuleGuid"></param>
		public void RemoveSpamTag(int spamTagId, int messageId,
			AdaToken[] tokens, bool fullAccess, bool distributedTransactions, string spamRuleGuid)
		{
			// Same pattern as RemoveTag. spamRuleGuid is passed to the gateway after the
			// transaction argument and does not appear in the trace.
			Trace.WriteLine("(MsSql) RemoveSpamTag(" + spamTagId.ToString() + ", " +
				messageId.ToString() +
				(fullAccess ? ", fa, [" : ", |" + tokens.Length + "|, [") +
				distributedTransactions +
				"])", Globals.EmailProviderCategory());
			EmailTag emailTag = null;

			TransactionScopeOption transMode = TransactionScopeOption.Required;
			SqlTransaction transaction = null;
			if (distributedTransactions == false)
			{
				transMode = TransactionScopeOption.Suppress;
			}

			try
			{
				using (TransactionScope scope = new TransactionScope(transMode))
				{
					using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
					{
						if (distributedTransactions == false)
						{
							transaction = sqlBrowsingConnection.BeginTransaction();
						}
						emailTag = new EmailTag(sqlBrowsingConnection);
						emailTag.RemoveSpamTag(messageId, spamTagId, tokens, fullAccess, transaction, spamRuleGuid);

						if (distributedTransactions == true)
						{
							scope.Complete();
						}
						else
						{
							transaction.Commit();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Globals.TraceError("MsSql", "RemoveSpamTag", fullAccess ? "FA" : "", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}
			finally
			{
				if (emailTag != null)
				{
					emailTag.Dispose();
				}

				if (transaction != null)
				{
					transaction.Dispose();
				}
			}
		}
        
        /// <summary>
        /// Gets all assigned tags
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="userGuid"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            // tagIds comes back from the gateway alongside the tags, for the given message and
            // user.
            Trace.WriteLine("(MsSql) GetTags(" + messageId + ", " + userGuid +
                (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());

            EmailTag emailTag = null;
            Tag[] tags = null;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    emailTag = new EmailTag(sqlBrowsingConnection);
                    tags = emailTag.GetTags(messageId, userGuid, tokens, fullAccess, out tagIds);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetTags", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailTag != null)
                {
                    emailTag.Dispose();
                }
            }
            return tags;
        }

        /// <summary>
        /// Executes daily database maintenance
        /// </summary>
        /// <param name="timeout"></param>
        public void DailyMaintenance(int timeout)
        {
            // Runs outside any ambient transaction on an archive connection. The BodyAge
            // application setting gives the age in days at which bodies are cleaned. A missing or
            // non-numeric value gives 30, a negative one is replaced by 30, and 0 turns body
            // clean-up off: "7" cleans bodies older than 7 days, and "-5" uses 30.
            try
            {
                using (TransactionScope scopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        // get number of days until all body is deleted
                        int bodyAge;
                        if (!Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["BodyAge"], out bodyAge))
                        {
                            // by default bodies are kept for 30 days
                            bodyAge = 30; 
                        }

                        // we got an invalid value? set it to default
                        if (bodyAge < 0)
                        {
                            bodyAge = 30;
                        }

                        if (bodyAge > 0)
                        {
                            Trace.WriteLine(string.Format("(MsSql) DailyMaintenance() - bodies older than {0} day(s) from [{1}] will be removed", bodyAge, this.dbGuid), Globals.EmailProviderCategory());
                        }
                        else
                        {
                            Trace.WriteLine("(MsSql) DailyMaintenance() - body maintenance will be skipped.", Globals.EmailProviderCategory());
                        }

                        // The maintenance gateway is created with the caller's timeout even when
                        // bodyAge is 0; only the clean-up call depends on bodyAge.
                        EmailMaintenance emailMaintenance = new EmailMaintenance(sqlArchivingConnection, timeout);
                        if (bodyAge > 0)
                        {
                            emailMaintenance.EmailBodyCleanUpMaintenance(bodyAge);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DailyMaintenance", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
        }

        /// <summary>
        /// Executes database maintenance
        /// </summary>
        /// <param name="timeout"></param>
        public void Maintenance(int timeout)
        {
            // Thread maintenance on an archive connection. No TransactionScope is created here, so
            // by default the connection enlists in an ambient transaction if the caller has one.
            try
            {
                using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                {
                    EmailMaintenance emailMaintenance = new EmailMaintenance(sqlArchivingConnection, timeout);
                    emailMaintenance.EmailThreadsMaintenance();
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "Maintenance", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
        }

        /// <summary>
        /// Executes database maintenance
        /// </summary>
        /// <param name="databaseTimestamp"></param>
        /// <param name="tokens"></param>
        /// <param name="timeout"></param>
        /// <returns>
        /// Null in case database TS is not modified. Returned collection can be empty if no updates are available
        /// </returns>
        public UserTimestampCollection Maintenance(ref long databaseTimestamp,
            AdaToken[] tokens, int transactionIdTimeframe, int timeout)
        {            
            // Change detection: the current database timestamp is compared with the value the
            // caller passed. If they are equal, null is returned. Otherwise databaseTimestamp is
            // updated and the gateway's collection of updates is returned. Example: a caller
            // passing 1000 gets null while the database reports 1000; once it reports 1042, the
            // caller's variable becomes 1042 and the collection is returned.
            UserTimestampCollection collection = new UserTimestampCollection();
            try
            {
                using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                {
                    EmailMessage gw = new EmailMessage(sqlArchivingConnection, timeout);
                    long latestTS = gw.GetLatestTimeStamp();
                    if (latestTS == databaseTimestamp)
                    {                        
                        collection = null;
                    }
                    else
                    {
                        // The ref value is written before UpdatesMaintenance runs. If that call
                        // throws, the caller's variable already holds the new timestamp.
                        databaseTimestamp = latestTS;
                        
                        EmailMaintenance emailMaintenance = new EmailMaintenance(sqlArchivingConnection, timeout);
                        // new Guid(DBGUID) needs the database id as GUID text; a FormatException
                        // here becomes QueryFailed.
                        collection = emailMaintenance.UpdatesMaintenance(tokens, transactionIdTimeframe, new Guid(this.DBGUID));
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "Maintenance", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return collection;
        }

        /// <summary>
        /// Deletes a message - use this only for clean up tasks
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="transType"></param>
        public void DeleteMessage(int messageId, TransactionType transType)
        {
            // Clean-up delete with no token check. Local runs in a suppressed scope with its own
            // SqlTransaction, committed here. Distibuted joins or creates the ambient transaction,
            // and the scope is completed after the connection has been closed. Only Local commits
            // here, and only Distibuted calls Complete.
            Trace.WriteLine("(MsSql) DeleteMessage(" + messageId + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());
            SqlTransaction transaction = null;
            try
            {
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType == TransactionType.Local)
                {
                    // the task itself (MsSql) is responsible for committing/rolling back
                    scopeOption = TransactionScopeOption.Suppress;
                }

                using (TransactionScope scopeTracking = new TransactionScope(scopeOption))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        if (transType == TransactionType.Local)
                        {
                            transaction = sqlArchivingConnection.BeginTransaction();
                        }

                        EmailMessage emailMessages = new EmailMessage(sqlArchivingConnection);
                        // The gateway gets the local transaction for Local and null otherwise. In
                        // the null case its commands run in whatever transaction the connection
                        // enlisted in.
                        emailMessages.DeleteMessage(messageId, transaction);

                        if (transType == TransactionType.Local)
                        {
                            transaction.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scopeTracking.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DeleteMessage", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Token-checked delete on a browse connection; the returned count comes from the gateway.
        /// Unlike the clean-up overload, DalExceptions are wrapped again as DeleteFailed.
        /// </summary>
        public int DeleteMessage(int messageId, TransactionType transType, AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine("(MsSql) DeleteMessage(" + messageId + ", " + transType.ToString() +
                (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());
            EmailMessage emailMessages = null;
            SqlTransaction transaction = null;
            // access denied = -2            
            int affected = -2;
            try
            {
                // None, like Local, runs outside any ambient transaction: only Distibuted joins
                // and completes it.
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType != TransactionType.Distibuted)
                {
                    scopeOption = TransactionScopeOption.Suppress;
                }

                using (TransactionScope scopeTracking = new TransactionScope(scopeOption))
                {
                    using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                    {
                        if (transType == TransactionType.Local)
                        {
                            transaction = sqlBrowsingConnection.BeginTransaction();
                        }

                        emailMessages = new EmailMessage(sqlBrowsingConnection);
                        affected = emailMessages.DeleteMessage(messageId, transaction, tokens, fullAccess);

                        if (transType == TransactionType.Local)
                        {
                            transaction.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scopeTracking.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DeleteMessage", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }

            return affected;
        }

        /// <summary>
        /// Runs outside any ambient transaction. The gateway receives the date, the rule guid, a
        /// flag that is true only for Distibuted, and the callback, and its return value is the
        /// count returned here.
        /// </summary>
        public int DeleteMessages(DateTime archivedDate, string retentionRuleGuid, TransactionType transType, RetainMessageDelegate callback)
        {
            Trace.WriteLine("(MsSql) DeleteMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " +
                retentionRuleGuid + "], [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            int affected = 0;
            try
            {
                using (TransactionScope scopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        EmailMessage emailMessages = new EmailMessage(sqlArchivingConnection);

                        affected = emailMessages.GetMessages(archivedDate, retentionRuleGuid, 
                            (transType == TransactionType.Distibuted ? true : false), callback);
                        Trace.WriteLine("(MsSql) DeleteMessages() - [" + affected + "] message(s) deleted.", Globals.EmailProviderCategory());
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DeleteMessages", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            return affected;
        }

        public int DeleteMessages(DateTime archivedDate, 
            string retentionRuleGuid, 
            TransactionType transType)
        {
            Trace.WriteLine("(MsSql) DeleteMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " +
                retentionRuleGuid + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            // Deletes through a single gateway call instead of a per-message callback. Local and
            // Distibuted are handled as in DeleteMessage.
            Trace.WriteLine("(MsSql) DeleteMessages() - MsSql only backend detected, executing optimised version.", Globals.EmailProviderCategory());

            SqlTransaction transaction = null;
            int affected = 0;
            try
            {
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType == TransactionType.Local)
                {
                    // the task itself (MsSql) is responsible for committing/rolling back
                    scopeOption = TransactionScopeOption.Suppress;
                }

                using (TransactionScope scopeTracking = new TransactionScope(scopeOption))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        if (transType == TransactionType.Local)
                        {
                            transaction = sqlArchivingConnection.BeginTransaction();
                        }

                        EmailMessage emailMessages = new EmailMessage(sqlArchivingConnection);
                        // The count comes from the gateway and is traced before the local commit.
                        // A failed commit throws after the count has been logged.
                        affected = emailMessages.DeleteMessages(archivedDate, retentionRuleGuid, transaction);
                        Trace.WriteLine("(MsSql) DeleteMessages() - [" + affected + "] message(s) deleted.", Globals.EmailProviderCategory());

                        if (transType == TransactionType.Local)
                        {
                            transaction.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scopeTracking.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "DeleteMessages", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
            return affected;
        }

        /// <summary>
        /// Remove invalid rule-message associations
        /// </summary>
        /// <param name="ruleList"></param>
        /// <param name="transType"></param>
        /// <returns></returns>
        public int RemoveInvalidRules(string ruleList, TransactionType transType)
        {
            // A null ruleList is sent as an empty string. The gateway returns the affected count,
            // and transactions follow the same Local and Distibuted handling as the delete
            // methods.
            Trace.WriteLine(">>(MsSql) RemoveInvalidRules(" + ruleList + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());
            int affected = 0;
            EmailPolicy policy = null;            
            SqlTransaction transaction = null;
            try
            {
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType == TransactionType.Local)
                {
                    // the task itself (MsSql) is responsible for committing/rolling back
                    scopeOption = TransactionScopeOption.Suppress;
                }

                using (TransactionScope scopeTracking = new TransactionScope(scopeOption))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        if (transType == TransactionType.Local)
                        {
                            transaction = sqlArchivingConnection.BeginTransaction();
                        }

                        policy = new EmailPolicy(sqlArchivingConnection);
                        affected = policy.RemoveInvalidRules(ruleList == null ? string.Empty : ruleList, transaction);

                        Trace.WriteLine("<<(MsSql) RemoveInvalidRules()", Globals.EmailProviderCategory());

                        if (transType == TransactionType.Local)
                        {
                            transaction.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scopeTracking.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RemoveInvalidRules", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                if (policy != null)
                {
                    policy.Dispose();
                }
            }
            return affected;
        }

        /// <summary>
        /// Sets archiving tags
        /// </summary>
        /// <param name="retentionRuleGuid"></param>
        /// <param name="archiveDate"></param>
        /// <param name="tag"></param>
        /// <param name="transType"></param>
        public void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate, Tag tag, TransactionType transType)
        {
            // Same Local and Distibuted transaction handling as the delete methods. Failures other
            // than DalException are reported as DeleteFailed, as the delete methods report theirs.
            Trace.WriteLine("(MsSql) SetEmailRetentionTags(" + retentionRuleGuid + ", " + 
                archiveDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " + 
                tag.ToString() + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());

            SqlTransaction transaction = null;
            EmailPolicy policy = null;            
            try
            {
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType == TransactionType.Local)
                {
                    // the task itself (MsSql) is responsible for committing/rolling back
                    scopeOption = TransactionScopeOption.Suppress;
                }                                                                

                using (TransactionScope scopeTracking = new TransactionScope(scopeOption))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        if (transType == TransactionType.Local)
                        {
                            transaction = sqlArchivingConnection.BeginTransaction();
                        }

                        policy = new EmailPolicy(sqlArchivingConnection);
                        policy.SetEmailRetentionTags(retentionRuleGuid, archiveDate, tag, transaction);

                        if (transType == TransactionType.Local)
                        {
                            transaction.Commit();
                        }
                    }

                    if (transType == TransactionType.Distibuted)
                    {
                        scopeTracking.Complete();
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "SetEmailRetentionTags", ex);
                throw new DalException(DalError.DeleteFailed, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                if (policy != null)
                {
                    policy.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets messages about to be deleted
        /// </summary>
        /// <param name="archivedDate"></param>
        /// <param name="retentionRuleGuid"></param>
        /// <param name="destination"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public int GetRetentionMessages(DateTime archivedDate,
            string retentionRuleGuid, Guid destination,
            RetainMessageBetweenDBsDelegate callback)
        {
            // Runs outside any ambient transaction. This database's id, parsed as a Guid, and the
            // destination go to the gateway together with the callback, and the gateway's count is
            // returned.
            Trace.WriteLine("(MsSql) GetRetentionMessages(" + archivedDate.ToString("yyyy-MM-dd HH:mm:ss") + ", " +
                retentionRuleGuid + "], " + destination + ")", Globals.EmailProviderCategory());

            int affected = 0;
            try
            {
                using (TransactionScope scopeTracking = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                    {
                        EmailMessage emailMessages = new EmailMessage(sqlArchivingConnection);
                        affected = emailMessages.GetMessages(archivedDate,
                            retentionRuleGuid,
                            new Guid(this.dbGuid),
                            destination,
                            callback);
                        Trace.WriteLine("(MsSql) GetRetentionMessages() - affected [" + affected + "] message(s).", Globals.EmailProviderCategory());
                    }
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "GetRetentionMessages", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            return affected;
        }

        /// <summary>
        /// Removes retention rule - once its archived to a new destination
        /// </summary>
        /// <param name="messageId"></param>
        public void RemoveRetentionRule(int messageId)
        {
            // Removes the policy row for one message with a null transaction. The delete therefore
            // commits on its own unless the connection enlisted in an ambient transaction.
            Trace.WriteLine("(MsSql) RemoveRetentionRule(" + messageId + ")", Globals.EmailProviderCategory());
            EmailPolicy emailPolicy = null;
            try
            {
                using (SqlConnection sqlArchivingConnection = this.CreateConnection(this.archiveConnString, true))
                {
                    emailPolicy = new EmailPolicy(sqlArchivingConnection);
                    emailPolicy.RemovePolicy(messageId, null);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RemoveRetentionRule", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailPolicy != null)
                {
                    emailPolicy.Dispose();
                }
            }
        }

        public bool FindMatch(string userGuid, string messageHash, DateTime receivedDate, AdaToken[] tokens, bool fullAccess, out int messageId)
        {
            // Looks a message up by hash and received date for the user; messageId is set by the
            // gateway. Because this catch takes every exception, a ConnectionFailed DalException
            // is wrapped as QueryFailed.
            string debugTrace = "(MsSql) FindMatch({0}, {1}, {2}, {3}";
            Trace.WriteLine(string.Format(debugTrace, userGuid, messageHash, receivedDate.ToString("yyyy-MM-dd HH:mm:ss"), fullAccess ? "fa" : ("|" + tokens.Length + "|)")), Globals.EmailProviderCategory());
            bool match = false;
            MiscGw emailMessages = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    emailMessages = new MiscGw(sqlBrowsingConnection);
                    match = emailMessages.FindMatch(userGuid, messageHash, receivedDate, tokens, fullAccess, out messageId);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "FindMatch", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailMessages != null)
                {
                    emailMessages.Dispose();
                }
            }
            return match;
        }

        public bool FindMatch(string userGuid, string itemKey, string containerKey, AdaToken[] tokens, bool fullAccess, out int messageId, out int tagId)
        {
            // Second lookup, by item and container keys, returning both the message id and the tag
            // id.
            string debugTrace = "(MsSql) FindMatch({0}, {1}, {2}, {3}";
            Trace.WriteLine(string.Format(debugTrace, userGuid, itemKey, containerKey, fullAccess ? "fa" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());
            bool match = false;
            MiscGw emailMessages = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    emailMessages = new MiscGw(sqlBrowsingConnection);
                    match = emailMessages.FindMatch(userGuid, itemKey, containerKey, tokens, fullAccess, out messageId, out tagId);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "FindMatch", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailMessages != null)
                {
                    emailMessages.Dispose();
                }
            }
            return match;
        }

        public bool FindFolder(string userGuid, string folderKey, AdaToken[] tokens, bool fullAccess, out int tagId)
        {
            // Returns from inside the using block. The connection is closed when the block is
            // left, and the gateway is disposed in finally, whether the lookup succeeded or
            // failed.
            Trace.WriteLine(string.Format("(MsSql) FindFolder({0}, {1}, {2}", userGuid, folderKey, fullAccess ? "fa" : ", |" + tokens.Length + "|)"), Globals.EmailProviderCategory());
            MiscGw misc = null;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    misc = new MiscGw(sqlBrowsingConnection);
                    return misc.FindFolderIdFromKey(userGuid, folderKey, tokens, fullAccess, out tagId);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "FindFolder", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (misc != null)
                {
                    misc.Dispose();
                }
            }
        }

        /// <summary>
        /// Verifies message owner
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public bool VerifyMessageOwner(int messageId, string userGuid)
        {
            // Ownership check on a browse connection; any failure becomes QueryFailed.
            Trace.WriteLine(string.Format("(MsSql) VerifyMessageOwner({0}, {1})", messageId, userGuid), Globals.EmailProviderCategory());
            MiscGw misc = null;

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    misc = new MiscGw(sqlBrowsingConnection);
                    return misc.VerifyMessageOwnership(messageId, userGuid);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "FindFolder", string.Empty, ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (misc != null)
                {
                    misc.Dispose();
                }
            }
        }

        public int AddFolder(string ownerGuid, 
            long userHash, string userName, 
            Folder folder,            
            BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {
            // Two steps with no SqlTransaction. First a system tag is created from the folder name
            // and value; then that tag is placed at FolderId with no message id and no item key.
            // Unless an ambient transaction covers both steps, a failure in the second leaves the
            // tag from the first in place. The new tag id is returned.
            TagGw tagGw = null;

            try
            {
                int tagId;
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);
                    EmailMessage msgGw = new EmailMessage(sqlBrowsingConnection);

                    // assign tag - generate tag id
                    tagId = tagGw.AddTag(null,
                        new TagOwner(ownerGuid, new Tag(TagType.System, folder.FolderName, folder.FolderValue)),
                        userHash, userName, tokens, fullAccess, null);
                    
                    // now add to folder
                    msgGw.AddItemToFolder(null,
                        tagId,
                        null,
                        folder.FolderId,
                        false,
                        false,                        
                        tokens, fullAccess, null);

                    return tagId;
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "AddFolder", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
        }

        public int AddItemToFolder(int? messageId, string ownerGuid, long userHash, string userName,
            string folderName, string folderType, string itemKey, string containerKey, List<Folder> additionalFolders, bool readStatus, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {                        
            // Each additional folder first gets its own system tag, and the message is placed
            // there with the first flag false. Then the context folder's tag is created from
            // folderType and folderName, and the message is placed under containerKey with itemKey
            // and the first flag true. readStatus goes to every placement, only the context
            // folder's tag id is returned, and no SqlTransaction spans the calls.
            string traceString = "(MsSql) AddItemToFolder({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})";
            Trace.WriteLine(String.Format(traceString, messageId, ownerGuid, userHash, userName, folderName, folderType, itemKey, containerKey, 
                fullAccess ? "fa" : ("|"  + tokens.Length + "|")), Globals.EmailProviderCategory());
            TagGw tagGw = null;
            try
            {                        
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);
                    EmailMessage msgGw = new EmailMessage(sqlBrowsingConnection);
                    // assign tag - generate tag id
                    int tagId;
                    // assign additional folders if any
                    if (additionalFolders != null)
                    {
                        foreach (Folder additionalFolder in additionalFolders)
                        {
                            // assign tag - generate tag id
                            tagId = tagGw.AddTag(null,
                                new TagOwner(ownerGuid, new Tag(TagType.System, additionalFolder.FolderName, additionalFolder.FolderValue)),
                                userHash, userName, tokens, fullAccess, null);

                            // now add to folder
                            msgGw.AddItemToFolder(messageId,
                                tagId,
                                null,
                                additionalFolder.FolderId,
                                false, readStatus,
                                tokens, fullAccess, null);
                        }
                    }

                    tagId = tagGw.AddTag(null,
                        new TagOwner(ownerGuid, new Tag(TagType.System, folderType, folderName)), //context folder (for normal tags || mailbox folder for msg)
                        userHash, userName, tokens, fullAccess, null);
                    msgGw.AddItemToFolder(messageId,
                        tagId,
                        itemKey,
                        containerKey,
                        true, readStatus, tokens, fullAccess, null);

                    return tagId;
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("(MsSql)", "AddItemToFolder", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
        }

        public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
        {
            // Removes one message from the folder tag on a browse connection; every failure
            // becomes QueryFailed.
            Trace.WriteLine(String.Format("(MsSql) RemoveItemFromFolder({0}, {1}, {2})", messageId, tagId,
                fullAccess ? "fa" : ("|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            EmailTag emailTag = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    emailTag = new EmailTag(sqlBrowsingConnection);
                    emailTag.RemoveItemFromFolder(messageId, tagId, tokens, fullAccess);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RemoveItemFromFolder", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailTag != null)
                {
                    emailTag.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes all messages from folder, deletes folder if needed
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="tokens"></param>
        /// <param name="fullAccess"></param>
        public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            // Clears the folder tag in one gateway call; what happens to the folder itself is
            // decided by the gateway.
            Trace.WriteLine(String.Format("(MsSql) RemoveAllMessagesFromFolder({0}, {1})", tagId,
                fullAccess ? "fa" : ("|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            EmailTag emailTag = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    emailTag = new EmailTag(sqlBrowsingConnection);
                    emailTag.RemoveAllMessagesFromFolder(tagId, tokens, fullAccess);                    
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RemoveAllMessagesFromFolder", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (emailTag != null)
                {
                    emailTag.Dispose();
                }
            }
        }       

        public void RenameTag(int tagId, Tag newTag, AdaToken[] tokens, bool fullAccess)
        {
            // newTag.ToString() runs in this trace line, so a null newTag throws before the try.
            Trace.WriteLine(String.Format("(MsSql) RenameTag({0}, {1}, {2})", tagId, newTag.ToString(),
                fullAccess ? "fa" : ("|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            TagGw tagGw = null;
            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, false))
                {
                    tagGw = new TagGw(sqlBrowsingConnection);
                    tagGw.RenameTag(tagId, newTag, tokens, fullAccess);
                }
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "RenameTag", fullAccess ? "FA" : "", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
            finally
            {
                if (tagGw != null)
                {
                    tagGw.Dispose();
                }
            }
        }

        public void UpdateReadStatus(int messageId, int tagId, bool read, AdaToken[] tokens, bool fullAccess)
        {
            // Sets the read flag of the message under the given folder tag. DalExceptions pass
            // through unchanged, and other failures become QueryFailed.
            string traceString = "(MsSql) UpdateReadStatus(msg: {0}, tag: {1}, {2}, {3})";
            Trace.WriteLine(String.Format(traceString, messageId, tagId, read ? "Read" : "Unread",
                fullAccess ? "fa" : ("|" + tokens.Length + "|")), Globals.EmailProviderCategory());

            try
            {
                using (SqlConnection sqlBrowsingConnection = this.CreateConnection(this.browseConnString, true))
                {
                    EmailMessage msgGw = new EmailMessage(sqlBrowsingConnection);
                    msgGw.UpdateReadStatus(messageId, tagId, read, tokens, fullAccess);
                }
            }
            catch (DalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Globals.TraceError("MsSql", "UpdateReadStatus", ex);
                throw new DalException(DalError.QueryFailed, ex);
            }
        }        
    }
}
