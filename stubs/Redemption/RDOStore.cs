// Stand-in for Redemption's RDOStore (see MailStore.cs): a folder tree on disk whose root is the
// IPM root; a mailbox keeps "Inbox" and "Sent Items" below it.
using System.IO;

namespace Redemption
{
	public class RDOStore
	{
		private string root;
		private readonly string name;
		private readonly bool hasDefaultFolders;

		internal RDOStore(string root, string name, bool hasDefaultFolders)
		{
			this.root = root;
			this.name = name;
			this.hasDefaultFolders = hasDefaultFolders;
		}

		internal string Root
		{
			get
			{
				if (root == null)
					throw MailStore.NotFound("store " + name + " (logged off)");
				return root;
			}
			set { root = value; }
		}

		public string Name
		{
			get { return name; }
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
			get { return new RDOFolder(this, ""); }
		}

		/// <summary>
		/// Inbox or Sent Items, created on first use; a public folders store has none.
		/// </summary>
		public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
		{
			string folder;
			switch (FolderType)
			{
				case rdoDefaultFolders.olFolderInbox: folder = "Inbox"; break;
				case rdoDefaultFolders.olFolderSentMail: folder = "Sent Items"; break;
				case rdoDefaultFolders.olFolderOutbox: folder = "Outbox"; break;
				default: folder = "Deleted Items"; break;
			}
			if (!hasDefaultFolders)
				throw MailStore.NotFound("default folder " + FolderType + " of " + name);
			Directory.CreateDirectory(Path.Combine(Root, folder));
			return new RDOFolder(this, folder);
		}

		public RDOFolder GetFolderFromID(string EntryIDFolder, object Flags = null)
		{
			string relative = MailStore.FromEntryID(EntryIDFolder);
			if (!Directory.Exists(Path.Combine(Root, relative)))
				throw MailStore.NotFound("folder " + relative);
			return new RDOFolder(this, relative);
		}

		internal virtual void Close()
		{
			root = null;
		}
	}
}
