/*
 * Forwards most email data operations to a Firebird or SQL Server meta provider picked at
 * construction, and keeps raw message source files on a file share through EmailSource. Saving a
 * source and deleting a message pair the meta call with the file call inside a TransactionScope,
 * so a failed step can leave the meta change uncommitted. Reading a source asks the meta provider
 * first and falls back to the file share when it returns no data but a Source record. The TRACE
 * define keeps the Trace.WriteLine calls compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using System.Transactions;
using System.Security;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;


using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Dal.Gateway.MsSql;
using Store.Dal.Gateway.FS;
using EmailSource = Store.Dal.Gateway.FS.EmailSource;
using Store.Exceptions;
using BradaTro.Ada.Security;
using CS = BradaTro.CS;

namespace Store.Dal
{
    public sealed class FSEmailProvider : IDalEmailProvider, IDalMaintenance
    {
        /// <summary>
        /// Identity handed to the meta provider: the string constructor makes a fresh GUID on every
        /// construction, while the other takes it from the caller.
        /// </summary>
        private string dbGuid;
        /// <summary>
        /// Target of nearly every public call; only the constructors assign it. The string
        /// constructor can leave it null for an unrecognized engine name.
        /// </summary>
        private IDalEmailProvider metaProvider;

        /// <summary>
        /// Supplies the path for writes and deletes, and the login and password for every file
        /// access the instance methods make, save for VerifyFS with explicit arguments. Its
        /// authentication type is checked only by VerifyFS() and the source reads.
        /// </summary>
        private FSConfiguration archiveConfig;
        /// <summary>
        /// Used only for its BinaryPath, the folder that the GetSourceStream fallbacks read source
        /// files from.
        /// </summary>
        private FSConfiguration browseConfig;

        /// <summary>
        /// Reports FS whichever meta engine holds the metadata.
        /// </summary>
        public CS.DatabaseType ProviderType { get { return CS.DatabaseType.FS; } }
        /// <summary>
        /// Fixed for the instance's lifetime, since only the constructors set dbGuid.
        /// </summary>
        public string DBGUID { get { return dbGuid; } }

        #region Constructor
        /// <summary>
        /// Parses the one config string into both configurations and hands that same raw string to
        /// the meta provider as archive and browse settings. Names are upper-cased before matching,
        /// so "fb", "Firebird" and "FIREBIRD" all select Firebird; a null name throws
        /// NullReferenceException at ToUpper.
        /// </summary>
        public FSEmailProvider(string metaEngine, string config)
        {
            dbGuid = Guid.NewGuid().ToString();

            archiveConfig = ConfigParser.ParseFSConfiguration(config);
            browseConfig = ConfigParser.ParseFSConfiguration(config);

            switch (metaEngine.ToUpper())
            {
                case "FB":
                case "FIREBIRD":
                    metaProvider = ResolveMetaProvider(CS.MetaDbEngine.FireBird, dbGuid, config, config);
                    break;
                case "MSSQL":
                    metaProvider = ResolveMetaProvider(CS.MetaDbEngine.MsSql, dbGuid, config, config);
                    break;
                // Any other name, an empty one included, leaves metaProvider null and raises no
                // error here, unlike the enum path through ResolveMetaProvider, which throws.
                default:
                    metaProvider = null;
                    break;
            }
        }

        /// <summary>
        /// Lets the caller fix the database identity and give distinct archive and browse settings;
        /// the raw strings, not the parsed objects, go on to the meta provider.
        /// </summary>
        public FSEmailProvider(
            string dbGuid,
            CS.MetaDbEngine metaEngine,
            string archiveConfig,
            string browseConfig)
        {
            this.dbGuid = dbGuid;

            this.archiveConfig = ConfigParser.ParseFSConfiguration(archiveConfig);
            this.browseConfig = ConfigParser.ParseFSConfiguration(browseConfig);

            metaProvider = ResolveMetaProvider(metaEngine, dbGuid, archiveConfig, browseConfig);
        }

        /// <summary>
        /// Builds the meta provider for the engine, sharing this instance's dbGuid and raw
        /// configuration strings. None and any unlisted value both end in a DalException with
        /// ConfigurationParse, after a warning to the provider trace category and to ErrorsDal;
        /// only the messages differ.
        /// </summary>
        private IDalEmailProvider ResolveMetaProvider(CS.MetaDbEngine metaEngine, string dbGuid, string archiveConfig, string browseConfig)
        {
            switch (metaEngine)
            {
                case CS.MetaDbEngine.MsSql:
                    return new MsSqlEmailProvider(dbGuid, archiveConfig, browseConfig);
                case CS.MetaDbEngine.FireBird:
                    return new FBEmailProvider(dbGuid, archiveConfig, browseConfig);
                default:
                    if (metaEngine == CS.MetaDbEngine.None)
                    {
                        Trace.WriteLine("warning: (FS) No meta engine is specified!", Globals.EmailProviderCategory());
                        Trace.WriteLine("warning: (FS) No meta engine is specified! Review configuration settings.", "ErrorsDal");

                        throw new DalException(DalError.ConfigurationParse, new System.Exception("No meta engine is specified!"));
                    }
                    Trace.WriteLine("warning: (FS) [" + metaEngine.ToString() + "] meta engine specified is not supported.", Globals.EmailProviderCategory());
                    Trace.WriteLine("warning: (FS) [" + metaEngine.ToString() + "] meta engine specified is not supported! Review configuration settings.", "ErrorsDal");

                    throw new DalException( DalError.ConfigurationParse,
                        new System.Exception("The specified meta engine [" + metaEngine.ToString() + "] is not supported."));
            }
        }
        #endregion

        #region Source storage
        /// <summary>
        /// The static helpers act on the file store alone: each builds a new EmailSource over the
        /// given path per call, touches no metadata, and returns EmailSource's bool as is.
        /// </summary>
        internal static bool SaveSource(
            int messageId,
            string sourceFilename,
            string login,
            string password,
            string binPath)
        {
            EmailSource eSource = new EmailSource(binPath);
            return eSource.AddSource(messageId, sourceFilename, login, password);
        }

        /// <summary>
        /// Same as the filename overload, but the content is read from an open stream.
        /// </summary>
        internal static bool SaveSource(
            int messageId,
            Stream sourceStream,
            string login,
            string password,
            string binPath)
        {
            EmailSource eSource = new EmailSource(binPath);
            return eSource.AddSource(messageId, sourceStream, login, password);
        }

        /// <summary>
        /// Removes only the stored file for the id; any meta record is left alone.
        /// </summary>
        internal static bool DeleteSource(
            int messageId,
            string login,
            string password,
            string binPath)
        {
            EmailSource eSource = new EmailSource(binPath);
            return eSource.DeleteSource(messageId, login, password);
        }
        #endregion

        public DBStatistics GetDatabaseStats()
        {
            // Statistics come from the meta store only; the file share adds nothing to them.
            DBStatistics dbStats = metaProvider.GetDatabaseStats();

            return dbStats;
        }

        #region File System
        /// <summary>
        /// Checks the archive path, not the browse path, and does so through the meta provider
        /// rather than EmailSource. Login and password are passed only under WindowsCredentials;
        /// WindowsProcess sends nulls.
        /// </summary>
        public bool VerifyFS()
        {
            if (archiveConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
            {
                return metaProvider.VerifyFS(archiveConfig.BinaryPath, archiveConfig.Login, archiveConfig.Password);
            }
            else
            {
                return metaProvider.VerifyFS(archiveConfig.BinaryPath, null, null);
            }
        }

        /// <summary>
        /// Checks any path with caller-given credentials; archiveConfig plays no part.
        /// </summary>
        public bool VerifyFS(string path, string userid, string password)
        {
            Trace.WriteLine("(FS) VerifyFS(" + path + ")", Globals.EmailProviderCategory());
            return metaProvider.VerifyFS(path, userid, password);
        }
        #endregion

        #region Message methods
        /// <summary>
        /// The dictionary is passed by ref, so whatever the meta provider assigns to it reaches the
        /// caller.
        /// </summary>
        public void UpdateMessage(int messageId, 
            ref Dictionary<string, int?> categorizationTags,
            string ruleId )
        {
            metaProvider.UpdateMessage(messageId, ref categorizationTags, ruleId);
        }
        #endregion

        #region Authentication-Authorization
        /// <summary>
        /// Users come only from the meta store.
        /// </summary>
        public User[] GetAllUsers(AdaToken faToken)
        {
            return metaProvider.GetAllUsers(faToken);
        }
        #endregion

        #region Transaction methods
        /// <summary>
        /// Forwarded unchanged; nothing on the file store side is begun or ended here.
        /// </summary>
        public void BeginTransaction(TransactionOperation transactionOperation)
        {
            metaProvider.BeginTransaction(transactionOperation);
        }

        /// <summary>
        /// Ends whatever the meta provider began for the same operation value.
        /// </summary>
        public void EndTransaction(TransactionOperation transactionOperation)
        {
            metaProvider.EndTransaction(transactionOperation);
        }
        #endregion

        #region Save methods
        /// <summary>
        /// Writes the meta record first and then the file, both inside one Required scope, which
        /// joins an ambient transaction if there is one. storeBinary is ignored: the meta provider
        /// is always told not to keep the binary, as the bytes go to the file share.
        /// </summary>
        public bool SaveSource(int messageId, Source source, Stream sourceStream, bool storeBinary)
        {
            bool retStatus = false;
            string toDisplay = "N/A (stream)";
            // Exact type check, so only a plain FileStream, not a subclass, gives its file name to
            // the trace line.
            if (sourceStream.GetType() == typeof(FileStream))
                toDisplay = ((FileStream)sourceStream).Name;

            Trace.WriteLine(">(FS) Save source (" + toDisplay + ")", Globals.EmailProviderCategory());
            try
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    retStatus = metaProvider.SaveSource(messageId, source, sourceStream, false); // no need to save binary as we are providing a stream
                    EmailSource mode = new EmailSource(archiveConfig.BinaryPath);
                    // &= evaluates its right side even when retStatus is already false, so the
                    // file write is attempted even if the meta save failed. Only true from both
                    // steps completes the scope: meta true and file false leaves it incomplete, so
                    // disposing it rolls back the meta work enlisted in it.
                    retStatus &= mode.AddSource(messageId, sourceStream, archiveConfig.Login, archiveConfig.Password);   //save file system

                    if (retStatus)
                        scope.Complete();
                }
            }
            catch (DalException e)
            {
                // A DalException is traced and rethrown with its stack intact.
                Globals.TraceError("FS", "SaveSource", e);
                throw;
            }
            catch (System.Exception e)
            {
                // Anything that is not already a DalException is traced and wrapped as
                // UploadMessageSourceFailed, carrying the original exception.
                Globals.TraceError("FS", "SaveSource", e);
                throw new DalException(DalError.UploadMessageSourceFailed, e);
            }

            return retStatus;
        }

        /// <summary>
        /// Bodies stay in the meta store; only message sources go to files.
        /// </summary>
        public bool SaveBody(int messageId, Body body, System.IO.Stream bodyStream)
        {
            return metaProvider.SaveBody(messageId, body, bodyStream);
        }

        /// <summary>
        /// Hands the meta provider's SaveEmailFS the archive login, password and path along with
        /// the message, body and source, and returns its result and new id. storeBinary is ignored.
        /// </summary>
        public bool SaveEmail(
            DetailedMessage message,
            Body body,
            Stream bodyStream,
            Source source,
            Stream sourceStream,
            string ruleId,
            bool storeBinary,
            out int messageId)
        {
            Trace.WriteLine(">(FS) Save meta and source data (" + message.InetMessageId + ")", Globals.EmailProviderCategory());
            return metaProvider.SaveEmailFS(message, body, bodyStream, source, sourceStream,
                ruleId, archiveConfig.Login, archiveConfig.Password, archiveConfig.BinaryPath, out messageId);
        }

        /// <summary>
        /// Always throws on this class; SaveEmail calls this method on the meta provider, not here.
        /// </summary>
        public bool SaveEmailFS(
            DetailedMessage message,
            Body body,
            Stream bodyStream,
            Source source,
            Stream sourceStream,
            string ruleId,
            string login,
            string password,
            string binPath,
            out int messageId)
        {
            throw new DalException("Not supported.");
        }

        /// <summary>
        /// Like SaveMeta below, changes only the meta store.
        /// </summary>
        public bool SavePolicy(int messageId, string ruleId)
        {
            return metaProvider.SavePolicy(messageId, ruleId);
        }

        public bool SaveMeta(DetailedMessage message, string ruleId, out int messageId)
        {
            return metaProvider.SaveMeta(message, ruleId, out messageId);
        }
        #endregion

        #region Get methods
        /// <summary>
        /// The token-array and single-token overloads throughout are forwarded unchanged; this
        /// class applies no access check of its own.
        /// </summary>
        public Message GetMessage(int messageId, AdaToken[] tokens)
        {
            return metaProvider.GetMessage(messageId, tokens);
        }

        public Message GetMessage(int id, AdaToken faToken)
        {
            return metaProvider.GetMessage(id, faToken);
        }
        #endregion

        #region Get Messages
        public MessageDataSet GetMessagesDS(
            int threadId,
            string threadIndex,
            string userGuid, TagType tagType, string tagName, AdaToken[] tokens)
        {
            return metaProvider.GetMessagesDS(threadId, threadIndex, userGuid, tagType, tagName, tokens);
        }

        public MessageDataSet GetMessagesDS(
            int threadId,
            string threadIndex,
            string userGuid, TagType tagType, string tagName, AdaToken faToken)
        {
            return metaProvider.GetMessagesDS(threadId, threadIndex, userGuid, tagType, tagName, faToken);
        }

        /// <summary>
        /// Counts come from the meta store; files on the share are not counted.
        /// </summary>
        public MessagesCount[] GetMessagesCountAll(AdaToken faToken)
        {
            return metaProvider.GetMessagesCountAll(faToken);
        }

        public MessagesCount[] GetMessagesCount(AdaToken[] tokens)
        {
            return metaProvider.GetMessagesCount(tokens);
        }

        /// <summary>
        /// Per-address count, returned as the meta provider gives it.
        /// </summary>
        public int GetMessagesCount(string email, AdaToken token)
        {
            return metaProvider.GetMessagesCount(email, token);
        }
        #endregion

        #region Get attachments
        public Attachment[] GetAttachments(int messageId, AdaToken[] tokens)
        {
            return metaProvider.GetAttachments(messageId, tokens);
        }

        public Attachment[] GetAttachments(int messageId, AdaToken faToken)
        {
            return metaProvider.GetAttachments(messageId, faToken);
        }
        #endregion

        #region Get source
        /// <summary>
        /// Asks the meta provider first. A null byte array with a non-null Source sends the read to
        /// the file share; a null Source returns null without touching files. tokens must not be
        /// null, since its Length is read for the trace.
        /// </summary>
        public byte[] GetSourceStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Source source)
        {
            Trace.WriteLine("(FS) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", |" + tokens.Length + "|)", 
                Globals.EmailProviderCategory());

            byte[] sourceBytes = null;
            // Kept because the meta call may change size through ref; the fallback restores it so
            // the file read asks for what the caller requested. For example, a 4096-byte request
            // that the meta call sets to 0 goes to the file read as 4096 again.
            int orig_len = size;
            
            sourceBytes = metaProvider.GetSourceStream(messageId, offset, ref size, tokens, out source);

            if (sourceBytes == null && source != null)
            {
                Trace.WriteLine("(FS) GetSourceStream() - getting source from filesystem", Globals.EmailProviderCategory());
                sourceBytes = null;
                size = orig_len;

                try
                {
                    // Reads from the browse path but takes authentication type, login and password
                    // from archiveConfig; source.Compressed from the meta record goes along with
                    // offset and size.
                    EmailSource eSource = new EmailSource(browseConfig.BinaryPath);
                    if (archiveConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
                    {
                        sourceBytes = eSource.GetSourceStream(
                            messageId, offset, ref size, source.Compressed,
                            archiveConfig.Login, archiveConfig.Password);
                    }
                    else
                    {
                        sourceBytes = eSource.GetSourceStream(messageId, offset, ref size, source.Compressed, null, null);
                    }
                }
                catch (DalException)
                {
                    // A DalException from EmailSource passes through untouched.
                    throw;
                }
                catch (System.Exception e)
                {
                    // Every other exception, access errors included, is reported as
                    // SourceFileNotFound.
                    Globals.TraceError("FS", "GetSourceStream", e);
                    throw new DalException(DalError.SourceFileNotFound, e);
                }
            }

            return sourceBytes;
        }

        /// <summary>
        /// Same meta-then-file fallback as the token-array overload, with FA in the trace text; the
        /// size restore and credential choice are identical.
        /// </summary>
        public byte[] GetSourceStream(int messageId, int offset, ref int size, AdaToken faToken, out Source source)
        {
            Trace.WriteLine("(FS) GetSourceStream(" + messageId + ", " + offset + ", " + size + ", fa)", 
                Globals.EmailProviderCategory());
            byte[] sourceBytes = null;
            int orig_len = size;

            sourceBytes = metaProvider.GetSourceStream(messageId, offset, ref size, faToken, out source);

            if (sourceBytes == null && source != null)
            {
                Trace.WriteLine("(FS) GetSourceStream() FA - getting source from filesystem", Globals.EmailProviderCategory());
                sourceBytes = null;
                size = orig_len;

                try
                {
                    EmailSource eSource = new EmailSource(browseConfig.BinaryPath);

                    if (archiveConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
                    {
                        sourceBytes = eSource.GetSourceStream(
                            messageId, offset, ref size, source.Compressed,
                            archiveConfig.Login, archiveConfig.Password);
                    }
                    else
                    {
                        sourceBytes = eSource.GetSourceStream(messageId, offset, ref size, source.Compressed, null, null);
                    }
                }
                catch (DalException)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    Globals.TraceError("FS", "GetSourceStream", "FA", e);
                    throw new DalException(DalError.SourceFileNotFound, e);
                }
            }

            return sourceBytes;
        }

        /// <summary>
        /// Whole-stream form of the fallback, with no offset or size; decompress is passed both to
        /// the meta call and to the file read. tokens must be non-null for the trace.
        /// </summary>
        public System.IO.Stream GetSourceStream(int messageId, AdaToken[] tokens, bool decompress, out Source source)
        {
            Trace.WriteLine("(FS) GetSourceStream(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

            Stream source_stream = metaProvider.GetSourceStream(messageId, tokens, decompress, out source);

            // A null stream with a Source record triggers the file read; a null Source returns
            // null.
            if (source_stream == null && source != null)
            {
                Trace.WriteLine("(FS) GetSourceStream() - getting source from filesystem", Globals.EmailProviderCategory());
                try
                {
                    EmailSource eSource = new EmailSource(browseConfig.BinaryPath);

                    if (archiveConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
                    {
                        source_stream = eSource.GetSourceStream(
                            messageId, source.Compressed, decompress,
                            archiveConfig.Login, archiveConfig.Password);
                    }
                    else
                    {
                        source_stream = eSource.GetSourceStream(messageId, source.Compressed, decompress, null, null);
                    }
                }
                catch (DalException)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    Globals.TraceError("FS", "GetSourceStream", e);
                    throw new DalException(DalError.SourceFileNotFound, e);
                }
            }

            return source_stream;
        }

        /// <summary>
        /// Single-token twin of the stream overload above, differing only in the trace text.
        /// </summary>
        public System.IO.Stream GetSourceStream(int messageId, AdaToken faToken, bool decompress, out Source source)
        {
            Trace.WriteLine("(FS) GetSourceStream(" + messageId + ", fa)", Globals.EmailProviderCategory());

            Stream source_stream = metaProvider.GetSourceStream(messageId, faToken, decompress, out source);

            if (source_stream == null && source != null)
            {
                Trace.WriteLine("(FS) GetSourceStream() FA - getting source from filesystem", Globals.EmailProviderCategory());
                try
                {
                    EmailSource eSource = new EmailSource(browseConfig.BinaryPath);

                    if (archiveConfig.AuthenticationType == FSAuthentication.WindowsCredentials)
                    {
                        source_stream = eSource.GetSourceStream(
                            messageId, source.Compressed, decompress,
                            archiveConfig.Login, archiveConfig.Password);
                    }
                    else
                    {
                        source_stream = eSource.GetSourceStream(messageId, source.Compressed, decompress, null, null);
                    }
                }
                catch (DalException)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    Globals.TraceError("FS", "GetSourceStream", "FA", e);
                    throw new DalException(DalError.SourceFileNotFound, e);
                }
            }

            return source_stream;
        }
        #endregion

        #region Get body
        /// <summary>
        /// Bodies have no file fallback: the meta provider's answer, null included, is returned as
        /// is.
        /// </summary>
        public byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Body body)
        {
            return metaProvider.GetBodyStream(messageId, offset, ref size, tokens, out body);
        }

        public byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken faToken, out Body body)
        {
            return metaProvider.GetBodyStream(messageId, offset, ref size, faToken, out body);
        }

        public Stream GetBodyStream(int messageId, AdaToken[] tokens, out Body body)
        {
            return metaProvider.GetBodyStream(messageId, tokens, out body);
        }

        public Stream GetBodyStream(int messageId, AdaToken faToken, out Body body)
        {
            return metaProvider.GetBodyStream(messageId, faToken, out body);
        }
        #endregion

        #region Get Threads
        /// <summary>
        /// Page values and the total go straight through.
        /// </summary>
        public MessageThread[] GetThreads(int pageNo, int count, AdaToken[] tokens, out int total)
        {
            return metaProvider.GetThreads(pageNo, count, tokens, out total);
        }

        public MessageThread[] GetThreadsAll(int pageNo, int count, AdaToken faToken, out int total)
        {
            return metaProvider.GetThreadsAll(pageNo, count, faToken, out total);
        }

        /// <summary>
        /// Sort order and the startRowIndex and maxRows window are forwarded; totalRows is the meta
        /// provider's count.
        /// </summary>
        public SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId,
                                            AdaToken[] tokens, bool fullAccess,
                                            SortColumn sortColumn,
                                            int startRowIndex, int maxRows,
                                            out int totalRows)
        {
            return metaProvider.GetFolderMessages(databaseId, userGuid, folderId, 
                tokens, fullAccess,
                sortColumn,
                startRowIndex, maxRows,
                out totalRows);
        }
        #endregion

        #region Get Detailed Message(s)
        /// <summary>
        /// The range overloads differ in how the range is set, by start and end or by start with a
        /// transaction-id time frame, and in the token form; all pass through untouched, maxTS
        /// included.
        /// </summary>
        public ResultSet GetBulkDetailedMessages(long start, long end,
            DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, out long maxTS)
        {
            return metaProvider.GetBulkDetailedMessages(
                start, end,
                startDate, endDate,
                maxCount,
                tokens,
                out maxTS);
        }

        public ResultSet GetBulkDetailedMessages(long start, long end,
                    DateTime? startDate, DateTime? endDate, int maxCount, AdaToken faToken, out long maxTS)
        {
            return metaProvider.GetBulkDetailedMessages(
                start, end,
                startDate, endDate,
                maxCount,
                faToken,
                out maxTS);
        }

        public ResultSet GetBulkDetailedMessages(long start,
            DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount,
            AdaToken[] tokens)
        {
            return metaProvider.GetBulkDetailedMessages(
                start,
                startDate, endDate, transactionIdTimeFrame,
                maxCount,
                tokens);
        }

        public ResultSet GetBulkDetailedMessages(long start,
                    DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken faToken)
        {
            return metaProvider.GetBulkDetailedMessages(
                start,
                startDate, endDate, transactionIdTimeFrame,
                maxCount,
                faToken);
        }

        /// <summary>
        /// Lookups by id list; the array comes back as the meta provider builds it.
        /// </summary>
        public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken faToken)
        {
            return metaProvider.GetBulkDetailedMessages(messageIds, faToken);
        }

        public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken[] tokens)
        {
            return metaProvider.GetBulkDetailedMessages(messageIds, tokens);
        }

        public DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens)
        {
            return metaProvider.GetDetailedMessage(messageId, tokens);
        }

        public DetailedMessage GetDetailedMessage(int messageId, AdaToken faToken)
        {
            return metaProvider.GetDetailedMessage(messageId, faToken);
        }
        #endregion

        #region Updates notifications
        /// <summary>
        /// Timestamps are tracked only in the meta store.
        /// </summary>
        public long GetLatestTimeStamp()
        {
            return metaProvider.GetLatestTimeStamp();
        }

        public long GetLatestTimeStamp(DateTime? endDate)
        {
            return metaProvider.GetLatestTimeStamp(endDate);
        }
        #endregion

        #region Tag Management
        /// <summary>
        /// Tags and folders are metadata only; fullAccess and distributedTransactions are passed on
        /// for the meta provider to act on.
        /// </summary>
        public int AddTag(int? tagId, Tag tag, string userGuid, long userHash, string userName,
                                            AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            return metaProvider.AddTag(tagId, tag, userGuid, userHash, userName, tokens, fullAccess, distributedTransactions);
        }

        public void DeleteTag(int tagId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            metaProvider.DeleteTag(tagId, tokens, fullAccess, distributedTransactions);
        }

        /// <summary>
        /// tagIds is filled by the meta provider alongside the returned tags.
        /// </summary>
        public Tag[] ListAllTags(string userGuid, TagType tagType, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            return metaProvider.ListAllTags(userGuid, tagType, tokens, fullAccess, out tagIds);
        }

        public Folder[] ListAllFolders(string userGuid, AdaToken[] tokens, bool fullAccess)
        {
            return metaProvider.ListAllFolders(userGuid, tokens, fullAccess);
        }

        public Tag GetTagInfo(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            return metaProvider.GetTagInfo(tagId, tokens, fullAccess);
        }

        public void AssignTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            metaProvider.AssignTag(tagId, messageId, tokens, fullAccess, distributedTransactions);
        }

        public void RemoveTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
        {
            metaProvider.RemoveTag(tagId, messageId, tokens, fullAccess, distributedTransactions);
        }

        public void RemoveSpamTag(int spamTagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions, string spamRuleGuid)
        {
            metaProvider.RemoveSpamTag(spamTagId, messageId, tokens, fullAccess, distributedTransactions, spamRuleGuid);
        }

        public Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            return metaProvider.GetTags(messageId, userGuid, tokens, fullAccess, out tagIds);
        }
        #endregion

        #region Delete Message
        /// <summary>
        /// MigrationTransactionNoScope suppresses any ambient transaction, so the database delete
        /// and the file delete each stand alone. The scope is completed only for
        /// BradatroArchiveTransaction. Under any other type the Required scope is never completed,
        /// so the database delete inside it rolls back while the share file stays deleted. Every
        /// exception, DalException included, is rewrapped as FSDeleteMessageFailed.
        /// </summary>
        public void DeleteMessage(int messageId, TransactionType transType)
        {
            Trace.WriteLine(">(FS) DeletingMessage (" + messageId + ", [" + transType.ToString() + "])", Globals.EmailProviderCategory());
            try
            {
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                // Only Local suppresses the ambient transaction here; every other type, None
                // included, runs in a Required scope.
                if (transType == TransactionType.Local)
                    scopeOption = TransactionScopeOption.Suppress;

                using (TransactionScope scope = new TransactionScope(scopeOption))
                {
                    // The meta record is deleted before the file, so a throw from the meta
                    // provider leaves the file in place.
                    metaProvider.DeleteMessage(messageId, transType);

                    EmailSource eSource = new EmailSource(archiveConfig.BinaryPath);
                    // Its bool result is not checked here; only an exception from it reaches the
                    // caller, wrapped as DeleteFailed.
                    eSource.DeleteSource(messageId, archiveConfig.Login, archiveConfig.Password);

                    if (transType == TransactionType.Distibuted)
                        scope.Complete();
                }
            }
            catch (System.Exception e)
            {
                Globals.TraceError("FS", "DeleteMessage", e);
                throw new DalException(DalError.DeleteFailed, e);
            }
        }

        /// <summary>
        /// Returns the meta provider's code, except that a 1 triggers the file delete and becomes 1
        /// if that returns true or -1 if false. For example, meta 0 returns 0 with no file touched;
        /// meta 1 and a failed file delete return -1. With fullAccess true the trace does not read
        /// tokens, so tokens may then be null.
        /// </summary>
        public int DeleteMessage(int messageId, TransactionType transType,
            AdaToken[] tokens, bool fullAccess)
        {
            Trace.WriteLine("(FS) DeleteMessage(" + messageId + ", " + transType.ToString() + (fullAccess ? ", fa)" : ", |" + tokens.Length + "|)"), 
                Globals.EmailProviderCategory());
            int retStatus = -2;
            try
            {
                // None, like Local, runs outside any ambient transaction: only Distibuted joins
                // and completes it.
                TransactionScopeOption scopeOption = TransactionScopeOption.Required;
                if (transType != TransactionType.Distibuted)
                    scopeOption = TransactionScopeOption.Suppress;

                using (TransactionScope scope = new TransactionScope(scopeOption))
                {
                    retStatus = metaProvider.DeleteMessage(messageId, transType, tokens, fullAccess);

                    if (retStatus == 1)
                    {
                        EmailSource eSource = new EmailSource(archiveConfig.BinaryPath);
                        retStatus = eSource.DeleteSource(messageId, archiveConfig.Login, archiveConfig.Password) ? 1 : -1;

                        // Under Distibuted the scope completes whenever the meta call returned 1,
                        // even when the file delete gave -1; for other meta codes it is left
                        // incomplete.
                        if (transType == TransactionType.Distibuted)
                            scope.Complete();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Every exception, DalException too, becomes DeleteFailed.
                Globals.TraceError("FS", "DeleteMessage", e);
                throw new DalException(DalError.DeleteFailed, e);
            }

            return retStatus;
        }
        #endregion

        #region Retention methods
        /// <summary>
        /// Always throws; retention deletion goes through the three-argument overload, which
        /// supplies its own callback.
        /// </summary>
        public int DeleteMessages(
            DateTime archivedDate, 
            string retentionRuleGuid, 
            TransactionType transType,
            RetainMessageDelegate callback)
        {
            throw new DalException("Operation not supported.");
        }

        /// <summary>
        /// Passes the meta provider a RetainMessageDelegate bound to this class's DeleteMessage, so
        /// any message deleted through that callback also loses its file; the count returned is the
        /// meta provider's.
        /// </summary>
        public int DeleteMessages(
            DateTime archivedDate, 
            string retentionRuleGuid, 
            TransactionType transType)
        {
            return metaProvider.DeleteMessages(
                archivedDate, 
                retentionRuleGuid, 
                transType,
                new RetainMessageDelegate(DeleteMessage));
        }

        /// <summary>
        /// Rule cleanup touches only metadata.
        /// </summary>
        public int RemoveInvalidRules(string ruleList, TransactionType transType)
        {
            return metaProvider.RemoveInvalidRules(ruleList, transType);
        }

        public void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate, Tag tag, TransactionType transType)
        {
            metaProvider.SetEmailRetentionTags(retentionRuleGuid, archiveDate, tag, transType);
        }

        /// <summary>
        /// callback is forwarded as is; this class adds no file handling to moves between
        /// databases.
        /// </summary>
        public int GetRetentionMessages(
            DateTime archivedDate,
            string retentionRuleGuid,
            Guid destination,
            RetainMessageBetweenDBsDelegate callback)
        {
            return metaProvider.GetRetentionMessages(
                archivedDate,
                retentionRuleGuid,
                destination,
                callback);
        }

        public void RemoveRetentionRule(int messageId)
        {
            metaProvider.RemoveRetentionRule(messageId);
        }

        #endregion

        #region Image Update
        /// <summary>
        /// Matching and folder lookups read metadata only.
        /// </summary>
        public bool FindMatch(string userGuid, string messageHash, DateTime receivedDate, AdaToken[] tokens, bool fullAccess,
            out int messageId)
        {
            return metaProvider.FindMatch(userGuid, messageHash, receivedDate, tokens, fullAccess, out messageId);
        }

        public bool FindMatch(string userGuid, string itemKey, string containerKey,
            AdaToken[] tokens, bool fullAccess,
            out int messageId, out int tagId)
        {
            return metaProvider.FindMatch(userGuid, itemKey, containerKey, tokens, fullAccess, out messageId, out tagId);
        }

        public bool FindFolder(string userGuid, string folderKey, AdaToken[] tokens, bool fullAccess,
            out int tagId)
        {
            return metaProvider.FindFolder(userGuid, folderKey, tokens, fullAccess, out tagId);
        }

        public bool VerifyMessageOwner(int messageId, string userGuid)
        {
            return metaProvider.VerifyMessageOwner(messageId, userGuid);
        }

        /// <summary>
        /// All folder arguments, additionalFolders and readStatus included, pass unchanged to the
        /// meta provider, whose int result is returned.
        /// </summary>
        public int AddItemToFolder(
            int? messageId, string ownerGuid, long userHash, string userName,
            string folderName, string folderType, string itemKey, string containerKey,
            List<Folder> additionalFolders, bool readStatus,
            AdaToken[] tokens, bool fullAccess)
        {
            return metaProvider.AddItemToFolder(
                messageId, ownerGuid, userHash, userName,
                folderName, folderType, itemKey, containerKey,
                additionalFolders, readStatus,
                tokens, fullAccess);
        }

        public int AddFolder(string ownerGuid, long userHash, string userName,
            Folder folder, AdaToken[] tokens, bool fullAccess)
        {
            return metaProvider.AddFolder(ownerGuid, userHash, userName, folder, tokens, fullAccess);
        }

        public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
        {
            metaProvider.RemoveItemFromFolder(messageId, tagId, tokens, fullAccess);
        }

        public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            metaProvider.RemoveAllMessagesFromFolder(tagId, tokens, fullAccess);
        }

        /// <summary>
        /// Renaming changes the meta store only.
        /// </summary>
        public void RenameTag(
            int tagId, Tag newTag,
            AdaToken[] tokens, bool fullAccess)
        {
            metaProvider.RenameTag(tagId, newTag, tokens, fullAccess);
        }

        public void UpdateReadStatus(
            int messageId, int tagId,
            bool readStatus,
            AdaToken[] tokens, bool fullAccess)
        {
            metaProvider.UpdateReadStatus(messageId, tagId, readStatus, tokens, fullAccess);
        }
        #endregion

        #region Maintenance
        /// <summary>
        /// The meta provider is cast to IDalMaintenance on each call, so one that lacks the
        /// interface makes the cast throw InvalidCastException. No file store maintenance happens
        /// here.
        /// </summary>
        public void DailyMaintenance(int timeout)
        {
            ((IDalMaintenance)metaProvider).DailyMaintenance(timeout);
        }

        public void Maintenance(int timeout)
        {
            ((IDalMaintenance)metaProvider).Maintenance(timeout);
        }

        /// <summary>
        /// databaseTimestamp is by ref, so the meta provider's update reaches the caller along with
        /// the returned collection.
        /// </summary>
        public Store.UpdatesNotification.UserTimestampCollection Maintenance(ref long databaseTimestamp,
            AdaToken[] tokens,
            int transactionIdTimeframe,
            int timeout)
        {
            return ((IDalMaintenance)metaProvider).Maintenance(ref databaseTimestamp, tokens, transactionIdTimeframe, timeout);
        }
        #endregion
    }
}
