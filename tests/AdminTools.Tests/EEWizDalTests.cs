using System;
using System.IO;
using eewiz2.DAL;
using PSTCreate;
using Xunit;

namespace AdminTools.Tests
{
	/// <summary>
	/// eewiz2.exe's data access: exporting the e-mails of a PST folder into the archiver's import
	/// folder (over the Redemption stand-in).
	/// </summary>
	public class EEWizDalTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "eewiz_" + Guid.NewGuid().ToString("N"));

		public EEWizDalTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "out"));
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Pst()
		{
			string pst = Path.Combine(dir, "mail.pst");
			string eml = Path.Combine(dir, "m.eml");
			using (PSTFile file = new PSTFile("Mail", pst, true))
			{
				foreach (string date in new string[] { "Mon, 1 Jun 2020 10:00:00 +0000", "Fri, 1 Jan 2021 10:00:00 +0000" })
				{
					File.WriteAllText(eml, "From: a@example.com\r\nTo: b@example.com\r\nSubject: " + date.Substring(5, 10) +
						"\r\nDate: " + date + "\r\nThread-Topic: t\r\nThread-Index: AQHWN2Q=\r\n\r\nbody\r\n");
					file.AddEmail(eml, "Inbox|Work", FolderType.Inbox);
				}
				file.Close();
			}
			return pst;
		}

		private static Tree Find(Tree tree, string name)
		{
			if (tree.Name == name)
				return tree;
			foreach (Tree child in tree.nodes)
			{
				Tree found = Find(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		[Fact]
		public void SaveEmails_ExportsMailsBeforeCutoffWithHeadersAndMarksThem()
		{
			string pst = Pst();
			string outDir = Path.Combine(dir, "out");
			EEWizDAL dal = PSTDAL.GetDal();
			dal.Init(pst);
			Tree work = Find(dal.GetFolders(), "Work");
			Assert.Equal(2, work.Count);
			Assert.Equal("|Inbox|Work", work.fullPath);
			dal.SetDestination(outDir);
			dal.SetDateTime(new DateTime(2020, 12, 31));
			dal.SetXOwner("X-Owner: owner@example.com");
			Status status;
			dal.SaveEmails(work.Tag, delegate { }, "X-LANDETRO-Folder: fld", out status);

			Assert.Equal(1u, status.Processed);
			Assert.Equal(1u, status.Skipped);
			string[] files = Directory.GetFiles(outDir, "*.txt");
			Assert.Single(files);
			string text = File.ReadAllText(files[0]);
			Assert.StartsWith("X-Owner: owner@example.com\r\nX-LANDETRO-Folder: fld\r\nx-thread-index: 0101D63764\r\nThread-topic: t\r\n", text);
			Assert.Contains("Subject: 1 Jun 2020", text);

			// The exported mail is marked in the PST, so a second run skips it.
			dal.SaveEmails(work.Tag, delegate { }, null, out status);
			Assert.Equal(0u, status.Processed);
			Assert.Equal(2u, status.Skipped);
			dal.UnInit();
		}

		[Fact]
		public void ExchDal_ExportsMailboxFolderWithOwnerHeader()
		{
			string mailbox = Path.Combine(dir, "alice@example.test", "Inbox");
			Directory.CreateDirectory(mailbox);
			File.WriteAllText(Path.Combine(mailbox, "1.eml"), "Received: from mx.example.test by mail.example.test\r\n" +
				"From: b@example.test\r\nTo: alice@example.test\r\nSubject: hello\r\nDate: Mon, 1 Jun 2020 10:00:00 +0000\r\n\r\nhi\r\n");
			string previous = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				EEWizDAL dal = ExchDAL.GetDal();
				dal.Init("alice@example.test$MAIL01");
				dal.SetOption("userguid", "0a0b");
				Tree inbox = Find(dal.GetFolders(), "Inbox");
				Assert.Equal("|Inbox", inbox.fullPath);
				Assert.EndsWith("|I_0a0b", inbox.ID_Path);
				dal.SetDestination(Path.Combine(dir, "out"));
				dal.SetDateTime(DateTime.Now);
				dal.SetXOwner(null);
				Status status;
				dal.SaveEmails(inbox.Tag, delegate { }, null, out status);
				dal.UnInit();

				Assert.Equal(1u, status.Processed);
				string text = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "out"), "*.txt")[0]);
				Assert.StartsWith("X-Owner: alice@example.test\r\nReceived: from mx.example.test by mail.example.test\r\n", text);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
		}
	}
}
