using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;

namespace StoreAudit.Tests
{
	/// <summary>
	/// The Store component's configuration folder (the shipped AuditSettings.xml and the
	/// configuration service's settings) in a temporary folder that is also the product folder
	/// (ProductPath, under which the text audit files go), with one store database registered
	/// with the configuration service of this process.
	/// </summary>
	public sealed class AuditFixture : IDisposable
	{
		public string Root { get; private set; }
		public string ConfigDir { get; private set; }
		public string StoreGuid { get; private set; }
		public CSCoordinator Configuration { get; private set; }

		public AuditFixture()
		{
			KeepAppSettings();
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			// The audit factory loads the provider assembly named in AuditSettings.xml from here.
			Directory.SetCurrentDirectory(bin);

			Root = Path.Combine(Path.GetTempPath(), "storeaudit-tests-" + Guid.NewGuid().ToString("N"));
			ConfigDir = Path.Combine(Root, "Data");
			Directory.CreateDirectory(ConfigDir);
			File.Copy(Path.Combine(bin, "BradaTroSettings.xml"), Path.Combine(ConfigDir, "BradaTroSettings.xml"));
			File.Copy(Path.Combine(bin, "AuditSettings.xml"), Path.Combine(ConfigDir, "AuditSettings.xml"));
			System.Configuration.ConfigurationManager.AppSettings.Set("ProductPath", Root);

			Configuration = new CSCoordinator();
			Configuration.Init(ConfigDir);
			new AdaAuthentication().Init(ConfigDir);
			UsePrincipal();

			StoreGuid = Guid.NewGuid().ToString();
			Database db = new Database();
			db.Guid = StoreGuid;
			db.DatabaseName = "Sales";
			db.DatabaseType = DatabaseType.FireBird;
			db.MetaEngine = MetaDbEngine.FireBird;
			db.MessageType = MessageType.Eml;
			db.Visible = true;
			CSDatabases store = new CSDatabases();
			store.Databases = new Database[] { db };
			Configuration.Store = store;

			// The audit database: a Firebird file on the local server (SYSDBA/masterkey), made by the
			// audit provider on first use; the server process writes it, so it goes to the shared temp folder.
			auditFile = Path.Combine(Path.GetTempPath(), "storeaudit-" + Guid.NewGuid().ToString("N") + ".fdb");
			AuditGuid = Guid.NewGuid().ToString();
			XmlDocument config = new XmlDocument();
			config.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>"
				+ "<File>" + auditFile + "</File><Login>SYSDBA</Login><Password>masterkey</Password><Server>localhost</Server></SqlDatabase></Config>");
			AuditDatabase audit = new AuditDatabase();
			audit.Guid = AuditGuid;
			audit.DatabaseName = "Audit";
			audit.DatabaseType = DatabaseType.FireBird;
			audit.MetaEngine = MetaDbEngine.FireBird;
			audit.Enabled = true;
			audit.ConfigArchive = config.DocumentElement;
			audit.ConfigBrowse = config.DocumentElement;
			CSAuditing auditing = new CSAuditing();
			auditing.Enabled = true;
			auditing.Databases = new AuditDatabase[] { audit };
			auditing.PrimaryAuditDatabase = new PrimaryAuditDatabase(AuditGuid);
			Configuration.Auditing = auditing;
		}

		public string AuditGuid { get; private set; }

		private readonly string auditFile;

		public string AuditFolder
		{
			get { return Path.Combine(Root, "Audit"); }
		}

		/// <summary>
		/// The audit components and the configuration service check these roles.
		/// </summary>
		public static void UsePrincipal()
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("StoreAudit.Tests"), new string[] { "User", "System", "Administrator", "FullAccess" });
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
				throw new InvalidOperationException("The settings of StoreAudit.Tests.dll.config are not available.");
		}

		public void Dispose()
		{
			FirebirdSql.Data.FirebirdClient.FbConnection.ClearAllPools();
			try
			{
				FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder builder = new FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder();
				builder.DataSource = "localhost";
				builder.Database = auditFile;
				builder.UserID = "SYSDBA";
				builder.Password = "masterkey";
				builder.Pooling = false;
				FirebirdSql.Data.FirebirdClient.FbConnection.DropDatabase(builder.ConnectionString);
			}
			catch (FirebirdSql.Data.FirebirdClient.FbException) { }
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Audit")]
	public class AuditCollection : Xunit.ICollectionFixture<AuditFixture>
	{
	}
}
