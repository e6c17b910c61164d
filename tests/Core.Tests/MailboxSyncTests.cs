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
using Store.UpdatesNotification;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class MailboxSyncTests
	{
		private readonly CoreServiceFixture core;
		private readonly AdaFormsIdentity bob = new AdaFormsIdentity("bob", "Bob#2026");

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
			MessageMovedToAFolderIsFiled(ConnectionType.MAPI, "Projects", "Project plan");
		}

		/// <summary>
		/// The same with the EWS connection type: the plug-in starts BradaTro.UMPolling.EWSPolling.exe.
		/// </summary>
		[Fact]
		public void WithTheEwsConnectionTypeAnArchivedMessageMovedToAMailboxFolderIsFiledThere()
		{
			MessageMovedToAFolderIsFiled(ConnectionType.EWS, "Reports", "Quarterly report");
		}

		private void MessageMovedToAFolderIsFiled(ConnectionType connectionType, string folder, string subject)
		{
			Guid db = StoreHostTests.KnownActiveStore(core);
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			StoreHostTests.Upload(core, db, subject, messageId);
			File.WriteAllText(Path.Combine(Mailbox(folder), "1.eml"), Message(subject, messageId));

			EnableSynchronisation(connectionType);

			Assert.Equal(subject, Assert.Single(FolderMessages(db, folder, true)).Subject);
		}

		/// <summary>
		/// Bob's archived message in his Inbox: once the poller reports it there, his archive's Inbox takes the mailbox
		/// folder's key, so his marking it read reaches the store (his timestamp moves) and his moving it to another
		/// folder takes it out of the archive's Inbox.
		/// </summary>
		[Fact]
		public void ChangesToAnInboxMessageReachTheStore()
		{
			Guid db = StoreHostTests.KnownActiveStore(core);
			Updates updates = StoreHostTests.Remote<Updates>(core, "UpdatesNotification");
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			StoreHostTests.Upload(core, db, "Invoice", messageId);
			long archived;
			using (new AdaCallContext(bob))
			{
				archived = StoreHostTests.TimestampAfter(updates, db, 0);
			}
			string inbox = Mailbox("Inbox");
			string filedFolder = Mailbox("Paid");
			File.WriteAllText(Path.Combine(inbox, "invoice.eml"), Message("Invoice", messageId));

			EnableSynchronisation(ConnectionType.MAPI);

			using (new AdaCallContext(bob))
			{
				Assert.Equal("Invoice", Assert.Single(FolderMessages(db, "Inbox", true)).Subject);
				long filed = StoreHostTests.TimestampAfter(updates, db, archived);
				File.Move(Path.Combine(inbox, "invoice.eml"), Path.Combine(inbox, "invoice.seen.eml"));
				StoreHostTests.TimestampAfter(updates, db, filed);

				File.Move(Path.Combine(inbox, "invoice.seen.eml"), Path.Combine(filedFolder, "invoice.seen.eml"));
				Assert.Equal("Invoice", Assert.Single(FolderMessages(db, "Paid", true)).Subject);
				Assert.Empty(FolderMessages(db, "Inbox", false));
			}
		}

		/// <summary>
		/// Mail reaches the store through the logging step minutes after it lands in a mailbox: a message the poller
		/// reports in Bob's folder Later is archived only after the queue has tried it on more passes than it once did
		/// before it gave an item up (11 passes 10 seconds apart), and is still filed into Later.
		/// </summary>
		[Fact]
		public void AMessageArchivedAfterTheQueuesFirstPassesIsStillFiled()
		{
			Guid db = StoreHostTests.KnownActiveStore(core);
			EnableSynchronisation(ConnectionType.MAPI);
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			File.WriteAllText(Path.Combine(Mailbox("Later"), "1.eml"), Message("Read later", messageId));

			// The item's age in the queue, not an event, decides here: past its first pass and 11 more 10 seconds apart.
			Thread.Sleep(TimeSpan.FromSeconds(140));
			StoreHostTests.Upload(core, db, "Read later", messageId);

			using (new AdaCallContext(bob))
			{
				Assert.Equal("Read later", Assert.Single(FolderMessages(db, "Later", true)).Subject);
			}
		}

		/// <summary>
		/// The folder of Bob's stand-in mailbox, made with his Inbox and Sent Items.
		/// </summary>
		private string Mailbox(string folder)
		{
			string mailbox = Path.Combine(core.BaseDir, "Mailboxes", "bob@example.test");
			Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
			Directory.CreateDirectory(Path.Combine(mailbox, "Sent Items"));
			return Directory.CreateDirectory(Path.Combine(mailbox, folder)).FullName;
		}

		private static string Message(string subject, string messageId)
		{
			return "From: Ann <ann@example.org>\r\nTo: Bob Baker <bob@example.test>\r\nSubject: " + subject + "\r\n" +
				"Date: " + new DateTimeOffset(new DateTime(2026, 12, 7, 10, 0, 0)).ToString("r") + "\r\nMessage-ID: " + messageId + "\r\n\r\nHello Bob\r\n";
		}

		/// <summary>
		/// The administrator enables mailbox synchronisation over an active mail server with the connection type (as
		/// exchange.aspx does); Core is restarted when synchronisation already runs with the other type.
		/// </summary>
		private void EnableSynchronisation(ConnectionType connectionType)
		{
			bool restart;
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				CSCoordinator cs = (CSCoordinator)Activator.GetObject(typeof(CSCoordinator), core.Url("CS"));
				CSDataSources dataSources = cs.DataSources;
				XmlDocument config = new XmlDocument();
				config.LoadXml("<Config />");
				dataSources.Locations = new Location[] { new Location(LocationType.ExOleDb, config.DocumentElement, true, "MAIL02", LocationSourceType.Mailbox, "") };
				cs.DataSources = dataSources;
				CSUMPolling polling = cs.UMPolling;
				restart = polling.Enabled && polling.ConnectionType != connectionType;
				polling.Enabled = true;
				polling.ConnectionType = connectionType;
				cs.UMPolling = polling;
			}
			if (restart)
				core.RestartCore();
		}

		/// <summary>
		/// The messages of Bob's archive folder (the mailbox folder's name) in the store, once they include the
		/// synchronised message (or, when not, once they are empty).
		/// </summary>
		private SimpleMessage[] FolderMessages(Guid db, string folderValue, bool filed)
		{
			EmailMessageRetrieval retrieval = StoreHostTests.Remote<EmailMessageRetrieval>(core, "EmailRetrieval");
			using (new AdaCallContext(bob))
			{
				SimpleMessage[] messages;
				int i = 0;
				do
				{
					Thread.Sleep(2000);
					Folder folder = retrieval.ListAllFolders(StoreHostTests.Bob).FirstOrDefault(f => f.FolderValue == folderValue && !f.FolderId.StartsWith("I_"));
					int total;
					messages = folder == null ? new SimpleMessage[0] :
						retrieval.GetFolderMessages(db, StoreHostTests.Bob, folder.FolderId, SortColumn.ReceivedDateDesc, 1, 10, out total);
				}
				while ((messages.Length > 0) != filed && ++i < 90);
				return messages;
			}
		}
	}
}
