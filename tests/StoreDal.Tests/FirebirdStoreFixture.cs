using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using FirebirdSql.Data.FirebirdClient;

namespace StoreDal.Tests
{
	/// <summary>
	/// A Firebird store for the DAL tests: two new database files opened by the embedded engine
	/// (libfbembed.so resolving to Firebird's client library, see the README), one for a Firebird
	/// store and one as the metadata database of a file-system store, both made from
	/// Store.Management's FBArchiveSchema.xml; the
	/// configuration service in this process (from the shipped settings) with the Firebird store
	/// registered, and the authentication component that hashes owners' names.
	/// </summary>
	public class FirebirdStoreFixture : IDisposable
	{
		public const string FullAccessHash = "4242";

		public string DataDir { get; private set; }
		public string BinDir { get; private set; }
		public string StoreGuid { get; private set; }
		public string StoreConfig { get; private set; }
		public string FSConfig { get; private set; }
		public CSCoordinator Configuration { get; private set; }


		public FirebirdStoreFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder.
			KeepAppSettings();
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			// The embedded engine keeps its lock files in a folder of this run (default
			// /tmp/firebird, shared with every other process). Set before the client library loads.
			if (Environment.GetEnvironmentVariable("FIREBIRD_LOCK") == null)
			{
				string locks = Path.Combine(Path.GetTempPath(), "storedal-fblock-" + System.Diagnostics.Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(locks);
				Environment.SetEnvironmentVariable("FIREBIRD_LOCK", locks);
			}

			DataDir = Path.Combine(Path.GetTempPath(), "storedal-tests-" + Guid.NewGuid().ToString("N"));
			BinDir = Path.Combine(DataDir, "bin");
			Directory.CreateDirectory(BinDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(DataDir);
			new AdaAuthentication().Init(DataDir);
			UseSystemPrincipal();

			string storeFile = Path.Combine(DataDir, "store.fdb");
			string metaFile = Path.Combine(DataDir, "fs-meta.fdb");
			CreateDatabase(storeFile);
			CreateDatabase(metaFile);

			StoreConfig = Config(storeFile, null);
			FSConfig = Config(metaFile, BinDir);

			StoreGuid = Guid.NewGuid().ToString();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(StoreConfig);
			Database db = new Database();
			db.Guid = StoreGuid;
			db.DatabaseType = DatabaseType.FireBird;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = MessageType.Eml;
			db.Visible = true;
			db.ConfigArchive = doc.DocumentElement;
			db.ConfigBrowse = doc.DocumentElement;
			CSDatabases store = new CSDatabases();
			store.Databases = new Database[] { db };
			Configuration.Store = store;
		}

		/// <summary>
		/// In the test runner's application domain, Mono's System.Web (first touched by the
		/// configuration cache, CSLocalCache) replaces the configuration system and the test's
		/// appSettings are lost (a program's own .exe.config is not affected). System.Web is
		/// touched here first, then the settings of StoreDal.Tests.dll.config are put back.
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
				throw new InvalidOperationException("The settings of StoreDal.Tests.dll.config are not available.");
		}

		/// <summary>
		/// The DAL and the configuration service check these roles.
		/// </summary>
		public static void UseSystemPrincipal()
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("StoreDal.Tests"), new string[] { "System", "Administrator", "FullAccess" });
		}

		private static string ConnectionString(string file)
		{
			FbConnectionStringBuilder builder = new FbConnectionStringBuilder();
			builder.ServerType = FbServerType.Embedded;
			builder.Database = file;
			builder.UserID = "SYSDBA";
			builder.Password = "masterkey";
			builder.Pooling = false;
			return builder.ConnectionString;
		}

		private static string Config(string file, string binPath)
		{
			string fileSystem = binPath == null ? "" :
				"<FileSystem><BinPath>" + binPath + "</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem>";
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>"
				+ "<File>" + file + "</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase>"
				+ fileSystem + "</Config>";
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

		/// <summary>
		/// The database files go with the folder. They are not dropped: the embedded engine keeps
		/// pooled attachments until the process ends, and a drop or pool clear then waits on them.
		/// </summary>
		public void Dispose()
		{
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Firebird")]
	public class FirebirdCollection : Xunit.ICollectionFixture<FirebirdStoreFixture>
	{
	}
}
