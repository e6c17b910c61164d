// Stand-in for Redemption's RDOStore and RDOStores (see MailboxFolders.cs): a mailbox folder whose
// root is the IPM root, and the stores of a session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Redemption
{
	public class RDOStore
	{
		private static readonly Dictionary<rdoDefaultFolders, string> DefaultFolders = new Dictionary<rdoDefaultFolders, string>
		{
			{ rdoDefaultFolders.olFolderDeletedItems, "Deleted Items" },
			{ rdoDefaultFolders.olFolderOutbox, "Outbox" },
			{ rdoDefaultFolders.olFolderSentMail, "Sent Items" },
			{ rdoDefaultFolders.olFolderInbox, "Inbox" },
			{ rdoDefaultFolders.olFolderCalendar, "Calendar" },
			{ rdoDefaultFolders.olFolderContacts, "Contacts" },
			{ rdoDefaultFolders.olFolderJournal, "Journal" },
			{ rdoDefaultFolders.olFolderNotes, "Notes" },
			{ rdoDefaultFolders.olFolderTasks, "Tasks" },
			{ rdoDefaultFolders.olFolderDrafts, "Drafts" },
			{ rdoDefaultFolders.olFolderJunk, "Junk E-mail" },
		};

		private readonly string root;
		private readonly string address;

		internal RDOStore(string root, string address)
		{
			this.root = root;
			this.address = address;
		}

		internal string Root
		{
			get { return this.root; }
		}

		internal string Address
		{
			get { return this.address; }
		}

		public string Name
		{
			get { return "Mailbox - " + this.address; }
		}

		/// <summary>The store's entry id: the mailbox address in hex.</summary>
		public string EntryID
		{
			get { return MailboxFolders.Hex(Encoding.UTF8.GetBytes(this.address.ToLowerInvariant())); }
		}

		public RDOFolder IPMRootFolder
		{
			get { return new RDOFolder2(this, this.root); }
		}

		/// <summary>
		/// A default folder; MAPI_E_NOT_FOUND when the mailbox has none of that kind.
		/// </summary>
		public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
		{
			string name;
			if (!DefaultFolders.TryGetValue(FolderType, out name) || !Directory.Exists(Path.Combine(this.root, name)))
				throw MailboxFolders.NotFound("default folder " + FolderType + " of " + this.Name);
			return new RDOFolder2(this, Path.Combine(this.root, name));
		}

		/// <summary>
		/// The folder of an entry id (RDOFolder.EntryID); MAPI_E_NOT_FOUND when it is gone.
		/// </summary>
		public RDOFolder GetFolderFromID(string EntryIDFolder, object Flags = null)
		{
			string folder = null;
			if (EntryIDFolder != null)
			{
				folder = new[] { this.root }.Concat(MailboxFolders.SubFoldersDeep(this.root))
					.FirstOrDefault(f => String.Equals(RDOFolder.EntryIDOf(f), EntryIDFolder, StringComparison.OrdinalIgnoreCase));
			}
			if (folder == null)
				throw MailboxFolders.NotFound("folder " + EntryIDFolder);
			return new RDOFolder2(this, folder);
		}
	}

	public class RDOStores
	{
		private readonly RDOStore store;

		internal RDOStores(RDOStore store)
		{
			this.store = store;
		}

		public int Count
		{
			get { return 1; }
		}

		public RDOStore DefaultStore
		{
			get { return this.store; }
		}
	}
}
