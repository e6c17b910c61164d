using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaTro.Ada.Security;
using BradaTro.UMPolling.ComputeHash;
using Store.Core;
using Store.Dal;
using Store.Dal.Elements;
using Store.UpdatesNotification;
using Tests.Shared;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// Changes to archived messages on the Firebird store: tags and not-spam, the Outlook-sync
	/// folders (both through /EmailRetrieval's Store.Core object), deletes through
	/// /EmailManipulation, and the timestamps /UpdatesNotification hands to the Outlook client.
	/// Each test archives its own message, owned by Bob of the sample directory.
	/// </summary>
	[Collection("Store")]
	public class ManipulationTests
	{
		private const string Bob = "0d2a5b7e-1c3f-4e6a-9b8d-000000000004";
		private const string Carol = "0d2a5b7e-1c3f-4e6a-9b8d-000000000005";
		private readonly StoreCoreFixture store;
		private readonly Guid db;

		public ManipulationTests(StoreCoreFixture store)
		{
			this.store = store;
			db = new Guid(store.StoreGuid);
			TestDomain.UseSystemPrincipal();
		}

		/// <summary>
		/// Archives one message of Bob's through DLE.Agent and returns its id.
		/// </summary>
		private int Archive(string subject)
		{
			string source;
			return store.Archive(store.StoreGuid, store.NewEnvelope("ann@example.org", subject, "Hi", null, null, out source, Bob));
		}

		/// <summary>
		/// The match the Outlook add-in looks up for an item of Bob's: by the hash of the message's
		/// sender, subject, dates and Internet message id (as Store.Dal hashes it on upload, with
		/// the CHSettings.xml of the settings folder). It names the message but no folder (tag).
		/// </summary>
		private BradaTroMatch MatchByHash(int id)
		{
			Store.Dal.Elements.Email.Message message = store.Retrieval.GetMessage(db, id);
			ComputeHash hash = new ComputeHash();
			hash.Init(".");
			string sender = message.AddressCollection.Single(a => a.Type == Store.Dal.Elements.Email.AddressType.From).Email;
			return store.Retrieval.FindMatch(Bob, hash.ComputeHashS(sender, message.Subject, message.SentDate, message.ReceivedDate, message.InetMessageId), message.SentDate, 0);
		}

		private int[] TagIdsOf(int messageId)
		{
			int[] ids;
			store.Retrieval.GetTags(db, messageId, Bob, out ids);
			return ids;
		}

		private static EmailMessageManipulation Manipulation()
		{
			EmailMessageManipulation manipulation = new EmailMessageManipulation();
			manipulation.Init(".");
			return manipulation;
		}

		// ---- tags ----

		[Fact]
		public void TagIsAddedListedAssignedRemovedAndDeleted()
		{
			int id = Archive("Tagged");
			Tag label = new Tag(TagType.User, "LABEL", "Important " + id);
			int tagId = store.Retrieval.AddTag(db, null, label, Bob);
			Assert.True(tagId > 0);
			Assert.Equal(tagId, store.Retrieval.AddTag(db, null, label, Bob));

			TagsCollection perStore;
			Assert.Contains(label, store.Retrieval.ListAllTags(db, Bob, TagType.User, out perStore));
			Assert.Equal(label, store.Retrieval.GetTagInfo(db, tagId));

			store.Retrieval.AssignTag(db, id, tagId);
			Assert.Contains(tagId, TagIdsOf(id));

			store.Retrieval.RemoveTag(db, id, tagId);
			Assert.DoesNotContain(tagId, TagIdsOf(id));

			store.Retrieval.AssignTag(db, id, tagId);
			store.Retrieval.DeleteTag(db, tagId);
			Assert.DoesNotContain(tagId, TagIdsOf(id));
			Assert.DoesNotContain(label, store.Retrieval.ListAllTags(db, Bob, TagType.User, out perStore));
		}

		[Fact]
		public void MessageMarkedNotSpamLosesItsSpamTag()
		{
			int id = Archive("Not spam");
			int spamTagId = store.Retrieval.AddTag(db, null, Tag.SpamTag, Bob);
			store.Retrieval.AssignTag(db, id, spamTagId);

			store.Retrieval.SetMessageNotSpam(db, id, spamTagId);

			Assert.DoesNotContain(spamTagId, TagIdsOf(id));
		}

		// ---- Outlook-sync folders ----
		// AddItemToFolder takes the match FindMatch finds by the message's hash: it names the
		// message, with no tag (folder) id.

		[Fact]
		public void ItemAddedToAFolderIsFoundReadRenamedAndRemoved()
		{
			int id = Archive("Filed");
			string folderKey = Guid.NewGuid().ToString("N").PadRight(44, 'F');
			string itemKey = Guid.NewGuid().ToString("N").PadRight(44, 'I');

			BradaTroMatch match = store.Retrieval.AddItemToFolder(MatchByHash(id),
				"Projects " + id, FolderType.Other, itemKey, folderKey, null, false);
			Assert.True(match.ValidTagId);

			Assert.Contains(store.Retrieval.ListAllFolders(Bob), f => f.FolderId == folderKey && f.FolderValue == "Projects " + id);
			BradaTroMatch folder = Assert.Single(store.Retrieval.FindFolder(Bob, folderKey));
			Assert.Equal(match.TagId, folder.TagId);
			BradaTroMatch found = store.Retrieval.FindMatch(Bob, itemKey, folderKey, 0);
			Assert.Equal(id, found.MessageId);

			long unread = BobsTimestamp();
			Assert.NotNull(store.Retrieval.UpdateReadStatus(Bob, itemKey, folderKey, true, 0));
			Assert.True(BobsTimestamp() > unread);

			store.Retrieval.RenameFolder(new BradaTroMatch[] { folder }, FolderType.Other, "Archive " + id, Bob, new List<Folder>());
			Assert.Contains(store.Retrieval.ListAllFolders(Bob), f => f.FolderId == folderKey && f.FolderValue == "Archive " + id);

			store.Retrieval.RemoveItemFromFolder(found);
			Assert.Null(store.Retrieval.FindMatch(Bob, itemKey, folderKey, 0));
		}

		[Fact]
		public void FolderIsEmptiedOfAllItsItems()
		{
			int first = Archive("First"), second = Archive("Second");
			string folderKey = Guid.NewGuid().ToString("N").PadRight(44, 'F');
			string key1 = Guid.NewGuid().ToString("N").PadRight(44, '1'), key2 = Guid.NewGuid().ToString("N").PadRight(44, '2');
			store.Retrieval.AddItemToFolder(MatchByHash(first), "Bulk " + first, FolderType.Other, key1, folderKey, null, true);
			store.Retrieval.AddItemToFolder(MatchByHash(second), "Bulk " + first, FolderType.Other, key2, folderKey, null, true);

			store.Retrieval.RemoveAllMessagesFromFolder(store.Retrieval.FindFolder(Bob, folderKey));

			Assert.Null(store.Retrieval.FindMatch(Bob, key1, folderKey, 0));
			Assert.Null(store.Retrieval.FindMatch(Bob, key2, folderKey, 0));
		}

		/// <summary>
		/// The Outlook add-in works as the user himself: the owner-checked procedures.
		/// </summary>
		[Fact]
		public void OwnerTagsAndFilesHisMessageAsHimself()
		{
			int id = Archive("Mine");
			string folderKey = Guid.NewGuid().ToString("N").PadRight(44, 'F');
			string itemKey = Guid.NewGuid().ToString("N").PadRight(44, 'I');
			AdaIdentity bob = new AdaIdentity("LANDETRO\\bob", "Bob Baker", AdaAuthentication.CreateInstance().HashString(Bob), Bob, "bob@example.test");
			System.Threading.Thread.CurrentPrincipal = new AdaPrincipal(bob, new string[] { AdaRoles.User }, null);

			int tagId = store.Retrieval.AddTag(db, null, new Tag(TagType.User, "LABEL", "Mine " + id), Bob);
			store.Retrieval.AssignTag(db, id, tagId);
			Assert.Contains(tagId, TagIdsOf(id));

			BradaTroMatch filed = store.Retrieval.AddItemToFolder(MatchByHash(id), "Mine " + id, FolderType.Inbox, itemKey, folderKey, null, false);
			Assert.Equal(id, store.Retrieval.FindMatch(Bob, itemKey, folderKey, 0).MessageId);
			store.Retrieval.RemoveItemFromFolder(filed);
			Assert.Null(store.Retrieval.FindMatch(Bob, itemKey, folderKey, 0));
		}

		// ---- deletes ----

		[Fact]
		public void DeletedMessageIsGone()
		{
			int id = Archive("Delete me");
			EmailMessageManipulation manipulation = Manipulation();

			manipulation.DeleteMessage(db, id);

			Assert.ThrowsAny<Exception>(() => store.Retrieval.GetMessage(db, id));
		}

		/// <summary>
		/// The token-checked delete with no transaction (what /EmailRetrieval's DeleteMessage, where
		/// enabled, asks for when distributed transactions are off, as shipped) removes a message of
		/// the file-system store from its database and its source from its folder.
		/// </summary>
		[Fact]
		public void DeleteWithoutTransactionRemovesTheMessageAndItsSourceFromTheFileSystemStore()
		{
			string source;
			int id = store.Archive(store.FSStoreGuid, store.NewEnvelope("ann@example.org", "Delete from disk", "Hi", null, null, out source, Bob));
			IDalEmailProvider provider = DalEmailFactory.CreateInstance().CreateConnection(store.FSStoreGuid, DataStoreOperation.Browse);
			int files = Directory.GetFiles(store.FSBinPath, "*.bin", SearchOption.AllDirectories).Length;

			Assert.Equal(1, provider.DeleteMessage(id, TransactionType.None, new AdaToken[] { AdaAuthentication.CreateInstance().FullAccessToken }, true));

			Assert.ThrowsAny<Exception>(() => store.Retrieval.GetMessage(new Guid(store.FSStoreGuid), id));
			Assert.Equal(files - 1, Directory.GetFiles(store.FSBinPath, "*.bin", SearchOption.AllDirectories).Length);
		}

		/// <summary>
		/// The token-checked delete behind /EmailRetrieval's DeleteMessage reports 1 = deleted,
		/// 0 = not found, -1 = not the caller's message.
		/// </summary>
		[Fact]
		public void TokenCheckedDeleteReportsDeletedNotFoundAndRefused()
		{
			int bobs = Archive("Bob's"), other = Archive("Other");
			IDalEmailProvider provider = DalEmailFactory.CreateInstance().CreateConnection(store.StoreGuid, DataStoreOperation.Browse);
			AdaAuthentication ada = AdaAuthentication.CreateInstance();
			AdaToken[] bob = { ada.HashString(Bob) }, carol = { ada.HashString(Carol) }, fullAccess = { ada.FullAccessToken };

			Assert.Equal(-1, provider.DeleteMessage(bobs, TransactionType.Local, carol, false));
			Assert.Equal(1, provider.DeleteMessage(bobs, TransactionType.Local, bob, false));
			Assert.Equal(0, provider.DeleteMessage(bobs, TransactionType.Local, bob, false));
			Assert.Equal(1, provider.DeleteMessage(other, TransactionType.Local, fullAccess, true));
			Assert.Equal(0, provider.DeleteMessage(other, TransactionType.Local, fullAccess, true));
		}

		[Fact]
		public void MessagesOfAnExpiredRetentionRuleAreDeleted()
		{
			int kept = Archive("Kept"), expired = Archive("Expired");
			string rule = Guid.NewGuid().ToString();
			EmailMessageManipulation manipulation = Manipulation();
			manipulation.SetEmailPolicy(db, expired, rule);

			Assert.Equal(1, manipulation.DeleteMessages(db, DateTime.Now.AddMinutes(1), rule));

			Assert.ThrowsAny<Exception>(() => store.Retrieval.GetMessage(db, expired));
			Assert.Equal("Kept", store.Retrieval.GetMessage(db, kept).Subject);
		}

		// ---- /UpdatesNotification ----

		/// <summary>
		/// The Outlook client polls Bob's timestamp per store: it is read from the store for a
		/// user not yet in the cache of a store the maintenance has announced.
		/// </summary>
		private long BobsTimestamp()
		{
			Updates updates = new Updates();
			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(db, 1));
			return updates.GetUserTimestamps(Bob).Cast<DatabaseTimestamp>().Single(t => t.DatabaseId == db).Timestamp;
		}

		/// <summary>
		/// Bob's timestamps are cached only when every announced store answered: a store that
		/// cannot be read leaves him out of the cache, so the next poll asks the stores again.
		/// </summary>
		[Fact]
		public void UserIsNotCachedWhenAnAnnouncedStoreCannotBeRead()
		{
			Archive("Announced");
			Updates updates = new Updates();
			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(Guid.NewGuid(), 1));
			updates.UpdateDatabaseTimestamp(new DatabaseTimestamp(db, 1));

			Assert.Contains(updates.GetUserTimestamps(Bob).Cast<DatabaseTimestamp>(), t => t.DatabaseId == db && t.Timestamp > 0);

			Assert.DoesNotContain(Bob, updates.GetUsersInCache());
		}

		[Fact]
		public void UserTimestampMovesWithArchivingTaggingFilingUnfilingAndDeleting()
		{
			int id = Archive("Watched");
			long archived = BobsTimestamp();
			Assert.True(archived > 0);

			int tagId = store.Retrieval.AddTag(db, null, new Tag(TagType.User, "LABEL", "Watched " + id), Bob);
			store.Retrieval.AssignTag(db, id, tagId);
			long tagged = BobsTimestamp();
			Assert.True(tagged > archived);

			BradaTroMatch match = store.Retrieval.AddItemToFolder(MatchByHash(id), "Watched " + id, FolderType.Other,
				Guid.NewGuid().ToString("N").PadRight(44, 'I'), Guid.NewGuid().ToString("N").PadRight(44, 'F'), null, false);
			long filed = BobsTimestamp();
			Assert.True(filed > tagged);

			store.Retrieval.RemoveItemFromFolder(match);
			long unfiled = BobsTimestamp();
			Assert.True(unfiled > filed);

			Manipulation().DeleteMessage(db, id);
			Assert.True(BobsTimestamp() > unfiled);
		}
	}
}
