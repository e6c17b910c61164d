using System;
using System.IO;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Tests.Shared;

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
			TestDomain.KeepAppSettings();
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
			Database db = FirebirdTestStore.Register(StoreGuid, DatabaseType.FireBird, null);
			db.DatabaseName = "Sales";
			FirebirdTestStore.SetStores(Configuration, null, db);

			// The audit database: an embedded Firebird file, made by the audit provider on first use.
			string auditFile = Path.Combine(Root, "audit.fdb");
			AuditGuid = Guid.NewGuid().ToString();
			XmlDocument config = new XmlDocument();
			config.LoadXml(FirebirdTestStore.Config(auditFile));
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

		public string AuditFolder
		{
			get { return Path.Combine(Root, "Audit"); }
		}

		/// <summary>
		/// The audit components and the configuration service check these roles.
		/// </summary>
		public static void UsePrincipal()
		{
			TestDomain.UsePrincipal("User", "System", "Administrator", "FullAccess");
		}

		public void Dispose()
		{
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Audit")]
	public class AuditCollection : Xunit.ICollectionFixture<AuditFixture>
	{
	}
}
