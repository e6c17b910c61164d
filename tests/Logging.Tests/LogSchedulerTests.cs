using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Logging;
using Tests.Shared;
using Xunit;

namespace Logging.Tests
{
	[Collection("Licensed")]
	public class LogSchedulerTests : IDisposable
	{
		private readonly string configDir;

		public LogSchedulerTests(LoggingFixture fixture)
		{
			// The shipped settings file with a scan every 0.3 seconds.
			configDir = Path.Combine(Path.GetTempPath(), "logsettings-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(configDir);
			string settings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogSettings.xml"));
			settings = settings.Replace("Interval=\"1\"", "Interval=\"0.005\"");
			File.WriteAllText(Path.Combine(configDir, "LogSettings.xml"), settings);
		}

		public void Dispose()
		{
			Directory.Delete(configDir, true);
		}

		private static string EnvelopeFolder
		{
			get { return Path.GetFullPath(ConfigurationManager.AppSettings["EnvelopeTargetDir"]); }
		}

		[Fact]
		public void ExpiredLicenceLeavesTheEnvelopesQueued()
		{
			Directory.CreateDirectory(EnvelopeFolder);
			string envelopeFile = Path.Combine(EnvelopeFolder, "m1.envelope");
			string body = Path.Combine(EnvelopeFolder, "m1.eml");
			File.WriteAllText(body, "From: a@corp.local\r\nSubject: hi\r\n\r\nbody\r\n");
			Envelope envelope = Envelopes.New(EmailDirection.Inbound, "a@corp.local");
			envelope.Source.File = "m1.eml";
			Envelope.Save(envelopeFile, envelope);

			TestHost host = new TestHost(configDir);
			LogScheduler scheduler = new LogScheduler();
			using (TraceRecorder trace = new TraceRecorder("LogScheduler"))
			{
				Assert.True(scheduler.Init(host));
				// Every filter of the shipped settings file loads and initialises.
				Assert.Empty(host.Logged);
				Assert.True(trace.Saw("Component initialized OK"));

				Assert.True(scheduler.Start());
				try
				{
					DateTime until = DateTime.Now.AddSeconds(20);
					while (!trace.Saw("expired mode") && DateTime.Now < until)
						Thread.Sleep(100);
					// Several more scans pass while the licence stays expired.
					Thread.Sleep(1500);
				}
				finally
				{
					scheduler.Stop();
				}

				Assert.True(trace.Saw("Product is in expired mode"));
				Assert.False(trace.Saw("Processing folder"));
			}
			Assert.True(File.Exists(envelopeFile));
			Assert.True(File.Exists(body));
			File.Delete(envelopeFile);
			File.Delete(body);
		}

		[Fact]
		public void BatchThatCannotReadTheSettingsStillEndsThePass()
		{
			// Never started: no configuration cache, so reading the archiving settings fails with
			// an error other than a configuration error.
			string folder = Path.Combine(configDir, "queue");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "m1.envelope"), "");
			LogScheduler scheduler = new LogScheduler();
			ManualResetEvent stop = new ManualResetEvent(false);
			typeof(LogScheduler).GetField("sourceDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, folder);
			typeof(LogScheduler).GetField("stopEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, stop);
			MethodInfo pass = typeof(LogScheduler).GetMethod("ProcessQueueFolder", BindingFlags.NonPublic | BindingFlags.Instance);

			Thread worker = new Thread(() => pass.Invoke(scheduler, null));
			worker.Start();
			bool ended = worker.Join(TimeSpan.FromSeconds(10));
			stop.Set();
			worker.Join();

			Assert.True(ended);
			Assert.True(File.Exists(Path.Combine(folder, "m1.envelope")));
		}

		[Fact]
		public void PassStoppedWhileItsBatchRunsEndsAfterTheBatch()
		{
			// Envelopes still being written: the batch waits for each of them.
			string folder = Path.Combine(configDir, "queue");
			Directory.CreateDirectory(folder);
			FileStream[] writers = new FileStream[20];
			for (int i = 0; i < writers.Length; i++)
				writers[i] = new FileStream(Path.Combine(folder, "m" + i + ".envelope"), FileMode.Create, FileAccess.Write, FileShare.None);
			LogScheduler scheduler = new LogScheduler();
			ManualResetEvent stop = new ManualResetEvent(false);
			typeof(LogScheduler).GetField("sourceDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, folder);
			typeof(LogScheduler).GetField("stopEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, stop);
			typeof(LogScheduler).GetField("csl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, new CSLocalCache("Logging"));
			MethodInfo pass = typeof(LogScheduler).GetMethod("ProcessQueueFolder", BindingFlags.NonPublic | BindingFlags.Instance);

			using (TraceRecorder trace = new TraceRecorder("LogScheduler"))
			{
				Thread worker = new Thread(() => pass.Invoke(scheduler, null));
				worker.Start();
				DateTime until = DateTime.Now.AddSeconds(10);
				while (!trace.Saw("File is in use") && DateTime.Now < until)
					Thread.Sleep(10);
				stop.Set();
				worker.Join();

				// The pass has waited for its batch to end on the stop and give its slot back.
				Assert.True(trace.Saw("Batch completed"));
			}
			foreach (FileStream writer in writers)
				writer.Close();
			Assert.True(File.Exists(Path.Combine(folder, "m0.envelope")));
		}
	}
}
