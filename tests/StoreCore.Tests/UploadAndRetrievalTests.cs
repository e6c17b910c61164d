using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Transactions;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using Store.Core;
using Store.Dal.Elements.Email;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// Messages archived through DLE.Agent's upload path (the WELBETRA uploader's protocol: a
	/// serialized table of envelopes naming their body and source files) and read back through
	/// EmailMessageRetrieval.
	/// </summary>
	[Collection("Store")]
	public class UploadAndRetrievalTests
	{
		private const string OwnerGuid = "6f1c1a52-3f0e-4e3b-9a55-0d0b7a8b9c01";
		private readonly StoreCoreFixture store;

		public UploadAndRetrievalTests(StoreCoreFixture store)
		{
			this.store = store;
			StoreCoreFixture.UseSystemPrincipal();
		}

		/// <summary>
		/// An envelope of a message with one attachment, its body and source files in a new folder.
		/// </summary>
		private Envelope NewEnvelope(string subject, out string source)
		{
			string dir = Path.Combine(store.Root, "queue-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string messageId = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
			source =
				"From: Ann <ann@example.org>\r\n" +
				"To: Bob <bob@example.org>\r\n" +
				"Subject: " + subject + "\r\n" +
				"Message-ID: " + messageId + "\r\n" +
				"Date: Mon, 7 Dec 2026 10:00:00 +0000\r\n" +
				"MIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
				"\r\n" +
				"--b1\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\n" +
				"\r\n" +
				"Hello Bob\r\n" +
				"--b1\r\n" +
				"Content-Type: text/plain; name=\"notes.txt\"\r\n" +
				"Content-Disposition: attachment; filename=\"notes.txt\"\r\n" +
				"\r\n" +
				"The notes\r\n" +
				"--b1--\r\n";
			File.WriteAllText(Path.Combine(dir, "m.eml"), source);
			File.WriteAllText(Path.Combine(dir, "m.body"), "Hello Bob");

			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.MessageId = messageId;
			envelope.Header.Subject = subject;
			envelope.Header.ThreadSubject = subject;
			envelope.Header.ThreadIndex = "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			envelope.Header.MessageDate = new DateTime(2026, 12, 7, 10, 0, 0);
			envelope.Header.ReceivedDate = new DateTime(2026, 12, 7, 10, 1, 0);
			envelope.Header.Size = source.Length;
			envelope.Header.Priority = 1;
			envelope.Header.Direction = EmailDirection.Inbound;
			envelope.Header.Addresses.Add(Address("Ann", "ann@example.org", BradaTro.Enveloping.AddressType.From));
			envelope.Header.Addresses.Add(Address("Bob", "bob@example.org", BradaTro.Enveloping.AddressType.To));
			EmailUser owner = new EmailUser();
			owner.Guid = OwnerGuid;
			owner.UserName = "EXAMPLE\\bob";
			owner.EmailAddress = "bob@example.org";
			owner.Type = BradaTro.Enveloping.AddressType.To;
			envelope.Owners.Add(owner);
			envelope.Body = new EmailBody();
			envelope.Body.Type = BradaTro.Enveloping.BodyType.Txt;
			envelope.Body.Charset = "utf-8";
			envelope.Body.File = Path.Combine(dir, "m.body");
			envelope.Source = new EmailSource();
			envelope.Source.File = Path.Combine(dir, "m.eml");
			EmailAttachment attachment = new EmailAttachment();
			attachment.Name = "notes.txt";
			attachment.MimeType = "text/plain";
			attachment.Size = 9;
			envelope.Attachments.Add(attachment);
			return envelope;
		}

		private static BradaTro.Enveloping.EmailAddress Address(string name, string email, BradaTro.Enveloping.AddressType type)
		{
			BradaTro.Enveloping.EmailAddress address = new BradaTro.Enveloping.EmailAddress();
			address.DisplayName = name;
			address.Email = email;
			address.Type = type;
			return address;
		}

		/// <summary>
		/// One upload transaction as the WELBETRA uploader runs it: the table goes in chunks to the
		/// agent, Transfer hands it to the store's uploader, the scope completes.
		/// </summary>
		private Hashtable Transfer(string itemType, string storeGuid, Hashtable envelopes)
		{
			using (TransactionScope scope = new TransactionScope())
			{
				DataItem item = new DataItem(StoreCoreFixture.AppId, itemType);
				item.ExtraInfo = storeGuid;
				AgentTransaction transaction = store.Agent.BeginTransaction(item, Transaction.Current);
				Assert.NotNull(transaction);
				using (MemoryStream stream = new MemoryStream())
				{
					new BinaryFormatter().Serialize(stream, envelopes);
					byte[] data = stream.ToArray();
					for (int offset = 0; offset < data.Length; offset += 4096)
					{
						byte[] chunk = new byte[Math.Min(4096, data.Length - offset)];
						Array.Copy(data, offset, chunk, 0, chunk.Length);
						transaction.WriteObjectStream(chunk);
					}
				}
				Hashtable refs;
				Assert.True(transaction.Transfer(out refs));
				scope.Complete();
				return refs;
			}
		}

		private static string Read(Stream stream)
		{
			stream.Position = 0;
			return new StreamReader(stream).ReadToEnd();
		}

		[Fact]
		public void UploadedEnvelopesAreArchivedAndReadBack()
		{
			string source1, source2;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("q1.envelope", NewEnvelope("Budget", out source1));
			envelopes.Add("q2.envelope", NewEnvelope("Minutes", out source2));

			Hashtable refs = Transfer("welbetra.eml", store.StoreGuid, envelopes);
			Assert.Equal(2, refs.Count);
			int id = (int)refs["q1.envelope"];
			Assert.True(id > 0);
			Assert.NotEqual(id, (int)refs["q2.envelope"]);

			Guid db = new Guid(store.StoreGuid);
			Message message = store.Retrieval.GetMessage(db, id);
			Assert.Equal("Budget", message.Subject);

			DetailedMessage detailed = Assert.Single(store.Retrieval.GetBulkDetailedMessages(db, new int[] { id }));
			Assert.Contains(detailed.AddressCollection, a => a.Type == Store.Dal.Elements.Email.AddressType.From && a.Email == "ann@example.org");
			Assert.Equal("notes.txt", Assert.Single(detailed.AttachmentCollection).FileName);

			Body body;
			Assert.Equal("Hello Bob", Read(store.Retrieval.GetBodyStream(db, id, out body)));
			Assert.Equal(Store.Dal.Elements.Email.BodyType.Txt, body.Type);

			Source source;
			Assert.Equal(source1, Read(store.Retrieval.GetSourceStream(db, id, out source)));
			Assert.Contains("Subject: Budget", store.Retrieval.GetInternetHeaders(db, id));
		}

		[Fact]
		public void LogSubmitterUploadGoesToTheActiveStore()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("log-1", NewEnvelope("Journal", out source));

			// The log submitter sends "EML" items without a store: the active store takes them.
			Hashtable refs = Transfer("EML", null, envelopes);
			int id = (int)refs["log-1"];
			Assert.Equal("Journal", store.Retrieval.GetMessage(new Guid(store.StoreGuid), id).Subject);
		}

		[Fact]
		public void MessageIsDownloadedAsMsg()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("msg-1", NewEnvelope("As Outlook item", out source));
			int id = (int)Transfer("welbetra.eml", store.StoreGuid, envelopes)["msg-1"];

			int size = 1 << 20;
			Source src;
			byte[] msg = store.Retrieval.GetSourceStream(new Guid(store.StoreGuid), id, 0, ref size, MessageFormat.msg, out src);
			// An Outlook .msg file is an OLE compound file.
			Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, new byte[] { msg[0], msg[1], msg[2], msg[3] });
		}

		[Fact]
		public void FileSystemStoreKeepsTheSourceInItsFolders()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("fs-1", NewEnvelope("On disk", out source));

			int id = (int)Transfer("welbetra.eml", store.FSStoreGuid, envelopes)["fs-1"];

			Assert.NotEmpty(Directory.GetFiles(store.FSBinPath, "*.bin", SearchOption.AllDirectories));
			Guid db = new Guid(store.FSStoreGuid);
			Assert.Equal("On disk", store.Retrieval.GetMessage(db, id).Subject);
			Source src;
			Assert.Equal(source, Read(store.Retrieval.GetSourceStream(db, id, out src)));
		}

		[Fact]
		public void UploadToAnUnknownStoreFailsAndArchivesNothing()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("lost-1", NewEnvelope("Nowhere", out source));

			DataStoreCoreException ex = Assert.Throws<DataStoreCoreException>(() => Transfer("welbetra.eml", Guid.NewGuid().ToString(), envelopes));
			Assert.Equal((int)CoreError.UploadError, ex.GetMessageEventLogID());
		}

		[Fact]
		public void UnknownItemTypeGetsNoTransaction()
		{
			DataItem item = new DataItem(StoreCoreFixture.AppId, "sms");
			Assert.Null(store.Agent.BeginTransaction(item, null));
		}
	}
}
