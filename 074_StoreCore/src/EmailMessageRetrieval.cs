/*
 * Serves the email archive store as one long-lived remoting object. Init creates the DAL factory,
 * source cache, mapper, audit helper and VSS listener, so it must run before any other call;
 * UnInit stops the listener and releases the MAPI converter. Most public methods follow one path:
 * trace entry, refuse with ShutdownInProgress while the VSS listener reports shutdown, open a
 * provider for the database guid, call the provider or the mapper, and write an audit entry in a
 * finally block. Methods that change data first refuse read-only stores. Body, header and
 * attachment reads share emailSourceCache, which is filled from decompressed source on demand.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Transactions;
using System.Threading;
using System.Diagnostics;
using System.Security.Permissions;
using System.Xml;

using LANDETRO.VSS;

using BradaTro.Ada.Security;

using ML.Remoting;

using BradaTro.Utilities;
using BradaTro.Utilities.MailSplit;

using Store.Dal;
using Store.Dal.Mapper;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;

using Store.Core;

namespace Store.Core
{
	/// <summary>
	/// This is the main class that exposes all the
	/// functionality of Email Data Store.
	/// </summary>
	public class EmailMessageRetrieval : MarshalByRefObject, IRemotingComponent
	{
		/// <summary>
		/// Trace category passed with the messages written here. Only the two NoMatch overloads log
		/// under NOMATCH, and the error trace in AddItemToFolder carries no category at all.
		/// </summary>
		private const string CATEGORY = "EmailMessageRetrieval";
		/// <summary>
		/// Text recorded as the audit summary or detail whenever CSHelper.IsReadOnly refuses a
		/// change, so read-only refusals can be told apart from other failures in the audit trail.
		/// </summary>
		private const string STORE_READ_ONLY = "Store is marked as read only.";
		private const string NOMATCH = "NoMatch";
		/// <summary>
		/// These three extensions name the per-message temp files of the MSG conversion.
		/// "{db}_{msg}.tmp_" holds the raw source. Path.ChangeExtension turns that name into
		/// "{db}_{msg}.tmp" for the converted output and "{db}_{msg}.lck" for the lock file. Init
		/// deletes leftovers by a pattern built from MSG_TEMP_FILE_EXT.
		/// </summary>
		private const string EML_TEMP_FILE_EXT = "tmp_";
		private const string MSG_TEMP_FILE_EXT = "tmp";
		private const string LOCK_TEMP_FILE_EXT = "lck";
		// holds instance of this object
		private static EmailMessageRetrieval INSTANCE = null;
		/// <summary>
		/// Null until Init runs. Every data call asks it for a provider through CreateConnection,
		/// passing the database guid as a string and a DataStoreOperation; Browse is used for
		/// nearly every call, and Archive for the AddItemToFolder overloads.
		/// </summary>
		private DalEmailFactory emailDalFactory;
		/// <summary>
		/// Keyed by database guid string and message id. AddSourceToCache and AddAttachmentsToCache
		/// fill it. The body fallback, internet header and attachment reads take their data from
		/// it, so those reads depend on the source having been cached first.
		/// </summary>
		private EmailSourceCache emailSourceCache;
		/// <summary>
		/// Fully qualified because Store.Dal.Mapper.EmailMessage is the mapper that turns provider
		/// output into messages, source streams, bodies, counts and result sets for the callers
		/// here.
		/// </summary>
		private Store.Dal.Mapper.EmailMessage emailMapper;
		/// <summary>
		/// Built in Init from Thread.CurrentPrincipal as it is at that moment. Every audited method
		/// hands it an action name, a success flag, meta and a summary.
		/// </summary>
		private AuditHelper auditHelper;
		VssWriterListener vssWriterListener;
		/// <summary>
		/// Stays null until MAPIMailConverter first needs it. UnInit disposes it only when it was
		/// created.
		/// </summary>
		MapiTools.MailConverter mailConverter;

		/// <summary>
		/// Init overwrites this from the "Maintenance" app setting. While it is false,
		/// GetMessagesDS and GetMessagesDSAll rebuild parent links with BuildConversation before
		/// returning.
		/// </summary>
		bool threadMaintenance = false; // false - WAY faster


		#region constructor and variables
        /// <summary>
        /// default constructor
        /// </summary>
		public EmailMessageRetrieval() : base()
        {
            // Each construction stores itself in the static INSTANCE, so an instance created by
            // remoting becomes the one CreateInstance returns. If several are built, the last one
            // wins.
            INSTANCE = this;
        }

		/// <summary>
		/// Creates the MAPI converter and initializes it on first access, then hands back the same
		/// object on later calls. Only the MSG branch of GetSourceStream uses it.
		/// </summary>
		MapiTools.MailConverter MAPIMailConverter
		{
			get
			{
				if( mailConverter == null )
				{
					mailConverter = new MapiTools.MailConverter();
					try
					{ 
						// The process current directory is saved before Initialize and written
						// back afterwards. If Initialize changes the directory, relative paths
						// used elsewhere in the process still resolve as they did before. If
						// Initialize throws, the directory is not restored.
						string dir = Environment.CurrentDirectory;
						mailConverter.Initialize();
						Environment.CurrentDirectory = dir;
					}
					catch( COMException CE )
					{
						Trace.WriteLine(
							string.Format("error: MAPI - {0} - {1}", CE.ErrorCode, CE.Message),
							CATEGORY
						);

						// One specific COM error code becomes CoreError.NotSupportedException, and
						// every other COM error becomes CoreError.Unknown. Both wrap the original
						// exception. Non-COM exceptions are traced and rethrown unchanged.
						if( CE.ErrorCode == -2147467259 )
						{
							throw new DataStoreCoreException( CoreError.NotSupportedException, CE);
						}
						throw new DataStoreCoreException( CoreError.Unknown, CE );
					}
					catch( Exception e )
					{
						Trace.WriteLine( "error: Failed to initialize MAPI - " + e.Message, CATEGORY );
						throw;
					}
				}
				return mailConverter;
			}
		}
		
		/// <summary>
		/// Escapes folder name taking into account backslash and divider chars
		/// </summary>
		/// <param name="folderName">string to escape</param>
		/// <returns>escaped string</returns>
		private static string EscapeFolderName( string folderName )
		{
			// Backslashes are doubled first, so the backslash that escapes each "|" is not doubled
			// again. For example, "a\b|c" becomes "a\\b\|c".
			return folderName.Replace( @"\", @"\\" ).Replace( "|", @"\|" );
		}

		/// <summary>
		/// Opens a Browse connection and lets the mapper produce the source stream, passing the
		/// decompress flag through and returning the source metadata through source. Unlike the
		/// public GetSourceStream overloads, it does no VSS check and writes no audit entry.
		/// </summary>
		private Stream LoadSourceStream( Guid databaseId, int messageId, bool decompress, out Store.Dal.Elements.Email.Source source )
		{
            Trace.WriteLine("LoadSourceStream db[" + databaseId.ToString() + "] messageId[" + messageId + "]", CATEGORY);
			IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

			return emailMapper.GetSourceStream( dalEmailProvider, messageId, decompress, out source );
		}

		/// <summary>
		/// Always asks for the decompressed source. When the mapper returns no stream, nothing is
		/// added, so later cache reads for this database and message find no entry.
		/// </summary>
		private void AddSourceToCache( Guid databaseId, int messageId )
		{
			Store.Dal.Elements.Email.Source src;
			Stream s = LoadSourceStream( databaseId, messageId, true, out src );
			if( s != null )
			{
				emailSourceCache.AddSource(databaseId.ToString(), messageId, s, src);
			}
		}

		/// <summary>
		/// Stores the attachment names returned by emailMapper.GetAttachments under the same
		/// database and message key as the cached source. GetAttachmentStream calls it when the
		/// cache reports zero attachments.
		/// </summary>
		private void AddAttachmentsToCache( Guid databaseId, int messageId )
		{
			Trace.WriteLine("AddAttachmentsToCache db[" + databaseId.ToString() + "] messageId[" + messageId + "]", CATEGORY);
			IDalEmailProvider dalEmailProvider =
				emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
			emailSourceCache.AddAttachmentNames( databaseId.ToString(),
				messageId, emailMapper.GetAttachments( dalEmailProvider, messageId ) );
		}

		/// <summary>
		/// Turns a FolderType into the tag class string that AddItemToFolder and RenameFolder hand
		/// to the provider. Inbox, SentItems and DeletedItems have their own strings; any other
		/// value, custom folders included, maps to "FOLDER".
		/// </summary>
		private string GetFolderTypeDescription( FolderType folderType )
		{
			string folderTypeDescription = string.Empty;
			switch( folderType )
			{
				case FolderType.Inbox:
					folderTypeDescription = "FOLDER_INBOX";
					break;

				case FolderType.SentItems:
					folderTypeDescription = "FOLDER_SENT";
					break;

				case FolderType.DeletedItems:
					folderTypeDescription = "FOLDER_DELETED";
					break;

				default:
					folderTypeDescription = "FOLDER";
					break;
			}
			return folderTypeDescription;
		}

		/// <summary>
		/// build the threaded structure to return on search
		/// </summary>
		/// <param name="msgDS">dataset</param>
		/// <returns>datagrid with the correct ThreadingIndex and ParentID</returns>
		private void BuildConversation( ref MessageDataSet msgDS )
		{
			// For each row, every other row whose ThreadIndex is a prefix of this row's index is a
			// parent candidate. i holds the length of the last chosen parent's index, so only
			// equal or longer prefixes replace it. The last longest prefix wins. With indexes "A",
			// "AB" and "ABC", row "ABC" first takes "A" (i=1), then "AB" (i=2), while row "AB"
			// ends with "A". The scan is quadratic in the row count.
			int i = 0;

            foreach (DataRow rowCurrent in msgDS.MessageDataTable.Rows)
			{
				i = 0;
				
				foreach (DataRow buildThread in msgDS.MessageDataTable.Rows)
				{
					// The same-ID test stops a row from becoming its own parent. A null or empty
					// ThreadIndex turns into "", which is a prefix of every index, so such a row
					// can become the parent of rows that have no longer match.
					if (Convert.ToInt32(buildThread["ID"]) != Convert.ToInt32(rowCurrent["ID"])
						&& rowCurrent["ThreadIndex"].ToString().StartsWith(buildThread["ThreadIndex"].ToString())
						&& i <= buildThread["ThreadIndex"].ToString().Length)
					{
						// A candidate that already names the current row as its parent is skipped,
						// so two rows cannot be made each other's parents. A candidate with no
						// parent yet (DBNull) is always accepted.
						if (buildThread["ParentID"].Equals(DBNull.Value)
							|| Convert.ToInt32(buildThread["ParentID"]) != Convert.ToInt32(rowCurrent["ID"]))
						{
							rowCurrent["ParentId"] = buildThread["ID"];
							// Recording the chosen prefix length stops a later, shorter prefix
							// from overwriting a deeper parent. Rows that never match keep the
							// ParentId value they arrived with.
							i = buildThread["ThreadIndex"].ToString().Length;
						}
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Overriden function to make this class live forever.
		/// </summary>
		/// <returns>null</returns>
		public override Object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never expires this object, so
			// INSTANCE, the caches and the lazily created converter stay valid between calls.
			return null;
		}

		public static EmailMessageRetrieval CreateInstance()
		{
			// Returns the existing instance and constructs one only when none exists. Init is not
			// called here, so a caller must still call Init before any data method works.
			if( INSTANCE == null )
			{
				INSTANCE = new EmailMessageRetrieval();
			}

			return INSTANCE;
		}

		#region get general info
		/// <summary>
		/// get db stats
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <returns>stats</returns>
		public DBStatistics GetStatistics( Guid databaseId )
		{
			// This is the audit pattern most methods share. success starts true, the bare catch
			// sets it false and rethrows, and the finally writes one entry with meta. Failed calls
			// are therefore audited with the same meta as successful ones.
			bool success = true;
			string meta = AuditHelper.FormatMeta("db", databaseId.ToString());
			Trace.WriteLine(String.Format(">>GetStatistics {0}", meta), CATEGORY);
			IDalEmailProvider dalEmailProvider = null;
			DBStatistics dbStats;

			try
			{
				// The participation object is disposed when the using block ends. Returning from
				// inside the block still disposes it before the finally writes the audit entry.
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetStatistics aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					dbStats = dalEmailProvider.GetDatabaseStats();
					Trace.WriteLine( "<<GetStatistics.", CATEGORY );
					return dbStats;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetStatistics", success, meta, string.Empty);
			}
		}
		#endregion

		#region database meta
		/// <summary>
		/// check database versions and connectivity
		/// because this method is also used by the CS
		/// it will also check if the databases were not
		/// accessible at the datastore level (like for example BU3)
		/// </summary>
		/// <returns></returns>
		private bool TestDBConnections()
		{
			// A database counts as reachable when emailDalFactory.CreateConnection succeeds for
			// it; the provider is not used otherwise. Any exception from the lookup or from a
			// connection makes the result false, and so does an inaccessible flag from CSHelper
			// even when every connection worked.
			Trace.WriteLine( ">>Test DAL providers", CATEGORY );
			bool retVal = true;

			bool unaccessible = false;
			try
			{
				List<string> providerSet = CSHelper.GetDatabaseGuids( true ,out unaccessible);
				foreach( string providerString in providerSet )
				{
					//try to create the DAL
					emailDalFactory.CreateConnection( providerString, DataStoreOperation.Browse );
				}
				if (unaccessible)
				{
					Trace.WriteLine("TestDatabaseConnections: CS is running in safe mode", CATEGORY );
					retVal = false;
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "warning: TestDatabaseConnections - " + e.Message, CATEGORY );
				retVal = false;
			}
			
			Trace.WriteLine( "<<Test DAL providers end.", CATEGORY );
			return retVal;
		}

		/// <summary>
		/// note: fullTest will try to verify the schema versions in the databases
		/// </summary>
		/// <param name="fullTest"></param>
		/// <returns></returns>
		public SchemaStatus Test( bool fullTest )
		{
			// A quick test only checks connections through TestDBConnections. A full test checks
			// the schema of every archive database and then every audit database. Each loop stops
			// at its first failure, and any exception yields Failed.
			Trace.WriteLine(">>Test DAL providers", CATEGORY);
			SchemaStatus ret = SchemaStatus.Failed;
			if(fullTest)
			{
				bool unaccessible = false;
				bool archivingFails = false;
				bool auditingFails = false;
				try
				{
					List<string> providerSet = CSHelper.GetDatabaseGuids(true,out unaccessible);
					foreach( string providerString in providerSet )
					{
						// GetDBConfig returns null for read-only or unknown databases and an empty
						// string where no config applies. In all these cases VerifySchemaVersion
						// returns false, which counts here as a failed archive check.
						if (!VerifySchemaVersion( providerString ))
						{
							archivingFails = true;
							break;
						}
					}
					List<string> providerSetauditing = CSHelper.GetAuditDatabaseGuids(out unaccessible);
					foreach( string providerString in providerSetauditing )
					{
						if (!VerifyAuditSchemaVersion( providerString ))
						{
							auditingFails = true;
							break;
						}
					}
					if (unaccessible)
					{
						Trace.WriteLine("Test: CS is running in safe mode", CATEGORY );
						ret = SchemaStatus.Failed;
					}
					else
						if (archivingFails && auditingFails == true)
							ret = SchemaStatus.AllNeedUpgrade;
					else
						if (!archivingFails && !auditingFails )
							ret = SchemaStatus.Ok;
					else
						if (archivingFails && !auditingFails)
							ret = SchemaStatus.ArchiveNeedsUpgrade;
					else
						ret = SchemaStatus.AuditingNeedsUpgrade;

				}
				catch( Exception e )
				{
					Trace.WriteLine( string.Format( "Warning: Test - {0}", e.Message ), CATEGORY );
					ret = SchemaStatus.Failed;
				}
			}
			else
				if (TestDBConnections())
					ret = SchemaStatus.Ok;
				else
					ret = SchemaStatus.Failed;


			Trace.WriteLine( "<<Test DAL providers end.", CATEGORY );
			return ret;
		}

		/// <summary>
		/// Looks up the database config, converts the config enums to the management enums, and
		/// asks the management component whether the schema version fits. The config database type
		/// feeds the second SchemaDetails argument and the meta engine feeds the third. Values no
		/// case names stay at None, or at Eml for the message type.
		/// </summary>
		private bool VerifySchemaVersion( string dbGuid )
		{
			Trace.WriteLine( ">>Verify db schema version.", CATEGORY );
			bool retVal = false;
			string guid = dbGuid.ToLower();
			BradaTro.CS.DatabaseType dbType;
			BradaTro.CS.MetaDbEngine metaDbEngine;
			BradaTro.CS.MessageType msgType;
			//lookup the database in CS
			string cfg = GetDBConfig( guid, out dbType, out metaDbEngine, out msgType );
			if(!string.IsNullOrEmpty( cfg ))
			{
				//normalize engine, message and db type
				Store.Management.DatabaseType meta = Store.Management.DatabaseType.None;
				Store.Management.MessageType msg = Store.Management.MessageType.Eml;
				Store.Management.DatabaseType db = Store.Management.DatabaseType.None ;
				switch(msgType)
				{
					case BradaTro.CS.MessageType.Eml:
						msg = Store.Management.MessageType.Eml;
						break;
					case BradaTro.CS.MessageType.IM:
						msg = Store.Management.MessageType.IM;
						break;
				}

				switch( dbType )
				{
					case BradaTro.CS.DatabaseType.MsSql:
						meta = Store.Management.DatabaseType.MsSql;
						break;
					case BradaTro.CS.DatabaseType.FS:
						meta = Store.Management.DatabaseType.FS;
						break;
					case BradaTro.CS.DatabaseType.FireBird:
						meta = Store.Management.DatabaseType.FireBird;
						break;
				}
				switch( metaDbEngine )
				{
					case BradaTro.CS.MetaDbEngine.MsSql:
						db = Store.Management.DatabaseType.MsSql;
						break;
					case BradaTro.CS.MetaDbEngine.FireBird:
						db = Store.Management.DatabaseType.FireBird;
						break;
				}

				// The Suppress scope runs CheckVersion outside any ambient transaction, so the
				// version check never enlists in a transaction the caller may have open.
				using( TransactionScope trans = new TransactionScope( TransactionScopeOption.Suppress ) )
				{
					BradaTro.Store.Management mgmt = BradaTro.Store.Management.CreateInstance();
					Store.Management.SchemaDetails sd = new Store.Management.SchemaDetails( msg, meta, db );
					retVal = mgmt.CheckVersion( cfg, sd );
				}
			}
			Trace.WriteLine( "<<Verify db schema version end.", CATEGORY );
			return retVal;
		}

		/// <summary>
		/// Audit databases are always checked with the fixed details Audit, MsSql and None. A
		/// missing config returns false without calling the management component.
		/// </summary>
		private bool VerifyAuditSchemaVersion( string dbGuid )
		{
			Trace.WriteLine( ">>Verify audit db schema version.", CATEGORY );
			bool retVal = false;
			string guid = dbGuid.ToLower();
			//lookup the database in CS
			string cfg = GetAuditingDBConfig( guid );
			if(!string.IsNullOrEmpty( cfg ))
			{
				using( TransactionScope trans = new TransactionScope( TransactionScopeOption.Suppress ) )
				{
					BradaTro.Store.Management mgmt = BradaTro.Store.Management.CreateInstance();
					Store.Management.SchemaDetails sd = new Store.Management.SchemaDetails(Store.Management.MessageType.Audit, Store.Management.DatabaseType.MsSql, Store.Management.DatabaseType.None);
					retVal = mgmt.CheckVersion( cfg, sd );
				}
			}
			Trace.WriteLine( "<<Verify audit db schema version end.", CATEGORY );
			return retVal;
		}

		/// <summary>
		/// looks up the archive configuration of a database in CS
		/// </summary>
		/// <param name="dbGuid">database guid</param>
		/// <returns>configuration xml, empty if none applies, null if not found or read only</returns>
		private string GetDBConfig( string dbGuid, out BradaTro.CS.DatabaseType dbType,
			out BradaTro.CS.MetaDbEngine dbMetaType, out BradaTro.CS.MessageType msgType )
		{
			// Guids are lowercased on both sides, so the match ignores case, and the first match
			// decides. A read-only database returns null before the meta engine is read, so
			// dbMetaType stays None. MsSql databases with an MsSql meta engine return only the
			// first "Config" element of the archive config. Other MsSql engines and
			// DatabaseType.None return an empty string, and every other type returns the whole
			// archive config xml.
			string guid = dbGuid.ToLower();
			dbType = BradaTro.CS.DatabaseType.None;
			msgType = BradaTro.CS.MessageType.Eml;
			dbMetaType = BradaTro.CS.MetaDbEngine.None;
			BradaTro.CS.CSDatabases csDatabases = null;
			CSHelper.GetCSDatabases( out csDatabases );
			for( int i = 0; i < csDatabases.Databases.Length; i++ )
			{
				if( csDatabases.Databases[i].Guid.ToLower().CompareTo( guid ) == 0 )
				{
					dbType = csDatabases.Databases[i].DatabaseType;
					msgType = csDatabases.Databases[i].MessageType;
					if( csDatabases.Databases[i].ReadOnly )
					{
						Trace.WriteLine( "warning: db[" + guid + "] is set as read-only.", CATEGORY );
						return null;
					}
					dbMetaType = csDatabases.Databases[i].MetaEngine;
					switch( dbType )
					{
						case BradaTro.CS.DatabaseType.MsSql:
							switch( csDatabases.Databases[i].MetaEngine )
							{
								case BradaTro.CS.MetaDbEngine.MsSql:
									XmlDocument configDoc = new XmlDocument();
									// Setting XmlResolver to null stops LoadXml from resolving
									// external resources referenced by the stored config xml.
									configDoc.XmlResolver = null;
									configDoc.LoadXml( csDatabases.Databases[i].ConfigArchive.OuterXml );
									return configDoc.GetElementsByTagName( "Config" )[0].OuterXml;
								default:
									return string.Empty;
							}
						case BradaTro.CS.DatabaseType.None:
							return string.Empty;
						default:
							return csDatabases.Databases[i].ConfigArchive.OuterXml.ToString();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// looks up the configuration of an audit database in CS
		/// </summary>
		/// <param name="dbGuid">database guid</param>
		/// <returns>configuration xml or null if not found</returns>
		private string GetAuditingDBConfig( string dbGuid )
		{
			// Unlike GetDBConfig, this does no read-only check and gives no type details; the
			// first guid match, ignoring case, returns its archive config xml.
			string guid = dbGuid.ToLower();
			BradaTro.CS.CSAuditing csAuditing = null;
			CSHelper.GetCSAuditDatabases( out csAuditing );
			for( int i = 0; i < csAuditing.Databases.Length; i++ )
			{
				if( csAuditing.Databases[i].Guid.ToLower().CompareTo( guid ) == 0 )
				{
					return csAuditing.Databases[i].ConfigArchive.OuterXml.ToString();
				}
			}
			return null;
		}
		#endregion


		#region tags
		/// <summary>
		/// add tag
		/// 	user will add the tag for itself until
		/// 	it will become public tag
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <param name="tagId">tag id</param>
		/// <param name="tag">tag</param>
		/// <returns>the tag id inserted</returns>
		public int AddTag(
			Guid databaseId,
			int? tagId,
			Tag tag,
			string userGuid)
		{
			// Meta is built before the read-only check, so even a refused call is audited with the
			// full meta. A null tagId formats as an empty string.
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"tagId", tagId.ToString(),
				"userGuid", userGuid);

			Trace.WriteLine(String.Format(">>AddTag {0}", meta), CATEGORY);

			// The read-only check runs before the try, so its own audit entry is the only one
			// written. Inside the try, the catch writes the failure entry, and success is audited
			// right before the return, which gives one entry per call.
			if( CSHelper.IsReadOnly(databaseId.ToString()) )
			{
				Trace.WriteLine("<<AddTag - store is marked as read only.", CATEGORY);
				auditHelper.AddAuditEntry("AddTag", false, meta, STORE_READ_ONLY);
				throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
			}

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<AddTag aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}
					
					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					string userGroups = string.Empty;
					long userToken = 0;

					// For "EVERYONE", the subordinate token lookup is skipped: the provider
					// receives token 0 and an empty group list.
					if (userGuid != "EVERYONE")
					{
						AdaToken token = AdaHelper.GetUserTokenFromSubordinates(userGuid, out userGroups);
						userToken = token.ToInt64();
					}
					// Callers in the FullAccess role act through the single full-access token with
					// the flag true; everyone else passes their own tokens with false. Whether
					// distributed transactions apply comes from CSHelper on every call.
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						tagId = dalEmailProvider.AddTag(
							tagId,
							tag,
							userGuid,
							userToken,
							userGroups,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true, CSHelper.AreDistributedXACTEnabled());
					else
						tagId = dalEmailProvider.AddTag(
							tagId,
							tag,
							userGuid,
							userToken,
							userGroups,
							AdaHelper.CurrentUserTokens ,
							false, CSHelper.AreDistributedXACTEnabled() );
					Trace.WriteLine( "<<AddTag tagid: " + tagId + ".", CATEGORY);
					auditHelper.AddAuditEntry("AddTag", true, meta, AuditHelper.FormatMeta("tagId", tagId));
					// The cast throws InvalidOperationException when the provider returns no tag
					// id. That happens inside the try, so it is audited as a failure.
					return (int)tagId;
				}
			}
			catch
			{
				auditHelper.AddAuditEntry("AddTag", false, meta, string.Empty);
				throw;
			}
		}

		/// <summary>
		/// delete tag
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <param name="tagId">tag id to delete</param>
		public void DeleteTag( Guid databaseId, int tagId )
		{
			// Follows the AddTag layout: the read-only refusal is audited before the try, and the
			// finally audits everything else exactly once.
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"tagId", tagId);

			Trace.WriteLine(String.Format(">>DeleteTag {0}", meta), CATEGORY);

			if(CSHelper.IsReadOnly(databaseId.ToString()))
			{
				Trace.WriteLine("<<DeleteTag - store is marked as read only.", CATEGORY);
				auditHelper.AddAuditEntry("DeleteTag", false, meta, STORE_READ_ONLY);
				throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
			}

			bool success = true;
			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<DeleteTag aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						dalEmailProvider.DeleteTag( tagId,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true, CSHelper.AreDistributedXACTEnabled() );
					else
						dalEmailProvider.DeleteTag( tagId,
							AdaHelper.CurrentUserTokens, false, CSHelper.AreDistributedXACTEnabled() );
					Trace.WriteLine( "<<DeleteTag.", CATEGORY );
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("DeleteTage", success, meta, string.Empty);
			}
		}

		/// <summary>
		/// list all tags
		/// </summary>
		/// <param name="databaseId">db quid</param>
		/// <param name="userGuid">filter, can be "EVERYONE"</param>
		/// <returns></returns>
		public Tag[] ListAllTags(
			Guid? databaseId,
			string userGuid,
			TagType tagType,
			out TagsCollection tagCollection)
		{
			// With a null databaseId every configured database is queried; otherwise only the
			// given one. A database whose connection or query fails is traced and skipped, so the
			// call still returns the tags of the others.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"userGuid", userGuid,
				"tagType", tagType.ToString());

			Trace.WriteLine(String.Format(">>ListAllTags {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if(vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
					{
						Trace.WriteLine("<<ListAllTags aborted as shutdown is in progress.", CATEGORY);
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					List<Tag> collectiveTags = new List<Tag>();
					List<string> guidbList = new List<string>();
					IDalEmailProvider dalEmailProvider = null;
					Tag[] tagsArray;
					int[] intArray;

					if(databaseId != null)
						guidbList.Add(databaseId.ToString());
					else
						guidbList = CSHelper.GetDatabaseGuids();

					tagCollection = new TagsCollection();

					foreach( string dbGuid in guidbList )
					{
						//If the database fails, we must log it in the audit trail.
						try
						{
							dalEmailProvider = emailDalFactory.CreateConnection( dbGuid, DataStoreOperation.Browse );
							
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
								tagsArray = dalEmailProvider.ListAllTags(userGuid, tagType,
									new AdaToken[] { AdaHelper.FullAccessToken },
									true, out intArray);
							else
								tagsArray = dalEmailProvider.ListAllTags(userGuid, tagType,
									AdaHelper.CurrentUserTokens, false, out intArray);

							// Tags are merged across databases by Tag equality, so a tag present
							// in several stores appears once in the returned array. tagCollection
							// still keeps each database's own id array and tags.
							for(int x = 0; x < tagsArray.Length; x++)
							{
								if( !collectiveTags.Contains(tagsArray[x]) )
									collectiveTags.Add(tagsArray[x]);
							}
							tagCollection.Add(dbGuid, intArray, tagsArray);
						}
						catch
						{
							Trace.WriteLine("warning: Tag retrieval from database " + dbGuid + " failed.", CATEGORY );
						}
					}

					if(collectiveTags == null)
					{
						Trace.WriteLine("<<ListAllTags returned NULL.", CATEGORY);
					}
					else
					{
						Trace.WriteLine("<<ListAllTags unique tags count: " + collectiveTags.Count + ".", CATEGORY);
						summary = AuditHelper.FormatMeta("tagCount", collectiveTags.Count);
					}

					return collectiveTags.ToArray();
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("ListAllTags", success, meta, summary);
			}
		}

		/// <summary>
		/// Queries every configured database for the user's folders. A failing database is traced
		/// with its exception and skipped. The audit entry is written under the name GetFolderList.
		/// </summary>
		public List<Folder> ListAllFolders(
			string userGuid)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta("userGuid", userGuid);

			Trace.WriteLine(String.Format(">>ListAllFolders {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if(vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
					{
						Trace.WriteLine("<<ListAllFolders aborted as shutdown is in progress.", CATEGORY);
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					List<Folder> collectiveFolders = new List<Folder>();
					List<string> guidbList = new List<string>();
					IDalEmailProvider dalEmailProvider = null;
					Folder[] foldersArray;

					guidbList = CSHelper.GetDatabaseGuids();

					foreach( string dbGuid in guidbList )
					{
						//If the database fails, we must log it in the audit trail.
						try
						{
							dalEmailProvider = emailDalFactory.CreateConnection( dbGuid, DataStoreOperation.Browse );

							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
								foldersArray = dalEmailProvider.ListAllFolders(userGuid,
									new AdaToken[] { AdaHelper.FullAccessToken },
									true);
							else
								foldersArray = dalEmailProvider.ListAllFolders(userGuid,
									AdaHelper.CurrentUserTokens, false);

							for(int x = 0; x < foldersArray.Length; x++)
							{
								if(!collectiveFolders.Contains(foldersArray[x]))
									collectiveFolders.Add(foldersArray[x]);
								else
								{
									// Folders are matched by Folder equality. When two stores hold
									// the same folder, the copy with the later FolderDate replaces
									// the earlier one; if they are equal, the first copy found
									// stays.
									if(collectiveFolders[collectiveFolders.IndexOf(foldersArray[x])].FolderDate < foldersArray[x].FolderDate)
										collectiveFolders[collectiveFolders.IndexOf(foldersArray[x])] = foldersArray[x];
								}
							}
						}
						catch(Exception e)
						{
							Trace.WriteLine("warning: Folder retrieval from database " + dbGuid + " failed.", CATEGORY );
							Trace.WriteLine(e, CATEGORY);
						}
					}

					if(collectiveFolders == null)
					{
						Trace.WriteLine("<<ListAllFolder returned NULL.", CATEGORY);
					}
					else
					{
						Trace.WriteLine("<<ListAllFolders unique folders count: " + collectiveFolders.Count + ".", CATEGORY);
						summary = AuditHelper.FormatMeta("folderCount", collectiveFolders.Count);
					}

					return collectiveFolders;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetFolderList", success, meta, summary);
			}
		}

		/// <summary>
		/// get tag info
		/// </summary>
		/// <param name="databaseId">database guid</param>
		/// <param name="tagId">tag id</param>
		/// <returns>tag</returns>
		public Tag GetTagInfo( Guid databaseId, int tagId )
		{
			// The caller's role decides whether the full-access token or the caller's tokens go to
			// the provider. The tag's ToString output is traced on the way out.
			bool success = true;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId,
				"tagId", tagId);

			Trace.WriteLine(String.Format(">>GetTagInfo {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetTagInfo is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					Tag tag;
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						tag =
							dalEmailProvider.GetTagInfo( tagId,
								new AdaToken[] {AdaHelper.FullAccessToken} ,
								true );
					else
						tag =
							dalEmailProvider.GetTagInfo( tagId, AdaHelper.CurrentUserTokens, false );
					Trace.WriteLine( "<<GetTagInfo " + tag.ToString(), CATEGORY);
					return tag;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetTagInfo", success, meta, string.Empty);
			}
		}

		/// <summary>
		/// assigns tag
		/// </summary>
		/// <param name="databaseId">database guid</param>
		/// <param name="messageId">id</param>
		/// <param name="tagId">tag id</param>
		public void AssignTag( Guid databaseId, int messageId, int tagId )
		{
			// The provider takes tagId before messageId, the reverse of this method's parameter
			// order.
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"message", messageId,
				"tagId", tagId);

			Trace.WriteLine(String.Format(">>AssignTag {0}", meta), CATEGORY);

			if(CSHelper.IsReadOnly(databaseId.ToString()))
			{
				Trace.WriteLine("<<AssignTag - store is marked as read only.", CATEGORY);
				auditHelper.AddAuditEntry("AssignTag", false, meta, STORE_READ_ONLY);
				throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
			}

			bool success = true;
			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<AssignTag is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						dalEmailProvider.AssignTag( tagId, messageId,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true, CSHelper.AreDistributedXACTEnabled() );
					else
						dalEmailProvider.AssignTag( tagId, messageId,
							AdaHelper.CurrentUserTokens, false, CSHelper.AreDistributedXACTEnabled() );
					Trace.WriteLine( "<<AssignTag.", CATEGORY );
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("AssignTag", success, meta, string.Empty);
			}
		}

		/// <summary>
		/// remove tag
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <param name="messageId">msg id</param>
		/// <param name="tagId">tag id</param>
		public void RemoveTag( Guid databaseId, int messageId, int tagId )
		{
			// Mirrors AssignTag, including the reversed tagId and messageId order in the provider
			// call.
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"message", messageId,
				"tagId", tagId);

			Trace.WriteLine(String.Format(">>RemoveTag {0}", meta), CATEGORY);

			if(CSHelper.IsReadOnly(databaseId.ToString()))
			{
				Trace.WriteLine("<<RemoveTag - store is marked as read only.", CATEGORY);
				auditHelper.AddAuditEntry("RemoveTag", false, meta, STORE_READ_ONLY);
				throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
			}

			bool success = true;
			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<RemoveTag is abort as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						dalEmailProvider.RemoveTag( tagId, messageId,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true, CSHelper.AreDistributedXACTEnabled() );
					else
						dalEmailProvider.RemoveTag( tagId, messageId,
							AdaHelper.CurrentUserTokens, false, CSHelper.AreDistributedXACTEnabled() );
					Trace.WriteLine( "<<RemoveTag.", CATEGORY );
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("RemoveTag", success, meta, string.Empty);
			}
		}

		/// <summary>
		/// Lists all tags set to a message
		/// </summary>
		/// <param name="databaseId"></param>
		/// <param name="messageId"></param>
		/// <returns>Tag[]</returns>
		public Tag[] GetTags( Guid databaseId, int messageId, string userGuid, out int[] idList )
		{
			// idList comes straight from the provider. When the tags are null, the summary stays
			// empty, but the call is still audited as a success.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"message", messageId,
				"userGuid", userGuid);

			Trace.WriteLine(String.Format(">>GetTags {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetTags is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					Tag[] tags;
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
						tags = dalEmailProvider.GetTags( messageId, userGuid,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true, out idList
						);
					else
						tags = dalEmailProvider.GetTags( messageId, userGuid,
							AdaHelper.CurrentUserTokens, false, out idList
						);

					if( tags == null )
					{
						Trace.WriteLine( "<<GetTags returned NULL tags.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<GetTags returned " + tags.Length + " tags.", CATEGORY );
						summary = AuditHelper.FormatMeta("tags", tags.Length);
					}

					return tags;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetTags", success, meta, summary);
			}
		}

		/// <summary>
		/// set message not to be spam
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <param name="messageId">message id</param>
		/// <param name="spamTagId">spam tag id</param>
		public void SetMessageNotSpam( Guid databaseId, int messageId, int spamTagId )
		{
			// success takes the mapper's return value, so a false result is audited as a failure
			// even though no exception is thrown. The mapper receives the factory and opens its
			// own connection.
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"message", messageId,
				"spamTagId", spamTagId);

			Trace.WriteLine(String.Format(">>SetMessageNotSpam {0}", meta), CATEGORY);

			if(CSHelper.IsReadOnly(databaseId.ToString()))
			{
				Trace.WriteLine("<<SetMessageNotSpam - store is marked as read only.", CATEGORY);
				auditHelper.AddAuditEntry("SetMessageNotSpam", false, meta, STORE_READ_ONLY);
				throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
			}

			bool success = true;
			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<SetMessageNotSpam is abort as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					success = emailMapper.SetMessageNotSpam(
						databaseId, messageId, spamTagId, emailDalFactory );
					Trace.WriteLine( "<<SetMessageNotSpam.", CATEGORY );
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("SetMessageNotSpam", success, meta, string.Empty);
			}
		}
		#endregion


		#region get messages
		public ResultSet GetBulkDetailedMessages(
			Guid databaseId, string userId,
			ref Cookie cookie,
			DateTime? startDate, DateTime? endDate, int maxCount)
		{
			// No cookie reads from the start to the end: a cookie with neither bound set, whose end
			// the mapper sets to the latest change; it goes back to the caller like any other.
			if( cookie == null )
				cookie = new Cookie();

			// Meta is built from the cookie before the mapper updates it, while the summary reads
			// the updated timestamps. The audit entry therefore shows the cookie both before and
			// after the call.
			bool success = true;
			string summary = string.Empty;
			string meta = string.Format(
				"db: {0}; cookie: [{1}, {2}]; startDate: {3}; endDate: {4}; maxCount: {5}; userId: {6}",
				databaseId.ToString(),
				cookie.Number.ToString(),
				cookie.LocalTimestamp.ToString(),
				startDate,
				endDate,
				maxCount,
				userId);

			Trace.WriteLine(String.Format(">>GetBulkDetailedMessages {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBulkDetailsMessages is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					ResultSet rs = emailMapper.GetDetailedMessages(
						dalEmailProvider, userId, ref cookie, startDate, endDate, maxCount);

					// A null result set or a null NewMessages array is reported as 0 new messages.
					summary = string.Format(
						"cookie: [{0}, {1}]; newMessages: {2}]",
						cookie.GetTimestamp(),cookie.GetLocalTimestamp(),
						rs == null || rs.NewMessages == null
							? 0 : rs.NewMessages.Length);

					Trace.WriteLine(String.Format(
						"<<GetBulkDetailedMessages {0}", summary), CATEGORY);

					return rs;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBulkDetailedMessages", success, meta, summary, true );
			}
		}

        /// <summary>
        /// use st/et or startTS
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="userId"></param>
        /// <param name="start"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
		public ResultSet GetBulkDetailedMessages(
			Guid databaseId, string userId,
			long start, int maxCount)
		{
			// The lookback window comes from the TransactionIDTimeframe app setting. A missing,
			// unparsable or non-positive value gives 30: "abc" parses to 0 and "-5" fails the
			// check, so both become 30, while "45" stays 45.
			bool success = true;
			string summary = string.Empty;

            //get timeframe factor depending on dbid
            int txIdTimeFrame = 0;
            int.TryParse(System.Configuration.ConfigurationManager.AppSettings["TransactionIDTimeframe"], out txIdTimeFrame);
            if (txIdTimeFrame <= 0)
                txIdTimeFrame = 30; //go back.
            
            Trace.WriteLine(String.Format("Transaction ID timeframe: {0} minutes", txIdTimeFrame), CATEGORY);

			string meta = string.Format(
				"db: {0}; start: {1}; txIdTimeFrame: {2}; maxCount: {3}",
				databaseId.ToString(),
				start,
                txIdTimeFrame,
				maxCount);


            Trace.WriteLine(String.Format(">>GetBulkDetailedMessages (Normal -) {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBulkDetailsMessages is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
                    // This overload passes no start or end date, so only the start value, the
                    // window and maxCount narrow the result.
                    ResultSet rs = emailMapper.GetDetailedMessages(dalEmailProvider, userId, start, null, null, txIdTimeFrame, maxCount);

					summary = string.Format(
						"newMessages: {0}; tagUpdates: {1}; deletedMessages: {2}]",
						rs.NewMessages == null ? 0 : rs.NewMessages.Length,
						rs.TagUpdates == null ? 0 : rs.TagUpdates.Length,
						rs.DeletedMessages == null ? 0 : rs.DeletedMessages.Length);

					Trace.WriteLine(String.Format(
						"<<GetBulkDetailedMessages {0}", summary), CATEGORY);

					return rs;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBulkDetailedMessages", success, meta, summary, true );
			}
		}

        /// <summary>
        /// use startdate, enddate or startTS
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="userId"></param>
        /// <param name="startTS"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
		public ResultSet GetBulkDetailedMessages(
			Guid databaseId, string userId,
			long startTS,
			DateTime? startDate, DateTime? endDate,
			int maxCount)
		{
			// Same window rule as the overload above. Absent dates are formatted as "n/a" in meta
			// and passed on as null.
			bool success = true;
			string summary = string.Empty;

            //get timeframe factor depending on dbid
            int txIdTimeFrame = 0;
            int.TryParse(System.Configuration.ConfigurationManager.AppSettings["TransactionIDTimeframe"], out txIdTimeFrame);
            if (txIdTimeFrame <= 0)
                txIdTimeFrame = 30; //go back.
            
            Trace.WriteLine(String.Format("Transaction ID timeframe: {0} minutes", txIdTimeFrame), CATEGORY);

			string meta = string.Format(
				"db: {0}; start: {1}; txIdTimeFrame: {2}; startDate: {3}; endDate: {4}; maxCount: {5}",
				databaseId.ToString(),
				startTS,
                txIdTimeFrame,
				startDate.HasValue ? startDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "n/a",
				endDate.HasValue ? endDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "n/a",
				maxCount);

            Trace.WriteLine(String.Format(">>GetBulkDetailedMessages (Normal) {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBulkDetailsMessages is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					ResultSet rs = emailMapper.GetDetailedMessages(dalEmailProvider, userId, startTS, startDate, endDate, txIdTimeFrame, maxCount);

					summary = string.Format(
						"newMessages: {0}; tagUpdates: {1}; deletedMessages: {2}]",
						rs.NewMessages == null ? 0 : rs.NewMessages.Length,
						rs.TagUpdates == null ? 0 : rs.TagUpdates.Length,
						rs.DeletedMessages == null ? 0 : rs.DeletedMessages.Length);

					Trace.WriteLine(String.Format(
						"<<GetBulkDetailedMessages {0}", summary), CATEGORY);

					return rs;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBulkDetailedMessages", success, meta, summary, true );
			}
		}

		/// <summary>
		/// Gets multiple messages data as subject, from, to, etc. based on the message ids
		/// </summary>
		/// <param name="databaseId"></param>
		/// <param name="messageIds"></param>
		/// <returns></returns>
		public DetailedMessage[] GetBulkDetailedMessages( Guid databaseId, int[] messageIds )
		{
			// messageIds.Length is read while meta is built, before the try, so messageIds must
			// not be null.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageIds", messageIds.Length);

			Trace.WriteLine(String.Format(">>GetBulkDetailedMessages {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBulkDetailedMessages is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					DetailedMessage[] msgs = emailMapper.GetDetailedMessages(dalEmailProvider, messageIds);

					if( msgs == null )
					{
						Trace.WriteLine( "<<GetBulkDetailedMessages returned no messages.", CATEGORY );
						summary = AuditHelper.FormatMeta("messages", "0");
					}
					else
					{
						Trace.WriteLine( "<<GetBulkDetailedMessages returned " + msgs.Length + " messages.", CATEGORY );
						summary = AuditHelper.FormatMeta("messages", msgs.Length);
					}

					return msgs;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBulkDetailedMessages", success, meta, summary, true );
			}
		}

		/// <summary>
		/// totalRows is set to 0 before the try, so the out value has a defined start even when the
		/// call fails; on success it is the mapper's count.
		/// </summary>
		public SimpleMessage[] GetFolderMessages(
			Guid databaseId, string userGuid, string folderId, SortColumn sortColumn,
			int startRowIndex, int maxRows,
			out int totalRows)
		{
			bool success = true;
			totalRows = 0;
			string summary = string.Empty;

			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"folderId", folderId,
				"userGuid", userGuid,
				"startRow", startRowIndex,
				"maxRows", maxRows);

			Trace.WriteLine(String.Format(">>GetFolderMessages {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetFolderMessages is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					SimpleMessage[] msgs = null;
					IDalEmailProvider dalEmailProvider = null;

					dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					msgs = emailMapper.GetFolderMessages(dalEmailProvider, databaseId, userGuid, folderId, sortColumn, startRowIndex, maxRows, out totalRows);

					if( msgs == null )
					{
						Trace.WriteLine( "<<GetFolderMessages returned no messages.", CATEGORY );
						summary = AuditHelper.FormatMeta("messages", "0");
					}
					else
					{
						Trace.WriteLine( "<<GetFolderMessages returned " + msgs.Length + " messages.", CATEGORY );
						summary = AuditHelper.FormatMeta("messages", msgs.Length);
					}

					return msgs;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetFolderMessages", success, meta, summary, true );
			}
		}

		/// <summary>
		/// get a message object
		/// unlike GetDetailedMessage, this function only
		/// retrieves basic dta as warnings, attachments,
		/// charsets and other stats
		/// </summary>
		/// <param name="databaseId">database id</param>
		/// <param name="messageId">database message id</param>
		/// <returns>a message object</returns>
		public Message GetMessage( Guid databaseId, int messageId )
		{
			// The message's Internet message id goes into the audit summary.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"message", messageId);

			Trace.WriteLine(String.Format(">>GetMessage {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessage is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					Message msg = emailMapper.Load(dalEmailProvider, messageId);
					Trace.WriteLine( "<<GetMessage [" + msg.MessageId + ", " + msg.InetMessageId + "].", CATEGORY );
					summary = AuditHelper.FormatMeta("inetId", msg.InetMessageId);

					return msg;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessage", success, meta, summary);
			}
		}
        
		/// <summary>
		/// The FullAccess demand is checked before the body runs. Unlike GetMessagesDS, this calls
		/// the provider directly, filters by AdaHelper.CurrentUserGuid and always uses the
		/// full-access token.
		/// </summary>
		[PrincipalPermission( SecurityAction.Demand, Role = "FullAccess")]
		public MessageDataSet GetMessagesDSAll(
			Guid databaseId,
			int threadId,
			string threadIndex,
			TagType tagType, // per mailbox
			string tagName)  // used if TagType == FOLDER
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"threadID", threadId,
				"threadIndex", threadIndex,
				"tagType", tagType,
				"tagName", tagName);

			Trace.WriteLine(String.Format(">>GetMessagesDSAll {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessagesDSAll is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessageDataSet msgDS = dalEmailProvider.GetMessagesDS(
						threadId, threadIndex,
						AdaHelper.CurrentUserGuid, // filter
						tagType, tagName, // filters
						AdaHelper.FullAccessToken
					);


					// Parent links are computed here only while threadMaintenance is false.
					if (!threadMaintenance)
						BuildConversation(ref msgDS);

					Trace.WriteLine( "<<GetMessagesDSAll row count: " + msgDS.MessageDataTable.Rows.Count + ".", CATEGORY);
					summary = AuditHelper.FormatMeta("rowCount", msgDS.MessageDataTable.Rows.Count);

					return msgDS;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessagesDSAll", success, meta, summary);
			}
		}

		/// <summary>
		/// Goes through the mapper with an explicit list of user guids. usersGuids.Length is read
		/// for meta before the try, so the array must not be null.
		/// </summary>
		public MessageDataSet GetMessagesDS(
			Guid databaseId,
			int threadId,
			string threadIndex,
			TagType tagType,  // per mailbox
			string tagName,   // used if TagType == FOLDER
			string[] usersGuids)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"threadID", threadId,
				"threadIndex", threadIndex,
				"tagType", tagType,
				"tagName", tagName,
				"users", usersGuids.Length);

			Trace.WriteLine(String.Format(">>GetMessagesDS {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessagesDS is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessageDataSet msgDS = emailMapper.GetMessagesDS(
						dalEmailProvider,
						threadId, threadIndex,
						tagType, tagName,
						usersGuids);

					if( !threadMaintenance )
						BuildConversation(ref msgDS);

					Trace.WriteLine( "<<GetMessagesDS row count: " + msgDS.MessageDataTable.Rows.Count + ".", CATEGORY);
					summary = AuditHelper.FormatMeta("rowCount", msgDS.MessageDataTable.Rows.Count);

					return msgDS;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessagesDS", success, meta, summary);
			}
		}

		/// <summary>
		/// get messages count across all dbs
		/// for all users
		/// </summary>
		/// <param name="databaseId"></param>
		/// <returns></returns>
		[PrincipalPermission( SecurityAction.Demand, Role = "Administrator" )]
		[PrincipalPermission( SecurityAction.Demand, Role = "FullAccess" )]
		public MessagesCount[] GetMessageCountAll( Guid databaseId )
		{
			// Counts come from emailMapper.GetMessagesCountAll for the single given database. A
			// null result is audited as count 0.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta("db", databaseId.ToString());
			Trace.WriteLine(String.Format(">>GetMessageCountAll {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessageCountAll is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessagesCount[] count = emailMapper.GetMessagesCountAll( dalEmailProvider );

					if( count == null )
					{
						Trace.WriteLine( "<<GetMessageCountAll returned [NULL] entries.", CATEGORY );
						summary = AuditHelper.FormatMeta("count", "0");
					}
					else
					{
						Trace.WriteLine( "<<GetMessageCountAll returned [" + count.Length + "] entries.", CATEGORY );
						summary = AuditHelper.FormatMeta("count", count.Length);
					}

					return count;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessageCountAll", success, meta, summary);
			}
		}
        /// <summary>
        /// Method to edit to be used by scripts
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="users"></param>
        /// <returns></returns>
		public MessagesCount[] GetMessagesCount( Guid databaseId, string[] users )
		{
			// users.Length is read for meta before the try, so users must not be null.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"users", users.Length);

			Trace.WriteLine(String.Format(">>GetMessagesCount {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessagesCount is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessagesCount[] count = emailMapper.GetMessageCount(dalEmailProvider, users);

					if( count == null )
					{
						Trace.WriteLine( "<<GetMessagesCount returned [NULL] entries.", CATEGORY );
						summary = AuditHelper.FormatMeta("count", "0");
					}
					else
					{
						Trace.WriteLine( "<<GetMessagesCount returned [" + count.Length + "] entries.", CATEGORY );
						summary = AuditHelper.FormatMeta("count", count.Length);
					}

					return count;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessagesCount", success, meta, summary);
			}
		}

		/// <summary>
		/// Returns one count for the email and user pair instead of an array, and audits that
		/// number.
		/// </summary>
		public int GetMessagesCount(
			Guid databaseId, string email, string user )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"email", email,
				"user", user);

			Trace.WriteLine(String.Format(">>GetMessagesCount {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetMessagesCount is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					int count = emailMapper.GetMessageCount( dalEmailProvider,
						email, user);

					Trace.WriteLine( string.Format( "<<GetMessagesCount: {0}.", count ), CATEGORY );
					summary = AuditHelper.FormatMeta("count", count);

					return count;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetMessagesCount", success, meta, summary);
			}
		}
		#endregion

		#region get source
		/// <summary>
		/// Callers read the source in chunks: the mapper fills the buffer from offset and updates
		/// size by reference. The source metadata is handed back only with the offset 0 chunk, so
		/// it arrives once per read sequence.
		/// </summary>
		public byte[] GetSourceStream(Guid databaseId, int messageId,
			int offset, ref int size, out Store.Dal.Elements.Email.Source source)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId,
				"offset", offset,
				"size", size);

			Trace.WriteLine(String.Format(">>GetSourceStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetSourceStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					byte[] buffer = emailMapper.GetSourceStream( dalEmailProvider, messageId, offset, ref size, out source);
					if(offset > 0) //if we do more than once, the source will be null after offset 0
						source = null;

					if( buffer == null )
					{
						Trace.WriteLine( "<<GetSourceStream returned NULL as buffer.", CATEGORY );
						summary = "returned no data";
					}
					else
					{
						Trace.WriteLine( "<<GetSourceStream returned buffer of size " + buffer.Length + ".", CATEGORY );
						summary = AuditHelper.FormatMeta("buffer", buffer.Length);
					}

					return buffer;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetSourceStream", success, meta, summary, true );
			}
		}

		/// <summary>
		/// MSG requests are converted from stored EML through temp files under the TempPath
		/// setting. EML and any other format go to the plain chunked overload.
		/// </summary>
		public byte[] GetSourceStream(Guid databaseId, int messageId,
			int offset, ref int size, MessageFormat messageFormat,
			out Store.Dal.Elements.Email.Source source)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId,
				"offset", offset,
				"size", size,
				"messageFormat", messageFormat);

			Trace.WriteLine(String.Format(">>GetSourceStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetSourceStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					switch( messageFormat )
					{
						case MessageFormat.msg:
						{
							// source stays null unless the decompressed source is read or, on a
							// cached conversion, the offset is 0.
							source = null;
							byte[] buffer = new byte[0];
							string tmpFile = Path.GetFullPath(
								Path.Combine(
									ConfigurationManager.AppSettings["TempPath"],
									string.Format("{0}_{1}.{2}",
										databaseId.ToString(), messageId.ToString(),
										EML_TEMP_FILE_EXT)
								)
							);

							string convFile = Path.ChangeExtension( tmpFile, MSG_TEMP_FILE_EXT );
							// use ReadWrite instead of Read to avoid "access denied" on file existence checking
							string lockFile = Path.ChangeExtension( tmpFile, LOCK_TEMP_FILE_EXT );
							// The lock file is created with CreateNew, FileShare.None and
							// DeleteOnClose. A second request for the same message while it is
							// held fails to open it, which surfaces as SourceRetrievalError. The
							// lock file disappears when the using block ends.
							using( FileStream fileLock = new FileStream( lockFile, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 8, FileOptions.DeleteOnClose ) )
							{
								// Conversion runs only when no converted file exists, so later
								// chunk calls for the same message reuse the file produced by the
								// first call.
								if( !File.Exists( convFile ) )
								{
									try
									{
										// CreateNew fails if a stale raw dump exists. The finally
										// deletes that file anyway, so the next attempt can create
										// it again.
										using( FileStream fs = new FileStream( tmpFile, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None ) )
										{
											using( Stream MIMEStream = GetDecompressedSourceStream( databaseId, messageId, out source ) )
											{
												MIMEStream.Position = 0;

												byte[] bMIME = new byte[0x14000];
												int read = 0;
												// The source is copied in buffer-sized blocks until
												// Read returns 0; the final zero-length write is
												// harmless.
												do
												{
													read = MIMEStream.Read( bMIME, 0, bMIME.Length );
													fs.Write( bMIME, 0, read );
												}
												while( read > 0 );
												bMIME = null;
											}
										}

										// convert source to MSG
										Trace.WriteLine( "  GetSourceStream: convert to eml", CATEGORY );

										// The first conversion also creates and initializes the
										// MAPI converter through MAPIMailConverter.
										MAPIMailConverter.ConvertEmlToMsg( tmpFile, convFile );
									}
									finally
									{
										File.Delete( tmpFile ); // delete lts file in any case
									}
								}
								else
								{
									if( offset == 0 ) // only first time
									{
										// also need the source to get MetaData for the converted MSG
										Trace.WriteLine( "  GetSourceStream: get source meta from backend", CATEGORY );
										// With a cached conversion, metadata is fetched only for
										// offset 0, through the chunked overload with size 0. That
										// nested call does its own VSS check and writes its own
										// audit entry.
										int skip = 0;
										GetSourceStream( databaseId, messageId, 0, ref skip, out source );
									}
								}

								// get data from converted MSG file

								bool eot = false;

								using( FileStream MSGStream = new FileStream( convFile, FileMode.Open, FileAccess.Read, FileShare.Read) )
								{
									// The buffer always has the requested length, and size ends up
									// as the total MSG length, not the number of bytes read. For a
									// 1000 byte file, offset 800 and size 500, the buffer holds
									// 200 bytes in a 500 byte array, size returns 1000, and the
									// next ReadByte returns -1.
									buffer = new byte[size];
									MSGStream.Position = offset;
									size = MSGStream.Read( buffer, 0, buffer.Length );
									size = (int)MSGStream.Length; // total size

									eot = MSGStream.ReadByte() == -1;
								}

								if( eot )
								{
									// The converted file is removed once a read reaches its end,
									// so a later request for the same message converts again.
									File.Delete( convFile); // delete temp file after last read
								}
							}

							if( buffer == null )
							{
								Trace.WriteLine( "<<GetSourceStream returned NULL as buffer.", CATEGORY );
								summary = "returned no data";
							}
							else
							{
								Trace.WriteLine( "<<GetSourceStream returned buffer of size " + buffer.Length + ".", CATEGORY );
								summary = AuditHelper.FormatMeta("buffer", buffer.Length);
							}

							return buffer;
						}
						case MessageFormat.eml:
						default:
						{
							// This delegate writes its own audit entry, and the finally here
							// writes a second one for the same call.
							return GetSourceStream( databaseId, messageId, offset, ref size, out source );
						}
					}
				}
			}
			catch( DataStoreCoreException )
			{
				// DataStoreCoreException passes through unchanged. Any other failure, including a
				// file or MAPI error, is wrapped as SourceRetrievalError with the original as
				// inner exception.
				throw; // already handled
			}
			catch( Exception e  )
			{
				success = false;
				throw new DataStoreCoreException( CoreError.SourceRetrievalError, e );
			}
			finally
			{
				auditHelper.AddAuditEntry("GetSourceStream", success, meta, summary, true );
			}
		}

		/// <summary>
		/// Passes false for decompress, so the stream is the source in the form the mapper returns
		/// without decompression.
		/// </summary>
		public Stream GetSourceStream( Guid databaseId, int messageId, out Store.Dal.Elements.Email.Source source )
		{
			bool success = true;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId);

			Trace.WriteLine(String.Format(">>GetSourceStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetSourceStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					Stream sourceStream = emailMapper.GetSourceStream( dalEmailProvider, messageId, false, out source );

					if( sourceStream == null )
					{
						Trace.WriteLine( "<<GetSourceStream returned NULL as stream", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<GetSourceStream.", CATEGORY );
					}
					return sourceStream;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetSourceStream", success, meta, string.Empty);
			}
		}

		/// <summary>
		/// Same as the raw stream overload but with decompress true. The MSG branch above reads
		/// this stream and disposes it when done.
		/// </summary>
		public Stream GetDecompressedSourceStream( Guid databaseId, int messageId,
			out Store.Dal.Elements.Email.Source source )
		{
			bool success = true;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId);

			Trace.WriteLine(String.Format(">>GetDecompressedSourceStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetDecompressedSourceStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );
					Stream sourceStream = emailMapper.GetSourceStream( dalEmailProvider, messageId, true, out source );
					if( sourceStream == null )
					{
						Trace.WriteLine( "<<GetDecompressedSourceStream returned NULL as stream", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<GetDecompressedSourceStream.", CATEGORY );
					}

					return sourceStream;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetDecompressedSourceStream", success, meta, string.Empty);
			}
		}
		#endregion


		#region get body
		public byte[] GetBodyStream( Guid databaseId, int messageId,
			int offset, ref int size, out Store.Dal.Elements.Email.Body body )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId,
				"offset", offset,
				"size", size);

			Trace.WriteLine(String.Format(">>GetBodyStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBodyStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					// origSize keeps the requested chunk size, because the mapper may set size to
					// 0 when it holds no stored body for the message.
					int origSize = size;
					byte[] buffer = emailMapper.GetBodyStream( dalEmailProvider, messageId, offset, ref size, out body);

					// The cache fallback applies only to non-text bodies for which the mapper
					// returned size 0. The requested size is restored, the source is cached if it
					// is missing, and the chunk comes from the body the cache extracts.
					if( !( body != null && body.Type == BodyType.Txt ) )
					{
						if( size == 0 )
						{
							Trace.WriteLine(" Getting body from source", CATEGORY);
							size = origSize;

							if( !emailSourceCache.Contains( databaseId.ToString(), messageId ) )
							{
								AddSourceToCache( databaseId, messageId );
							}
							buffer = emailSourceCache.GetBody( databaseId.ToString(), messageId,
								offset, ref size );
						}
					}

					if( offset > 0 )
						body = null;	// so previous version will be compatible
					// while farseer reads the data

					if( buffer == null )
					{
						Trace.WriteLine( "<<GetBodyStream returned NULL as buffer.", CATEGORY );
						summary = "no data";
					}
					else
					{
						Trace.WriteLine( "<<GetBodyStream returned buffer of size " + buffer.Length + ".", CATEGORY );
						summary = AuditHelper.FormatMeta("buffer", buffer.Length);
					}

					return buffer;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBodyStream", success, meta, summary, true );
			}
		}

		public Stream GetBodyStream( Guid databaseId, int messageId, out Store.Dal.Elements.Email.Body body )
		{
			bool success = true;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId);

			Trace.WriteLine(String.Format(">>GetBodyStream {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetBodyStream is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					// Same fallback as the chunked overload: a null stream for a non-text body is
					// replaced by the body held in the source cache.
					Stream bodyStream = emailMapper.GetBodyStream( dalEmailProvider, messageId, out body );

					if( !( body != null && body.Type == BodyType.Txt ) )
					{
						if( bodyStream == null )
						{
							Trace.WriteLine(" Getting body from source", CATEGORY);
							bool cached = emailSourceCache.Contains( databaseId.ToString(), messageId );
							Trace.WriteLine("Is source present in cache? " + cached, CATEGORY);
							if( !cached )
							{
								AddSourceToCache( databaseId, messageId );
							}
							bodyStream = emailSourceCache.GetBody( databaseId.ToString(), messageId );
						}
					}

					if( bodyStream == null )
					{
						Trace.WriteLine( "<<GetBodyStream returned NULL as stream", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<GetBodyStream.", CATEGORY );
					}
					return bodyStream;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetBodyStream", success, meta, string.Empty, true );
			}
		}
		#endregion

		#region get headers
		public string GetInternetHeaders( Guid databaseId, int messageId)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId);

			Trace.WriteLine(String.Format(">>GetInternetHeaders {0}", meta), CATEGORY);

			// Headers always come from the source cache. The VSS check and the source load run
			// only when the message is not cached yet. A cached message is served even during
			// shutdown.
			try
			{
				// for this specific function
				// the cache is always required
				if( !emailSourceCache.Contains( databaseId.ToString(), messageId ) )
				{
					using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
					{
						if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
						{
							Trace.WriteLine( "<<GetInternetHeaders is aborted as shutdown is in progress.", CATEGORY );
							throw new DataStoreCoreException(CoreError.ShutdownInProgress);
						}
						AddSourceToCache( databaseId, messageId );
					}
				}

				string headers = emailSourceCache.GetInternetHeader( databaseId.ToString(), messageId );
				Trace.WriteLine( "<<GetInternetHeaders returned with length " + headers.Length + ".", CATEGORY );
				summary = AuditHelper.FormatMeta("headerLength", headers.Length);

				return headers;
			}
			catch( DataStoreCoreException )
			{
				success = false;
				throw;
			}
			catch( Exception e )
			{
				success = false;
				Trace.WriteLine(
					"error: GetInternetHeaders() - " + e.Message,
					CATEGORY
				);

				// Failures other than DataStoreCoreException, such as a null header string, are
				// traced and wrapped in a DataStoreCoreException with a fixed message.
				throw new DataStoreCoreException( "Failed to retrieve internet headers", e );
			}
			finally
			{
				auditHelper.AddAuditEntry("GetInternetHeaders", success, meta, summary);
			}
		}
		#endregion

		#region get attachment
        /// <summary>
        /// Get an attachment stream back from the archive, this is used by farseer (not FTW) when viewing with IE
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="messageId"></param>
        /// <param name="attachmentId"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
		public byte[] GetAttachmentStream( Guid databaseId, int messageId,
			int attachmentId, int offset, ref int size, out string filename )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"messageId", messageId,
				"attachmentId", attachmentId,
				"offset", offset,
				"size", size);

			Trace.WriteLine(String.Format(">>GetAttachmentStream {0}", meta), CATEGORY);

			// The cache is filled in two steps: the source first, then the attachment names
			// whenever the cache reports zero attachments. A message with no attachments therefore
			// reloads its names on every call.
			try
			{
				if( !emailSourceCache.Contains( databaseId.ToString(), messageId ) )
				{
					using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
					{
						if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
						{
							Trace.WriteLine( "<<GetAttachmentStream is aborted as shutdown is in progress.", CATEGORY );
							throw new DataStoreCoreException(CoreError.ShutdownInProgress);
						}
						AddSourceToCache( databaseId, messageId );
					}
				}

				if( emailSourceCache.AttachmentCount( databaseId.ToString(), messageId ) == 0 )
				{
					using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
					{
						if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
						{
							Trace.WriteLine( "<<GetAttachmentStream is aborted as shutdown is in progress.", CATEGORY );
							throw new DataStoreCoreException(CoreError.ShutdownInProgress);
						}
						AddAttachmentsToCache( databaseId, messageId );
					}
				}

				// The cache returns the chunk and the attachment's file name and updates size by
				// reference. A null buffer or name is audited as "NULL" or "N/A".
				byte[] value = emailSourceCache.GetAttachment(
					databaseId.ToString(), messageId,
					attachmentId,
					offset, ref size, out filename );
				summary = AuditHelper.FormatMeta(
					"buffer", value == null ? "NULL" : value.Length.ToString(),
					"size", size,
					"filename", filename == null ? "N/A" : filename);
				Trace.WriteLine( string.Format( "<<GetAttachmentStream {0}", summary ), CATEGORY );
				return value;
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetAttachmentStream", success, meta, summary, true );
			}
		}

		public MessageThread[] GetThreads(
			Guid databaseId, int pageNo, int count, string[] usersGuids, out int total )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"pageNo", pageNo,
				"count", count,
				"userGuids", usersGuids.Length);

			Trace.WriteLine(String.Format(">>GetThreads {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetThreads is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					// total is set to 0 before the mapper call, then set again through the
					// mapper's out argument. usersGuids.Length is read for meta before the try, so
					// the array must not be null.
					total = 0;
					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessageThread[] messageThreads = emailMapper.GetThreads(
						dalEmailProvider, pageNo, count, usersGuids, out total);

					if( messageThreads == null )
					{
						summary = AuditHelper.FormatMeta("messageThreads", "0");
						Trace.WriteLine( "<<GetThreads returned [NULL] entries.", CATEGORY );
					}
					else
					{
						summary = AuditHelper.FormatMeta("messageThreads", messageThreads.Length);
						Trace.WriteLine( "<<GetThreads returned " + messageThreads.Length + " entries.", CATEGORY );
					}

					return messageThreads;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetThreads", success, meta, summary);
			}
		}

		/// <summary>
		/// Same as GetThreads without a user filter. The FullAccess demand is checked before the
		/// body runs.
		/// </summary>
		[PrincipalPermission( SecurityAction.Demand, Role = "FullAccess" )]
		public MessageThread[] GetThreadsAll(
			Guid databaseId, int pageNo, int count, out int total )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString(),
				"pageNo", pageNo,
				"count", count);

			Trace.WriteLine(String.Format(">>GetThreadsAll {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetThreadsAll is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					total = 0;
					IDalEmailProvider dalEmailProvider =
						emailDalFactory.CreateConnection( databaseId.ToString(), DataStoreOperation.Browse );

					MessageThread[] messageThreads = emailMapper.GetThreadsAll(
						dalEmailProvider, pageNo, count, out total);

					if( messageThreads == null )
					{
						summary = AuditHelper.FormatMeta("messageThreads", "0");
						Trace.WriteLine( "<<GetThreadsAll returned [NULL] entries.", CATEGORY );
					}
					else
					{
						summary = AuditHelper.FormatMeta("messageThreads", messageThreads.Length);
						Trace.WriteLine( "<<GetThreadsAll returned " + messageThreads.Length + " entries.", CATEGORY );
					}

					return messageThreads;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetThreadsAll", success, meta, summary);
			}
		}
		#endregion


		#region get users
		/// <summary>
		/// get all users in the DB
		/// </summary>
		/// <returns>users</returns>
		[PrincipalPermission( SecurityAction.Demand, Role = "FullAccess" )]
		[PrincipalPermission( SecurityAction.Demand, Role = "Administrator" )]
		public User[] GetAllUsers( Guid? databaseId )
		{
			// Every database is queried with the full-access token, whatever the caller's tokens.
			// Users are merged by User equality, null arrays are skipped, and a failing database
			// is traced and skipped.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", databaseId.ToString());

			Trace.WriteLine(String.Format(">>GetAllUsers {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<GetAllUsers is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					List<User> collectiveUsers = new List<User>(0);
					List<string> guidbList = new List<string>();
					IDalEmailProvider dalEmailProvider = null;
					User[] usersArray;

					if(databaseId != null)
						guidbList.Add(databaseId.ToString());
					else
						guidbList = CSHelper.GetDatabaseGuids();

					foreach( string dbGuid in guidbList )
					{
						//If the database fails, we must log it in the audit trail.
						try
						{
							dalEmailProvider = emailDalFactory.CreateConnection( dbGuid, DataStoreOperation.Browse );
							usersArray = dalEmailProvider.GetAllUsers(AdaHelper.FullAccessToken);

							if(usersArray != null)
							{
								for(int x = 0; x < usersArray.Length; x++)
								{
									if( !collectiveUsers.Contains(usersArray[x]) )
										collectiveUsers.Add(usersArray[x]);
								}
							}
						}
						catch
						{
							Trace.WriteLine("warning: GetAllUsers from database " + dbGuid + " failed.", CATEGORY );
						}
					}

					if(collectiveUsers == null || collectiveUsers.Count == 0)
					{
						summary = AuditHelper.FormatMeta("users", "0");
						Trace.WriteLine("<<GetAllUsers returned no users.", CATEGORY);
					}
					else
					{
						summary = AuditHelper.FormatMeta("users", collectiveUsers.Count);
						Trace.WriteLine("<<GetAllUsers unique users count: " + collectiveUsers.Count + ".", CATEGORY);
					}

					return collectiveUsers.ToArray();
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("GetAllUsers", success, meta, summary);
			}
		}
		#endregion

		#region delete message
		/// <summary>
		/// delete a message from the system
		/// </summary>
		/// <param name="databaseId">db guid</param>
		/// <param name="messageId">database message id</param>
		/// <returns>true if success</returns>
		public void DeleteMessage( Guid databaseId, int messageId )
		{
			// this functionality is disabled by default
			// only enable it for debugging
			bool enable = false;
			// A missing or unparsable EnableDelete value leaves enable false, and the call only
			// traces.
			bool.TryParse( ConfigurationManager.AppSettings["EnableDelete"], out enable );
			if( enable )
			{
				string meta = AuditHelper.FormatMeta(
					"db", databaseId.ToString(),
					"messageId", messageId);
				Trace.WriteLine(String.Format(">>DeleteMessage {0}", meta), CATEGORY);
				int deleted = -2;
				string user = string.Empty;
				string say = string.Empty;
				bool success = true;
				try
				{
					using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
					{
						if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
						{
							Trace.WriteLine( "<<DeleteMessage is aborted as shutdown is in progress.", CATEGORY );
							success = false;
							throw new DataStoreCoreException(CoreError.ShutdownInProgress);
						}

						user = Thread.CurrentPrincipal.Identity.Name;

						IDalEmailProvider dalEmailProvider =
							emailDalFactory.CreateConnection(
							databaseId.ToString(), DataStoreOperation.Browse);

						try
						{
							// The message is first loaded through GetDetailedMessage with the same
							// tokens, then the read-only check runs, and only then is the delete
							// requested. The transaction type is Distibuted when CSHelper enables
							// distributed transactions, otherwise None.
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess"))
							{
								AdaToken token = AdaHelper.FullAccessToken;
								dalEmailProvider.GetDetailedMessage( messageId, token);
								
								// is the db read only?
								if( CSHelper.IsReadOnly(databaseId.ToString()) )
								{
									Trace.WriteLine("<<DeleteMessage - store is marked as read only.", CATEGORY);
									auditHelper.AddAuditEntry("DeleteMessage", false, meta, STORE_READ_ONLY);
									throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
								}

								deleted = dalEmailProvider.DeleteMessage( messageId,
									CSHelper.AreDistributedXACTEnabled() ? TransactionType.Distibuted : TransactionType.None,
									new AdaToken[] {token} ,
									true );
							}
							else
							{
								AdaToken[] tokens = AdaHelper.CurrentUserTokens;
								dalEmailProvider.GetDetailedMessage(messageId, tokens);
								
								// is the db read only?
								if( CSHelper.IsReadOnly(databaseId.ToString()) )
								{
									Trace.WriteLine("<<DeleteMessage - store is marked as read only.", CATEGORY);
									auditHelper.AddAuditEntry("DeleteMessage", true, meta, STORE_READ_ONLY);
									throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
								}
								deleted = dalEmailProvider.DeleteMessage( messageId,
									CSHelper.AreDistributedXACTEnabled() ? TransactionType.Distibuted : TransactionType.None,
									tokens,
									false );
							}
							// The provider's result code picks the audit text: -1 means
							// authorization failure, 0 means not found, 1 means deleted. Any other
							// value, including the initial -2, gives "Unknown error".
							switch( deleted )
							{
							case -1:
								Trace.WriteLine("<<DeleteMessage [" + user + "] [" + messageId + "] - authorization failure.", CATEGORY);
								say = "Failed - authorization failure.";
								break;
							case 0:
								Trace.WriteLine("<<DeleteMessage [" + user + "] [" + messageId + "] - message was not found.", CATEGORY);
								say = "Failed - message was not found.";
								break;
							case 1:
								Trace.WriteLine("<<DeleteMessage [" + user + "] [" + messageId + "] deleted.", CATEGORY);
								say = "Success";
								break;
							default:
								Trace.WriteLine("<<DeleteMessage [" + user + "].", CATEGORY);
								say = "Unknown error";
								break;
							}
						}
						catch( Exception e )
						{
							// Exceptions here, including the read-only refusal, are traced and
							// audited as failures but not rethrown, so the caller sees no error.
							// Only the shutdown refusal outside this inner try reaches the caller.
							Trace.WriteLine("<<DeleteMessage [" + user + "] [" + messageId + "] - failed: " + e.Message, CATEGORY);
							success = false;
						}
					}
				}
				finally
				{
					auditHelper.AddAuditEntry("DeleteMessage", success, meta, say);
				}
			}
			else
			{
				Trace.WriteLine( "Delete functionality is disabled.", CATEGORY );
			}
		}
		#endregion

		#region mhm+ sa einterface methods
		/// <summary>
		/// With try_count 0 or less, only the active EML database is searched; on later tries,
		/// every configured database is. The first database that finds a match ends the search.
		/// Failing databases are traced and skipped. The result has no tag id.
		/// </summary>
		public BradaTroMatch FindMatch(string userGuid, string hash, DateTime receivedDate, int try_count)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"hash", hash,
				"date", receivedDate.ToString("yyyy-MM-dd HH:mm:ss"));

			Trace.WriteLine(String.Format(">>FindMatch {0} try: {1}", meta, try_count), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<FindMatch aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					List<string> databaseGuids = new List<string>();
					if(try_count <= 0)
						databaseGuids.Add(CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml));
					else
						databaseGuids = CSHelper.GetDatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int messageId;
					foreach( string guidString in databaseGuids )
					{
						try
						{
							Trace.WriteLine(string.Format("Looking up in {0}", guidString), CATEGORY);
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection(guidString, DataStoreOperation.Browse);
							// FullAccess, CoreService and System callers search with the
							// full-access token; everyone else searches with their own tokens.
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindMatch(userGuid, hash, receivedDate,
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true, out messageId);
							else
								found = dalEmailProvider.FindMatch(userGuid, hash, receivedDate,
									AdaHelper.CurrentUserTokens, false, out messageId);
							if( found )
							{
								result = new BradaTroMatch( new Guid(guidString), userGuid, messageId, null);
								break;
							}
						}
						catch
						{
							Trace.WriteLine("warning: FindMatch on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( result == null )
					{
						Trace.WriteLine( "<<FindMatch returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<FindMatch found " + result.ToString(), CATEGORY );
						summary = AuditHelper.FormatMeta(
							"databaseId", result.DatabaseId,
							"userId", result.UserGuid,
							"messageId", result.MessageId);
					}

					return result;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("FindMatch", success, meta, summary);
			}
		}

		/// <summary>
		/// This overload widens the search later: try_count 0 to 3 searches only the active EML
		/// database, and 4 or more searches every database. A match returns both the message id and
		/// the tag id.
		/// </summary>
		public BradaTroMatch FindMatch( string userGuid, string itemKey, string containerKey, int try_count )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"itemKey", itemKey,
				"containerKey", containerKey);

			Trace.WriteLine(String.Format(">>FindMatch {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<FindMatch aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					List<string> databaseGuids = new List<string>();
					if(try_count <= 3)
						databaseGuids.Add(CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml));
					else
						databaseGuids = CSHelper.GetDatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int messageId, tagId;
					foreach( string guidString in databaseGuids )
					{
						try
						{
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection(guidString, DataStoreOperation.Browse);
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindMatch( userGuid, itemKey,
									containerKey, new AdaToken[] {AdaHelper.FullAccessToken} ,
									true, out messageId, out tagId );
							else
								found = dalEmailProvider.FindMatch(userGuid, itemKey,
									containerKey,
									AdaHelper.CurrentUserTokens, false,
									out messageId, out tagId);
							if( found )
							{
								result = new BradaTroMatch( new Guid(guidString),
									userGuid, messageId, tagId);
								break;
							}
						}
						catch
						{
							Trace.WriteLine("warning: FindMatch on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( result == null )
					{
						Trace.WriteLine( "<<FindMatch returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<FindMatch found " + result.ToString(), CATEGORY );
						summary = AuditHelper.FormatMeta(
							"databaseId", result.DatabaseId,
							"userId", result.UserGuid,
							"messageId", result.MessageId,
							"tagId", result.TagId);
					}

					return result;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("FindMatch", success, meta, summary);
			}
		}

		/// <summary>
		/// Searches every configured database and collects each match, so one folder key can yield
		/// one result per store. The results carry a tag id but no message id.
		/// </summary>
		public BradaTroMatch[] FindFolder( string userGuid, string folderKey )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"folderKey", folderKey);

			Trace.WriteLine(String.Format(">>FindFolder {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<FindFolder aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					List<BradaTroMatch> resultList = new List<BradaTroMatch>();
					List<string> databaseGuids = CSHelper.GetDatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int tagId;
					foreach( string guidString in databaseGuids )
					{
						try
						{
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection(guidString, DataStoreOperation.Browse);
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindFolder(
									userGuid,
									folderKey,
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true,
									out tagId);
							else
								found = dalEmailProvider.FindFolder(
									userGuid,
									folderKey,
									AdaHelper.CurrentUserTokens,
									false,
									out tagId
								);
							if( found )
							{
								resultList.Add(new BradaTroMatch(new Guid(guidString), userGuid, null, tagId));
							}
						}
						catch
						{
							Trace.WriteLine("warning: FindFolder on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( resultList.Count == 0 )
					{
						Trace.WriteLine( "<<FindFolder returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<FindFolder found " + resultList.Count + " matches", CATEGORY );
					}

					summary = AuditHelper.FormatMeta("FindFolder", resultList.Count);

					return resultList.ToArray();
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("FindFolder", success, meta, summary);
			}
		}

		/// <summary>
		/// The match must carry the database, message and user. The connection is opened for
		/// Archive instead of Browse, and the user's token and groups are looked up from
		/// mm.UserGuid with no "EVERYONE" shortcut.
		/// </summary>
		public BradaTroMatch AddItemToFolder(
			BradaTroMatch mm,
			string folderName, FolderType folderType, string itemKey, string containerKey,
			List<Folder> additionalFolders, bool readStatus)
		{
			bool success = true;
			string summary = string.Empty;
			int tagId = -1;
			string meta = AuditHelper.FormatMeta(
				"db", mm.DatabaseId.ToString(),
				"message", mm.MessageId,
				"user", mm.UserGuid,
				"folderId", mm.ValidTagId ? mm.TagId : null,
				"itemKey", itemKey);

			Trace.WriteLine(String.Format(">>AddItemToFolder {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<AddItemToFolder is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					if(CSHelper.IsReadOnly(mm.DatabaseId.ToString()))
					{
						Trace.WriteLine("<<AddItemToFolder - store is marked as read only.", CATEGORY);
						summary = STORE_READ_ONLY;
						success = false;
						throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection(mm.DatabaseId.ToString(), DataStoreOperation.Archive);
					string userGroups;
					long userToken = AdaHelper.GetUserTokenFromSubordinates(mm.UserGuid, out userGroups).ToInt64();
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
						tagId = dalEmailProvider.AddItemToFolder(
							mm.MessageId, mm.UserGuid,
							userToken, userGroups,
							folderName, GetFolderTypeDescription(folderType), itemKey, containerKey,
							additionalFolders, readStatus,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true
						);
					else
						tagId = dalEmailProvider.AddItemToFolder(
							mm.MessageId, mm.UserGuid,
							userToken, userGroups,
							folderName, GetFolderTypeDescription(folderType), itemKey, containerKey,
							additionalFolders, readStatus,
							AdaHelper.CurrentUserTokens,
							false
						);

					// The returned match keeps the incoming database, user and message and carries
					// the tag id the provider returned.
					return (new BradaTroMatch(mm.DatabaseId, mm.UserGuid, mm.MessageId, tagId));
				}
			}
			catch( Exception e )
			{
				success = false;
				StringBuilder sb = new StringBuilder();
				// Walks the InnerException chain and records each level's message and stack trace,
				// or "-none-" when there is no stack trace, in one error trace.
				for( ; e != null ; e = e.InnerException )
				{
					sb.AppendFormat("  message: {0} ", e.Message); sb.AppendLine();
					sb.AppendFormat("  stack trace: {0} ", (e.StackTrace == null ? "-none-" : e.StackTrace)); sb.AppendLine();
				}
				Trace.WriteLine("error: AddItemToFolder: " + sb.ToString());
				throw;
			}
			finally
			{
				// The exit trace and the audit entry are written in the finally, so both appear
				// whether the call succeeded or threw.
				Trace.WriteLine( "<<AddItemToFolder.", CATEGORY );
				auditHelper.AddAuditEntry("AddItemToFolder", success, meta, summary);
			}
		}

		public BradaTroMatch AddItemToFolder(
			string userGuid,
			string hash,
			DateTime messageDate,
			string folderName, FolderType folderType, string itemKey, string containerKey,
			List<Folder> additionalFolders, bool readStatus, int try_count)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"hash", hash,
				"date", messageDate.ToString("yyyy-MM-dd HH:mm:ss"),
				"folderName", folderName,
				"folderType", folderType,
				"itemKey", itemKey,
				"containerKey", containerKey);

			Trace.WriteLine(String.Format(">>AddItemToFolder {0} try: {1}", meta, try_count), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<AddItemToFolder aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					List<string> databaseGuids = new List<string>();
					// Retries search only the databases returned by GetNonBradaTro3DatabaseGuids, not
					// every database.
					if(try_count <= 0)
						databaseGuids.Add(CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml));
					else
						databaseGuids = CSHelper.GetNonBradaTro3DatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int messageId;
					int tagId;
					// The first database whose hash lookup matches is the one written to. A
					// read-only refusal here is caught by the per-database catch, so the loop
					// moves on to the next database with success and summary already set to
					// failure.
					foreach( string guidString in databaseGuids )
					{
						try
						{
							Trace.WriteLine(string.Format("Looking up in {0}", guidString), CATEGORY);
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection(guidString, DataStoreOperation.Archive);
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindMatch(userGuid, hash, messageDate,
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true, out messageId);
							else
								found = dalEmailProvider.FindMatch(userGuid, hash, messageDate,
									AdaHelper.CurrentUserTokens,
									false,
									out messageId);
							if( found )
							{
								if(CSHelper.IsReadOnly(guidString))
								{
									Trace.WriteLine(string.Format("<<AddItemToFolder - store {0} is marked as read only.", guidString), CATEGORY);
									summary = STORE_READ_ONLY;
									success = false;
									throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
								}
								string userGroups;
								long userToken = AdaHelper.GetUserTokenFromSubordinates(userGuid, out userGroups).ToInt64();
								if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
									tagId = dalEmailProvider.AddItemToFolder(
										messageId, userGuid,
										userToken, userGroups,
										folderName, GetFolderTypeDescription(folderType), itemKey, containerKey,
										additionalFolders, readStatus,
										new AdaToken[] {AdaHelper.FullAccessToken} ,
										true);
								else
									tagId = dalEmailProvider.AddItemToFolder(
										messageId, userGuid,
										userToken, userGroups,
										folderName, GetFolderTypeDescription(folderType), itemKey, containerKey,
										additionalFolders, readStatus,
										AdaHelper.CurrentUserTokens, false);
								result = new BradaTroMatch(new Guid(guidString), userGuid, messageId, tagId);
								break;
							}
						}
						catch
						{
							Trace.WriteLine("warning: AddItemToFolder on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( result == null )
					{
						Trace.WriteLine( "<<AddItemToFolder returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<AddItemToFolder found " + result.ToString(), CATEGORY );
						summary = AuditHelper.FormatMeta(
							"databaseId", result.DatabaseId,
							"userId", result.UserGuid,
							"messageId", result.MessageId,
							"tagId", result.TagId);
					}

					return result;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("AddItemToFolder", success, meta, summary);
			}
		}

		/// <summary>
		/// mm.TagId must have a value: the (int) cast throws on null, and that failure is audited.
		/// </summary>
		public void RemoveItemFromFolder( BradaTroMatch mm )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", mm.DatabaseId.ToString(),
				"message", mm.MessageId,
				"tag", mm.TagId,
				"user", mm.UserGuid);

			Trace.WriteLine(String.Format(">>RemoveItemFromFolder {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<RemoveItemFromFolder is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					if(CSHelper.IsReadOnly(mm.DatabaseId.ToString()))
					{
						Trace.WriteLine("<<RemoveItemFromFolder - store is marked as read only.", CATEGORY);
						summary = STORE_READ_ONLY;
						success = false;
						throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection( mm.DatabaseId.ToString(), DataStoreOperation.Browse );
					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
						dalEmailProvider.RemoveItemFromFolder(mm.MessageId, (int)mm.TagId,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true );
					else
						dalEmailProvider.RemoveItemFromFolder(mm.MessageId, (int)mm.TagId,
							AdaHelper.CurrentUserTokens, false);
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("RemoveItemFromFolder", success, meta, summary);
			}
		}

		/// <summary>
		/// try_count 0 to 3 searches only the active EML database, and later tries search every
		/// database. A read-only refusal is caught by the per-database catch, and the loop
		/// continues with the next database.
		/// </summary>
		public BradaTroMatch RemoveItemFromFolder(
			string userGuid,
			string itemKey, string containerKey,
			int try_count)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"itemKey", itemKey,
				"containerKey", containerKey);

			Trace.WriteLine(String.Format(">>RemoveItemFromFolder {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<RemoveItemFromFolder aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					List<string> databaseGuids = new List<string>();
					if(try_count <= 3)
						databaseGuids.Add(CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml));
					else
						databaseGuids = CSHelper.GetDatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int messageId, tagId;
					foreach( string guidString in databaseGuids )
					{
						try
						{
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection( guidString, DataStoreOperation.Browse);
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindMatch(userGuid, itemKey,
									containerKey,
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true, out messageId, out tagId
								);
							else
								found = dalEmailProvider.FindMatch(userGuid, itemKey,
									containerKey,
									AdaHelper.CurrentUserTokens,
									false,
									out messageId, out tagId
								);
							if( found )
							{
								// result is set before the read-only check, so the returned match
								// names the store where the item was found.
								result = new BradaTroMatch( new Guid(guidString),
									userGuid, messageId, tagId);
								if(CSHelper.IsReadOnly(guidString))
								{
									Trace.WriteLine(string.Format("<<RemoveItemFromFolder - store {0} is marked as read only.", guidString), CATEGORY);
									summary = STORE_READ_ONLY;
									success = false;
									throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
								}
								if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
									dalEmailProvider.RemoveItemFromFolder(
										messageId, tagId,
										new AdaToken[] {AdaHelper.FullAccessToken} ,
										true
									);
								else
									dalEmailProvider.RemoveItemFromFolder(
										messageId, tagId,
										AdaHelper.CurrentUserTokens,
										false
									);
								break;
							}
						}
						catch
						{
							Trace.WriteLine("warning: RemoveItemFromFolder on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( result == null )
					{
						Trace.WriteLine( "<<RemoveItemFromFolder returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<RemoveItemFromFolder found " + result.ToString(), CATEGORY );
						summary = AuditHelper.FormatMeta(
							"databaseId", result.DatabaseId,
							"userId", result.UserGuid,
							"messageId", result.MessageId,
							"tagId", result.TagId);
					}

					return result;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("RemoveItemFromFolder", success, meta, summary);
			}
		}

		/// <summary>
		/// Each match gets its own audit entry. Read-only stores are counted and skipped without an
		/// exception. A match without a valid tag id is traced and skipped while its entry still
		/// says success. Any other exception ends the whole loop, leaving later matches untouched.
		/// </summary>
		public void RemoveAllMessagesFromFolder( BradaTroMatch[] bradatroMatchList )
        {
			// get mm list with emails and folderid only
			Trace.WriteLine(
				string.Format(">>RemoveAllMessagesFromFolder from {0} archive stores", bradatroMatchList.Length), CATEGORY );

			int readOnly = 0;

			using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
			{
				if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
				{
					Trace.WriteLine( "<<RemoveAllMessagesFromFolder is aborted as shutdown is in progress.", CATEGORY );
					throw new DataStoreCoreException(CoreError.ShutdownInProgress);
				}

				bool success = true;
				string summary = string.Empty;
				string meta = string.Empty;
				IDalEmailProvider dalEmailProvider = null;

				foreach( BradaTroMatch bradatroMatch in bradatroMatchList )
				{
					// init per loop
					success = true;
					summary = string.Empty;

					meta = AuditHelper.FormatMeta(
						"db", bradatroMatch.DatabaseId.ToString(),
						"tag", bradatroMatch.TagId,
						"user", bradatroMatch.UserGuid);

					Trace.WriteLine( string.Format("RemoveAllMessagesFromFolder {0}", meta), CATEGORY );

					try
					{
						// is the db read only?
						if( CSHelper.IsReadOnly(bradatroMatch.DatabaseId.ToString()) )
						{
							Trace.WriteLine(string.Format("RemoveAllMessagesFromFolder - store [{0}] is marked as read only.",
								bradatroMatch.DatabaseId.ToString()), CATEGORY);
							success = false;
							summary = STORE_READ_ONLY;
							readOnly++;
						}
						else
						{
							// we verified in the HM that bradatroMatch.TagId is not null
							// but since auth can get the wrong tagid we verify again here
							dalEmailProvider = emailDalFactory.CreateConnection(
								bradatroMatch.DatabaseId.ToString(), DataStoreOperation.Browse );

							// this one sets the in folder info for delimited messages. So will be faster than setting
							// out folder info one by one for each messages.

							if( bradatroMatch.ValidTagId )
							{
								if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
									dalEmailProvider.RemoveAllMessagesFromFolder(
										(int)bradatroMatch.TagId,
										new AdaToken[] {AdaHelper.FullAccessToken} ,
										true
									);
								else
									dalEmailProvider.RemoveAllMessagesFromFolder(
										(int)bradatroMatch.TagId,
										AdaHelper.CurrentUserTokens,
										false
									);
							}
							else
							{
								Trace.WriteLine("Invalid BradaTroMatch passed.", CATEGORY);
							}
						}
					}
					catch
					{
						success = false;
						throw;
					}
					finally
					{
						auditHelper.AddAuditEntry("RemoveAllMessagesFromFolder", success, meta, summary);
					}
				}

				if(readOnly > 0)
				{
					Trace.WriteLine(
						string.Format("<<RemoveAllMessagesFromFolder - Did not renamed folder in {0} archive stores as these are marked as read only.",
						readOnly), CATEGORY
					);
				}
				else
				{
					Trace.WriteLine( "<<RemoveAllMessagesFromFolder.", CATEGORY );
				}
			}
		}

		/// <summary>
		/// The opening trace reads additionalFolders.Count, so the list must not be null here, even
		/// though the loop below checks for null. Each writable store first gets the additional
		/// folders for userGuid, then its tag is renamed to a System tag with the folder type's
		/// class string and the new name.
		/// </summary>
		public void RenameFolder( BradaTroMatch[] bradatroMatchList, FolderType folderType, string newFolderName, 
			string userGuid, List<Folder> additionalFolders )
		{
			// get mm list with emails and folderid only
			Trace.WriteLine(
				string.Format(">>RenameFolder in {0}, archive stores - {1}, additional folders {2}",
					bradatroMatchList.Length, newFolderName, additionalFolders.Count), CATEGORY );

			int readOnly = 0;

			using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
			{
				if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
				{
					Trace.WriteLine( "<<RenameFolder is aborted as shutdown is in progress.", CATEGORY );
					throw new DataStoreCoreException(CoreError.ShutdownInProgress);
				}

				bool success = true;
				string summary = string.Empty;
				string meta = string.Empty;
				IDalEmailProvider dalEmailProvider = null;
				string userGroups;

				foreach( BradaTroMatch bradatroMatch in bradatroMatchList )
				{
					// init per loop
					success = true;
					summary = string.Empty;

					meta = AuditHelper.FormatMeta(
						"db", bradatroMatch.DatabaseId.ToString(),
						"tag", bradatroMatch.TagId,
						"user", bradatroMatch.UserGuid);

					Trace.WriteLine( string.Format("RenameFolder {0}", meta), CATEGORY );

					try
					{
						// is the db read only?
						if( CSHelper.IsReadOnly(bradatroMatch.DatabaseId.ToString()) )
						{
							Trace.WriteLine(string.Format("RenameFolder - store [{0}] is marked as read only.",
								bradatroMatch.DatabaseId.ToString()), CATEGORY);
							success = false;
							summary = STORE_READ_ONLY;
							readOnly++;
						}
						else
						{
							// we verified in the HM that bradatroMatch.TagId is not null
							// but since auth can get the wrong tagid we verify again here
							dalEmailProvider = emailDalFactory.CreateConnection(
								bradatroMatch.DatabaseId.ToString(), DataStoreOperation.Browse );
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
							{
								if(additionalFolders != null && additionalFolders.Count > 0)
								{
									// The user's token and groups are looked up again for each
									// match, and only when there are additional folders to add.
									AdaToken userToken = AdaHelper.GetUserTokenFromSubordinates(userGuid, out userGroups);
									long lUserToken = userToken.ToInt64();
									foreach(Folder folder in additionalFolders)
									{
										dalEmailProvider.AddFolder(userGuid, lUserToken, userGroups, folder,
											new AdaToken[] {AdaHelper.FullAccessToken} ,
											true
										);
									}

								}
								dalEmailProvider.RenameTag(
									(int)bradatroMatch.TagId,
									new Tag( TagType.System, GetFolderTypeDescription(folderType), newFolderName),
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true
								);
							}
							else
							{
								if(additionalFolders != null && additionalFolders.Count > 0)
								{
									long lUserToken = AdaHelper.GetUserTokenFromSubordinates(userGuid, out userGroups).ToInt64();
									foreach(Folder folder in additionalFolders)
									{
										dalEmailProvider.AddFolder(userGuid, lUserToken, userGroups, folder, AdaHelper.CurrentUserTokens, false);
									}
								}
								dalEmailProvider.RenameTag(
									(int)bradatroMatch.TagId,
									new Tag( TagType.System, GetFolderTypeDescription(folderType), newFolderName),
									AdaHelper.CurrentUserTokens, false);
							}
						}
					}
					catch
					{
						success = false;
						throw;
					}
					finally
					{
						auditHelper.AddAuditEntry("RenameFolder", success, meta, summary);
					}
				}
				// Read-only stores are reported once, as a count, after the loop.
				if(readOnly > 0)
				{
					Trace.WriteLine(
						string.Format("<<RenameFolder - Did not rename folder in {0} archive stores as these are marked as read only.",
							readOnly), CATEGORY
					);
				}
				else
				{
					Trace.WriteLine( "<<RenameFolder.", CATEGORY );
				}
			}
		}

        /// <summary>
        /// log NoMatch
        /// </summary>
        /// <param name="itemKey"></param>
        /// <param name="containerKey"></param>
        public void NoMatch(string userGuid, string itemKey, string containerKey)
        {
            // Only writes a trace under the NOMATCH category; there is no VSS check, no database
            // access and no audit entry.
            Trace.WriteLine(string.Format(
                "userGuid: {0}, itemKey: {1}, containerKey: {2}",
                userGuid,
                itemKey,
                containerKey), NOMATCH);
        }

        /// <summary>
        /// Same as the overload above for a hash-based lookup. The received time is formatted to
        /// the second.
        /// </summary>
        public void NoMatch(string userGuid, string hash, string messageId, DateTime receivedDateTime)
        {
            Trace.WriteLine(string.Format(
                "userGuid: {0}, hash: {1}, messageId: {2}, receivedDate: {3}",
                userGuid,
                hash,
                messageId,
                receivedDateTime.ToString("yyyy-MM-dd HH:mm:ss")), NOMATCH);
        }

		/// <summary>
		/// mm.TagId must have a value, since it is cast to int for the provider. The read-only
		/// check runs inside the try, so a refusal is audited once, with STORE_READ_ONLY as the
		/// summary.
		/// </summary>
		public void UpdateReadStatus( BradaTroMatch mm, bool read )
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"db", mm.DatabaseId.ToString(),
				"message", mm.MessageId,
				"tag", mm.TagId,
				"user", mm.UserGuid);

			Trace.WriteLine(String.Format(">>UpdateReadStatus {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<UpdateReadStatus is aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					// is the db read only?
					if( CSHelper.IsReadOnly(mm.DatabaseId.ToString()) )
					{
						Trace.WriteLine("<<UpdateReadStatus - store is marked as read only.", CATEGORY);
						summary = STORE_READ_ONLY;
						success = false;
						throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
					}

					IDalEmailProvider dalEmailProvider = emailDalFactory.CreateConnection(
						mm.DatabaseId.ToString(), DataStoreOperation.Browse );

					if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
						System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
						dalEmailProvider.UpdateReadStatus(
							mm.MessageId, (int)mm.TagId, read,
							new AdaToken[] {AdaHelper.FullAccessToken} ,
							true
						);
					else
						dalEmailProvider.UpdateReadStatus(
							mm.MessageId, (int)mm.TagId, read,
							AdaHelper.CurrentUserTokens, false
						);
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("UpdateReadStatus", success, meta, summary);
			}
		}

		/// <summary>
		/// The read-only refusal and any provider error for one database are caught inside the
		/// loop, traced, and followed by the next database.
		/// </summary>
		public BradaTroMatch UpdateReadStatus(
			string userGuid,
			string itemKey, string containerKey, bool read, int try_count)
		{
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"itemKey", itemKey,
				"containerKey", containerKey);

			Trace.WriteLine(String.Format(">>UpdateReadStatus {0} try: {1}", meta, try_count), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<UpdateReadStatus aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					List<string> databaseGuids = new List<string>();
					// Until try_count exceeds 3 only the active database is searched. After that,
					// the search uses GetNonBradaTro3DatabaseGuids.
					if(try_count <= 3)
						databaseGuids.Add(CSHelper.GetActiveDatabase(BradaTro.CS.MessageType.Eml));
					else
						databaseGuids = CSHelper.GetNonBradaTro3DatabaseGuids();
					IDalEmailProvider dalEmailProvider = null;
					bool found = false;
					int messageId, tagId;
					foreach( string guidString in databaseGuids )
					{
						try
						{
							found = false;
							dalEmailProvider = emailDalFactory.CreateConnection( guidString, DataStoreOperation.Browse);
							if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
								System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
								found = dalEmailProvider.FindMatch(
									userGuid, itemKey, containerKey,
									new AdaToken[] {AdaHelper.FullAccessToken} ,
									true, out messageId, out tagId
								);
							else
								found = dalEmailProvider.FindMatch(
									userGuid, itemKey, containerKey,
									AdaHelper.CurrentUserTokens,
									false, out messageId, out tagId
								);
							if( found )
							{
								result = new BradaTroMatch( new Guid(guidString),
									userGuid, messageId, tagId);

								// is the db read only?
								if( CSHelper.IsReadOnly(guidString) )
								{
									Trace.WriteLine(string.Format("<<UpdateReadStatus - store {0} is marked as read only.", guidString), CATEGORY);
									summary = STORE_READ_ONLY;
									success = false;
									throw new DataStoreCoreException(CoreError.StoreIsReadOnly);
								}

								// The read status is written with the same role rule as the
								// lookup, and the first store that matches and can be written ends
								// the loop.
								if (System.Threading.Thread.CurrentPrincipal.IsInRole("FullAccess") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("CoreService") ||
									System.Threading.Thread.CurrentPrincipal.IsInRole("System"))
									dalEmailProvider.UpdateReadStatus(
										messageId, (int)tagId, read,
										new AdaToken[] {AdaHelper.FullAccessToken} ,
										true
									);
								else
									dalEmailProvider.UpdateReadStatus(
										messageId, (int)tagId, read,
										AdaHelper.CurrentUserTokens,
										false
									);
								break;
							}
						}
						catch
						{
							Trace.WriteLine("warning: UpdateReadStatus on database " + guidString + " failed.", CATEGORY );
						}
					}

					if( result == null )
					{
						Trace.WriteLine( "<<UpdateReadStatus returned no matches.", CATEGORY );
					}
					else
					{
						Trace.WriteLine( "<<UpdateReadStatus found " + result.ToString(), CATEGORY );
						summary = AuditHelper.FormatMeta(
							"databaseId", result.DatabaseId,
							"userId", result.UserGuid,
							"messageId", result.MessageId,
							"tagId", result.TagId);
					}
	
					return result;
				}
			}
			catch
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("UpdateReadStatus", success, meta, summary);
			}
		}

		/// <summary>
		/// Checks whether the message is owned by the given user.
		/// </summary>
		/// <param name="mm"></param>
		/// <param name="userGuid"></param>
		/// <returns>Returns BradaTroMatch object for the given user if the message is owned by that user, otherwise returns null</returns>
		public BradaTroMatch ChangeMessageOwnershipIfPossible( BradaTroMatch mm, string userGuid )
		{
			// Nothing is written to the database. When VerifyMessageOwner confirms userGuid as
			// owner, a new match is built with that user and the original database and message
			// ids, keeping the tag id only when it is valid.
			bool success = true;
			string summary = string.Empty;
			string meta = AuditHelper.FormatMeta(
				"userGuid", userGuid,
				"db", mm.DatabaseId,
				"messageId", mm.MessageId,
				"currentOwner", mm.UserGuid);

			Trace.WriteLine(String.Format(">>ChangeMessageOwnershipIfPossible {0}", meta), CATEGORY);

			try
			{
				using( VssWriterListener.VssParticipation vssParticipation = vssWriterListener.CheckVssParticipation() )
				{
					if( vssParticipation.Equals( VssWriterListener.VssParticipation.ShutdownInProgress ) )
					{
						Trace.WriteLine( "<<ChangeMessageOwnershipIfPossible aborted as shutdown is in progress.", CATEGORY );
						throw new DataStoreCoreException(CoreError.ShutdownInProgress);
					}

					BradaTroMatch result = null;
					IDalEmailProvider dalEmailProvider = null;

					dalEmailProvider = emailDalFactory.CreateConnection( mm.DatabaseId.ToString(), DataStoreOperation.Browse);
					if(dalEmailProvider!=null)
					{
						if( dalEmailProvider.VerifyMessageOwner(mm.MessageId, userGuid) )
						{
							result = new BradaTroMatch(
								mm.DatabaseId, userGuid, mm.MessageId, mm.ValidTagId ? mm.TagId : null);
						}

						if( result == null )
						{
							Trace.WriteLine( "<<ChangeMessageOwnershipIfPossible returned message not owned by the specified user.",
								CATEGORY );
						}
						else
						{
							Trace.WriteLine( "<<ChangeMessageOwnershipIfPossible returned " +
								result.ToString(),
								CATEGORY );
							summary = AuditHelper.FormatMeta(
								"databaseId", result.DatabaseId,
								"userId", result.UserGuid,
								"messageId", result.MessageId);
						}
					}
					else
					{
						// Reached only when the factory returns no provider; the call then returns
						// null with a successful audit entry.
						Trace.WriteLine(
							"warning: ChangeMessageOwnershipIfPossible cannot load provider for " + mm.DatabaseId,
							CATEGORY);
					}

					return result;
				}
			}
			catch( Exception )
			{
				success = false;
				throw;
			}
			finally
			{
				auditHelper.AddAuditEntry("ChangeMessageOwnershipIfPossible", success, meta, summary);
			}
		}
		#endregion

		#region Init and UnInit
		/// <summary>
		/// The order matters: the factory, cache, mapper and audit helper exist before anything
		/// else, the temp directory is cleaned, the Maintenance flag is read, and the VSS listener
		/// is created last. Files that cannot be deleted are traced and skipped. The method always
		/// returns true.
		/// </summary>
		public bool Init( string ConfigDir )
		{
			Trace.WriteLine( "Initialise [" + ConfigDir + "]", CATEGORY );
			emailDalFactory = DalEmailFactory.CreateInstance();
			emailSourceCache = new EmailSourceCache();

			emailMapper = new Store.Dal.Mapper.EmailMessage();
			auditHelper = new AuditHelper(Thread.CurrentPrincipal);

			Trace.WriteLine("Cleanup", CATEGORY);
			// Removes leftover conversion files from earlier runs, matched by the extension built
			// from MSG_TEMP_FILE_EXT, from the TempPath directory.
			using( FileEnumerator fileEnum = new FileEnumerator( ConfigurationManager.AppSettings["TempPath"], string.Format("*.{0}?", MSG_TEMP_FILE_EXT ) ) )
			{
				do
				{
					string file = fileEnum.GetFile();
					if( !string.IsNullOrEmpty( file) )
					{
						try
						{
							File.Delete( file );
						}
						catch( Exception  e )
						{
							Trace.WriteLine( string.Format( "warning: Failed to remove file {0} - {1}", file, e.Message ), CATEGORY );
						}
					}
				}
				while( fileEnum.MoveNext() );
			}

			// A missing or unparsable "Maintenance" value leaves the flag false, so conversation
			// building stays on.
			bool.TryParse( System.Configuration.ConfigurationManager.AppSettings["Maintenance"], out threadMaintenance );
			if( threadMaintenance )
			{
				Trace.WriteLine("Thread maintenance is turned ON.", CATEGORY);
			}

			vssWriterListener = new VssWriterListener(CATEGORY,"LANDETRO.MailArchiver.Store");

			return true;
		}

		/// <summary>
		/// Stops the VSS listener, then disposes the converter. A failure is traced and not
		/// rethrown; if Stop throws, the converter is not disposed. The fields are not cleared, so
		/// the object is not reset for reuse.
		/// </summary>
		public void UnInit()
		{
			Trace.WriteLine( "UnInit", CATEGORY );
			try
			{
				if( vssWriterListener != null )
					vssWriterListener.Stop();

				if( mailConverter != null )
				{
					mailConverter.Dispose();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "warning: UnInit ended with a warning - " + e.Message, CATEGORY );
			}
		}
		#endregion
	}
}
