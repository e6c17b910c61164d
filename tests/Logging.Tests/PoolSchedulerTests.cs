using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using BradaTro.CS;
using BradaTro.PoolBuilder;
using Tests.Shared;
using Xunit;

namespace Logging.Tests
{
	[Collection("Licensed")]
	public class PoolSchedulerTests : IDisposable
	{
		private readonly LoggingFixture fixture;
		private readonly string configDir;

		public PoolSchedulerTests(LoggingFixture fixture)
		{
			this.fixture = fixture;
			// The shipped settings file with a look at the pool every 0.3 seconds.
			configDir = Path.Combine(Path.GetTempPath(), "psettings-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(configDir);
			string settings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PSettings.xml"));
			settings = settings.Replace("Interval=\"1\"", "Interval=\"0.005\"");
			File.WriteAllText(Path.Combine(configDir, "PSettings.xml"), settings);

			Directory.CreateDirectory(PickupFolder);
			foreach (string file in Directory.GetFiles(PickupFolder))
				File.Delete(file);

			// One Firebird database in the pool, its swap date passed yesterday; the store has no database yet.
			CSDbPool pool = new CSDbPool(fixture.Coordinator.PoolConnections);
			pool.Enabled = "true";
			pool.NextSwapDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm");
			pool.Schedule.Month = 1;
			PoolDatabase db = new PoolDatabase();
			db.Guid = Guid.NewGuid().ToString();
			db.DatabaseName = "Archive";
			db.DatabaseType = DatabaseType.FireBird;
			db.MetaEngine = MetaDbEngine.None;
			db.MessageType = MessageType.Eml;
			db.Priority = 1;
			db.ConfigArchive = Config(Path.Combine(configDir, "missing.fdb"));
			db.ConfigBrowse = Config(Path.Combine(configDir, "missing.fdb"));
			pool.Databases = new PoolDatabase[] { db };
			pool.Indexes = new IndexData[0];
			fixture.Coordinator.PoolConnections = pool;
		}

		public void Dispose()
		{
			Directory.Delete(configDir, true);
		}

		private static string PickupFolder
		{
			get { return Path.GetFullPath(ConfigurationManager.AppSettings["SMTPPickupFolder"]); }
		}

		private static XmlElement Config(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase></Config>");
			return doc.DocumentElement;
		}

		private PoolScheduler Started(TestHost host)
		{
			PoolScheduler scheduler = new PoolScheduler();
			Assert.True(scheduler.Init(host));
			Assert.True(scheduler.Start());
			return scheduler;
		}

		[Fact]
		public void ExpiredLicenceSwapsNoDatabase()
		{
			using (TraceRecorder trace = new TraceRecorder("PoolBuilder"))
			{
				PoolScheduler scheduler = Started(new TestHost(configDir));
				DateTime until = DateTime.Now.AddSeconds(20);
				while (!trace.Saw("no database swaps") && DateTime.Now < until)
					Thread.Sleep(100);
				Thread.Sleep(1000);
				scheduler.Stop();

				Assert.True(trace.Saw("MailArchiver is expired: no database swaps will take place"));
				Assert.False(trace.Saw("Testing database connectivity"));
			}
			Assert.Empty(fixture.Coordinator.Store.Databases);
			Assert.Equal("true", fixture.Coordinator.PoolConnections.Enabled);
			Assert.Single(fixture.Coordinator.PoolConnections.Databases);
			Assert.Empty(Directory.GetFiles(PickupFolder));
		}

		[Fact]
		public void UnreachablePoolDatabaseDisablesThePoolAndMailsTheAdmin()
		{
			// Behind the licence check: the swap pass itself, with the Store's management component in this process.
			Assert.True(BradaTro.Store.Management.CreateInstance().Init(configDir));
			PoolScheduler scheduler = Started(new TestHost(configDir));
			using (TraceRecorder trace = new TraceRecorder("PoolBuilder"))
			{
				try
				{
					scheduler.Process();
				}
				finally
				{
					scheduler.Stop();
				}
				Assert.True(trace.Saw("Testing Archiving Connection - Failed"));
				Assert.True(trace.Saw("Test failed."));
			}

			Assert.Empty(fixture.Coordinator.Store.Databases);
			Assert.Equal("false", fixture.Coordinator.PoolConnections.Enabled);
			Assert.Single(fixture.Coordinator.PoolConnections.Databases);
			string mail = Encoding.ASCII.GetString(File.ReadAllBytes(Directory.GetFiles(PickupFolder).Single()));
			Assert.Contains("RCPT TO: <administrator@localhost>", mail);
			Assert.Contains("MailArchiver: database pool swap failed", mail);
			Assert.Contains("Archive", mail);
		}
	}
}
