// Stand-in for Redemption's RDOStores (see MailStore.cs): the stores of a session, 1-based.
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
	public class RDOStores
	{
		private readonly List<RDOStore> stores;
		private readonly string root;

		internal RDOStores(List<RDOStore> stores, string root)
		{
			this.stores = stores;
			this.root = root;
		}

		public int Count
		{
			get { return stores.Count; }
		}

		public RDOStore DefaultStore
		{
			get
			{
				if (stores.Count == 0)
					throw MailStore.NotFound("default store (not logged on)");
				return stores[0];
			}
		}

		public RDOStore get__Item(object Index)
		{
			int i = (int)Index;
			if (i < 1 || i > stores.Count)
				throw MailStore.NotFound("store " + i);
			return stores[i - 1];
		}

		/// <summary>
		/// The public folders of the logged-on mailbox's server.
		/// </summary>
		public RDOStore FindExchangePublicFoldersStore()
		{
			string folder = root == null ? null : Path.Combine(root, "Public Folders");
			if (folder == null || !Directory.Exists(folder))
				throw MailStore.NotFound("public folders store");
			return new RDOStore(folder, "Public Folders", false, null);
		}
	}
}
