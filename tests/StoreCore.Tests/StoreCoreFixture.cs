using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Threading;
using System.Transactions;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// Two stores on the local Firebird 3 server (127.0.0.1:3050, SYSDBA/masterkey), built from
	/// Store.Management's shipped schema file as Store.Management does (every statement in document
	/// order; its own provider only runs the embedded engine, which does not shut down in a Mono
	/// test host): a Firebird store and a file-system store (binaries in a folder, metadata in
	/// Firebird). Both are
	/// registered with the configuration service of this process, the Firebird store as the active
	/// one; DLE.Agent is initialised from the shipped AgentSettings.xml, so its resolver reads the
	/// shipped SPSettings.xml. The tests archive their messages through it with NewEnvelope and
	/// Transfer (or Archive).
	/// </summary>
	public sealed class StoreCoreFixture : IDisposable
	{
		public const string AppId = "LANDETRO.MAR";

		public string Root { get; private set; }
		public string StoreGuid { get; private set; }
		public string FSStoreGuid { get; private set; }
		public string FSBinPath { get; private set; }
		public CSCoordinator Configuration { get; private set; }

		private readonly string storeFile;
		private readonly string metaFile;
		public DLE.Agent Agent { get; private set; }
		public Store.Core.EmailMessageRetrieval Retrieval { get; private set; }

		public StoreCoreFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder.
			KeepAppSettings();
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Directory.SetCurrentDirectory(bin);

			Root = Path.Combine(Path.GetTempPath(), "storecore-tests-" + Guid.NewGuid().ToString("N"));
			string configDir = Path.Combine(Root, "Data");
			Directory.CreateDirectory(configDir);
			File.Copy(Path.Combine(bin, "BradaTroSettings.xml"), Path.Combine(configDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(configDir);
			new AdaAuthentication().Init(configDir);
			UseSystemPrincipal();

			// The server process writes the database files, so they go to the shared temp folder.
			storeFile = Path.Combine(Path.GetTempPath(), "storecore-" + Guid.NewGuid().ToString("N") + ".fdb");
			metaFile = Path.Combine(Path.GetTempPath(), "storecore-fs-" + Guid.NewGuid().ToString("N") + ".fdb");
			CreateDatabase(storeFile);
			CreateDatabase(metaFile);
			string storeConfig = Config(storeFile, null);
			FSBinPath = Path.Combine(Root, "fs");
			Directory.CreateDirectory(FSBinPath);
			string fsConfig = Config(metaFile, FSBinPath);

			StoreGuid = Guid.NewGuid().ToString();
			FSStoreGuid = Guid.NewGuid().ToString();
			CSDatabases store = new CSDatabases();
			store.Databases = new BradaTro.CS.Database[] {
				Register(StoreGuid, BradaTro.CS.DatabaseType.FireBird, storeConfig),
				Register(FSStoreGuid, BradaTro.CS.DatabaseType.FS, fsConfig) };
			ActiveDatabase active = new ActiveDatabase();
			active.DatabaseGuid = StoreGuid;
			active.MessageType = BradaTro.CS.MessageType.Eml;
			store.ActiveDatabases = new ActiveDatabase[] { active };
			store.DistributedTransactions = false;
			Configuration.Store = store;

			Agent = new DLE.Agent();
			if (!Agent.Init(bin))
				throw new InvalidOperationException("DLE.Agent did not initialise.");
			Retrieval = new Store.Core.EmailMessageRetrieval();
			Retrieval.Init(configDir);
		}

		/// <summary>
		/// An envelope as the WELBETRA enveloper writes it, its source and body files in a new
		/// folder: an inbound message of 7 Dec 2026 from the given address with a plain-text body
		/// and, when attachment names one, a text attachment reading "Step one". A subject "RE: x"
		/// continues the thread "x"; without a thread index the message starts its own thread.
		/// The owners are user guids.
		/// </summary>
		public Envelope NewEnvelope(string from, string subject, string body, string attachment, string threadIndex, out string source, params string[] owners)
		{
			string dir = Path.Combine(Root, "queue-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			source = "From: " + from + "\r\nTo: bob@example.org\r\nSubject: " + subject + "\r\nMessage-ID: " + messageId + "\r\n"
				+ "Date: Mon, 7 Dec 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
				+ "--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n"
				+ (attachment == null ? "" : "--b1\r\nContent-Type: text/plain; name=\"" + attachment + "\"\r\nContent-Disposition: attachment; filename=\""
					+ attachment + "\"\r\n\r\nStep one\r\n")
				+ "--b1--\r\n";
			File.WriteAllText(Path.Combine(dir, "m.eml"), source);
			File.WriteAllText(Path.Combine(dir, "m.body"), body);

			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.MessageId = messageId;
			envelope.Header.Subject = subject;
			envelope.Header.ThreadSubject = subject.StartsWith("RE: ") ? subject.Substring(4) : subject;
			envelope.Header.ThreadIndex = threadIndex ?? "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			envelope.Header.MessageDate = new DateTime(2026, 12, 7, 10, 0, 0);
			envelope.Header.ReceivedDate = new DateTime(2026, 12, 7, 10, 1, 0);
			envelope.Header.Size = source.Length;
			envelope.Header.Direction = EmailDirection.Inbound;
			BradaTro.Enveloping.EmailAddress sender = new BradaTro.Enveloping.EmailAddress();
			sender.DisplayName = from;
			sender.Email = from;
			sender.Type = BradaTro.Enveloping.AddressType.From;
			envelope.Header.Addresses.Add(sender);
			foreach (string guid in owners)
			{
				EmailUser owner = new EmailUser();
				owner.Guid = guid;
				owner.UserName = "EXAMPLE\\" + guid.Substring(0, 8);
				owner.Type = BradaTro.Enveloping.AddressType.To;
				envelope.Owners.Add(owner);
			}
			envelope.Body = new EmailBody();
			envelope.Body.Type = BradaTro.Enveloping.BodyType.Txt;
			envelope.Body.Charset = "utf-8";
			envelope.Body.File = Path.Combine(dir, "m.body");
			envelope.Source = new EmailSource();
			envelope.Source.File = Path.Combine(dir, "m.eml");
			if (attachment != null)
			{
				EmailAttachment part = new EmailAttachment();
				part.Name = attachment;
				part.MimeType = "text/plain";
				part.Size = 8;
				envelope.Attachments.Add(part);
			}
			return envelope;
		}

		/// <summary>
		/// One upload transaction through DLE.Agent as the WELBETRA uploader runs it: the
		/// serialized table of envelopes goes in chunks to the agent, Transfer hands it to the
		/// store's uploader, the scope completes. Returns the message ids by envelope name.
		/// </summary>
		public Hashtable Transfer(string itemType, string storeGuid, Hashtable envelopes)
		{
			using (TransactionScope scope = new TransactionScope())
			{
				DataItem item = new DataItem(AppId, itemType);
				item.ExtraInfo = storeGuid;
				AgentTransaction transaction = Agent.BeginTransaction(item, Transaction.Current);
				Assert.NotNull(transaction);
				using (MemoryStream stream = new MemoryStream())
				{
					new BinaryFormatter().Serialize(stream, envelopes);
					byte[] data = stream.ToArray();
					for (int offset = 0; offset < data.Length; offset += 4096)
					{
						byte[] chunk = new byte[Math.Min(4096, data.Length - offset)];
						Array.Copy(data, offset, chunk, 0, chunk.Length);
						transaction.WriteObjectStream(chunk);
					}
				}
				Hashtable refs;
				Assert.True(transaction.Transfer(out refs));
				scope.Complete();
				return refs;
			}
		}

		/// <summary>
		/// Archives one envelope into the given store and returns its message id.
		/// </summary>
		public int Archive(string storeGuid, Envelope envelope)
		{
			Hashtable envelopes = new Hashtable();
			envelopes.Add("e", envelope);
			return (int)Transfer("welbetra.eml", storeGuid, envelopes)["e"];
		}

		/// <summary>
		/// In the test runner's application domain, Mono's System.Web (first touched by the
		/// configuration cache) replaces the configuration system and the test's appSettings are
		/// lost. System.Web is touched here first, then the settings of the test's .dll.config are
		/// put back.
		/// </summary>
		private static void KeepAppSettings()
		{
			bool hosted = System.Web.Hosting.HostingEnvironment.IsHosted;
			System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
			foreach (System.Configuration.KeyValueConfigurationElement setting in config.AppSettings.Settings)
			{
				if (System.Configuration.ConfigurationManager.AppSettings[setting.Key] == null)
					System.Configuration.ConfigurationManager.AppSettings.Set(setting.Key, setting.Value);
			}
			if (hosted || System.Configuration.ConfigurationManager.AppSettings["SettingsDir"] == null)
				throw new InvalidOperationException("The settings of StoreCore.Tests.dll.config are not available.");
		}

		/// <summary>
		/// The store, the DAL and the configuration service check these roles.
		/// </summary>
		public static void UseSystemPrincipal()
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("StoreCore.Tests"), new string[] { "System", "Administrator", "FullAccess" });
		}

		/// <summary>
		/// A store connection (Store.Dal Config XML) of a database on the local server, with the
		/// binaries folder of a file-system store when binPath is given.
		/// </summary>
		private static string Config(string file, string binPath)
		{
			string fileSystem = binPath == null ? "" :
				"<FileSystem><BinPath>" + binPath + "</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem>";
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>"
				+ "<File>" + file + "</File><Login>SYSDBA</Login><Password>masterkey</Password><Server>localhost</Server></SqlDatabase>" + fileSystem + "</Config>";
		}

		private static string ConnectionString(string file)
		{
			FbConnectionStringBuilder builder = new FbConnectionStringBuilder();
			builder.DataSource = "localhost";
			builder.Database = file;
			builder.UserID = "SYSDBA";
			builder.Password = "masterkey";
			builder.Pooling = false;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Creates the database and runs every statement of the schema file in document order
		/// (generators, tables, keys, triggers, procedures), as Store.Management does.
		/// </summary>
		private static void CreateDatabase(string file)
		{
			FbConnection.CreateDatabase(ConnectionString(file));
			XmlDocument schema = new XmlDocument();
			schema.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FBArchiveSchema.xml"));
			using (FbConnection connection = new FbConnection(ConnectionString(file)))
			{
				connection.Open();
				foreach (XmlNode sql in schema.SelectNodes("//SQL"))
				{
					using (FbCommand command = new FbCommand(sql.InnerText, connection))
					{
						command.ExecuteNonQuery();
					}
				}
			}
		}

		private static BradaTro.CS.Database Register(string guid, BradaTro.CS.DatabaseType type, string config)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(config);
			BradaTro.CS.Database db = new BradaTro.CS.Database();
			db.Guid = guid;
			db.DatabaseType = type;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = BradaTro.CS.MessageType.Eml;
			db.Visible = true;
			db.ConfigArchive = doc.DocumentElement;
			db.ConfigBrowse = doc.DocumentElement;
			return db;
		}

		public void Dispose()
		{
			try { Retrieval.UnInit(); } catch (Exception) { }
			FbConnection.ClearAllPools();
			foreach (string file in new string[] { storeFile, metaFile })
			{
				try { FbConnection.DropDatabase(ConnectionString(file)); } catch (FbException) { }
			}
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Store")]
	public class StoreCollection : Xunit.ICollectionFixture<StoreCoreFixture>
	{
	}
}
