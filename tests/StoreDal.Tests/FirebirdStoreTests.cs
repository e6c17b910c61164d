using System;
using System.IO;
using System.Text;
using BradaTro.Ada.Security;
using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Tests.Shared;
using Xunit;

namespace StoreDal.Tests
{
	/// <summary>
	/// The DAL's jobs on a Firebird store.
	/// </summary>
	[Collection("Firebird")]
	public class FirebirdStoreTests
	{
		private static readonly AdaToken FullAccess = new AdaToken(4242);
		private readonly FirebirdStoreFixture store;

		public FirebirdStoreTests(FirebirdStoreFixture store)
		{
			this.store = store;
			TestDomain.UseSystemPrincipal();
		}

		private static DetailedMessage NewMessage(string subject)
		{
			// The thread index is at least 44 characters: its first 44 make the thread hash.
			DetailedMessage message = new DetailedMessage(0, "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX", DateTime.Now, DateTime.Now,
				DateTime.Now.AddMinutes(-5), subject, subject, "<" + Guid.NewGuid().ToString("N") + "@example.org>", 2048, 1, false, false, 0);
			message.AddressCollection = new Address[] {
				new Address("Ann", "ann@example.org", AddressType.From),
				new Address("Bob", "bob@example.org", AddressType.To) };
			message.OwnerCollection = new Owner[] { new Owner("Bob", "EXAMPLE\\bob", true, AddressType.To) };
			message.AttachmentCollection = new Attachment[] { new Attachment("report.pdf", 0, 100, null, null) };
			message.Direction = MessageDirection.Inbound;
			return message;
		}

		private static Stream Text(string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}

		private static int Archive(IDalEmailProvider provider, DetailedMessage message, bool commit)
		{
			int id;
			provider.BeginTransaction(TransactionOperation.StartUpload);
			provider.SaveEmail(message, new Body(BodyType.Txt, "utf-8"), Text("Hello Bob"), new Source(false, "sig"),
				Text("Subject: " + message.Subject + "\r\n\r\nHello Bob"), null, true, out id);
			provider.EndTransaction(commit ? TransactionOperation.Commit : TransactionOperation.Rollback);
			return id;
		}

		[Fact]
		public void ArchivedMessageReadsBackWithBodyAndSource()
		{
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, NewMessage("Budget"), true);

			DetailedMessage read = provider.GetDetailedMessage(id, FullAccess);
			Assert.Equal("Budget", read.Subject);
			Assert.Equal(2, read.AddressCollection.Length);
			Assert.Contains(read.AddressCollection, a => a.Type == AddressType.From && a.Email == "ann@example.org");

			Body body;
			using (Stream bodyStream = provider.GetBodyStream(id, FullAccess, out body))
			{
				bodyStream.Position = 0;
				Assert.Equal("Hello Bob", new StreamReader(bodyStream).ReadToEnd());
			}
			Assert.Equal(BodyType.Txt, body.Type);

			Source source;
			using (Stream sourceStream = provider.GetSourceStream(id, FullAccess, false, out source))
			{
				sourceStream.Position = 0;
				Assert.StartsWith("Subject: Budget", new StreamReader(sourceStream).ReadToEnd());
			}
		}

		[Fact]
		public void RolledBackUploadLeavesNoMessage()
		{
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, NewMessage("Never stored"), false);
			Assert.Null(provider.GetMessage(id, FullAccess));
		}

		[Fact]
		public void TagIsAssignedListedAndRemoved()
		{
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			int id = Archive(provider, NewMessage("Tagged"), true);
			AdaToken[] tokens = { FullAccess };
			string user = Guid.NewGuid().ToString();
			int[] tagIds;

			int tagId = provider.AddTag(null, new Tag(TagType.User, "LABEL", "Important"), user, 42, "Bob", tokens, true, false);
			provider.AssignTag(tagId, id, tokens, true, false);
			Tag[] tags = provider.GetTags(id, user, tokens, true, out tagIds);
			Assert.Contains(tagId, tagIds);
			Assert.Contains(tags, t => t.Name == "LABEL" && t.Value == "Important");

			provider.RemoveTag(tagId, id, tokens, true, false);
			provider.GetTags(id, user, tokens, true, out tagIds);
			Assert.DoesNotContain(tagId, tagIds);
		}

		[Fact]
		public void MaintenanceMovesTheDatabaseTimestamp()
		{
			FBEmailProvider provider = new FBEmailProvider(store.StoreGuid, store.StoreConfig, store.StoreConfig);
			long before = provider.GetLatestTimeStamp();
			Archive(provider, NewMessage("Timestamp"), true);
			long timestamp = 0;
			((IDalMaintenance)provider).Maintenance(ref timestamp, new AdaToken[] { FullAccess }, 60, 30);
			Assert.True(timestamp > before);
		}

		[Fact]
		public void FactoryBuildsTheFirebirdProviderOfARegisteredStore()
		{
			IDalEmailProvider provider = DalEmailFactory.CreateInstance().CreateConnection(store.StoreGuid, DataStoreOperation.Browse);
			Assert.IsType<FBEmailProvider>(provider);
			Assert.Equal(BradaTro.CS.DatabaseType.FireBird, provider.ProviderType);
			Assert.Throws<Store.Exceptions.DalException>(() => DalEmailFactory.CreateInstance().CreateConnection(Guid.NewGuid().ToString(), DataStoreOperation.Browse));
		}
	}
}
