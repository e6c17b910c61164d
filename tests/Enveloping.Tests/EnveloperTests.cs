using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BradaTro.Enveloping;
using ML.Svc;
using Xunit;

namespace Enveloping.Tests
{
	/// <summary>
	/// The Enveloper as Core2 runs it: files dropped into the pickup folder (DSTargetDir) become
	/// .body/.eml/.envelope files in EnvelopeTargetDir. The folders are relative to the working
	/// folder (App.config), which each test points at a fresh temp folder.
	/// </summary>
	public class EnveloperTests : IDisposable
	{
		private class Host : IServiceHost
		{
			public readonly List<Exception> Errors = new List<Exception>();
			public void LogEvent(string message, int eventID) { }
			public void LogException(string pluginName, Exception exception) { Errors.Add(exception); }
			public void LogException(IServicePlugin plugin, Exception exception) { Errors.Add(exception); }
			public string GetConfigDir() { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		private readonly string oldDir;
		private readonly string work;

		public EnveloperTests()
		{
			oldDir = Directory.GetCurrentDirectory();
			work = Path.Combine(Path.GetTempPath(), "enveloper-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(work, "pickup"));
			Directory.CreateDirectory(Path.Combine(work, "envelopes"));
			Directory.SetCurrentDirectory(work);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(oldDir);
			try { Directory.Delete(work, true); } catch (IOException) { }
		}

		private string Pickup(string name) { return Path.Combine(work, "pickup", name); }
		private string Target(string name) { return Path.Combine(work, "envelopes", name); }

		/// <summary>
		/// Drops the file, runs the plug-in until the expected file shows up and the dropped file has
		/// been taken away, which the Enveloper does once it has written everything (at most 30 s).
		/// </summary>
		private void Run(string rawName, string content, string expected)
		{
			File.WriteAllText(Pickup(rawName), content.Replace("\r\n", "\n").Replace("\n", "\r\n"), Encoding.UTF8);
			Enveloper enveloper = new Enveloper();
			Assert.True(enveloper.InitInternal(new Host()));
			Assert.True(enveloper.Start());
			try
			{
				DateTime until = DateTime.Now.AddSeconds(30);
				while ((!File.Exists(expected) || File.Exists(Pickup(rawName)) || File.Exists(Path.ChangeExtension(Pickup(rawName), ".queue"))) && DateTime.Now < until)
					Thread.Sleep(100);
				Thread.Sleep(200);
			}
			finally
			{
				enveloper.Stop();
			}
			Assert.True(File.Exists(expected), "missing " + expected);
		}

		[Fact]
		public void PlainMessageBecomesEnvelopeWithOwnersAndDirection()
		{
			Run("plain.raw",
@"From: ""Xavier Remote"" <x@remote.test>
To: Alice Archer <alice@example.test>, ""Doe, John"" <john@remote.test>
Cc: bob@example.test
Subject: =?utf-8?q?Gr=C3=BC=C3=9Fe?=
Date: Tue, 03 Mar 2026 09:15:00 +0000
Message-ID: <plain1@remote.test>
Importance: high

Hello Alice,
plain text.
", Target("plain.envelope"));

			Assert.False(File.Exists(Pickup("plain.raw")) || File.Exists(Pickup("plain.queue")));
			Envelope env = Envelope.Load(Target("plain.envelope"));
			Assert.Equal("Grüße", env.Header.Subject);
			Assert.Equal("<plain1@remote.test>", env.Header.MessageId);
			Assert.Equal(new DateTime(2026, 3, 3, 9, 15, 0), env.Header.MessageDate.ToUniversalTime());
			Assert.Equal((int)EmailMessagePriority.High, env.Header.Priority);

			EmailAddress[] addrs = env.Header.Addresses.Cast<EmailAddress>().ToArray();
			Assert.Contains(addrs, a => a.Type == AddressType.From && a.Email == "x@remote.test" && a.DisplayName == "Xavier Remote");
			Assert.Contains(addrs, a => a.Type == AddressType.To && a.Email == "john@remote.test" && a.DisplayName == "Doe, John");
			Assert.Contains(addrs, a => a.Type == AddressType.To && a.Email == "alice@example.test");
			Assert.Contains(addrs, a => a.Type == AddressType.CC && a.Email == "bob@example.test");

			// Alice (To) and Bob (Cc) are local recipients of a remote sender.
			Assert.Equal(EmailDirection.Inbound, env.Header.Direction);
			EmailUser[] owners = env.Owners.Cast<EmailUser>().ToArray();
			Assert.Equal(new[] { "LANDETRO\\alice", "LANDETRO\\bob" }, owners.Select(o => o.UserName).OrderBy(n => n).ToArray());
			Assert.All(owners, o => Assert.False(o.IsPrimary));

			Assert.Equal(BodyType.Txt, env.Body.Type);
			Assert.Equal("utf-16", env.Body.Charset);
			Assert.Contains("Hello Alice,", File.ReadAllText(Target(env.Body.File), Encoding.Unicode));
			Assert.Empty(env.Attachments);
			Assert.Equal("plain.eml", env.Source.File);
			Assert.Contains("Message-ID: <plain1@remote.test>", File.ReadAllText(Target("plain.eml")));
		}

		[Fact]
		public void JournalReportIsUnwrapped()
		{
			Run("journal.raw",
@"From: MSExchange@example.test
To: journal@example.test
Subject: Journal report
X-MS-Journal-Report:
Date: Wed, 04 Mar 2026 08:00:00 +0000
Message-ID: <j1@journal.report.generator>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=""JR""

--JR
Content-Type: text/plain; charset=us-ascii

Sender: bob@example.test
Subject: Offer
Message-Id: <inner1@example.test>
To: alice@example.test
To: dave@remote.test

--JR
Content-Type: message/rfc822
Content-Disposition: attachment

From: Bob Baker <bob@example.test>
To: alice@example.test, dave@remote.test
Subject: Offer
Date: Wed, 04 Mar 2026 07:59:00 +0000
Message-ID: <inner1@example.test>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=""IN""

--IN
Content-Type: text/html; charset=utf-8

<html><body><p>See the offer</p></body></html>
--IN
Content-Type: application/pdf; name=""offer.pdf""
Content-Disposition: attachment; filename=""offer.pdf""
Content-Transfer-Encoding: base64
Content-ID: <offer@x>

JVBERi0xLjQK
--IN--

--JR--
", Target("journal.envelope"));

			Envelope env = Envelope.Load(Target("journal.envelope"));
			// The archived message is the one inside the report.
			Assert.Equal("Offer", env.Header.Subject);
			Assert.Equal("<inner1@example.test>", env.Header.MessageId);
			string eml = File.ReadAllText(Target("journal.eml"));
			Assert.Contains("<inner1@example.test>", eml);
			Assert.DoesNotContain("X-MS-Journal-Report", eml);

			Assert.Equal(BodyType.Html, env.Body.Type);
			Assert.Equal("utf-8", env.Body.Charset);
			Assert.Contains("See the offer", File.ReadAllText(Target("journal.body"), Encoding.UTF8));

			Assert.Single(env.Attachments);
			Assert.Equal("offer.pdf", env.Attachments[0].Name);
			Assert.Equal(9, env.Attachments[0].Size);
			Assert.Equal("<offer@x>", env.Attachments[0].ContentId);

			// Owners come from the report's envelope: Bob (local sender), Alice (local recipient);
			// Dave is remote, so the mail is both internal and outbound.
			Assert.Equal(EmailDirection.Mixed, env.Header.Direction);
			EmailUser[] owners = env.Owners.Cast<EmailUser>().ToArray();
			Assert.Contains(owners, o => o.UserName == "LANDETRO\\bob" && o.Type == AddressType.EFrom && o.IsPrimary);
			Assert.Contains(owners, o => o.UserName == "LANDETRO\\alice" && o.Type == AddressType.ETo && !o.IsPrimary);
		}

		[Fact]
		public void MultipartMessageKeepsHtmlBodyAndListsAttachments()
		{
			Run("multi.raw",
@"From: Bob Baker <bob@example.test>
To: Alice Archer <alice@example.test>
Subject: Logo and data
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=""M""

--M
Content-Type: multipart/related; boundary=""R""

--R
Content-Type: multipart/alternative; boundary=""A""

--A
Content-Type: text/plain; charset=us-ascii

Logo below.
--A
Content-Type: text/html; charset=iso-8859-1
Content-Transfer-Encoding: quoted-printable

<html><head><meta http-equiv=3D""Content-Type"" content=3D""text/html; charset=3Diso-8859-1""></head><body>Logo below: <img src=3D""cid:logo@x""> caf=E9</body></html>
--A--
--R
Content-Type: image/png; name=""logo.png""
Content-Disposition: inline; filename=""logo.png""
Content-ID: <logo@x>
Content-Transfer-Encoding: base64

iVBORw0KGgo=
--R--
--M
Content-Type: application/octet-stream
Content-Transfer-Encoding: base64

AAECAw==
--M--
", Target("multi.envelope"));

			Envelope env = Envelope.Load(Target("multi.envelope"));
			// Local sender to a local recipient only.
			Assert.Equal(EmailDirection.Internal, env.Header.Direction);

			// The HTML alternative is the body; its own meta charset is kept, its bytes unchanged.
			Assert.Equal(BodyType.Html, env.Body.Type);
			Assert.Equal("iso-8859-1", env.Body.Charset);
			Assert.Contains("caf\u00e9", File.ReadAllText(Target("multi.body"), Encoding.GetEncoding("iso-8859-1")));

			// The inline image and the unnamed part are attachments; the text alternative is not.
			Assert.Equal(2, env.Attachments.Count);
			Assert.Equal("logo.png", env.Attachments[0].Name);
			Assert.Equal("<logo@x>", env.Attachments[0].ContentId);
			Assert.Equal(8, env.Attachments[0].Size);
			Assert.Equal("ATT00001.DAT", env.Attachments[1].Name);
			Assert.Equal(4, env.Attachments[1].Size);
		}

		[Fact]
		public void ImportedFileWithExportOwnerIsImported()
		{
			Run("import.txt",
@"From: someone@remote.test
To: other@remote.test
Subject: imported
x-owner: alice@example.test

from an export
", Target("import.envelope"));

			Assert.False(File.Exists(Pickup("import.queuei")));
			Envelope env = Envelope.Load(Target("import.envelope"));
			Assert.Equal(EmailDirection.Imported, env.Header.Direction);
			Assert.Contains(env.Header.Addresses.Cast<EmailAddress>(), a => a.Type == AddressType.EExportOwner && a.Email == "alice@example.test");
			EmailUser owner = Assert.Single(env.Owners.Cast<EmailUser>());
			Assert.Equal("LANDETRO\\alice", owner.UserName);
			Assert.Equal(AddressType.EExportOwner, owner.Type);
			Assert.True(owner.IsPrimary);
		}

		[Fact]
		public void FileThatIsNoMailGoesToRetry()
		{
			Run("junk.raw", "\u0001\u0002 this is no mail at all\n\u0000\u0000", Pickup("junk.retry"));

			Assert.False(File.Exists(Target("junk.envelope")));
			Assert.False(File.Exists(Target("junk.body")));
			Assert.False(File.Exists(Target("junk.eml")));
		}

		[Fact]
		public void StopWaitsForTheFileBeingEnveloped()
		{
			StringBuilder mail = new StringBuilder("From: bob@example.test\r\nTo: alice@example.test\r\nSubject: big\r\n\r\n");
			for (int i = 0; i < 100000; i++)
				mail.Append("Line ").Append(i).Append(" of a long report, enveloped while the service stops.\r\n");
			File.WriteAllText(Pickup("big.raw"), mail.ToString(), Encoding.ASCII);
			Enveloper enveloper = new Enveloper();
			Assert.True(enveloper.InitInternal(new Host()));
			Assert.True(enveloper.Start());
			DateTime until = DateTime.Now.AddSeconds(30);
			while (File.Exists(Pickup("big.raw")) && DateTime.Now < until)
				Thread.Sleep(10);

			// The file has been taken for enveloping: Stop returns once it is done.
			enveloper.Stop();

			Assert.True(File.Exists(Target("big.envelope")));
			Assert.False(File.Exists(Pickup("big.queue")));
			Assert.False(File.Exists(Pickup("big.retry")));
		}
	}
}
