/*
 * Gives read access to a MAR3 message archive on SQL Server through the IDalEmailProvider and
 * IDalMaintenance interfaces. Init parses the archive and browse XML strings into SqlConfiguration
 * objects and connection strings. It also builds an MsSqlEmailProvider from the same raw strings,
 * and most read calls are handed straight to it. The remaining reads (single messages, thread
 * datasets, folder pages, statistics, maintenance) open a fresh browse connection through
 * CreateConnection, call a gateway and turn other exceptions into DalException. Write, tag,
 * folder-edit and retention calls throw, and the tag and folder list calls return empty arrays.
 * Config, SqlConfiguration and FSConfiguration are the XML shapes that ParseConfiguration reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Principal;

using BradaTro.CS;
using BradaTro.Ada.Security;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.UpdatesNotification;
using Store.Exceptions;
using Store.Dal.Gateway.MsSql;

namespace Store.Dal
{
	/// <summary>
	/// Provides access to BradaTro2.x Data Model.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class enables manipulation of 
	/// email messages, folders, contacts and utilities 
	/// found in MAR3 database.
	/// </para>
	/// <para>
	/// The class may operate in read-only mode or full access.
	/// The restriction is NOT enforced by the class itself (folder access tokens are generic and do not define exact privileges).
	/// It's the responsibility of the caller.
	/// The purpose of a read-only mode is to improve performance of retrieving multiple messages at the same time
	/// (i.e. GetFolderMessages() and GetMessagesDS() )
	/// </para>
	/// </remarks>
	public sealed class MAR3MsSqlProvider : Store.Dal.IDalEmailProvider, IDalMaintenance
	{
		/// <summary>
		/// SQL Server error number that GetFolderMessages compares with SqlException.Number, so it
		/// can report DalError.OldArchiveStoreSchema instead of QueryFailed.
		/// </summary>
		private const int SPROC_NOT_FOUND = 2812;
		/// <summary>
		/// Set once in Init through ParseConfiguration's out parameter.
		/// </summary>
		private SqlConfiguration archiveConfig = null;
		/// <summary>
		/// Set once in Init, then read by CreateConnection for the authentication type and the
		/// impersonation login and password.
		/// </summary>
		private SqlConfiguration browseConfig = null;
		private string dbGuid = null;
		private string archiveConnString = null;
		/// <summary>
		/// Built by Init from the browse XML, and passed to CreateConnection by every method here
		/// that opens its own connection.
		/// </summary>
		private string browseConnString = null;
		/// <summary>
		/// Built in Init from the same raw XML strings, and the target of every forwarding member
		/// below.
		/// </summary>
		MsSqlEmailProvider msSqlProvider = null;

		/// <summary>
		/// Returns the database GUID associated with this provider.
		/// </summary>
		public string DBGUID
		{
			get
			{
				return dbGuid;
			}
		}

		/// <summary>
		/// Creates a new instance of MsSqlProvider
		/// </summary>
		/// <param name="dbGuid">Predefined database GUID.</param>
		/// <param name="archiveConfig">XML-encoded configuration for archiving database (can't be null).</param>
		/// <param name="browseConfig">XML-encoded configuration for browsing database.</param>
		public MAR3MsSqlProvider(string dbGuid, string archiveConfig, string browseConfig)
		{
			// Both configuration strings must be non-null, because Init reads their lengths for
			// tracing before it parses anything.
			Init(dbGuid, archiveConfig, browseConfig);
		}

		private void Init(string dbGuid, string archiveConfig, string browseConfig)
		{
			// Only the string lengths are traced, so configuration text, including any password,
			// never goes to the trace output.
			System.Diagnostics.Trace.WriteLine("(MAR3) Creating archiving connection from: *** (" + archiveConfig.Length + ")", "EmailMessageProvider");
			System.Diagnostics.Trace.WriteLine("(MAR3) Creating browsing connection from: *** (" + browseConfig.Length + ")", "EmailMessageProvider");

			this.dbGuid = dbGuid;

			// A malformed or unsupported configuration makes ParseConfiguration throw
			// DalException, so the constructor fails before msSqlProvider is built.
			this.archiveConnString = ParseConfiguration(archiveConfig, out this.archiveConfig);
			this.browseConnString = ParseConfiguration(browseConfig, out this.browseConfig);

			// The delegate provider gets the unparsed XML strings, not the SqlConfiguration
			// objects parsed above.
			msSqlProvider = new MsSqlEmailProvider(dbGuid, archiveConfig, browseConfig);
		}

		public override string ToString()
		{
			return "Store.Dal.MAR3MsSqlProvider: [" + dbGuid + "]";
		}

		/// <summary>
		/// Creates active connection based on configuration string and 
		/// the Windows credentials provided.
		/// </summary>
		/// <param name="cnxString">SqlConnection's Connection String</param>
		/// <returns>Active SqlConnection to a MAR3 database.</returns>
		private SqlConnection CreateConnection (string cnxString)
		{
			// Stays null unless impersonation starts, which lets the finally block tell whether
			// there is anything to undo.
			WindowsImpersonationContext context = null;

			try
			{
				// The browse configuration decides impersonation for whichever connection string
				// is passed in. With WindowsCredentials, the Login and Password from that
				// configuration become the thread identity until the finally block.
				if (this.browseConfig.AuthenticationType == SqlAuthentication.WindowsCredentials)
				{
					AdaFormsIdentity id = new AdaFormsIdentity(this.browseConfig.Login, this.browseConfig.Password);
					context = id.ImpersonateUser();
				}
				// The connection is opened here, before the impersonation is reverted: integrated
				// security logs in with the identity current at Open.
				SqlConnection connection = new SqlConnection(cnxString);
				connection.Open();
				// The caller gets an open connection and owns it. Every caller in this class wraps
				// it in a using block.
				return connection;
			}
			catch(Exception ex)
			{
				// Every failure, whether in impersonation, in building the connection or in Open,
				// is reported as DalError.ConnectionFailed.
				Globals.TraceError("MAR3", "CreateConnection", ex);
				throw new DalException(DalError.ConnectionFailed, ex);
			}
			finally
			{
				// Runs on both success and failure, so the thread never keeps the impersonated
				// identity after this method returns. The connection already opened keeps its
				// login.
				if (context != null)
				{
					context.Undo();
					context.Dispose();
				}
			}
		}

		/// <summary>
		/// Parses XML-encoded configuration string.
		/// </summary>
		/// <param name="configuration">XML-encoded configuration</param>
		/// <param name="msSqlConfig">configuration in strongly-typed format</param>
		/// <returns>connection string to MsSQL server.</returns>
		private string ParseConfiguration(string configuration, out SqlConfiguration msSqlConfig)
		{
			// Settings are collected in a builder so the final string is produced in one place, at
			// the end of a successful parse.
			SqlConnectionStringBuilder cnxStrBuilder = new SqlConnectionStringBuilder();
			cnxStrBuilder.ApplicationName = "LANDETRO MailArchiver";

			try
			{
				XmlSerializer xmlSer = new XmlSerializer(typeof(Config));
				StringReader strReader	 = new StringReader(configuration);

				// The root element must be Config in the namespace declared on that class.
				// XmlSerializer reports bad XML as InvalidOperationException, which is why that
				// type is caught below as well as XmlException.
				msSqlConfig = ((Config)xmlSer.Deserialize(strReader)).SqlConfiguration;

				cnxStrBuilder.DataSource = msSqlConfig.Server;
				// A named database is used directly. Without one, SQL Server attaches the File
				// path as a user instance, and the catalog is the file name without its extension;
				// for example, File "D:\arc\mail.mdf" gives InitialCatalog "mail".
				if (msSqlConfig.Database != null)
				{
					cnxStrBuilder.InitialCatalog = msSqlConfig.Database;
				}
				else
				{
					cnxStrBuilder.UserInstance = true;
					cnxStrBuilder.AttachDBFilename = msSqlConfig.File;
					cnxStrBuilder.InitialCatalog = Path.GetFileNameWithoutExtension(msSqlConfig.File);
				}

				// Only SqlServer authentication puts credentials in the connection string. Both
				// Windows modes use integrated security, and WindowsCredentials gets its identity
				// from impersonation in CreateConnection.
				switch (msSqlConfig.AuthenticationType)
				{
					case SqlAuthentication.SqlServer :
						cnxStrBuilder.UserID = msSqlConfig.Login;
						cnxStrBuilder.Password = msSqlConfig.Password;
						break;
					case SqlAuthentication.WindowsProcess :
					case SqlAuthentication.WindowsCredentials :
						cnxStrBuilder.IntegratedSecurity = true;
						break;
					default :
						// This DalException is not caught by the handlers below, so it reaches the
						// caller unchanged.
						throw new DalException(DalError.AuthenticationNotSupported);
				}
			}
			catch (XmlException ex)
			{
				Trace.WriteLine("Error: (MAR3) Cannot parse config string", Globals.EmailProviderCategory());
				throw new DalException(DalError.ConfigurationParse, ex);
			}
			catch (InvalidOperationException ex)
			{
				Trace.WriteLine("Error: (MAR3) Cannot parse config string", Globals.EmailProviderCategory());
				throw new DalException(DalError.ConfigurationParse, ex);
			}

			// Reached only after a full parse, so msSqlConfig is always assigned when a string is
			// returned.
			return cnxStrBuilder.ConnectionString;
		}

		/// <summary>
		/// Runs the message query on a connection the caller already opened and still owns.
		/// fullAccess is passed on to GetMessage3 together with the tokens.
		/// </summary>
		private Message GetMessage(
			int messageId, 
			AdaToken[] tokens, 
			bool fullAccess,
			SqlConnection sqlBrowsingConnection)
		{
			EmailMessage sprocGw = new EmailMessage(sqlBrowsingConnection);
			Message msg = new Message();
			msg = sprocGw.GetMessage3(
				messageId,
				tokens,
				fullAccess);

			return msg;
		}

		#region IDalEmailProvider Members

		public BradaTro.CS.DatabaseType ProviderType
		{
			// Reports the MAR3 database type, which sets this provider apart from the delegate it
			// forwards to.
			get { return BradaTro.CS.DatabaseType.BradaTro3; }
		}

		public DBStatistics GetDatabaseStats()
		{
			try
			{
				// Suppress keeps the statistics query out of any ambient transaction the caller
				// has open.
				using (System.Transactions.TransactionScope tScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
				{
					using (SqlConnection connection = CreateConnection(browseConnString))
					{
						MiscGw miscGw = new MiscGw(connection);
						return miscGw.GetStatsMAR3();
					}
				}
			}
			catch (DalException)
			{
				// DalExceptions, such as ConnectionFailed from CreateConnection, are rethrown
				// unchanged, so only other failures become QueryFailed. The same pattern is used
				// in every method below that opens a connection.
				throw;
			}
			catch (Exception ex)
			{
				Globals.TraceError("MAR3", "GetDatabaseStats", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}
		}

		/// <summary>
		/// Verifies if a FS is still accessible.
		/// </summary>
		/// <param name="path">Necessary information to access the FS.</param>
		/// <param name="userid">Necessary information to access the FS.</param>
		/// <param name="password">Necessary information to access the FS.</param>
		/// <returns>True if FS is still accessible, False otherwise.</returns>
		public bool VerifyFS(string path, string userid, string password)
		{
			// Always false, whatever the arguments.
			return false; // no FS in MAR3
		}

		/// <summary>
		/// Gets all user names to be able to resolve recipients of emails.
		/// </summary>
		public User[] GetAllUsers(AdaToken faToken)
		{
			bool bSkip = false;
			// A missing or unparsable SkipBradaTro3Users setting leaves bSkip false, so users are
			// loaded by default.
			bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["SkipBradaTro3Users"], out bSkip);
			if (bSkip)
			{
				// A true setting skips the database entirely and returns an empty array.
				return new User[0];
			}
			return msSqlProvider.GetAllUsers(faToken);
		}

		public void UpdateMessage(int messageId, ref Dictionary<string, int?> categorizationTags, string ruleId)
		{
			// This and the other unsupported members throw a plain Exception, not DalException, so
			// a handler that catches only DalException will not see them.
			throw new Exception("This operation is not supported.");
		}

		/// <summary>
		/// Does nothing, so transaction begin and end calls are accepted in any order and have no
		/// effect on queries.
		/// </summary>
		public void BeginTransaction(TransactionOperation transactionOperation)
		{
		}

		public void EndTransaction(TransactionOperation transactionOperation)
		{
		}

		public bool SavePolicy(int messageId, string ruleId)
		{
			throw new Exception("This operation is not supported.");
		}

		public bool SaveSource(int messageId, Source source, Stream sourceStream, bool storeBinary)
		{
			throw new Exception("This operation is not supported.");
		}

		public bool SaveBody(int messageId, Body body, Stream bodyStream)
		{
			throw new Exception("This operation is not supported.");
		}

		public bool SaveMeta(
			DetailedMessage message,
			string ruleId,
			out int messageId)
		{
			throw new Exception("This operation is not supported.");
		}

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
			throw new Exception("This operation is not supported.");
		}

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
			throw new Exception("This operation is not supported.");
		}

		/// <summary>
		/// Returns all email message data in one request.
		/// </summary>
		public Dal.Elements.Email.Message GetMessage(int messageId, AdaToken[] tokens)
		{
			// tokens.Length is read before the try block, so a null array throws
			// NullReferenceException rather than DalException.
			Trace.WriteLine("(MAR3) GetMessage(" + messageId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

			try
			{
				using (SqlConnection cnxSql = CreateConnection(this.browseConnString))
				{
					// The token array is checked with fullAccess false. The full-access overload
					// below wraps its single token in an array and passes true.
					return GetMessage(messageId, tokens, false, cnxSql);
				}
			}
			catch (DalException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Globals.TraceError("MAR3", "GetMessage", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}
		}

		public Dal.Elements.Email.Message GetMessage(int messageId, AdaToken faToken)
		{
			// faToken is not dereferenced here, so a null token reaches the gateway.
			Trace.WriteLine("GetMessage(" + messageId + ", fa)", Globals.EmailProviderCategory());
			try
			{
				using (SqlConnection cnxSql = CreateConnection(this.browseConnString))
				{
					return GetMessage(messageId, new AdaToken[] { faToken }, true, cnxSql);
				}
			}
			catch (DalException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Globals.TraceError("MAR3", "GetMessage", "FA", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}
		}

		/// <summary>
		/// Returns a DataSet of an email thread NOT WITH SP filters.
		/// It it designed for browsing purposes.
		/// The caller has to assign it a filter before using it.
		/// </summary>
		public MessageDataSet GetMessagesDS(
			int threadId,
			string threadIndex,
			string userGuid,
			TagType tagType,
			string tagName,
			AdaToken faToken)
		{
			Trace.WriteLine("(MAR3) GetMessagesDS(" + threadId + ", fa)", Globals.EmailProviderCategory());

			MessageDataSet messageDs = null;
			try
			{
				using (SqlConnection cnxSql = CreateConnection(this.browseConnString))
				{
					EmailMessage emailMessageGw = new EmailMessage(cnxSql);
					// The full-access token goes in as a one-element array with fullAccess true.
					// Only threadId selects the thread.
					messageDs = emailMessageGw.GetMessagesDS3(
						threadId,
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
				Globals.TraceError("MAR3", "GetMessagesDS", "FA", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}

			// The dataset is returned after the connection has been disposed, so it must already
			// be filled by GetMessagesDS3.
			return messageDs;
		}

		/// <summary>
		/// Returns a DataSet of an email thread NOT WITH SP filters.
		/// It it designed for browsing purposes.
		/// The caller has to assign it a filter before using it.
		/// </summary>
		public MessageDataSet GetMessagesDS(
			int threadId,
			string threadIndex,
			string userGuid,
			TagType tagType,
			string tagName,
			AdaToken[] tokens)
		{
			Trace.WriteLine("(MAR3) GetMessagesDS(" + threadId + ", |" + tokens.Length + "|)", Globals.EmailProviderCategory());

			MessageDataSet messageDs = null;
			try
			{
				using (SqlConnection cnxSql = CreateConnection(this.browseConnString))
				{
					EmailMessage emailMessageGw = new EmailMessage(cnxSql);
					// Same query as the full-access overload, but with the caller's tokens and
					// fullAccess false.
					messageDs = emailMessageGw.GetMessagesDS3(
						threadId,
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
				Globals.TraceError("MAR3", "GetMessagesDS", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}

			return messageDs;
		}

		public MessagesCount[] GetMessagesCountAll(
			AdaToken faToken)
		{
			// Counting and stream methods are forwarded unchanged to the MsSqlEmailProvider built
			// in Init. They use its connections and its own error handling.
			return msSqlProvider.GetMessagesCountAll(faToken);
		}

		public MessagesCount[] GetMessagesCount(AdaToken[] tokens)
		{
			return msSqlProvider.GetMessagesCount(tokens);
		}

		public int GetMessagesCount(string email, AdaToken token)
		{
			return msSqlProvider.GetMessagesCount(email, token);
		}

		/// <summary>
		/// Returns attachments for a message.
		/// It makes extra trip to DB, querying for the whole message instead
		/// of one record.
		/// </summary>
		public Attachment[] GetAttachments(int messageId, AdaToken[] tokens)
		{
			// Goes through the public GetMessage, so the whole message is loaded and errors arrive
			// already wrapped as DalException.
			Message msg = GetMessage(messageId, tokens);
			return msg.AttachmentCollection;
		}

		/// <summary>
		/// Returns attachments for a message.
		/// It makes extra trip to DB, querying for the whole message instead
		/// of one record.
		/// </summary>
		public Attachment[] GetAttachments(int messageId, AdaToken faToken)
		{
			Message msg = GetMessage(messageId, faToken);
			return msg.AttachmentCollection;
		}

		public byte[] GetSourceStream(int messageId, int offset,
			ref int size, AdaToken[] tokens, out Source source)
		{
			// size is passed by reference so the delegate can report how many bytes it actually
			// returned from offset.
			return msSqlProvider.GetSourceStream(messageId, offset, ref size, tokens, out source);
		}

		public byte[] GetSourceStream(int messageId, int offset,
			ref int size, AdaToken faToken, out Source source)
		{
			return msSqlProvider.GetSourceStream(messageId, offset, ref size, faToken, out source);
		}

		public Stream GetSourceStream(int messageId, AdaToken[] tokens, bool decompress, out Source source)
		{
			return msSqlProvider.GetSourceStream(messageId, tokens, decompress, out source);
		}

		public Stream GetSourceStream(int messageId, AdaToken faToken, bool decompress, out Source source)
		{
			return msSqlProvider.GetSourceStream(messageId, faToken, decompress, out source);
		}

		public byte[] GetBodyStream(int messageId, int offset,
			ref int size, AdaToken[] tokens, out Body body)
		{
			return msSqlProvider.GetBodyStream(messageId, offset, ref size, tokens, out body);
		}

		public byte[] GetBodyStream(int messageId, int offset,
			ref int size, AdaToken faToken, out Body body)
		{
			return msSqlProvider.GetBodyStream(messageId, offset, ref size, faToken, out body);
		}

		public Stream GetBodyStream(int messageId, AdaToken[] tokens, out Body body)
		{
			return msSqlProvider.GetBodyStream(messageId, tokens, out body);
		}

		public Stream GetBodyStream(int messageId, AdaToken faToken, out Body body)
		{
			return msSqlProvider.GetBodyStream(messageId, faToken, out body);
		}

		public Dal.Elements.Email.MessageThread[] GetThreads(
			int pageNo, 
			int count, 
			AdaToken[] tokens, 
			out int total)
		{			
			// pageNo and count select the page, and total gets the overall count from the
			// delegate.
			return msSqlProvider.GetThreads(pageNo, count, tokens, out total);
		}

		public Dal.Elements.Email.MessageThread[] GetThreadsAll(
			int pageNo,
			int count,
			AdaToken faToken, 
			out int total)
		{
			return msSqlProvider.GetThreadsAll(pageNo, count, faToken, out total);
		}

		public ResultSet GetBulkDetailedMessages(
			long start,
			long end,
			DateTime? startDate, 
			DateTime? endDate, 
			int maxCount, 
			AdaToken[] tokens, 
			out long maxTS)
		{
			// Forwarded to the delegate, which also sets maxTS.
			return msSqlProvider.GetBulkDetailedMessages(
				start,
				end,
				startDate,
				endDate,
				maxCount,
				tokens,
				out maxTS);
		}

		public ResultSet GetBulkDetailedMessages(
			long start, 
			long end, 
			DateTime? startDate, 
			DateTime? endDate, 
			int maxCount, 
			AdaToken faToken, 
			out long maxTS)
		{
			return msSqlProvider.GetBulkDetailedMessages(
			start,
			end,
			startDate,
			endDate,
			maxCount,
			faToken,
			out maxTS);
		}

		public ResultSet GetBulkDetailedMessages(
			long start, 
			DateTime? startDate, 
			DateTime? endDate,
			int transactionIdTimeFrame,
			int maxCount, 
			AdaToken[] tokens)
		{
			// This overload takes a transaction-id time frame in place of an end position and has
			// no maxTS output.
			return msSqlProvider.GetBulkDetailedMessages(
				start,
				startDate,
				endDate,
				transactionIdTimeFrame,
				maxCount,
				tokens);
		}

		public ResultSet GetBulkDetailedMessages(
			long start, 
			DateTime? startDate, 
			DateTime? endDate,
			int transactionIdTimeFrame,
			int maxCount, 
			AdaToken faToken)
		{
			return msSqlProvider.GetBulkDetailedMessages(
			start,
			startDate,
			endDate,
			transactionIdTimeFrame,
			maxCount,
			faToken);
		}

		/// <summary>
		/// Fetches a known list of messages by id through the delegate.
		/// </summary>
		public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken faToken)
		{
			return msSqlProvider.GetBulkDetailedMessages(messageIds, faToken);
		}

		public DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken[] tokens)
		{
			return msSqlProvider.GetBulkDetailedMessages(messageIds, tokens);
		}

		public SimpleMessage[] GetFolderMessages(
			Guid databaseId,
			string userGuid,
			string folderId,
			AdaToken[] tokens,
			bool fullAccess,
			SortColumn sortColumn,
			int startRowIndex,
			int maxRows,
			out int totalRows)
		{
			// Example: folderId "7", userGuid "u1", 3 tokens, row 0, 50 rows, fullAccess true
			// gives "(MAR3) GetFolderMessages(7, u1, |3|, <sort>, 0, 50, fa)".
			const string LOGSTATEMENT = "(MAR3) GetFolderMessages({0}, {1}, |{2}|, {3}, {4}, {5}{6})";
			Trace.WriteLine(String.Format(LOGSTATEMENT, folderId, userGuid, tokens.Length, sortColumn, startRowIndex, maxRows, fullAccess ? ", fa" : String.Empty), Globals.EmailProviderCategory());

			SimpleMessage[] msgColl = null;
			try
			{
				using (SqlConnection cnxSql = CreateConnection(this.browseConnString))
				{
					EmailMessage emailMessageGw = new EmailMessage(cnxSql);
					// totalRows is set by the gateway. On any exception this method throws, so the
					// out value is never read on that path.
					msgColl = emailMessageGw.GetFolderMessages(
						databaseId,
						userGuid,
						folderId,
						tokens,
						fullAccess,
						sortColumn, 
						startRowIndex,
						maxRows,
						true,
						out totalRows);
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
				// The missing-procedure error is reported as OldArchiveStoreSchema, so callers can
				// tell an older archive schema apart from a failed query.
				if ((sqlEx != null) && (sqlEx.Number == SPROC_NOT_FOUND))
				{
					error = DalError.OldArchiveStoreSchema;
				}
				Globals.TraceError("MAR3", "GetFolderMessages", ex);
				throw new DalException(error, ex);
			}

			return msgColl;
		}

		public DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens)
		{
			return msSqlProvider.GetDetailedMessage(messageId, tokens);
		}

		public DetailedMessage GetDetailedMessage(int messageId, AdaToken faToken)
		{
			return msSqlProvider.GetDetailedMessage(messageId, faToken);
		}

		/// <summary>
		/// Returns last transaction id for the DB.
		/// </summary>
		public long GetLatestTimeStamp()
		{
			// Both timestamp overloads ask the delegate. Maintenance below reads its own value
			// through GetLatestTimeStamp3.
			return msSqlProvider.GetLatestTimeStamp();
		}

		/// <summary>
		/// Returns last transaction id for the DB.
		/// </summary>
		public long GetLatestTimeStamp(DateTime? endDate)
		{
			return msSqlProvider.GetLatestTimeStamp(endDate);
		}

		#endregion

		#region IDalFolderProvider Members

		public int AddTag(int? tagId, Tag tag,	string userGuid, 
			long userHash, string userName, AdaToken[] tokens, bool fullAccess, bool distributedTransactions)
		{
			throw new Exception("The operation is not supported.");
		}

		public void DeleteTag(
			int tagId,
			AdaToken[] tokens,
			bool fullAccess,
			bool distributedTransactions)
		{
			throw new Exception("The operation is not supported.");
		}

		public Tag[] ListAllTags(
			string userGuid, 
			TagType tagType,
			AdaToken[] tokens,
			bool fullAccess,
			out int[] tagIds)
		{
			// The out array is assigned an empty array, never null, so callers can iterate it
			// without a null check.
			tagIds = new int[] { };
			return new Tag[] {};
		}

		public Folder[] ListAllFolders(
			string userGuid,
			AdaToken[] tokens,
			bool fullAccess)
		{
			// Returns an empty array without touching the database, whatever the arguments.
			return new Folder[] {};
		}

		public Tag GetTagInfo(
			int tagId,
			AdaToken[] tokens,
			bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public void AssignTag(
			int tagId,
			int messageId,
			AdaToken[] tokens,
			bool fullAccess,
			bool distributedTransactions)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RemoveTag(
			int tagId,
			int messageId,
			AdaToken[] tokens,
			bool fullAccess,
			bool distributedTransactions)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RemoveSpamTag(int spamTagId,
			int messageId,
			AdaToken[] tokens,
			bool fullAccess,
			bool distributedTransactions,
			string spamRuleGuid)
		{
			throw new Exception("The operation is not supported.");
		}

		public Tag[] GetTags(
			int messageId,
			string userGuid,
			AdaToken[] tokens,
			bool fullAccess,
			out int[] tagIds)
		{
			// Like ListAllTags, this gives empty tag and id arrays for any message.
			tagIds = new int[] { };
			return new Tag[] {};
		}

		#endregion

		#region IDalRetentionProvider Members

		public int GetRetentionMessages(
			DateTime archivedDate,
			string retentionRuleGuid,
			Guid destination,
			Store.Dal.RetainMessageBetweenDBsDelegate callback)
		{
			throw new Exception("The operation is not supported.");
		}

		public void DeleteMessage(int messageId, TransactionType transType)
		{
			// Unlike its neighbours, this overload's message says "not implemented", but it also
			// throws a plain Exception.
			throw new Exception("The operation is not implemented.");
		}

		public int DeleteMessage(int messageId, TransactionType transType, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public int DeleteMessages(DateTime archivedDate, string retentionRuleGuid,
			TransactionType transType, RetainMessageDelegate callback)
		{
			throw new Exception("The operation is not supported.");
		}

		public int DeleteMessages(DateTime archivedDate, string retentionRuleGuid,
			TransactionType transType)
		{
			throw new Exception("The operation is not supported.");
		}

		public int RemoveInvalidRules(string ruleList, TransactionType transType)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RemoveRetentionRule(int messageId)
		{
			throw new Exception("The operation is not supported.");
		}

		#endregion

		#region IDalManagementProvider Members

		public void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate,
			Tag tag, TransactionType transType)
		{
			throw new Exception("The operation is not supported.");
		}

		public bool FindMatch(string userGuid, string messageHash, DateTime receivedDate,
			AdaToken[] tokens, bool fullAccess, out int messageId)
		{
			throw new Exception("The operation is not supported.");
		}

		public bool FindMatch(string userGuid, string itemKey, string containerKey,
			AdaToken[] tokens, bool fullAccess, out int messageId, out int tagId)
		{
			throw new Exception("The operation is not supported.");
		}

		public bool FindFolder(string userGuid, string folderKey,
			AdaToken[] tokens, bool fullAccess, out int tagId)
		{
			throw new Exception("The operation is not supported.");
		}

		public bool VerifyMessageOwner(int messageId, string userGuid)
		{
			throw new Exception("The operation is not supported.");
		}

		public int AddItemToFolder(int? messageId, string ownerGuid, long userHash, string userName, string folderName, string folderType,
			string itemKey, string containerKey, List<Folder> additionalFolders, bool readStatus, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public int AddFolder(string ownerGuid, long userHash, string userName, Folder folder, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public void RenameTag(int tagId, Tag newTag, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		public void UpdateReadStatus(int messageId, int tagId, bool readStatus, AdaToken[] tokens, bool fullAccess)
		{
			throw new Exception("The operation is not supported.");
		}

		/// <summary>
		/// Both maintenance overloads without a timestamp do nothing and return at once.
		/// </summary>
		public void DailyMaintenance(int timeout)
		{
		}

		public void Maintenance(int timeout)
		{
		}

		/// <summary>
		/// Uses databaseTimestamp as a change marker. For example, with 100 passed in and a
		/// database value of 120, the variable becomes 120 and the updated users are returned. If
		/// 120 is passed in again, the result is null and the variable is unchanged.
		/// </summary>
		public UserTimestampCollection Maintenance(ref long databaseTimestamp, AdaToken[] tokens, int transactionIdTimeframe, int timeout)
		{
			Trace.WriteLine("(MAR3) Maintenance()", Globals.EmailProviderCategory());
			UserTimestampCollection emailUpdates = new UserTimestampCollection();

			try
			{
				using (SqlConnection connection = CreateConnection(browseConnString))
				{
					// Is there anything new in the database?
					EmailMessage emailGw = new EmailMessage(connection, timeout);
					// The timeout given here applies to the gateway's queries on this connection.
					long latestTS = emailGw.GetLatestTimeStamp3();

					if (latestTS == databaseTimestamp)
					{
						// Unchanged data returns null, not an empty collection, so callers must
						// check for null.
						emailUpdates = null;
					}
					else
					{
						// The ref argument moves forward before UpdatesMaintenance runs, so the
						// caller's variable keeps the new value even if that call throws.
						databaseTimestamp = latestTS;
						EmailMaintenance emailMtnGw = new EmailMaintenance(connection, timeout);
						emailUpdates = emailMtnGw.UpdatesMaintenance(
							tokens,
							transactionIdTimeframe,
							new Guid(DBGUID));
					}
				}
			}
			catch (DalException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Globals.TraceError("MAR3", "Maintenance", ex);
				throw new DalException(DalError.QueryFailed, ex);
			}

			return emailUpdates;
		}

		#endregion
	}
		
	#region Serializable Configurations

	/// <summary>
	/// Root configuration object, which represents XML config file.
	/// </summary>
	[Serializable()]
	[XmlRootAttribute("Config", Namespace="http://www.landetro.com/bradatro", IsNullable=false)]
	public class Config
	{
		/// <summary>
		/// Filled by XmlSerializer from the SqlDatabase element, and read by ParseConfiguration.
		/// </summary>
		private SqlConfiguration sqlConfiguration;
		private FSConfiguration fsConfiguration;

		[XmlElementAttribute("SqlDatabase", IsNullable=false)]
		public SqlConfiguration SqlConfiguration
		{
			get
			{
				return sqlConfiguration;
			}
			set
			{
				sqlConfiguration = value;
			}
		}

		/// <summary>
		/// The FileSystem element is optional, and nothing in MAR3MsSqlProvider reads it.
		/// </summary>
		[XmlElementAttribute("FileSystem", IsNullable=true)]
		public FSConfiguration FileSystem
		{
			get
			{
				return fsConfiguration;
			}
			set
			{
				fsConfiguration = value;
			}
		}
	}

	/// <summary>
	/// MsSql provider configuration.
	/// </summary>
	[Serializable()]
	public class SqlConfiguration
	{
		private SqlAuthentication authentication;
		private string database;
		private string path;
		private string login;
		private string password;
		private string server;
		private string serverName;

		/// <summary>
		/// Has no XmlElement attribute, so the XML element name is the property name,
		/// AuthenticationType. ParseConfiguration accepts only SqlServer, WindowsProcess and
		/// WindowsCredentials.
		/// </summary>
		public SqlAuthentication AuthenticationType
		{
			get
			{
				return authentication;
			}
			set
			{
				authentication = value;
			}
		}

		/// <summary>
		/// When this is null, ParseConfiguration attaches File as a user-instance database instead
		/// of using a catalog name.
		/// </summary>
		[XmlElementAttribute("DB", IsNullable=true)]
		public string Database
		{
			get
			{
				return database;
			}
			set
			{
				database = value;
			}
		}

		/// <summary>
		/// Used only when Database is null. Its file name without extension becomes the initial
		/// catalog.
		/// </summary>
		[XmlElementAttribute("File", IsNullable=true)]
		public string File
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
			}
		}

		/// <summary>
		/// Goes into the connection string for SqlServer authentication, or is used for
		/// impersonation with WindowsCredentials.
		/// </summary>
		[XmlElementAttribute("Login", IsNullable=true)]
		public string Login
		{
			get
			{
				return login;
			}
			set
			{
				login = value;
			}
		}

		[XmlElementAttribute("Password", IsNullable=true)]
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Becomes the connection string's DataSource.
		/// </summary>
		[XmlElementAttribute("Server", IsNullable=false)]
		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				server = value;
			}
		}

		[XmlElementAttribute("ServerName", IsNullable=true)]
		public string ServerName
		{
			// Falls back to Server when ServerName is null or empty; for example, Server "db01"
			// with no ServerName reads back as "db01".
			get
			{
				if (!String.IsNullOrEmpty(serverName))
				{
					return serverName;
				}
				return server;
			}
			set
			{
				serverName = value;
			}
		}
	}

	/// <summary>
	/// File System provider configuration.
	/// </summary>
	[Serializable()]
	public class FSConfiguration
	{
		private string binaryPath;
		private string login;
		private string password;
		private FSAuthentication authentication;

		public FSConfiguration()
		{
			// XmlSerializer calls this constructor, so a document without an AuthenticationType
			// element leaves WindowsProcess in place.
			authentication = FSAuthentication.WindowsProcess;
		}
		
		[XmlElementAttribute("BinPath")]
		public string BinaryPath
		{
			get
			{
				return binaryPath;
			}
			set
			{
				binaryPath = value;
			}
		}

		[XmlElementAttribute("Login", IsNullable=true)]
		public string Login
		{
			get
			{
				return login;
			}
			set
			{
				login = value;
			}
		}

		[XmlElementAttribute("Password", IsNullable=true)]
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Declared non-nullable, so the serializer does not write an xsi:nil value for this
		/// element.
		/// </summary>
		[XmlElementAttribute("AuthenticationType", IsNullable=false)]
		public FSAuthentication AuthenticationType
		{
			get
			{
				return authentication;
			}
			set
			{
				authentication = value;
			}
		}
	}

	#endregion
}
