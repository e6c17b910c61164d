using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Store.Core;
using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class MailboxSyncTests
	{
		private readonly CoreServiceFixture core;

		public MailboxSyncTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		/// <summary>
		/// The administrator enables mailbox synchronisation while Core runs (as exchange.aspx does): Core's UMPolling
		/// plug-in starts the MAPI poller over the mailbox folders, which finds Bob's archived message in his folder
		/// Projects, and the plug-in files the message into that folder of his archive, where his mailbox page reads it.
		/// </summary>
		[Fact]
		public void AnArchivedMessageMovedToAMailboxFolderIsFiledThereOnceSynchronisationIsEnabled()
		{
			Guid db = StoreHostTests.CreateActiveStore(core);
			EmailMessageRetrieval retrieval = StoreHostTests.Remote<EmailMessageRetrieval>(core, "EmailRetrieval");
			AdaFormsIdentity bob = new AdaFormsIdentity("bob", "Bob#2026");
			using (new AdaCallContext(bob))
			{
				for (int i = 0; i < 60 && !StoreHostTests.Knows(retrieval, db); i++)
				{
					Thread.Sleep(500);
				}
			}
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			StoreHostTests.Upload(core, db, "Project plan", messageId);
			string mailbox = Path.Combine(core.BaseDir, "Mailboxes", "bob@example.test");
			Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
			Directory.CreateDirectory(Path.Combine(mailbox, "Sent Items"));
			string projects = Path.Combine(mailbox, "Projects");
			Directory.CreateDirectory(projects);
			File.WriteAllText(Path.Combine(projects, "1.eml"), "From: Ann <ann@example.org>\r\nTo: Bob Baker <bob@example.test>\r\nSubject: Project plan\r\n" +
				"Date: " + new DateTimeOffset(new DateTime(2026, 12, 7, 10, 0, 0)).ToString("r") + "\r\nMessage-ID: " + messageId + "\r\n\r\nHello Bob\r\n");

			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				CSCoordinator cs = (CSCoordinator)Activator.GetObject(typeof(CSCoordinator), core.Url("CS"));
				CSDataSources dataSources = cs.DataSources;
				XmlDocument config = new XmlDocument();
				config.LoadXml("<Config />");
				dataSources.Locations = new Location[] { new Location(LocationType.ExOleDb, config.DocumentElement, true, "MAIL02", LocationSourceType.Mailbox, "") };
				cs.DataSources = dataSources;
				CSUMPolling polling = cs.UMPolling;
				polling.Enabled = true;
				cs.UMPolling = polling;
			}

			using (new AdaCallContext(bob))
			{
				SimpleMessage[] filed = new SimpleMessage[0];
				for (int i = 0; i < 90 && filed.Length == 0; i++)
				{
					Thread.Sleep(2000);
					Folder folder = retrieval.ListAllFolders(StoreHostTests.Bob).FirstOrDefault(f => f.FolderValue == "Projects");
					int total;
					if (folder != null)
						filed = retrieval.GetFolderMessages(db, StoreHostTests.Bob, folder.FolderId, SortColumn.ReceivedDateDesc, 1, 10, out total);
				}
				Assert.Equal("Project plan", Assert.Single(filed).Subject);
			}
		}
	}
}
