// Stand-in for Redemption's RDOFolder (see MailStore.cs): a folder of the store's tree on disk.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Redemption
{
	public class RDOFolder
	{
		/// <summary>PR_SOURCE_KEY.</summary>
		private const int PR_SOURCE_KEY = 0x65E00102;

		private readonly RDOStore store;
		private readonly string relative;

		internal RDOFolder(RDOStore store, string relative)
		{
			this.store = store;
			this.relative = relative.Replace('\\', '/').Trim('/');
		}

		internal string FullPath
		{
			get { return relative.Length == 0 ? store.Root : Path.Combine(store.Root, relative); }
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
			get { return MailStore.ToEntryID(relative); }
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
				return new RDOFolder(store, slash < 0 ? "" : relative.Substring(0, slash));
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
		/// PR_SOURCE_KEY (a hash of the folder's path, as an array of bytes); other tags are null.
		/// </summary>
		public object get_Fields(object PropTag)
		{
			if (PropTag is int && (int)PropTag == PR_SOURCE_KEY)
			{
				byte[] hash;
				using (MD5 md5 = MD5.Create())
					hash = md5.ComputeHash(Encoding.UTF8.GetBytes(store.Name + "/" + relative));
				object[] key = new object[hash.Length];
				for (int i = 0; i < hash.Length; i++)
					key[i] = hash[i];
				return key;
			}
			return null;
		}
	}
}
