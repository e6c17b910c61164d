// Stand-in for Redemption's ICS folder synchronizer (IRDOFolderSynchronizer and its sync
// collection and items; see MailStore.cs): the changes of a mailbox folder since a sync state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Redemption
{
	public interface IRDOFolderSynchronizer
	{
		/// <summary>
		/// The message changes since SyncData ("" or null: every message is new). A restriction is
		/// not evaluated: every message of the stand-in is an IPM.Note.
		/// </summary>
		IRDOSyncMessagesCollection SyncItems(object SyncData, object Restriction = null);
	}

	public interface IRDOSyncMessagesCollection
	{
		int Count { get; }
		IRDOSyncMessageItem Item(int Index);
		/// <summary>The state to pass to the next SyncItems.</summary>
		string SyncData { get; }
	}

	public interface IRDOSyncMessageItem
	{
		rdoSyncItemKind Kind { get; }
		/// <summary>PR_SOURCE_KEY of the message, in hex.</summary>
		string SourceKey { get; }
		/// <summary>True for a message the state had not seen, false for a read-state change.</summary>
		bool IsNewMessage { get; }
		/// <summary>The message; null for a deleted one.</summary>
		RDOMail Item { get; }
	}

	internal class FolderSynchronizer : IRDOFolderSynchronizer
	{
		private readonly RDOFolder folder;

		internal FolderSynchronizer(RDOFolder folder)
		{
			this.folder = folder;
		}

		public IRDOSyncMessagesCollection SyncItems(object SyncData, object Restriction = null)
		{
			string path = this.folder.FullPath;
			Dictionary<string, bool> seen = MailStore.ParseState(SyncData as string);
			if (seen == null)
				throw new COMException("MAPI_E_CORRUPT_DATA: not a sync state of this folder", MailStore.MAPI_E_CORRUPT_DATA);

			SortedDictionary<string, string> items = MailStore.Items(path);
			List<IRDOSyncMessageItem> changes = new List<IRDOSyncMessageItem>();
			foreach (KeyValuePair<string, string> entry in items)
			{
				RDOMail mail = RDOMail.FromFile(entry.Value);
				bool read = !mail.UnRead;
				bool wasRead;
				bool known = seen.TryGetValue(entry.Key, out wasRead);
				if (!known || wasRead != read)
				{
					changes.Add(new SyncMessageItem(rdoSyncItemKind.olSyncItemChanged, Key(path, entry.Key), !known, mail));
					seen[entry.Key] = read;
				}
			}
			foreach (string key in seen.Keys.Where(k => !items.ContainsKey(k)).ToList())
			{
				changes.Add(new SyncMessageItem(rdoSyncItemKind.olSyncItemDeleted, Key(path, key), false, null));
				seen.Remove(key);
			}
			return new SyncMessagesCollection(changes, MailStore.WriteState(seen));
		}

		private static string Key(string folder, string itemKey)
		{
			return MailStore.Hex(MailStore.ItemSourceKey(folder, itemKey));
		}
	}

	internal class SyncMessagesCollection : IRDOSyncMessagesCollection
	{
		private readonly List<IRDOSyncMessageItem> items;
		private readonly string syncData;

		internal SyncMessagesCollection(List<IRDOSyncMessageItem> items, string syncData)
		{
			this.items = items;
			this.syncData = syncData;
		}

		public int Count
		{
			get { return this.items.Count; }
		}

		/// <summary>The change at a 1-based index.</summary>
		public IRDOSyncMessageItem Item(int Index)
		{
			if (Index < 1 || Index > this.items.Count)
				throw MailStore.NotFound("sync item " + Index);
			return this.items[Index - 1];
		}

		public string SyncData
		{
			get { return this.syncData; }
		}
	}

	internal class SyncMessageItem : IRDOSyncMessageItem
	{
		private readonly rdoSyncItemKind kind;
		private readonly string sourceKey;
		private readonly bool isNew;
		private readonly RDOMail item;

		internal SyncMessageItem(rdoSyncItemKind kind, string sourceKey, bool isNew, RDOMail item)
		{
			this.kind = kind;
			this.sourceKey = sourceKey;
			this.isNew = isNew;
			this.item = item;
		}

		public rdoSyncItemKind Kind
		{
			get { return this.kind; }
		}

		public string SourceKey
		{
			get { return this.sourceKey; }
		}

		public bool IsNewMessage
		{
			get { return this.isNew; }
		}

		public RDOMail Item
		{
			get
			{
				if (this.item == null)
					throw MailStore.NotFound("deleted message " + this.sourceKey);
				return this.item;
			}
		}
	}
}
