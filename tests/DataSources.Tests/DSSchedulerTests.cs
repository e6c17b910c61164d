using IPWorksSSL.Tests;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using BradaTro.CS;
using BradaTro.DS;
using Tests.Shared;
using Xunit;

namespace DataSources.Tests
{
	/// <summary>
	/// Core2's data source scheduler with one active IMAP location: the licence stand-in refuses
	/// every key, so the licence mode is Expired and the scheduler collects nothing.
	/// </summary>
	public class DSSchedulerTests : IDisposable
	{
		private readonly Dovecot server = new Dovecot();
		private readonly string dataDir;

		public DSSchedulerTests()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.CreateDirectory("cscache");
			Directory.CreateDirectory("pickup");
			foreach (string file in Directory.GetFiles("pickup"))
				File.Delete(file);

			// Settings folder: the configuration, the builders and a collection every 0.3 seconds.
			dataDir = Path.Combine(Path.GetTempPath(), "ds-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			foreach (string name in new[] { "BradaTroSettings.xml", "PFSettings.xml" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(dataDir, name));
			File.WriteAllText(Path.Combine(dataDir, "DSSettings.xml"),
				File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSSettings.xml")).Replace("Interval=\"1\"", "Interval=\"0.005\""));
		}

		public void Dispose()
		{
			server.Dispose();
			Directory.Delete(dataDir, true);
		}

		[Fact]
		public void ExpiredLicenceStopsTheCollection()
		{
			CSCoordinator coordinator = CSCoordinator.CreateInstance();
			coordinator.Init(dataDir);
			XmlDocument config = new XmlDocument();
			config.LoadXml(Messages.ImapLocation(server.Port, Dovecot.Password));
			CSDataSources sources = new CSDataSources();
			sources.Locations = new[] { new Location(LocationType.Imap, config.DocumentElement, true, "inbox", LocationSourceType.Mailbox, null) };
			coordinator.DataSources = sources;
			server.Deliver(Messages.Make("waiting", 100));

			ExpiredListener listener = new ExpiredListener();
			Trace.Listeners.Add(listener);
			TestHost host = new TestHost(dataDir);
			DSScheduler scheduler = new DSScheduler();
			try
			{
				Assert.True(scheduler.Init(host));
				Assert.True(scheduler.Start());
				Assert.True(listener.Expired.WaitOne(TimeSpan.FromSeconds(20)), "the worker never checked the licence");
				// Several more runs of the worker.
				Thread.Sleep(1500);
			}
			finally
			{
				scheduler.Stop();
				Trace.Listeners.Remove(listener);
			}

			Assert.Empty(Directory.GetFiles("pickup"));
			Assert.Equal(1, server.Stored());
			Assert.Empty(host.Logged);
		}

		/// <summary>
		/// Sees the worker's trace of the Expired licence mode.
		/// </summary>
		private class ExpiredListener : TraceListener
		{
			public readonly ManualResetEvent Expired = new ManualResetEvent(false);

			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
			}

			public override void WriteLine(string message, string category)
			{
				if (category == "DSScheduler" && message == "Licensing mode: Expired")
					Expired.Set();
			}
		}
	}
}
