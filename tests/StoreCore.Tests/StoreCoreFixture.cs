using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Transactions;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Enveloping;
using DLE;
using DLE.Base;
using Tests.Shared;
using Xunit;

namespace StoreCore.Tests
{
	/// <summary>
	/// Two embedded Firebird stores, built from Store.Management's shipped schema file as
	/// Store.Management does (every statement in document order): a Firebird store and a file-system store (binaries in a folder, metadata in
	/// Firebird). Both are
	/// registered with the configuration service of this process, the Firebird store as the active
	/// one; DLE.Agent is initialised from the shipped AgentSettings.xml, so its resolver reads the
	/// shipped SPSettings.xml. The tests archive their messages through it with NewEnvelope and
	/// Transfer (or Archive).
	/// </summary>
	public sealed class StoreCoreFixture : IDisposable
	{
		public const string AppId = "LANDETRO.MAR";

		public string Root { get; private set; }
		public string StoreGuid { get; private set; }
		public string FSStoreGuid { get; private set; }
		public string FSBinPath { get; private set; }
		public CSCoordinator Configuration { get; private set; }

		public DLE.Agent Agent { get; private set; }
		public Store.Core.EmailMessageRetrieval Retrieval { get; private set; }

		public StoreCoreFixture()
		{
			// SettingsDir and TempPath are "." in App.config: the test folder.
			TestDomain.KeepAppSettings();
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Directory.SetCurrentDirectory(bin);

			Root = Path.Combine(Path.GetTempPath(), "storecore-tests-" + Guid.NewGuid().ToString("N"));
			string configDir = Path.Combine(Root, "Data");
			Directory.CreateDirectory(configDir);
			File.Copy(Path.Combine(bin, "BradaTroSettings.xml"), Path.Combine(configDir, "BradaTroSettings.xml"));
			Configuration = new CSCoordinator();
			Configuration.Init(configDir);
			new AdaAuthentication().Init(configDir);
			TestDomain.UseSystemPrincipal();

			string storeFile = Path.Combine(Root, "store.fdb");
			string metaFile = Path.Combine(Root, "meta.fdb");
			FirebirdTestStore.CreateDatabase(storeFile);
			FirebirdTestStore.CreateDatabase(metaFile);
			FSBinPath = Path.Combine(Root, "fs");
			Directory.CreateDirectory(FSBinPath);

			StoreGuid = Guid.NewGuid().ToString();
			FSStoreGuid = Guid.NewGuid().ToString();
			FirebirdTestStore.SetStores(Configuration, StoreGuid,
				FirebirdTestStore.Register(StoreGuid, BradaTro.CS.DatabaseType.FireBird, FirebirdTestStore.Config(storeFile)),
				FirebirdTestStore.Register(FSStoreGuid, BradaTro.CS.DatabaseType.FS, FirebirdTestStore.Config(metaFile, FSBinPath)));

			Agent = new DLE.Agent();
			if (!Agent.Init(bin))
				throw new InvalidOperationException("DLE.Agent did not initialise.");
			Retrieval = new Store.Core.EmailMessageRetrieval();
			Retrieval.Init(configDir);
		}

		/// <summary>
		/// An envelope as the WELBETRA enveloper writes it, its source and body files in a new
		/// folder: an inbound message of 7 Dec 2026 from the given address with a plain-text body
		/// and, when attachment names one, a text attachment reading "Step one". A subject "RE: x"
		/// continues the thread "x"; without a thread index the message starts its own thread.
		/// The owners are user guids.
		/// </summary>
		public Envelope NewEnvelope(string from, string subject, string body, string attachment, string threadIndex, out string source, params string[] owners)
		{
			string messageId = TestEnvelope.NewMessageId();
			source = "From: " + from + "\r\nTo: bob@example.org\r\nSubject: " + subject + "\r\nMessage-ID: " + messageId + "\r\n"
				+ "Date: Mon, 7 Dec 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
				+ "--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n"
				+ (attachment == null ? "" : "--b1\r\nContent-Type: text/plain; name=\"" + attachment + "\"\r\nContent-Disposition: attachment; filename=\""
					+ attachment + "\"\r\n\r\nStep one\r\n")
				+ "--b1--\r\n";
			Envelope envelope = TestEnvelope.New(Root, messageId, subject, source, body);
			if (subject.StartsWith("RE: "))
				envelope.Header.ThreadSubject = subject.Substring(4);
			if (threadIndex != null)
				envelope.Header.ThreadIndex = threadIndex;
			envelope.Header.Addresses.Add(TestEnvelope.Address(from, from, BradaTro.Enveloping.AddressType.From));
			foreach (string guid in owners)
			{
				EmailUser owner = new EmailUser();
				owner.Guid = guid;
				owner.UserName = "EXAMPLE\\" + guid.Substring(0, 8);
				owner.Type = BradaTro.Enveloping.AddressType.To;
				envelope.Owners.Add(owner);
			}
			if (attachment != null)
			{
				EmailAttachment part = new EmailAttachment();
				part.Name = attachment;
				part.MimeType = "text/plain";
				part.Size = 8;
				envelope.Attachments.Add(part);
			}
			return envelope;
		}

		/// <summary>
		/// One upload transaction through DLE.Agent as the WELBETRA uploader runs it: the
		/// serialized table of envelopes goes in chunks to the agent, Transfer hands it to the
		/// store's uploader, the scope completes. Returns the message ids by envelope name.
		/// </summary>
		public Hashtable Transfer(string itemType, string storeGuid, Hashtable envelopes)
		{
			using (TransactionScope scope = new TransactionScope())
			{
				DataItem item = new DataItem(AppId, itemType);
				item.ExtraInfo = storeGuid;
				AgentTransaction transaction = Agent.BeginTransaction(item, Transaction.Current);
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

		/// <summary>
		/// Archives one envelope into the given store and returns its message id.
		/// </summary>
		public int Archive(string storeGuid, Envelope envelope)
		{
			Hashtable envelopes = new Hashtable();
			envelopes.Add("e", envelope);
			return (int)Transfer("welbetra.eml", storeGuid, envelopes)["e"];
		}

		public void Dispose()
		{
			try { Retrieval.UnInit(); } catch (Exception) { }
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	[Xunit.CollectionDefinition("Store")]
	public class StoreCollection : Xunit.ICollectionFixture<StoreCoreFixture>
	{
	}
}
