using System;
using System.Collections.Generic;
using System.IO;
using BradaTro.UMPolling.Core;
using BradaTro.UMPolling.Remote;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace UMPolling.Tests
{
	/// <summary>
	/// The Core plug-in's queue database (Firebird embedded) fed through UMRemote, as the pollers feed it.
	/// </summary>
	public class QueueTests : IDisposable
	{
		private readonly string dir;
		private readonly string file;
		private readonly Queue1 queue;

		public QueueTests()
		{
			if (Environment.GetEnvironmentVariable("FIREBIRD_LOCK") == null)
			{
				string locks = Path.Combine(Path.GetTempPath(), "umpolling-fblock-" + System.Diagnostics.Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(locks);
				Environment.SetEnvironmentVariable("FIREBIRD_LOCK", locks);
			}
			dir = Path.Combine(Path.GetTempPath(), "umpolling-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			file = Path.Combine(dir, "queue.fdb");
			Assert.True(Queue.CreateDatabase(file));
			queue = new Queue1();
			queue.Init(file);
		}

		public void Dispose()
		{
			UMRemote.CreateInstance().UnregisterQueue();
			queue.CloseAndPersist();
			queue.UnInit();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		[Fact]
		public void ItemsAddedThroughUMRemoteAreQueuedAndSplitIntoFoldersAndEmails()
		{
			UMRemote remote = UMRemote.CreateInstance();
			remote.RegisterQueue(new SharedQueue(queue));
			DateTime sent = new DateTime(2026, 12, 1, 10, 30, 0);
			remote.Add(new SharedQueueItem[] {
				new SharedQueueItem(@"\\\Inbox", "AB01", "FF00", "HASH1", "<m1@example.org>", Operation.ItemAdded, sent, "user-guid", FolderType.Inbox),
				new SharedQueueItem(@"\\\Inbox", "FF00", "EE00", "", "", Operation.FOLUpdate, sent, "user-guid", FolderType.Inbox) });

			List<QueueItem> folders, emails;
			queue.getItems(out folders, out emails);

			QueueItem email = Assert.Single(emails);
			Assert.Equal(Operation.ItemAdded, email.Operation);
			Assert.Equal(FolderType.Inbox, email.FFolderType);
			Assert.Equal("AB01", email.SourceKey);
			Assert.Equal("<m1@example.org>", email.Msg_ID);
			Assert.Equal(sent, email.Received_DT);
			QueueItem folder = Assert.Single(folders);
			Assert.Equal(Operation.FOLUpdate, folder.Operation);

			queue.Remove(email.Key);
			queue.getItems(out folders, out emails);
			Assert.Empty(emails);
			Assert.Single(folders);
		}

		[Fact]
		public void ExistingQueueDatabaseOfTheCurrentVersionIsKept()
		{
			Assert.False(Queue.CreateDatabase(file));
		}

		[Fact]
		public void AddWithoutARunningQueueFails()
		{
			UMRemote remote = UMRemote.CreateInstance();
			remote.UnregisterQueue();
			Assert.False(remote.IsQueueRunning);
			Assert.Throws<InvalidOperationException>(() => remote.Add(
				new SharedQueueItem("x", "1", "0", "", "", Operation.ItemDeleted, DateTime.Now, "g", FolderType.Normal)));
		}
	}
}
