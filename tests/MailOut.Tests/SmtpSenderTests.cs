using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using BradaTro.CS;
using BradaTro.Smtp;
using BradaTro.Utilities;
using Microsoft.Win32;
using ML.NS;
using ML.Svc;
using Xunit;

namespace MailOut.Tests
{
	/// <summary>
	/// The configuration service of the test process (a CSCoordinator from the shipped settings,
	/// its password key in the Mono registry) with CSOther pointing at the test's SMTP sink.
	/// </summary>
	public class MailFixture : IDisposable, IServiceHost
	{
		public const string ProductKey = @"SOFTWARE\LANDETRO\MailOutTests";

		public SmtpSink Sink { get; private set; }
		public CSCoordinator Coordinator { get; private set; }
		public string DataDir { get; private set; }

		public MailFixture()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.CreateDirectory("cscache");
			byte[] key = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(key);
			using (LANDETRORegistry registry = new LANDETRORegistry("registrykey.ini"))
				registry.SetBinaryVal("Config", "SecurityKey", key);

			DataDir = Path.Combine(Path.GetTempPath(), "mailout-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));

			Sink = new SmtpSink();
			Coordinator = new CSCoordinator();
			Coordinator.Init(DataDir);
			CSOther other = new CSOther(Coordinator.Other);
			other.AdminEmail = "admin@example.test";
			other.SmtpServer = "127.0.0.1";
			other.SmtpPort = Sink.Port;
			Coordinator.Other = other;

			foreach (string folder in new[] { "SMTPPickupFolder", "SMTPQueueFolder", "SMTPRetryFolder" })
			{
				string dir = QueueFile.Folder(folder);
				Directory.CreateDirectory(dir);
				foreach (string file in Directory.GetFiles(dir))
					File.Delete(file);
			}

			// One plug-in for the test domain, as in Core's service host: under Mono its
			// domain's appSettings are gone once it has started (see QueueFile.Folder), so a
			// second one could not be initialised here.
			File.WriteAllText(Path.Combine(DataDir, "SMTPSettings.xml"),
				"<SMTPSettings><Settings><PollInterval>1</PollInterval>" +
				"<RetryInterval>0.01</RetryInterval>" + // minutes: 0.6 s
				"<RetryAttempts>2</RetryAttempts></Settings></SMTPSettings>");
			Sender = new SMTPSender();
			if (!Sender.Init(this) || !Sender.Start())
				throw new InvalidOperationException("SMTPSender did not start");
		}

		public SMTPSender Sender { get; private set; }
		public int LoggedExceptions;

		void IServiceHost.LogEvent(string Message, int EventID)
		{
		}

		void IServiceHost.LogException(string PluginName, Exception Exception)
		{
			Interlocked.Increment(ref LoggedExceptions);
		}

		void IServiceHost.LogException(IServicePlugin Plugin, Exception Exception)
		{
			Interlocked.Increment(ref LoggedExceptions);
		}

		string IServiceHost.GetConfigDir()
		{
			return DataDir;
		}

		public void Dispose()
		{
			Sender.Stop();
			Sink.Dispose();
			try
			{
				Registry.LocalMachine.DeleteSubKeyTree(ProductKey);
			}
			catch (ArgumentException)
			{
			}
			Directory.Delete(DataDir, true);
		}
	}

	/// <summary>
	/// The SMTP sender plug-in as Core's service host runs it (Init with the host, Start, Stop),
	/// RetryAttempts 2, against the SMTP sink.
	/// </summary>
	public class SmtpSenderTests : IClassFixture<MailFixture>
	{
		private readonly MailFixture mail;

		public SmtpSenderTests(MailFixture mail)
		{
			this.mail = mail;
		}

		private static void SubmitTestMail()
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("[ADDRESS]", "admin@example.test");
			using (NotificationObject not = new NotificationObject("http://templates.landetro.com/mailarchiver/testsuccessful"))
			{
				MessageEnvelope env = new MessageEnvelope();
				env.Sender = "admin@example.test";
				env.AddRecipient("admin@example.test");
				not.ResolveTemplates(parameters);
				not.Submit(env);
			}
		}

		private static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (!condition() && DateTime.Now < until)
				Thread.Sleep(100);
			return condition();
		}

		private static int FilesIn(string key)
		{
			return Directory.GetFiles(QueueFile.Folder(key)).Length;
		}

		[Fact]
		public void RefusedMailIsRetriedRetryAttemptsTimesThenDropped()
		{
			mail.Sink.Refuse = true;
			int before = mail.Sink.Refused;
			int logged = mail.LoggedExceptions;
			try
			{
				SubmitTestMail();
				// The first send and two retries, then the mail is dropped.
				Assert.True(WaitFor(() => mail.Sink.Refused - before >= 3
					&& FilesIn("SMTPPickupFolder") + FilesIn("SMTPQueueFolder") + FilesIn("SMTPRetryFolder") == 0, 30),
					"refused " + (mail.Sink.Refused - before) + " times");
				Thread.Sleep(3000);
			}
			finally
			{
				mail.Sink.Refuse = false;
			}
			Assert.Equal(3, mail.Sink.Refused - before);
			Assert.True(mail.LoggedExceptions > logged);
		}
	}
}
