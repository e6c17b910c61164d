using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using Store.Core;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.UpdatesNotification;
using Tests.Shared;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class StoreHostTests
	{
		internal const string Bob = "0d2a5b7e-1c3f-4e6a-9b8d-000000000004";
		private readonly CoreServiceFixture core;

		public StoreHostTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		private T Remote<T>(string uri)
		{
			return Remote<T>(core, uri);
		}

		internal static T Remote<T>(CoreServiceFixture core, string uri)
		{
			return (T)Activator.GetObject(typeof(T), core.Url(CoreServiceFixture.StorePort, uri));
		}

		/// <summary>
		/// The administrator makes a Firebird store with the new-store wizard and makes it the active store.
		/// </summary>
		internal static Guid CreateActiveStore(CoreServiceFixture core)
		{
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				Database db = CreateFirebirdStore(core.StoreManagement(), core.NewFirebirdStoreConnection());
				db.DatabaseName = "Store host";
				FirebirdTestStore.SetStores((CSCoordinator)Activator.GetObject(typeof(CSCoordinator), core.Url("CS")), db.Guid, db);
				return new Guid(db.Guid);
			}
		}

		/// <summary>
		/// A Firebird store made with the new-store wizard's calls through the Store's /StoreManagement, as Core's
		/// configuration lists it (not yet saved there).
		/// </summary>
		internal static Database CreateFirebirdStore(BradaTro.Store.Management management, string connection)
		{
			Store.Management.SchemaDetails details = new Store.Management.SchemaDetails(Store.Management.MessageType.Eml,
				Store.Management.DatabaseType.FireBird, Store.Management.DatabaseType.None);
			Assert.True(management.CheckConnection(connection, details));
			Assert.True(management.GetSchemaType(connection, ref details));
			Assert.True(management.CreateSchema(connection, ref details));
			return FirebirdTestStore.Register(Guid.NewGuid().ToString(), BradaTro.CS.DatabaseType.FireBird, connection);
		}

		/// <summary>
		/// One message from Ann to Bob (sent at 2026-12-07 10:00), in one upload transaction as the WELBETRA uploader runs
		/// it across processes.
		/// </summary>
		internal static int Upload(CoreServiceFixture core, Guid db, string subject, string messageId)
		{
			string dir = Path.Combine(core.BaseDir, "Envelopes", "store-host-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string source = "From: Ann <ann@example.org>\r\nTo: Bob Baker <bob@example.test>\r\nSubject: " + subject + "\r\n\r\nHello Bob\r\n";
			File.WriteAllText(Path.Combine(dir, "m.eml"), source);
			File.WriteAllText(Path.Combine(dir, "m.body"), "Hello Bob");
			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.MessageId = messageId;
			envelope.Header.Subject = envelope.Header.ThreadSubject = subject;
			envelope.Header.ThreadIndex = "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			envelope.Header.MessageDate = envelope.Header.ReceivedDate = new DateTime(2026, 12, 7, 10, 0, 0);
			envelope.Header.Size = source.Length;
			envelope.Header.Direction = EmailDirection.Inbound;
			BradaTro.Enveloping.EmailAddress from = new BradaTro.Enveloping.EmailAddress();
			from.Email = "ann@example.org";
			from.Type = BradaTro.Enveloping.AddressType.From;
			envelope.Header.Addresses.Add(from);
			EmailUser owner = new EmailUser();
			owner.Guid = Bob;
			owner.UserName = "LANDETRO\\bob";
			owner.EmailAddress = "bob@example.test";
			owner.Type = BradaTro.Enveloping.AddressType.To;
			envelope.Owners.Add(owner);
			envelope.Body = new EmailBody();
			envelope.Body.Type = BradaTro.Enveloping.BodyType.Txt;
			envelope.Body.File = Path.Combine(dir, "m.body");
			envelope.Source = new EmailSource();
			envelope.Source.File = Path.Combine(dir, "m.eml");
			Hashtable envelopes = new Hashtable();
			envelopes.Add("m", envelope);

			DataItem item = new DataItem("LANDETRO.MAR", "welbetra.eml");
			item.ExtraInfo = db.ToString();
			AgentTransaction transaction = Remote<Agent>(core, "DLEAgent").BeginTransaction(item, null);
			Assert.NotNull(transaction);
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, envelopes);
				transaction.WriteObjectStream(stream.ToArray());
			}
			Hashtable refs;
			Assert.True(transaction.Transfer(out refs));
			return (int)refs["m"];
		}

		/// <summary>
		/// A new active store once the Store knows it (its configuration cache polls Core every 10 seconds), with Bob's
		/// Outlook client polling his timestamps from then on, so that the maintenance pass after an upload finds him in
		/// the updates cache (a first poll during the store's first pass can miss that pass's timestamps).
		/// </summary>
		internal static Guid KnownActiveStore(CoreServiceFixture core)
		{
			Guid db = CreateActiveStore(core);
			EmailMessageRetrieval retrieval = Remote<EmailMessageRetrieval>(core, "EmailRetrieval");
			using (new AdaCallContext(new AdaFormsIdentity("bob", "Bob#2026")))
			{
				for (int i = 0; i < 60 && !Knows(retrieval, db); i++)
				{
					Thread.Sleep(500);
				}
				Remote<Updates>(core, "UpdatesNotification").GetUserTimestamps(Bob);
			}
			return db;
		}

		private static bool Knows(EmailMessageRetrieval retrieval, Guid db)
		{
			try
			{
				retrieval.GetMessagesCount(db, "ann@example.org", Bob);
				return true;
			}
			catch (Store.Exceptions.DalException)
			{
				return false;
			}
		}

		/// <summary>
		/// Bob's timestamp of the store, as his Outlook client polls it, once the Store's maintenance has moved it past
		/// the given one.
		/// </summary>
		internal static long TimestampAfter(Updates updates, Guid db, long previous)
		{
			long timestamp = previous;
			for (int i = 0; i < 120 && timestamp <= previous; i++)
			{
				Thread.Sleep(500);
				timestamp = updates.GetUserTimestamps(Bob).Cast<DatabaseTimestamp>().Single(t => t.DatabaseId == db).Timestamp;
			}
			Assert.True(timestamp > previous, "Bob's timestamp stayed at " + timestamp);
			return timestamp;
		}

		/// <summary>
		/// The Store component's host archives a message through /DLEAgent, serves it to its owner through /EmailRetrieval,
		/// takes his tag, deletes it through /EmailManipulation, and its maintenance moves the owner's timestamp in
		/// /UpdatesNotification at each change.
		/// </summary>
		[Fact]
		public void MessageIsArchivedReadTaggedAndDeletedThroughTheStoreHost()
		{
			Guid db = KnownActiveStore(core);
			EmailMessageRetrieval retrieval = Remote<EmailMessageRetrieval>("EmailRetrieval");
			Updates updates = Remote<Updates>("UpdatesNotification");
			AdaFormsIdentity bob = new AdaFormsIdentity("bob", "Bob#2026");
			using (new AdaCallContext(bob))
			{
				Assert.Equal(0, retrieval.GetMessagesCount(db, "ann@example.org", Bob));
			}
			int id = Upload(core, db, "Across the host", "<" + Guid.NewGuid().ToString("N") + "@example.org>");

			long tagged;
			using (new AdaCallContext(bob))
			{
				Assert.Equal(1, retrieval.GetMessagesCount(db, "ann@example.org", Bob));
				Assert.Equal("Across the host", Assert.Single(retrieval.GetBulkDetailedMessages(db, new int[] { id })).Subject);
				long archived = TimestampAfter(updates, db, 0);

				int tagId = retrieval.AddTag(db, null, new Tag(TagType.User, "LABEL", "Host"), Bob);
				retrieval.AssignTag(db, id, tagId);
				int[] tags;
				retrieval.GetTags(db, id, Bob, out tags);
				Assert.Contains(tagId, tags);
				tagged = TimestampAfter(updates, db, archived);
			}

			// The retention job's delete, as the Store's service account.
			Remote<EmailMessageManipulation>("EmailManipulation").DeleteMessage(db, id);

			using (new AdaCallContext(bob))
			{
				Assert.Equal(0, retrieval.GetMessagesCount(db, "ann@example.org", Bob));
				TimestampAfter(updates, db, tagged);
			}
		}
	}
}
