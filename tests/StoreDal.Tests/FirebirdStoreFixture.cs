using System;
using System.IO;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Tests.Shared;

namespace StoreDal.Tests
{
	/// <summary>
	/// A Firebird store for the DAL tests: a new database file opened by the embedded engine
	/// (libfbembed.so resolving to Firebird's client library, see the README), made from
	/// Store.Management's FBArchiveSchema.xml; the
	/// configuration service in this process (from the shipped settings) with the Firebird store
	/// registered, and the authentication component that hashes owners' names.
	/// </summary>
	public class FirebirdStoreFixture : IDisposable
	{
		public const string FullAccessHash = "4242";

		public string DataDir { get; private set; }
		public string StoreGuid { get; private set; }
		public string StoreConfig { get; private set; }
		public CSCoordinator Configuration { get; private set; }


		public FirebirdStoreFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder.
			TestDomain.KeepAppSettings();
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
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(DataDir);
			new AdaAuthentication().Init(DataDir);
			TestDomain.UseSystemPrincipal();

			string storeFile = Path.Combine(DataDir, "store.fdb");
			FirebirdTestStore.CreateDatabase(storeFile);

			StoreConfig = FirebirdTestStore.Config(storeFile);

			StoreGuid = Guid.NewGuid().ToString();
			FirebirdTestStore.SetStores(Configuration, null, FirebirdTestStore.Register(StoreGuid, DatabaseType.FireBird, StoreConfig));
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
