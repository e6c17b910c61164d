using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Transactions;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using FirebirdSql.Data.FirebirdClient;
using Store.Management;
using Tests.Shared;

namespace SearchComponent.Tests
{
	/// <summary>
	/// The Search component in one process: an archive store made by Store.Management (embedded
	/// Firebird) with a few messages archived through DLE.Agent, the configuration service with
	/// the store and its search index (Search section), Search.Query (its CreateIndex makes the
	/// index folder, index.xml and the Firebird meta database) and the IndexScheduler plug-in
	/// indexing the store on an interval schedule.
	/// </summary>
	public sealed class SearchFixture : IDisposable
	{
		public const string AppId = "LANDETRO.MAR";
		/// <summary>
		/// bob of the directory stand-in (stubs/ActiveDirectory/directory.xml) owns the archived
		/// messages.
		/// </summary>
		public const string OwnerGuid = "0d2a5b7e-1c3f-4e6a-9b8d-000000000004";

		public string Root { get; private set; }
		public string ConfigDir { get; private set; }
		public string StoreGuid { get; private set; }
		public string IndexRoot { get; private set; }
		public CSCoordinator Configuration { get; private set; }
		public DLE.Agent Agent { get; private set; }
		public Search.Management.Management Management { get; private set; }
		public Search.Meta.MetaStore MetaStore { get; private set; }
		public Search.Query.SearchQuery Query { get; private set; }
		public Search.Indexer.IndexScheduler Scheduler { get; private set; }
		private System.Runtime.Remoting.Channels.Tcp.TcpChannel remoting;
		private FbConnection storeKeeper;

		public SearchFixture()
		{
			Root = Path.Combine(Path.GetTempPath(), "search-tests-" + Guid.NewGuid().ToString("N"));
			// Embedded Firebird keeps its lock and shared-memory files in /tmp/firebird, shared with
			// every other process on the machine; a lock folder of this run's own keeps it apart
			// from other runs and from files left by a run that was killed. Set before the client
			// library is loaded.
			string locks = Path.Combine(Root, "fblock");
			Directory.CreateDirectory(locks);
			Environment.SetEnvironmentVariable("FIREBIRD_LOCK", locks);
			TestDomain.KeepAppSettings();
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			// The components' traces, for a failing run (this run's only).
			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(new StreamWriter(Path.Combine(bin, "trace.log"), false)));
			System.Diagnostics.Trace.AutoFlush = true;
			Directory.SetCurrentDirectory(bin);
			// The indexer spools large documents to "temp" under the working directory.
			Directory.CreateDirectory(Path.Combine(bin, "temp"));

			ConfigDir = Path.Combine(Root, "Data");
			Directory.CreateDirectory(ConfigDir);
			File.Copy(Path.Combine(bin, "BradaTroSettings.xml"), Path.Combine(ConfigDir, "BradaTroSettings.xml"));
			string management = File.ReadAllText(Path.Combine(bin, "ManagementSettings.xml"));
			management = management.Replace("<AssemblyName>Store.Management.dll</AssemblyName>",
				"<AssemblyName>" + typeof(ManagementHelper).Assembly.Location + "</AssemblyName>");
			File.WriteAllText(Path.Combine(ConfigDir, "ManagementSettings.xml"), management);
			File.Copy(Path.Combine(bin, "FBArchiveSchema.xml"), Path.Combine(ConfigDir, "FBArchiveSchema.xml"));
			File.Copy(Path.Combine(bin, "search.core.xml"), Path.Combine(ConfigDir, "search.core.xml"));

			Configuration = new CSCoordinator();
			Configuration.Init(ConfigDir);
			new AdaAuthentication().Init(ConfigDir);
			TestDomain.UseSystemPrincipal();

			string storeConfig = FirebirdTestStore.Config(Path.Combine(Root, "store.fdb"));
			ManagementHelper helper = new ManagementHelper(ConfigDir, AppId);
			SchemaDetails details = new SchemaDetails(Store.Management.MessageType.Eml, Store.Management.DatabaseType.FireBird, Store.Management.DatabaseType.None);
			if (!helper.CheckConnection(storeConfig, details))
				throw new InvalidOperationException("Store.Management cannot reach the store database.");
			storeKeeper = Keep(Path.Combine(Root, "store.fdb"));
			helper.GetSchemaDetails(storeConfig, ref details);
			if (!helper.CreateSchema(storeConfig, ref details))
				throw new InvalidOperationException("Store.Management did not create the store schema.");

			StoreGuid = Guid.NewGuid().ToString();
			FirebirdTestStore.SetStores(Configuration, StoreGuid,
				FirebirdTestStore.Register(StoreGuid, BradaTro.CS.DatabaseType.FireBird, storeConfig));

			// The store's search index, indexed every second.
			IndexRoot = Path.Combine(Root, "Index");
			CSSearch search = new CSSearch();
			BradaTro.CS.IndexData index = new BradaTro.CS.IndexData();
			index.DatabaseId = StoreGuid;
			index.RootPath = IndexRoot;
			index.Active = true;
			search.DBData.Add(index);
			search.SchedulerConfiguration.SetInterval(1000);
			Configuration.Search = search;

			// The Store service's components the indexer reads through (over /EmailRetrieval and
			// /UpdatesNotification in the product; here in-process, their singletons initialised
			// as the Store's remoting host does).
			// MessageSource reads bodies through "new EmailMessageRetrieval()", which is a proxy
			// only where the type is registered as a remoting client type: the store's instance
			// is published on 127.0.0.1 the way the Store service does (/EmailRetrieval).
			Store.Core.EmailMessageRetrieval retrieval = new Store.Core.EmailMessageRetrieval();
			retrieval.Init(ConfigDir);
			int port;
			remoting = LoopbackRemoting.Register("search-tests", out port);
			System.Runtime.Remoting.RemotingServices.Marshal(retrieval, "EmailRetrieval");
			System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(Store.Core.EmailMessageRetrieval),
				"tcp://127.0.0.1:" + port + "/EmailRetrieval");
			Store.UpdatesNotification.Updates.CreateInstance().Init(ConfigDir);

			Agent = new DLE.Agent();
			if (!Agent.Init(bin))
				throw new InvalidOperationException("DLE.Agent did not initialise.");

			// The Search service's remoting host starts its components (RSettings.xml) in this
			// order: Management and MetaStore are used in-process through their singletons.
			Management = new Search.Management.Management();
			Management.Init(ConfigDir);
			MetaStore = Search.Meta.MetaStore.CreateInstance();
			MetaStore.Init(ConfigDir);
			Query = new Search.Query.SearchQuery();
			if (!Query.Init(ConfigDir))
				throw new InvalidOperationException("Search.Query did not initialise.");
			if (!Query.CreateIndex(new Guid(StoreGuid), IndexRoot))
				throw new InvalidOperationException("Search.Query did not create the index.");
		}

		/// <summary>
		/// Holds an embedded attachment to the store until Dispose. The embedded engine of
		/// Firebird 3.0.11 (os_utils::openCreateSharedFile) loops for ever on fstat when it opens a
		/// lock or monitoring file on a thread whose errno is left at EINTR, as Mono's thread pool
		/// threads often are. A database's lock file is opened when it is started (first
		/// attachment), its monitoring file on the first detach; clearing the store's connection
		/// pool at the end detached its first (and last) attachments on thread pool threads, where
		/// the run hung. With this attachment the store stays started and its files are opened
		/// once, here, on a new thread (errno clear): a second connection opened and closed makes
		/// the first detach. The meta database is not held: the indexer drops and recreates it.
		/// </summary>
		private static FbConnection Keep(string file)
		{
			string connection = FirebirdTestStore.ConnectionString(file);
			FbConnection keeper = new FbConnection(connection);
			OnNewThread(delegate
			{
				keeper.Open();
				using (FbConnection first = new FbConnection(connection))
				{
					first.Open();
				}
			});
			return keeper;
		}

		/// <summary>
		/// Runs embedded Firebird work that may open its shared files on a thread of its own.
		/// </summary>
		private static void OnNewThread(ThreadStart work)
		{
			Exception error = null;
			Thread thread = new Thread(delegate()
			{
				try { work(); }
				catch (Exception e) { error = e; }
			});
			thread.Start();
			thread.Join();
			if (error != null)
				throw new InvalidOperationException("Embedded Firebird failed.", error);
		}

		/// <summary>
		/// Starts the indexer (once): IndexScheduler as the service host runs it.
		/// </summary>
		public void StartIndexer()
		{
			if (Scheduler != null)
				return;
			Scheduler = new Search.Indexer.IndexScheduler();
			if (!Scheduler.Init(new TestHost(ConfigDir)))
				throw new InvalidOperationException("IndexScheduler did not initialise.");
			if (!Scheduler.Start())
				throw new InvalidOperationException("IndexScheduler did not start.");
		}

		/// <summary>
		/// The principal of a directory user as the web application gets it (forms logon); the
		/// search's meta filter works on it.
		/// </summary>
		public static AdaPrincipal Logon(string account, string password)
		{
			TestDomain.UseSystemPrincipal();
			return AdaAuthentication.CreateInstance().Authenticate(new AdaFormsIdentity(account, password));
		}

		/// <summary>
		/// Archives text messages (subject and body) through DLE.Agent's upload path, owned by
		/// OwnerGuid; returns their store message ids in order.
		/// </summary>
		public int[] Archive(params string[] subjectAndBody)
		{
			Hashtable envelopes = new Hashtable();
			for (int i = 0; i + 1 < subjectAndBody.Length; i += 2)
				envelopes.Add("e" + i, NewEnvelope(subjectAndBody[i], subjectAndBody[i + 1]));
			Hashtable refs;
			using (TransactionScope scope = new TransactionScope())
			{
				DataItem item = new DataItem(AppId, "welbetra.eml");
				item.ExtraInfo = StoreGuid;
				AgentTransaction transaction = Agent.BeginTransaction(item, Transaction.Current);
				using (MemoryStream stream = new MemoryStream())
				{
					new BinaryFormatter().Serialize(stream, envelopes);
					transaction.WriteObjectStream(stream.ToArray());
				}
				if (!transaction.Transfer(out refs))
					throw new InvalidOperationException("The store did not take the messages.");
				scope.Complete();
			}
			int[] ids = new int[envelopes.Count];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = (int)refs["e" + (i * 2)];
			return ids;
		}

		private Envelope NewEnvelope(string subject, string body)
		{
			string messageId = TestEnvelope.NewMessageId();
			string source =
				"From: Ann <ann@example.org>\r\n" +
				"To: Bob <bob@example.org>\r\n" +
				"Subject: " + subject + "\r\n" +
				"Message-ID: " + messageId + "\r\n" +
				"Date: Mon, 7 Dec 2026 10:00:00 +0000\r\n" +
				"MIME-Version: 1.0\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\n" +
				"\r\n" +
				body + "\r\n";
			Envelope envelope = TestEnvelope.New(Root, messageId, subject, source, body);
			envelope.Header.Priority = 1;
			envelope.Header.Addresses.Add(TestEnvelope.Address("Ann", "ann@example.org", BradaTro.Enveloping.AddressType.From));
			envelope.Header.Addresses.Add(TestEnvelope.Address("Bob", "bob@example.org", BradaTro.Enveloping.AddressType.To));
			EmailUser owner = new EmailUser();
			owner.Guid = OwnerGuid;
			owner.UserName = "LANDETRO\\bob";
			owner.EmailAddress = "bob@example.org";
			owner.Type = BradaTro.Enveloping.AddressType.To;
			envelope.Owners.Add(owner);
			return envelope;
		}

		public void Dispose()
		{
			if (Scheduler != null)
			{
				try { Scheduler.Stop(); } catch (Exception) { }
			}
			try { Query.UnInit(); } catch (Exception) { }
			try { MetaStore.UnInit(); } catch (Exception) { }
			try { Management.UnInit(); } catch (Exception) { }
			try { System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(remoting); } catch (Exception) { }
			// The store's pooled attachments are detached while the keeper holds the store, then
			// the keeper's detach shuts it down.
			OnNewThread(delegate
			{
				FbConnection.ClearAllPools();
				if (storeKeeper != null)
					storeKeeper.Dispose();
			});
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Search")]
	public class SearchCollection : Xunit.ICollectionFixture<SearchFixture>
	{
	}
}
