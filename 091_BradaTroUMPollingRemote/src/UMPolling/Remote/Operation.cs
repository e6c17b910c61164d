using System;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// What changed in a mailbox. Stored as a SMALLINT in the queue database (QUEUETB.OPERATION),
	/// so the values never change: the item changes come first, the folder changes from 6 on
	/// (Queue.getItems splits folders from e-mails by OPERATION >= 6).
	/// </summary>
	[Serializable]
	public enum Operation
	{
		/// <summary>A new unread item.</summary>
		ItemAdded = 1,
		/// <summary>A new item already read.</summary>
		ItemAddedRead = 2,
		ItemDeleted = 3,
		/// <summary>An existing item was marked read.</summary>
		ReadStatusChange = 4,
		/// <summary>An existing item was marked unread.</summary>
		UnreadStatusChange = 5,
		/// <summary>A folder was found new or changed: the folder structure is sent again.</summary>
		FOLUpdate = 6,
		FOLRename = 7,
		FOLDelete = 8
	}
}
