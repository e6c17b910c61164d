// Stand-in for Redemption's RDOFolder, RDOFolder2, RDOFolders and RDOItems (see MailboxFolders.cs):
// a folder of a mailbox folder tree, its sub folders (1-based, in name order) and its messages.
using System;
using System.IO;
using System.Linq;

namespace Redemption
{
	public class RDOFolder
	{
		private readonly RDOStore store;
		private readonly string path;

		internal RDOFolder(RDOStore store, string path)
		{
			this.store = store;
			this.path = path;
		}

		internal string FullPath
		{
			get
			{
				if (!Directory.Exists(this.path))
					throw MailboxFolders.NotFound("folder " + this.path);
				return this.path;
			}
		}

		internal RDOStore Store
		{
			get { return this.store; }
		}

		private bool IsRoot
		{
			get { return String.Equals(Path.GetFullPath(this.path).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(this.store.Root).TrimEnd(Path.DirectorySeparatorChar)); }
		}

		internal static string EntryIDOf(string folder)
		{
			return "00000000" + MailboxFolders.Hex(Guid.ParseExact(MailboxFolders.FolderId(folder), "N").ToByteArray());
		}

		public string Name
		{
			get { return this.IsRoot ? "Top of Information Store" : Path.GetFileName(this.path); }
		}

		public string EntryID
		{
			get { return EntryIDOf(this.FullPath); }
		}

		public string StoreID
		{
			get { return this.store.EntryID; }
		}

		/// <summary>"\\Mailbox - address\Inbox\Sub"; the IPM root is "\\Mailbox - address".</summary>
		public string FolderPath
		{
			get
			{
				string relative = this.IsRoot ? "" : this.path.Substring(this.store.Root.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
				return @"\\" + this.store.Name + (relative.Length == 0 ? "" : @"\" + relative.Replace(Path.DirectorySeparatorChar, '\\'));
			}
		}

		/// <summary>
		/// The parent folder; the IPM root has none.
		/// </summary>
		public RDOFolder Parent
		{
			get { return this.IsRoot ? null : new RDOFolder2(this.store, Path.GetDirectoryName(this.path)); }
		}

		public RDOFolders Folders
		{
			get { return new RDOFolders(this); }
		}

		public RDOItems Items
		{
			get { return new RDOItems(this); }
		}

		/// <summary>
		/// PR_SOURCE_KEY as an array of bytes; other tags are not kept (null).
		/// </summary>
		public object get_Fields(object PropTag)
		{
			if (PropTag is int && (int)PropTag == MailboxFolders.PR_SOURCE_KEY)
				return MailboxFolders.Binary(MailboxFolders.FolderSourceKey(this.FullPath));
			return null;
		}
	}

	/// <summary>
	/// The folder with Redemption's second folder interface: kind and ICS synchronization. Every
	/// folder of the stand-in is one.
	/// </summary>
	public class RDOFolder2 : RDOFolder
	{
		internal RDOFolder2(RDOStore store, string path)
			: base(store, path)
		{
		}

		/// <summary>The stand-in has no search folders.</summary>
		public rdoFolderKind FolderKind
		{
			get { return rdoFolderKind.olFolderGeneric; }
		}

		public IRDOFolderSynchronizer ExchangeSynchonizer
		{
			get { return new FolderSynchronizer(this); }
		}
	}

	public class RDOFolders
	{
		private readonly RDOFolder parent;

		internal RDOFolders(RDOFolder parent)
		{
			this.parent = parent;
		}

		private string[] Paths()
		{
			return MailboxFolders.SubFolders(this.parent.FullPath).ToArray();
		}

		public int Count
		{
			get { return this.Paths().Length; }
		}

		/// <summary>
		/// The sub folder at a 1-based index, or of a name.
		/// </summary>
		public object Item(object Index)
		{
			string[] paths = this.Paths();
			if (Index is string)
			{
				string name = (string)Index;
				string match = paths.FirstOrDefault(p => String.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
				if (match == null)
					throw MailboxFolders.NotFound("folder " + name);
				return new RDOFolder2(this.parent.Store, match);
			}
			int i = Convert.ToInt32(Index);
			if (i < 1 || i > paths.Length)
				throw MailboxFolders.NotFound("folder " + i);
			return new RDOFolder2(this.parent.Store, paths[i - 1]);
		}
	}

	public class RDOItems
	{
		private readonly RDOFolder folder;

		internal RDOItems(RDOFolder folder)
		{
			this.folder = folder;
		}

		public int Count
		{
			get { return MailboxFolders.Items(this.folder.FullPath).Count; }
		}

		/// <summary>The folder's contents table; the stand-in's has one row per message.</summary>
		public MAPITable MAPITable
		{
			get { return new MAPITable(this.Count); }
		}
	}

	public class MAPITable
	{
		private readonly int rows;

		internal MAPITable(int rows)
		{
			this.rows = rows;
		}

		public int RowCount
		{
			get { return this.rows; }
		}
	}
}
