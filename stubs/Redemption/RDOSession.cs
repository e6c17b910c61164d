// Stand-in for Redemption's RDOSession (see MailStore.cs): logs on to a PST file or an Exchange
// mailbox folder, opens the other mailboxes of the same root and opens .msg files.
using System;
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
	public class RDOSession
	{
		private readonly List<RDOStore> stores = new List<RDOStore>();
		private string root;

		public RDOStores Stores
		{
			get { return new RDOStores(stores, root); }
		}

		/// <summary>
		/// The raw MAPI session; the stand-in has none to hand out.
		/// </summary>
		public object MAPIOBJECT
		{
			get { return null; }
		}

		/// <summary>
		/// Opens the PST file at Path, creating it when missing, and adds it to Stores.
		/// </summary>
		public RDOPstStore LogonPstStore(string Path, object Format = null, object DisplayName = null, object Password = null, object Encryption = null)
		{
			RDOPstStore store = new RDOPstStore(Path, DisplayName as string);
			stores.Add(store);
			return store;
		}

		/// <summary>
		/// Opens the mailbox of the SMTP address User on ServerName as the default store; its folder
		/// must exist.
		/// </summary>
		public void LogonExchangeMailbox(string User, string ServerName)
		{
			string exchangeRoot = MailStore.ExchangeRoot(ServerName);
			string folder = MailStore.Mailbox(exchangeRoot, User);
			if (folder == null)
				throw new System.Runtime.InteropServices.COMException("MAPI_E_LOGON_FAILED: no mailbox " + User + " on " + ServerName,
					MailStore.MAPI_E_LOGON_FAILED);
			root = exchangeRoot;
			stores.Insert(0, new RDOStore(folder, "Mailbox - " + User, true, User));
		}

		/// <summary>
		/// Another mailbox of the logged-on Exchange server; MAPI_E_NOT_FOUND when there is none.
		/// </summary>
		public RDOStore GetSharedMailbox(object Mailbox)
		{
			RDOStore own = Stores.DefaultStore;
			string address = Convert.ToString(Mailbox);
			if (own.Address != null && string.Equals(address, own.Address, StringComparison.OrdinalIgnoreCase))
				return own;
			string folder = root == null ? null : MailStore.Mailbox(root, address);
			if (folder == null)
				throw MailStore.NotFound("mailbox " + address);
			return new RDOStore(folder, "Mailbox - " + address, true, address);
		}

		public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
		{
			return Stores.DefaultStore.GetDefaultFolder(FolderType);
		}

		/// <summary>
		/// A message over the .msg file at Path; with CreateNew a new file is written on Save.
		/// </summary>
		public RDOMail GetMessageFromMsgFile(string Path, bool CreateNew = false)
		{
			if (!CreateNew && !File.Exists(Path))
				throw MailStore.NotFound(Path);
			return RDOMail.ForMsgFile(Path, CreateNew);
		}

		/// <summary>
		/// Closes every store; PST stores are written back to their files.
		/// </summary>
		public void Logoff()
		{
			foreach (RDOStore store in stores)
				store.Close();
			stores.Clear();
			root = null;
		}
	}

	/// <summary>
	/// Redemption's creatable class behind RDOSession.
	/// </summary>
	public class RDOSessionClass : RDOSession
	{
	}
}
