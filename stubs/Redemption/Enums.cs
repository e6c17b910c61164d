// Stand-in for Redemption's enumerations (see MailStore.cs): the members the callers use, with
// Redemption's values.
namespace Redemption
{
	public enum rdoDefaultFolders
	{
		olFolderDeletedItems = 3,
		olFolderOutbox = 4,
		olFolderSentMail = 5,
		olFolderInbox = 6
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
}
