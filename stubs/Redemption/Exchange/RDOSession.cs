// Stand-in for Redemption's RDOSession (see MailboxFolders.cs): logs on to an Exchange mailbox
// folder and opens the other mailboxes of the same root.
using System;
using System.IO;

namespace Redemption
{
	public class RDOSession
	{
		private string root;
		private RDOStore store;

		public RDOStores Stores
		{
			get { return new RDOStores(this.LoggedOn); }
		}

		private RDOStore LoggedOn
		{
			get
			{
				if (this.store == null)
					throw MailboxFolders.NotFound("default store (not logged on)");
				return this.store;
			}
		}

		/// <summary>
		/// The raw MAPI session; the stand-in has none to hand out.
		/// </summary>
		public object MAPIOBJECT
		{
			get { return null; }
		}

		/// <summary>
		/// Opens the mailbox of User (an SMTP address) on ServerName as the default store.
		/// </summary>
		public void LogonExchangeMailbox(string User, string ServerName)
		{
			string root = MailboxFolders.Root(ServerName);
			this.store = new RDOStore(MailboxFolders.Mailbox(root, User), User);
			this.root = root;
		}

		/// <summary>
		/// Another mailbox of the logged-on server.
		/// </summary>
		public RDOStore GetSharedMailbox(object Mailbox)
		{
			RDOStore own = this.LoggedOn;
			string address = Convert.ToString(Mailbox);
			if (String.Equals(address, own.Address, StringComparison.OrdinalIgnoreCase))
				return own;
			return new RDOStore(MailboxFolders.Mailbox(this.root, address), address);
		}

		public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
		{
			return this.LoggedOn.GetDefaultFolder(FolderType);
		}

		public void Logoff()
		{
			this.store = null;
			this.root = null;
		}
	}

	/// <summary>
	/// Redemption's creatable class behind RDOSession.
	/// </summary>
	public class RDOSessionClass : RDOSession
	{
	}
}
