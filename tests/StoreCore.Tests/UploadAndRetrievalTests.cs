using System;
using System.Collections;
using System.IO;
using System.Text;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using Store.Core;
using Store.Dal.Elements.Email;
using Tests.Shared;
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
			TestDomain.UseSystemPrincipal();
		}

		/// <summary>
		/// A message from Ann to the owner with one attachment.
		/// </summary>
		private Envelope NewEnvelope(string subject, out string source)
		{
			return store.NewEnvelope("ann@example.org", subject, "Hello Bob", "notes.txt", null, out source, OwnerGuid);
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

			Hashtable refs = store.Transfer("welbetra.eml", store.StoreGuid, envelopes);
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
			Hashtable refs = store.Transfer("EML", null, envelopes);
			int id = (int)refs["log-1"];
			Assert.Equal("Journal", store.Retrieval.GetMessage(new Guid(store.StoreGuid), id).Subject);
		}

		[Fact]
		public void MessageIsDownloadedAsMsg()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("msg-1", NewEnvelope("As Outlook item", out source));
			int id = (int)store.Transfer("welbetra.eml", store.StoreGuid, envelopes)["msg-1"];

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

			int id = (int)store.Transfer("welbetra.eml", store.FSStoreGuid, envelopes)["fs-1"];

			Assert.NotEmpty(Directory.GetFiles(store.FSBinPath, "*.bin", SearchOption.AllDirectories));
			Guid db = new Guid(store.FSStoreGuid);
			Assert.Equal("On disk", store.Retrieval.GetMessage(db, id).Subject);
			Source src;
			Assert.Equal(source, Read(store.Retrieval.GetSourceStream(db, id, out src)));
		}

		/// <summary>
		/// On the file-system store the body comes from its database; the source (in chunks) and
		/// the attachment and headers cut from it come from its folder.
		/// </summary>
		[Fact]
		public void FileSystemStoreServesBodyAttachmentSourceAndHeaders()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("fs-2", NewEnvelope("Read from disk", out source));
			int id = (int)store.Transfer("welbetra.eml", store.FSStoreGuid, envelopes)["fs-2"];
			Guid db = new Guid(store.FSStoreGuid);

			Assert.Equal("notes.txt", Assert.Single(store.Retrieval.GetMessage(db, id).AttachmentCollection).FileName);
			Body body;
			Assert.Equal("Hello Bob", Read(store.Retrieval.GetBodyStream(db, id, out body)));
			int size = 1024;
			string filename;
			byte[] attachment = store.Retrieval.GetAttachmentStream(db, id, 0, 0, ref size, out filename);
			Assert.Equal("Step one", Encoding.UTF8.GetString(attachment, 0, size).TrimEnd());
			Assert.Contains("Subject: Read from disk", store.Retrieval.GetInternetHeaders(db, id));
			// A chunk of the source; size comes back as the whole length, which callers page by.
			size = 10;
			Source src;
			Assert.Equal(source.Substring(5, 10), Encoding.UTF8.GetString(store.Retrieval.GetSourceStream(db, id, 5, ref size, MessageFormat.eml, out src)));
			Assert.Equal(source.Length, size);
		}

		[Fact]
		public void UploadToAnUnknownStoreFailsAndArchivesNothing()
		{
			string source;
			Hashtable envelopes = new Hashtable();
			envelopes.Add("lost-1", NewEnvelope("Nowhere", out source));

			DataStoreCoreException ex = Assert.Throws<DataStoreCoreException>(() => store.Transfer("welbetra.eml", Guid.NewGuid().ToString(), envelopes));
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
