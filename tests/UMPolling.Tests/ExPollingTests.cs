using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaTro.CS;
using BradaTro.UMPolling.ExPolling;
using BradaTro.UMPolling.Remote;
using Xunit;

namespace UMPolling.Tests
{
	/// <summary>
	/// The MAPI poller (Red_ICS) over a mailbox of .eml folders (the Redemption stand-in).
	/// </summary>
	public class ExPollingTests : IDisposable
	{
		private class ListQueue : ISharedQueue
		{
			public readonly List<SharedQueueItem> Items = new List<SharedQueueItem>();
			public void Add(SharedQueueItem item) { Items.Add(item); }
			public void Add(SharedQueueItem[] items) { Items.AddRange(items); }
		}

		private readonly string root;
		private readonly string address = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
		private readonly string mailbox;
		private readonly Red_ICS poller;

		public ExPollingTests()
		{
			root = Path.Combine(Path.GetTempPath(), "expolling-tests-" + Guid.NewGuid().ToString("N"));
			mailbox = Path.Combine(root, address);
			Message("Inbox", "1.eml", "<m1@example.org>", "First");
			Message("Inbox", "2.seen.eml", "<m2@example.org>", "Second");
			Message("Sent Items", "3.eml", "<m3@example.org>", "Third");
			Message("Calendar", "4.eml", "<m4@example.org>", "Meeting");
			Message("Deleted Items", "5.eml", "<m5@example.org>", "Gone");
			// The poller keeps its hash settings in the Data folder beside its Bin folder, as installed.
			string bin = Path.GetDirectoryName(typeof(Red_ICS).Assembly.Location);
			Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(bin), "Data"));
			poller = new Red_ICS(new ExPollingSettings());
		}

		public void Dispose()
		{
			poller.CleanupSession();
			poller.Dispose();
			string bin = Path.GetDirectoryName(typeof(Red_ICS).Assembly.Location);
			File.Delete(Path.Combine(Path.Combine(Path.GetDirectoryName(bin), "UMPolling"), "UMPollCook_" + address + ".dat"));
			try { Directory.Delete(root, true); } catch (IOException) { }
		}

		private void Message(string folder, string name, string messageId, string subject)
		{
			Directory.CreateDirectory(Path.Combine(mailbox, folder));
			File.WriteAllText(Path.Combine(Path.Combine(mailbox, folder), name),
				"From: Ann <ann@example.org>\r\nTo: " + address + "\r\nSubject: " + subject + "\r\nDate: Tue, 01 Dec 2026 10:30:00 +0000\r\n" +
				"Message-ID: " + messageId + "\r\n\r\nHello\r\n");
		}

		private List<SharedQueueItem> Poll(bool checkFolders, out int added)
		{
			ListQueue queue = new ListQueue();
			string failed;
			added = poller.processMailbox("user-guid", address, "user", new Uri(root).AbsoluteUri, queue, checkFolders, new CSUMPolling(), out failed);
			Assert.Equal("", failed);
			return queue.Items;
		}

		[Fact]
		public void NewMessagesOfTheWalkedFoldersAreQueuedWithTheirFolderType()
		{
			int added;
			List<SharedQueueItem> items = Poll(true, out added);

			Assert.Equal(3, added);
			Assert.Equal(new[] { "Inbox", "Sent Items" }, items.Where(i => i.Operation == Operation.FOLUpdate).Select(i => i.FolderPath.Substring(i.FolderPath.LastIndexOf('\\') + 1)).OrderBy(n => n));
			SharedQueueItem first = items.Single(i => i.MsgId == "<m1@example.org>");
			Assert.Equal(Operation.ItemAdded, first.Operation);
			Assert.Equal(FolderType.Inbox, first.FolderType);
			Assert.Equal(64, first.Hash.Length);
			Assert.Equal(Operation.ItemAddedRead, items.Single(i => i.MsgId == "<m2@example.org>").Operation);
			Assert.Equal(FolderType.Sent, items.Single(i => i.MsgId == "<m3@example.org>").FolderType);
			Assert.DoesNotContain(items, i => i.MsgId == "<m4@example.org>" || i.MsgId == "<m5@example.org>");
		}

		[Fact]
		public void TheNextPollReportsOnlyTheChanges()
		{
			int added;
			Poll(true, out added);
			File.Move(Path.Combine(mailbox, "Inbox", "1.eml"), Path.Combine(mailbox, "Inbox", "1.seen.eml"));
			Message("Inbox", "6.eml", "<m6@example.org>", "Sixth");

			List<SharedQueueItem> items = Poll(false, out added);

			Assert.Equal(1, added);
			Assert.Equal(2, items.Count);
			Assert.Equal(Operation.ReadStatusChange, items.Single(i => i.MsgId == "<m1@example.org>").Operation);
			Assert.Equal(Operation.ItemAdded, items.Single(i => i.MsgId == "<m6@example.org>").Operation);
		}
	}
}
