using System;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// The kind of mailbox folder an item or folder change belongs to. Stored as a SMALLINT in the
	/// queue database (QUEUETB.FOLDERTYP) and in the pollers' cookie files, so the values never change.
	/// </summary>
	[Serializable]
	public enum FolderType
	{
		Normal,
		Inbox,
		Sent,
		DeletedItems,
		MailboxRoot
	}
}
