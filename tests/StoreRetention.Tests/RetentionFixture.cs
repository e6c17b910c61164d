using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using FirebirdSql.Data.FirebirdClient;

namespace StoreRetention.Tests
{
	/// <summary>
	/// A Firebird store on the local Firebird 3 server (127.0.0.1:3050, SYSDBA/masterkey) made
	/// from Store.Management's FBArchiveSchema.xml, registered as the active store with the
	/// configuration service of this process, and the store's manipulation component initialised
	/// as the Store's remoting host does.
	/// </summary>
	public sealed class RetentionFixture : IDisposable
	{
		public string DataDir { get; private set; }
		public string StoreGuid { get; private set; }
		public string StoreConfig { get; private set; }
		public CSCoordinator Configuration { get; private set; }

		private readonly string storeFile;

		public RetentionFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder (DalSettings.xml).
			KeepAppSettings();
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			DataDir = Path.Combine(Path.GetTempPath(), "storeretention-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(DataDir);
			new AdaAuthentication().Init(DataDir);
			UseSystemPrincipal();

			storeFile = Path.Combine(Path.GetTempPath(), "storeretention-" + Guid.NewGuid().ToString("N") + ".fdb");
			CreateDatabase(storeFile);
			StoreConfig = "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>"
				+ "<File>" + storeFile + "</File><Login>SYSDBA</Login><Password>masterkey</Password><Server>localhost</Server></SqlDatabase></Config>";

			StoreGuid = Guid.NewGuid().ToString();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(StoreConfig);
			Database db = new Database();
			db.Guid = StoreGuid;
			db.DatabaseName = "Sales";
			db.DatabaseType = DatabaseType.FireBird;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = MessageType.Eml;
			db.Visible = true;
			db.ConfigArchive = doc.DocumentElement;
			db.ConfigBrowse = doc.DocumentElement;
			CSDatabases store = new CSDatabases();
			store.Databases = new Database[] { db };
			ActiveDatabase active = new ActiveDatabase();
			active.DatabaseGuid = StoreGuid;
			active.MessageType = MessageType.Eml;
			store.ActiveDatabases = new ActiveDatabase[] { active };
			store.DistributedTransactions = false;
			Configuration.Store = store;

			new Store.Core.EmailMessageManipulation().Init(DataDir);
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
				throw new InvalidOperationException("The settings of StoreRetention.Tests.dll.config are not available.");
		}

		/// <summary>
		/// The store, the DAL and the configuration service check these roles.
		/// </summary>
		public static void UseSystemPrincipal()
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("StoreRetention.Tests"), new string[] { "System", "Administrator", "FullAccess" });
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
		/// Creates the database and runs every statement of the schema file in document order,
		/// as Store.Management does.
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

		public void Dispose()
		{
			FbConnection.ClearAllPools();
			try { FbConnection.DropDatabase(ConnectionString(storeFile)); } catch (FbException) { }
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Retention")]
	public class RetentionCollection : Xunit.ICollectionFixture<RetentionFixture>
	{
	}
}
