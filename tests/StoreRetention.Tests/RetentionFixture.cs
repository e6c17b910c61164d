using System;
using System.IO;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Tests.Shared;

namespace StoreRetention.Tests
{
	/// <summary>
	/// An embedded Firebird store made
	/// from Store.Management's FBArchiveSchema.xml, registered as the active store with the
	/// configuration service of this process, and the store's manipulation and retrieval components
	/// initialised as the Store's remoting host does (the retroactive rule scan reads bodies through
	/// the retrieval component).
	/// </summary>
	public sealed class RetentionFixture : IDisposable
	{
		public string DataDir { get; private set; }
		public string StoreGuid { get; private set; }
		public string StoreConfig { get; private set; }
		public CSCoordinator Configuration { get; private set; }
		/// <summary>The retention section of the shipped settings, before any test changes it.</summary>
		public CSRetention ShippedRetention { get; private set; }

		public RetentionFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder (DalSettings.xml).
			TestDomain.KeepAppSettings();
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			DataDir = Path.Combine(Path.GetTempPath(), "storeretention-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(DataDir);
			new AdaAuthentication().Init(DataDir);
			TestDomain.UseSystemPrincipal();
			ShippedRetention = new CSRetention(Configuration.Retention);

			string storeFile = Path.Combine(DataDir, "store.fdb");
			FirebirdTestStore.CreateDatabase(storeFile);
			StoreConfig = FirebirdTestStore.Config(storeFile);

			StoreGuid = Guid.NewGuid().ToString();
			Database db = FirebirdTestStore.Register(StoreGuid, DatabaseType.FireBird, StoreConfig);
			db.DatabaseName = "Sales";
			FirebirdTestStore.SetStores(Configuration, StoreGuid, db);

			new Store.Core.EmailMessageManipulation().Init(DataDir);
			new Store.Core.EmailMessageRetrieval().Init(DataDir);
		}

		public void Dispose()
		{
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Retention")]
	public class RetentionCollection : Xunit.ICollectionFixture<RetentionFixture>
	{
	}
}
