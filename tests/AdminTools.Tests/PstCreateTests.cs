using System;
using System.IO;
using PSTCreate;
using Redemption;
using Xunit;

namespace AdminTools.Tests
{
	/// <summary>
	/// PSTCreate.dll: creating a PST file and filing e-mails into it (over the Redemption stand-in).
	/// </summary>
	public class PstCreateTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pstcreate_" + Guid.NewGuid().ToString("N"));

		public PstCreateTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Eml(string subject)
		{
			string file = Path.Combine(dir, subject + ".eml");
			File.WriteAllText(file, "From: a@example.com\r\nTo: b@example.com\r\nSubject: " + subject +
				"\r\nDate: Mon, 1 Jun 2020 10:00:00 +0000\r\n\r\nbody\r\n");
			return file;
		}

		[Fact]
		public void AddEmail_FilesMailUnderFolderPathAndKeepsClosedPst()
		{
			string pst = Path.Combine(dir, "export.pst");
			using (PSTFile file = new PSTFile("Export", pst, true))
			{
				file.AddEmail(Eml("one"), "Inbox|Projects|A\\|B", FolderType.Inbox);
				using (Stream stream = File.OpenRead(Eml("two")))
					file.AddEmail(stream, "Archive", FolderType.Custom, true, FlagIcon.Red);
				file.Close();
			}

			Assert.True(File.Exists(pst));
			RDOSession session = new RDOSessionClass();
			RDOPstStore store = session.LogonPstStore(pst);
			RDOFolder projects = store.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Folders["Projects"];
			Assert.Equal("A|B", projects.Folders[1].Name);
			foreach (RDOMail mail in projects.Folders[1].Items)
			{
				Assert.Equal("one", mail.Subject);
				Assert.True(mail.UnRead);
			}
			RDOMail two = null;
			foreach (RDOMail mail in store.IPMRootFolder.Folders["Archive"].Items)
				two = mail;
			Assert.Equal("two", two.Subject);
			Assert.False(two.UnRead);
			Assert.Equal((int)FlagIcon.Red, two.FlagIcon);
			session.Logoff();
		}

		[Fact]
		public void Dispose_WithoutClose_DeletesThePst()
		{
			string pst = Path.Combine(dir, "unsaved.pst");
			using (PSTFile file = new PSTFile("Export", pst))
				file.AddEmail(Eml("three"), "", FolderType.SentItems);
			Assert.False(File.Exists(pst));
		}

		[Fact]
		public void FailedLogon_KeepsTheExistingFile()
		{
			string pst = Path.Combine(dir, "existing.pst");
			File.WriteAllText(pst, "not a personal folders file");
			OpenAndDrop(pst);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.True(File.Exists(pst));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void OpenAndDrop(string pst)
		{
			Assert.ThrowsAny<Exception>(() => new PSTFile("Export", pst));
		}

		[Fact]
		public void ConvertEmlToMsgAndBack_KeepsTheMessage()
		{
			string msg = Path.Combine(dir, "five.msg");
			string eml = Path.Combine(dir, "five-back.eml");
			PSTFile.Init();
			try
			{
				PSTFile.ConvertEmlToMsg(Eml("five"), msg);
				PSTFile.ConvertMsgToEml(msg, eml);
			}
			finally
			{
				PSTFile.UnInit();
			}
			Assert.Contains("Subject: five", File.ReadAllText(eml));
		}

		[Fact]
		public void ConvertEmlToMsg_NeedsInit()
		{
			Assert.Throws<ApplicationException>(() => PSTFile.ConvertEmlToMsg(Eml("four"), Path.Combine(dir, "four.msg")));
		}
	}
}
