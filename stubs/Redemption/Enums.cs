// Stand-in for Redemption's enumerations (see MailStore.cs): the members the callers use, with
// Redemption's (Outlook's) values, as settings store rdoDefaultFolders as numbers.
namespace Redemption
{
	public enum rdoDefaultFolders
	{
		olFolderDeletedItems = 3,
		olFolderOutbox = 4,
		olFolderSentMail = 5,
		olFolderInbox = 6,
		olFolderCalendar = 9,
		olFolderContacts = 10,
		olFolderJournal = 11,
		olFolderNotes = 12,
		olFolderTasks = 13,
		olFolderDrafts = 16,
		olFolderJunk = 23
	}

	public enum rdoSaveAsType
	{
		olTXT = 0,
		olMSG = 3,
		olRFC822 = 1024
	}

	public enum rdoUserPropertyType
	{
		olText = 1,
		olNumber = 3,
		olInteger = 20
	}

	/// <summary>PR_FOLDER_TYPE: root, generic or search folder.</summary>
	public enum rdoFolderKind
	{
		olFolderRoot = 0,
		olFolderGeneric = 1,
		olFolderSearch = 2
	}

	public enum rdoSyncItemKind
	{
		olSyncItemChanged = 1,
		olSyncItemDeleted = 2
	}
}
