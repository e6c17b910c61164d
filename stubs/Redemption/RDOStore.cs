// Stand-in for Redemption's RDOStore (see MailStore.cs): a folder tree on disk whose root is the
// IPM root; a mailbox or PST store keeps its default folders (Inbox, Sent Items, ...) below it.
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

		private string root;
		private readonly string name;
		private readonly bool hasDefaultFolders;
		private readonly string address;

		/// <param name="address">The SMTP address of a mailbox store; null for other stores.</param>
		internal RDOStore(string root, string name, bool hasDefaultFolders, string address)
		{
			this.root = root;
			this.name = name;
			this.hasDefaultFolders = hasDefaultFolders;
			this.address = address;
		}

		internal string Root
		{
			get
			{
				if (root == null)
					throw MailStore.NotFound("store " + name + " (logged off)");
				return root;
			}
		}

		internal string Address
		{
			get { return address; }
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>The store's entry id: the mailbox address (else the store's name) in hex.</summary>
		public string EntryID
		{
			get { return MailStore.Hex(Encoding.UTF8.GetBytes((address ?? name).ToLowerInvariant())); }
		}

		/// <summary>
		/// The display name of the IPM root folder.
		/// </summary>
		internal virtual string RootName
		{
			get { return "Top of Information Store"; }
		}

		public RDOFolder IPMRootFolder
		{
			get { return new RDOFolder2(this, ""); }
		}

		/// <summary>
		/// A default folder; MAPI_E_NOT_FOUND when the store has none of that kind (a public folders
		/// store has none).
		/// </summary>
		public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
		{
			string folder;
			if (!hasDefaultFolders || !DefaultFolders.TryGetValue(FolderType, out folder) || !Directory.Exists(Path.Combine(Root, folder)))
				throw MailStore.NotFound("default folder " + FolderType + " of " + name);
			return new RDOFolder2(this, folder);
		}

		/// <summary>
		/// The folder of an entry id (RDOFolder.EntryID); MAPI_E_NOT_FOUND when it is gone.
		/// </summary>
		public RDOFolder GetFolderFromID(string EntryIDFolder, object Flags = null)
		{
			string folder = null;
			if (EntryIDFolder != null)
				folder = new[] { Root }.Concat(MailStore.SubFoldersDeep(Root))
					.FirstOrDefault(f => string.Equals(MailStore.EntryID(f), EntryIDFolder, StringComparison.OrdinalIgnoreCase));
			if (folder == null)
				throw MailStore.NotFound("folder " + EntryIDFolder);
			return new RDOFolder2(this, folder.Length == Root.Length ? "" : folder.Substring(Root.TrimEnd(Path.DirectorySeparatorChar).Length + 1));
		}

		internal virtual void Close()
		{
			root = null;
		}
	}
}
