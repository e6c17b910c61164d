// Stand-in for Redemption's RDOFolder (see MailStore.cs): a folder of the store's tree on disk.
using System.IO;

namespace Redemption
{
	public class RDOFolder
	{
		private readonly RDOStore store;
		private readonly string relative;

		internal RDOFolder(RDOStore store, string relative)
		{
			this.store = store;
			this.relative = relative.Replace('\\', '/').Trim('/');
		}

		/// <summary>
		/// The folder on disk; MAPI_E_NOT_FOUND when it is gone.
		/// </summary>
		internal string FullPath
		{
			get
			{
				string path = relative.Length == 0 ? store.Root : Path.Combine(store.Root, relative);
				if (!Directory.Exists(path))
					throw MailStore.NotFound("folder " + relative);
				return path;
			}
		}

		internal RDOStore Store
		{
			get { return store; }
		}

		internal string Relative
		{
			get { return relative; }
		}

		public string Name
		{
			get { return relative.Length == 0 ? store.RootName : Path.GetFileName(relative); }
		}

		public string EntryID
		{
			get { return MailStore.EntryID(FullPath); }
		}

		public string StoreID
		{
			get { return store.EntryID; }
		}

		/// <summary>"\\Mailbox - address\Inbox\Sub"; the IPM root is "\\Mailbox - address".</summary>
		public string FolderPath
		{
			get { return @"\\" + store.Name + (relative.Length == 0 ? "" : @"\" + relative.Replace('/', '\\')); }
		}

		/// <summary>
		/// The parent folder; the IPM root has none.
		/// </summary>
		public RDOFolder Parent
		{
			get
			{
				if (relative.Length == 0)
					return null;
				int slash = relative.LastIndexOf('/');
				return new RDOFolder2(store, slash < 0 ? "" : relative.Substring(0, slash));
			}
		}

		public RDOItems Items
		{
			get { return new RDOItems(this); }
		}

		public RDOFolders Folders
		{
			get { return new RDOFolders(this); }
		}

		/// <summary>
		/// PR_SOURCE_KEY as an array of bytes; other tags are not kept (null).
		/// </summary>
		public object get_Fields(object PropTag)
		{
			if (PropTag is int && (int)PropTag == MailStore.PR_SOURCE_KEY)
				return MailStore.Binary(MailStore.FolderSourceKey(FullPath));
			return null;
		}
	}
}
