// Stand-in for the Exchange mailbox store behind Exchange Web Services, which cannot be had here:
// one mailbox is a folder of folders of .eml files (see ExchangeServiceBinding.cs for the layout).
// Folder ids live in ".folderid" files; item ids are "I:<folder id>:<file name without .seen>";
// a sync state is the base64 list of the items the client has seen with their read flag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace BradaTro.UMPolling.EWSPolling.ExchangeEWS
{
	internal class MailboxStore
	{
		private const string IdFile = ".folderid";
		private const string SeenSuffix = ".seen.eml";

		private static readonly Dictionary<DistinguishedFolderIdNameType, string> WellKnown = new Dictionary<DistinguishedFolderIdNameType, string>
		{
			{ DistinguishedFolderIdNameType.inbox, "Inbox" },
			{ DistinguishedFolderIdNameType.sentitems, "Sent Items" },
			{ DistinguishedFolderIdNameType.deleteditems, "Deleted Items" },
			{ DistinguishedFolderIdNameType.drafts, "Drafts" },
			{ DistinguishedFolderIdNameType.outbox, "Outbox" },
			{ DistinguishedFolderIdNameType.junkemail, "Junk E-mail" },
			{ DistinguishedFolderIdNameType.calendar, "Calendar" },
			{ DistinguishedFolderIdNameType.contacts, "Contacts" },
			{ DistinguishedFolderIdNameType.journal, "Journal" },
			{ DistinguishedFolderIdNameType.notes, "Notes" },
			{ DistinguishedFolderIdNameType.tasks, "Tasks" },
		};

		private readonly string root;
		private readonly string mailbox;

		public MailboxStore(string root, string address)
		{
			this.root = root;
			this.mailbox = String.IsNullOrEmpty(address) || address.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
				? null : Path.Combine(root, address.ToLowerInvariant());
		}

		public bool Exists
		{
			get { return this.mailbox != null && Directory.Exists(this.mailbox); }
		}

		#region Folders

		private static string FolderId(string folder)
		{
			string file = Path.Combine(folder, IdFile);
			if (!File.Exists(file))
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return "F:" + File.ReadAllText(file).Trim();
		}

		/// <summary>The folder an id names, or null.</summary>
		public string Resolve(BaseFolderIdType id)
		{
			if (!this.Exists)
				return null;
			DistinguishedFolderIdType distinguished = id as DistinguishedFolderIdType;
			if (distinguished != null)
			{
				if (distinguished.Id == DistinguishedFolderIdNameType.msgfolderroot || distinguished.Id == DistinguishedFolderIdNameType.root)
					return this.mailbox;
				string name;
				if (!WellKnown.TryGetValue(distinguished.Id, out name))
					return null;
				string path = Path.Combine(this.mailbox, name);
				return Directory.Exists(path) ? path : null;
			}
			FolderIdType folderId = id as FolderIdType;
			return folderId == null ? null : this.FindFolder(folderId.Id);
		}

		private string FindFolder(string id)
		{
			if (FolderId(this.mailbox) == id)
				return this.mailbox;
			return this.SubFoldersDeep(this.mailbox).FirstOrDefault(f => FolderId(f) == id);
		}

		public IEnumerable<string> SubFolders(string folder)
		{
			return Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.Ordinal);
		}

		public IEnumerable<string> SubFoldersDeep(string folder)
		{
			foreach (string sub in this.SubFolders(folder))
			{
				yield return sub;
				foreach (string deeper in this.SubFoldersDeep(sub))
					yield return deeper;
			}
		}

		private static byte[] FolderSourceKey(string id)
		{
			byte[] key = new byte[22];
			Array.Copy(Guid.ParseExact(id.Substring(2), "N").ToByteArray(), key, 16);
			return key;
		}

		public BaseFolderType Folder(string folder, FolderResponseShapeType shape)
		{
			FolderType result = new FolderType();
			string id = FolderId(folder);
			result.FolderId = new FolderIdType { Id = id, ChangeKey = "1" };
			result.DisplayName = folder == this.mailbox ? "Top of Information Store" : Path.GetFileName(folder);
			result.UnreadCount = Directory.GetFiles(folder, "*.eml").Count(f => !f.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase));
			List<ExtendedPropertyType> properties = new List<ExtendedPropertyType>();
			foreach (PathToExtendedFieldType path in Requested(shape == null ? null : shape.AdditionalProperties))
			{
				if (Tag(path) == 0x65E0)
					properties.Add(Property(path, Convert.ToBase64String(FolderSourceKey(id))));
			}
			result.ExtendedProperty = properties.ToArray();
			return result;
		}

		#endregion

		#region Items

		private static IEnumerable<PathToExtendedFieldType> Requested(BasePathToElementType[] paths)
		{
			return paths == null ? Enumerable.Empty<PathToExtendedFieldType>() : paths.OfType<PathToExtendedFieldType>();
		}

		private static int Tag(PathToExtendedFieldType path)
		{
			string tag = path.PropertyTag ?? "";
			if (tag.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				tag = tag.Substring(2);
			int value;
			return Int32.TryParse(tag, System.Globalization.NumberStyles.HexNumber, null, out value) ? value : -1;
		}

		/// <summary>Exchange hands tags back in their shortest lower-case form ("0x65", "0xe69").</summary>
		private static ExtendedPropertyType Property(PathToExtendedFieldType path, string value)
		{
			return new ExtendedPropertyType
			{
				ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x" + Tag(path).ToString("x"), PropertyType = path.PropertyType },
				Item = value
			};
		}

		private static string ItemKey(string file)
		{
			string name = Path.GetFileName(file);
			return name.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase)
				? name.Substring(0, name.Length - SeenSuffix.Length) + ".eml" : name;
		}

		/// <summary>The item files of a folder by key.</summary>
		private static SortedDictionary<string, string> Items(string folder)
		{
			SortedDictionary<string, string> items = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (string file in Directory.GetFiles(folder, "*.eml"))
			{
				if (!Path.GetFileName(file).StartsWith("."))
					items[ItemKey(file)] = file;
			}
			return items;
		}

		private static bool IsRead(string file)
		{
			return file.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The 22-byte source key of an item id, or null when the id is not one of this store's.</summary>
		public static byte[] ItemSourceKey(string itemId)
		{
			if (itemId == null || !itemId.StartsWith("I:"))
				return null;
			byte[] hash;
			using (SHA1 sha = SHA1.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(itemId));
			byte[] key = new byte[22];
			Array.Copy(hash, key, 20);
			return key;
		}

		public ItemType Item(string itemId, ItemResponseShapeType shape)
		{
			if (!this.Exists || itemId == null || !itemId.StartsWith("I:"))
				return null;
			int colon = itemId.IndexOf(':', 2);
			if (colon < 0)
				return null;
			string folder = this.FindFolder(itemId.Substring(2, colon - 2));
			string file;
			if (folder == null || !Items(folder).TryGetValue(itemId.Substring(colon + 1), out file))
				return null;
			return this.Item(itemId, file, shape);
		}

		private ItemType Item(string itemId, string file, ItemResponseShapeType shape)
		{
			HeaderList headers;
			using (FileStream stream = File.OpenRead(file))
				headers = HeaderList.Load(stream);

			MessageType item = new MessageType();
			item.ItemId = new ItemIdType { Id = itemId, ChangeKey = "1" };
			item.Subject = headers[HeaderId.Subject];
			item.IsRead = IsRead(file);

			DateTimeOffset date;
			string dateHeader = headers[HeaderId.Date];
			item.DateTimeSent = dateHeader != null && DateUtils.TryParse(dateHeader, out date) ? date.UtcDateTime : File.GetLastWriteTimeUtc(file);
			item.DateTimeReceived = item.DateTimeSent;
			string received = headers[HeaderId.Received];
			if (received != null && received.LastIndexOf(';') >= 0 && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out date))
				item.DateTimeReceived = date.UtcDateTime;

			List<ExtendedPropertyType> properties = new List<ExtendedPropertyType>();
			foreach (PathToExtendedFieldType path in Requested(shape == null ? null : shape.AdditionalProperties))
			{
				switch (Tag(path))
				{
					case 0x1035: // PR_INTERNET_MESSAGE_ID
						string messageId = headers[HeaderId.MessageId];
						if (!String.IsNullOrEmpty(messageId))
							properties.Add(Property(path, messageId.Trim()));
						break;
					case 0x65E0: // PR_SOURCE_KEY
						properties.Add(Property(path, Convert.ToBase64String(ItemSourceKey(itemId))));
						break;
					case 0x0065: // PR_SENT_REPRESENTING_EMAIL_ADDRESS
						InternetAddressList from;
						if (InternetAddressList.TryParse(headers[HeaderId.From] ?? "", out from))
						{
							MailboxAddress sender = from.Mailboxes.FirstOrDefault();
							if (sender != null)
								properties.Add(Property(path, sender.Address));
						}
						break;
					case 0x0E69: // PR_READ
						properties.Add(Property(path, item.IsRead ? "true" : "false"));
						break;
				}
			}
			item.ExtendedProperty = properties.ToArray();
			return item;
		}

		#endregion

		#region Sync

		private static Dictionary<string, bool> ParseState(string state)
		{
			Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.Ordinal);
			if (String.IsNullOrEmpty(state))
				return seen;
			try
			{
				foreach (string line in Encoding.UTF8.GetString(Convert.FromBase64String(state)).Split('\n'))
				{
					if (line.Length < 3 || line[line.Length - 2] != '\t')
						continue;
					seen[line.Substring(0, line.Length - 2)] = line[line.Length - 1] == '1';
				}
				return seen;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private static string WriteState(Dictionary<string, bool> seen)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, bool> entry in seen.OrderBy(e => e.Key, StringComparer.Ordinal))
				text.Append(entry.Key).Append('\t').Append(entry.Value ? '1' : '0').Append('\n');
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString()));
		}

		/// <summary>
		/// The changes since the state (at most max, oldest state first), or null when the state is not one of ours.
		/// </summary>
		public SyncFolderItemsResponseMessageType Sync(string folder, string state, int max, ItemResponseShapeType shape)
		{
			Dictionary<string, bool> seen = ParseState(state);
			if (seen == null)
				return null;
			string folderId = FolderId(folder);
			SortedDictionary<string, string> items = Items(folder);

			List<object> changes = new List<object>();
			List<ItemsChoiceType1> kinds = new List<ItemsChoiceType1>();
			bool complete = true;
			Func<bool> full = () => max > 0 && changes.Count >= max;

			foreach (KeyValuePair<string, string> entry in items)
			{
				bool read = IsRead(entry.Value);
				bool wasRead;
				string itemId = "I:" + folderId.Substring(2) + ":" + entry.Key;
				if (!seen.TryGetValue(entry.Key, out wasRead))
				{
					if (full()) { complete = false; break; }
					changes.Add(new SyncFolderItemsCreateOrUpdateType { Item = this.Item(itemId, entry.Value, shape) });
					kinds.Add(ItemsChoiceType1.Create);
					seen[entry.Key] = read;
				}
				else if (wasRead != read)
				{
					if (full()) { complete = false; break; }
					changes.Add(new SyncFolderItemsReadFlagType { ItemId = new ItemIdType { Id = itemId }, IsRead = read });
					kinds.Add(ItemsChoiceType1.ReadFlagChange);
					seen[entry.Key] = read;
				}
			}
			if (complete)
			{
				foreach (string key in seen.Keys.Where(k => !items.ContainsKey(k)).ToList())
				{
					if (full()) { complete = false; break; }
					changes.Add(new SyncFolderItemsDeleteType { ItemId = new ItemIdType { Id = "I:" + folderId.Substring(2) + ":" + key } });
					kinds.Add(ItemsChoiceType1.Delete);
					seen.Remove(key);
				}
			}

			SyncFolderItemsResponseMessageType message = new SyncFolderItemsResponseMessageType();
			message.ResponseClass = ResponseClassType.Success;
			message.ResponseCode = ResponseCodeType.NoError;
			message.SyncState = WriteState(seen);
			message.IncludesLastItemInRange = complete;
			message.Changes = new SyncFolderItemsChangesType { Items = changes.ToArray(), ItemsElementName = kinds.ToArray() };
			return message;
		}

		#endregion

		/// <summary>An address for a name: a mailbox of this store whose address or local part matches.</summary>
		public string ResolveName(string entry)
		{
			if (String.IsNullOrEmpty(entry) || !Directory.Exists(this.root))
				return null;
			string name = entry.Contains("=") ? entry.Substring(entry.LastIndexOf('=') + 1) : entry;
			foreach (string dir in Directory.GetDirectories(this.root))
			{
				string address = Path.GetFileName(dir);
				if (String.Equals(address, name, StringComparison.OrdinalIgnoreCase) ||
					(address.Contains("@") && String.Equals(address.Substring(0, address.IndexOf('@')), name, StringComparison.OrdinalIgnoreCase)))
					return address;
			}
			return null;
		}
	}
}
