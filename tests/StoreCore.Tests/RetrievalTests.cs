using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BradaTro.Ada.Security;
using Store.Core;
using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Tests.Shared;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// The read jobs of /EmailRetrieval on the Firebird store. One conversation is archived once
	/// through DLE.Agent: a first message of Ann's (with an attachment) and a reply owned by Ann
	/// and Bob, both new users of this class so that counts are exact, and by Carol of the sample
	/// directory (tags are only given to directory users).
	/// </summary>
	[Collection("Store")]
	public class RetrievalTests
	{
		private sealed class Conversation
		{
			public StoreCoreFixture Store;
			public string Ann = Guid.NewGuid().ToString();
			public string Bob = Guid.NewGuid().ToString();
			public string Carol = "0d2a5b7e-1c3f-4e6a-9b8d-000000000005";
			public string Topic = "Retrieval plan " + Guid.NewGuid().ToString("N");
			public string ThreadIndex = "AQHX" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			public int First, Reply;
		}

		private static Conversation archived;
		private readonly StoreCoreFixture store;
		private readonly Guid db;
		private readonly Conversation c;

		public RetrievalTests(StoreCoreFixture store)
		{
			this.store = store;
			db = new Guid(store.StoreGuid);
			TestDomain.UseSystemPrincipal();
			if (archived == null || archived.Store != store)
			{
				Conversation conversation = new Conversation();
				conversation.Store = store;
				conversation.First = Archive(conversation.Topic, conversation.ThreadIndex, true, conversation.Ann);
				conversation.Reply = Archive(conversation.Topic, conversation.ThreadIndex + "AAAAAAAAAA", false, conversation.Ann, conversation.Bob, conversation.Carol);
				archived = conversation;
			}
			c = archived;
		}

		/// <summary>
		/// Archives one message from carol@example.org through DLE.Agent, owned by the given users:
		/// the topic with an attachment, or else the reply "RE: " + topic.
		/// </summary>
		private int Archive(string topic, string threadIndex, bool withAttachment, params string[] owners)
		{
			string source;
			return store.Archive(store.StoreGuid, store.NewEnvelope("carol@example.org", withAttachment ? topic : "RE: " + topic, "See the plan",
				withAttachment ? "plan.txt" : null, threadIndex, out source, owners));
		}

		/// <summary>
		/// A caller as the remoting host's Ada sink presents it: an Ada principal with the user's
		/// token, with or without full access.
		/// </summary>
		private static void UseAdaPrincipal(string guid, params string[] roles)
		{
			AdaToken token = AdaAuthentication.CreateInstance().HashString(guid);
			AdaIdentity identity = new AdaIdentity("EXAMPLE\\" + guid.Substring(0, 8), "User " + guid.Substring(0, 8), token, guid, null);
			Thread.CurrentPrincipal = new AdaPrincipal(identity, roles, null);
		}

		private static string Read(Stream stream)
		{
			stream.Position = 0;
			return new StreamReader(stream).ReadToEnd();
		}

		[Fact]
		public void StatisticsCountEveryArchivedMessage()
		{
			DBStatistics before = store.Retrieval.GetStatistics(db);
			Archive("Statistics " + Guid.NewGuid().ToString("N"), "AQHY" + Guid.NewGuid().ToString("N") + "XXXXXXXX", false, Guid.NewGuid().ToString());
			DBStatistics after = store.Retrieval.GetStatistics(db);

			Assert.Equal(before.MessageCount + 1, after.MessageCount);
			Assert.True(after.FirstMessageDate <= after.LastMessageDate);
		}

		[Fact]
		public void MessageAndDetailedMessagesCarryTheirMetaData()
		{
			Message message = store.Retrieval.GetMessage(db, c.First);
			Assert.Equal(c.Topic, message.Subject);
			Assert.Equal("plan.txt", Assert.Single(message.AttachmentCollection).FileName);

			DetailedMessage[] detailed = store.Retrieval.GetBulkDetailedMessages(db, new int[] { c.First, c.Reply });
			Assert.Equal(new int[] { c.First, c.Reply }, detailed.Select(m => m.MessageId).OrderBy(i => i));
			DetailedMessage reply = detailed.Single(m => m.MessageId == c.Reply);
			Assert.Equal(new string[] { c.Ann, c.Bob, c.Carol }.OrderBy(g => g), reply.OwnerCollection.Select(o => o.Name).OrderBy(g => g));
			Assert.Equal("carol@example.org", Assert.Single(reply.AddressCollection).Email);
		}

		/// <summary>
		/// The search indexer's bulk pass may come without a cookie: the store reads up to its
		/// latest change and hands back a cookie with that end. The indexer's normal pass reads
		/// every change after a timestamp.
		/// </summary>
		[Fact]
		public void IndexerReadsDetailedMessagesInBulkAndByTimestamp()
		{
			Cookie cookie = null;
			ResultSet bulk = store.Retrieval.GetBulkDetailedMessages(db, null, ref cookie, null, null, 100000);
			Assert.Contains(bulk.NewMessages, m => m.MessageId == c.Reply);
			Assert.Equal(bulk.NewMessages.Max(m => m.TimeStamp), cookie.Number);
			Assert.True(cookie.LocalTimestamp >= cookie.Number);

			// The next pass from the returned cookie finds nothing new: the bulk load is over.
			ResultSet again = store.Retrieval.GetBulkDetailedMessages(db, null, ref cookie, null, null, 100000);
			Assert.True(again == null || again.NewMessages == null || again.NewMessages.Length == 0);

			ResultSet normal = store.Retrieval.GetBulkDetailedMessages(db, null, 0L, 100000);
			Assert.Contains(normal.NewMessages, m => m.MessageId == c.First);
		}

		[Fact]
		public void FolderMessagesArePagedAndSorted()
		{
			// The upload files an inbound message in each owner's inbox (its folder id without "_MSG").
			int total;
			SimpleMessage[] bobs = store.Retrieval.GetFolderMessages(db, c.Bob, "I_" + c.Bob.Replace("-", ""), SortColumn.ReceivedDateDesc, 1, 10, out total);
			Assert.Equal(1, total);
			Assert.Equal(c.Reply, Assert.Single(bobs).MessageId);
			Assert.Equal("carol@example.org", bobs[0].Sender);

			// Rows count from 1, as the web UI pages them; "RE: ..." sorts before the topic.
			string anns = "I_" + c.Ann.Replace("-", "");
			Assert.Equal(new int[] { c.Reply, c.First }, store.Retrieval.GetFolderMessages(db, c.Ann, anns, SortColumn.SubjectAsc, 1, 10, out total).Select(m => m.MessageId));
			Assert.Equal(2, total);
			Assert.Equal(c.Reply, Assert.Single(store.Retrieval.GetFolderMessages(db, c.Ann, anns, SortColumn.SubjectDesc, 2, 1, out total)).MessageId);
		}

		[Fact]
		public void ThreadsGroupTheConversation()
		{
			int total;
			// Pages count from 1, as the web UI asks for them.
			MessageThread[] all = store.Retrieval.GetThreadsAll(db, 1, 1000, out total);
			MessageThread thread = all.Single(t => t.Topic == c.Topic);
			Assert.Equal(2, thread.MessagesCount);
			Assert.Equal(all.Length, total);

			// Bob owns only the reply.
			MessageThread[] bobs = store.Retrieval.GetThreads(db, 1, 10, new string[] { c.Bob }, out total);
			Assert.Equal(1, total);
			Assert.Equal(1, Assert.Single(bobs).MessagesCount);
			Assert.Equal(thread.ThreadId, bobs[0].ThreadId);
			Assert.Empty(store.Retrieval.GetThreads(db, 2, 10, new string[] { c.Bob }, out total));
		}

		/// <summary>
		/// The conversation view: the messages of a thread with the caller's colour flag; for full
		/// access all of them, the reply under the first message.
		/// </summary>
		[Fact]
		public void ThreadMessagesCarryTheCallersFlag()
		{
			int threadId = store.Retrieval.GetMessage(db, c.First).ThreadId;
			int tagId = store.Retrieval.AddTag(db, null, new Tag(TagType.User, "COLOUR", "red"), c.Carol);
			store.Retrieval.AssignTag(db, c.Reply, tagId);
			try
			{
				UseAdaPrincipal(c.Carol, AdaRoles.User);
				MessageDataSet carols = store.Retrieval.GetMessagesDS(db, threadId, null, TagType.None, "COLOUR", new string[] { c.Carol });
				Assert.Equal(c.Reply, Assert.Single(carols.MessageDataTable).ID);
				Assert.Equal("red", carols.MessageDataTable[0].Flag);

				UseAdaPrincipal(c.Bob, AdaRoles.FullAccess);
				MessageDataSet all = store.Retrieval.GetMessagesDSAll(db, threadId, null, TagType.None, "COLOUR");
				Assert.Equal(2, all.MessageDataTable.Count);
				Assert.Equal(c.First, all.MessageDataTable.Single(r => r.ID == c.Reply).ParentID);
				Assert.True(all.MessageDataTable.All(r => r.IsFlagNull()));
			}
			finally
			{
				TestDomain.UseSystemPrincipal();
				store.Retrieval.RemoveTag(db, c.Reply, tagId);
			}
		}

		[Fact]
		public void MessageCountsArePerOwner()
		{
			MessagesCount[] counts = store.Retrieval.GetMessagesCount(db, new string[] { c.Ann, c.Bob });
			Assert.Equal(2, counts.Single(m => m.Guid == c.Ann).Count);
			Assert.Equal(1, counts.Single(m => m.Guid == c.Bob).Count);
			Assert.Equal(2, store.Retrieval.GetMessageCountAll(db).Single(m => m.Guid == c.Ann).Count);

			// Carol wrote both, but only the reply is Bob's.
			Assert.Equal(1, store.Retrieval.GetMessagesCount(db, "CAROL@example.org", c.Bob));
		}

		[Fact]
		public void AllUsersAreTheOwners()
		{
			User[] users = store.Retrieval.GetAllUsers(db);
			Assert.Contains(users, u => u.UserUniqueId == c.Ann);
			Assert.Contains(users, u => u.UserUniqueId == c.Bob);
		}

		[Fact]
		public void BodyAttachmentAndHeadersAreRead()
		{
			Body body;
			Assert.Equal("See the plan", Read(store.Retrieval.GetBodyStream(db, c.First, out body)));
			Assert.Equal(Store.Dal.Elements.Email.BodyType.Txt, body.Type);
			int size = 5;
			Assert.Equal("the p", Encoding.UTF8.GetString(store.Retrieval.GetBodyStream(db, c.First, 4, ref size, out body)));

			size = 1024;
			string filename;
			byte[] attachment = store.Retrieval.GetAttachmentStream(db, c.First, 0, 0, ref size, out filename);
			Assert.Equal("plan.txt", filename);
			Assert.Equal("Step one", Encoding.UTF8.GetString(attachment, 0, size).TrimEnd());

			string headers = store.Retrieval.GetInternetHeaders(db, c.Reply);
			Assert.Contains("Subject: RE: " + c.Topic, headers);
			Assert.DoesNotContain("See the plan", headers);
		}
	}
}
