using System;
using System.IO;
using System.Linq;
using System.Threading;
using BradaTro.Store;
using Store.Audit;
using Store.Dal.Elements.Email;
using Xunit;

namespace StoreAudit.Tests
{
	/// <summary>
	/// The per-message audit trail through the Store's /AuditUpload component and the text audit
	/// provider: one comma-separated file per store database under ProductPath/Audit.
	/// </summary>
	[Collection("Audit")]
	public class TextAuditTests
	{
		private readonly AuditFixture fixture;

		public TextAuditTests(AuditFixture fixture)
		{
			this.fixture = fixture;
			AuditFixture.UsePrincipal();
		}

		private static DetailedMessage Message(string subject)
		{
			DetailedMessage message = new DetailedMessage(0, "AQHW" + Guid.NewGuid().ToString("N"), DateTime.Now, DateTime.Now,
				new DateTime(2026, 3, 5, 14, 7, 9), subject, subject, "<budget@example.org>", 2048, 0, false, false, 0);
			message.AddressCollection = new Address[] {
				new Address("Ann", "ann@example.org", AddressType.From),
				new Address("Bob", "bob@example.org", AddressType.To),
				new Address("Cy", "cy@example.org", AddressType.CC) };
			return message;
		}

		private string AuditFile()
		{
			return Path.Combine(fixture.AuditFolder, "Sales_" + fixture.StoreGuid + ".txt");
		}

		[Fact]
		public void ViewedMessageIsWrittenToTheDatabasesAuditFile()
		{
			AuditDataUpload upload = new AuditDataUpload();
			Assert.True(upload.Init(fixture.ConfigDir));

			int result = upload.AddAuditTrail("EXAMPLE\\bob", 42, Message("Budget"), AuditAction.View, "Success", fixture.StoreGuid);

			Assert.Equal(1, result);
			string[] lines = File.ReadAllLines(AuditFile());
			Assert.StartsWith("Date,Time,Milliseconds,User,Message ID", lines[0]);
			string entry = lines.Last(l => l.Length > 0);
			Assert.Equal(",\"EXAMPLE\\bob\",\"42\",\"<budget@example.org>\",\"Budget\",\"ann@example.org\",\"bob@example.org;cy@example.org\",\"2026-03-05,14:07:09\",\"View\",\"Success\"", entry.Substring(entry.IndexOf(",\"")));
		}

		[Fact]
		public void EntryIsWrittenAfterAWriterDiedHoldingTheFileLock()
		{
			// A writer that ended without releasing the database's lock leaves it abandoned.
			Mutex held = null;
			Thread writer = new Thread(() => { held = new Mutex(false, "Mutex_Sales"); held.WaitOne(); });
			writer.Start();
			writer.Join();
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(fixture.ConfigDir);

			upload.AddAuditTrail("EXAMPLE\\bob", 43, Message("After abandon"), AuditAction.View, "Success", fixture.StoreGuid);

			Assert.Contains("\"After abandon\"", File.ReadAllLines(AuditFile()).Last(l => l.Length > 0));
			GC.KeepAlive(held);
		}

		[Fact]
		public void EntryWithoutMessageStoresDashes()
		{
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(fixture.ConfigDir);

			Assert.Equal(1, upload.AddAuditTrail("EXAMPLE\\ann", 7, null, AuditAction.Delete, "Failed", fixture.StoreGuid));

			string entry = File.ReadAllLines(AuditFile()).Last(l => l.Length > 0);
			Assert.Equal(",\"EXAMPLE\\ann\",\"7\",\"-\",\"-\",\"-\",\"-\",\"-\",\"Delete\",\"Failed\"", entry.Substring(entry.IndexOf(",\"")));
		}

		[Fact]
		public void EntryThatCannotBeWrittenIsReportedAsFailed()
		{
			// The database's audit file cannot be opened: a folder has its name.
			string guid = Guid.NewGuid().ToString();
			Directory.CreateDirectory(Path.Combine(fixture.AuditFolder, "_" + guid + ".txt"));
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(fixture.ConfigDir);

			Assert.Equal(0, upload.AddAuditTrail("EXAMPLE\\bob", 44, Message("Budget"), AuditAction.View, "Success", guid));
		}

		[Fact]
		public void DisabledAuditingWritesNothing()
		{
			string configDir = Path.Combine(fixture.Root, "Disabled");
			Directory.CreateDirectory(configDir);
			File.WriteAllText(Path.Combine(configDir, "AuditSettings.xml"),
				File.ReadAllText(Path.Combine(fixture.ConfigDir, "AuditSettings.xml")).Replace("<AuditSettings Enabled=\"true\">", "<AuditSettings Enabled=\"false\">"));
			string otherGuid = Guid.NewGuid().ToString();
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(configDir);

			Assert.Equal(-1, upload.AddAuditTrail("EXAMPLE\\bob", 1, Message("Budget"), AuditAction.View, "Success", otherGuid));

			Assert.False(Directory.Exists(fixture.AuditFolder) && Directory.GetFiles(fixture.AuditFolder, "*" + otherGuid + "*").Length > 0);
		}

		[Fact]
		public void FullAuditFileIsRotatedAndTheNewFileStartsWithTheHeader()
		{
			string configDir = Path.Combine(fixture.Root, "Small");
			Directory.CreateDirectory(configDir);
			File.WriteAllText(Path.Combine(configDir, "AuditSettings.xml"),
				File.ReadAllText(Path.Combine(fixture.ConfigDir, "AuditSettings.xml")).Replace("<MaxLength>5242880</MaxLength>", "<MaxLength>400</MaxLength>"));
			string guid = Guid.NewGuid().ToString();
			AuditDataUpload upload = new AuditDataUpload();
			upload.Init(configDir);

			for (int i = 0; i < 4; i++)
				upload.AddAuditTrail("EXAMPLE\\bob", i, Message("Budget " + i), AuditAction.View, "Success", guid);

			// The database is unknown to the configuration service: the file name has no name part.
			string file = Path.Combine(fixture.AuditFolder, "_" + guid + ".txt");
			Assert.True(File.Exists(Path.ChangeExtension(file, ".bak")));
			string[] lines = File.ReadAllLines(file);
			Assert.StartsWith("Date,Time,Milliseconds,User,Message ID", lines[0]);
			Assert.Contains("\"Budget 3\"", lines.Last(l => l.Length > 0));
		}
	}
}
