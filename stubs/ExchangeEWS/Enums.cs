// Stand-in for the enumerations of the Exchange Web Services proxy (generated from types.xsd);
// Exchange cannot be had here. Only the members the mailbox poller uses.
using System;

namespace BradaTro.UMPolling.EWSPolling.ExchangeEWS
{
	public enum DistinguishedFolderIdNameType
	{
		calendar, contacts, deleteditems, drafts, inbox, journal, notes, outbox, sentitems, tasks,
		msgfolderroot, publicfoldersroot, root, junkemail, searchfolders, voicemail
	}

	public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

	public enum FolderQueryTraversalType { Shallow, Deep, SoftDeleted }

	public enum UnindexedFieldURIType
	{
		folderFolderId, folderDisplayName, itemItemId, itemSubject, itemDateTimeReceived, itemDateTimeSent, messageIsRead
	}

	public enum MapiPropertyTypeType { Binary, Boolean, Integer, String, SystemTime }

	public enum IdFormatType { EwsLegacyId, EwsId, EntryId, HexEntryId, StoreId, OwaId }

	public enum ResponseClassType { Success, Warning, Error }

	public enum ResponseCodeType
	{
		NoError, ErrorAccessDenied, ErrorFolderNotFound, ErrorItemNotFound, ErrorInvalidSyncStateData,
		ErrorNameResolutionNoResults, ErrorNonExistentMailbox, ErrorImpersonateUserDenied, ErrorInvalidRequest
	}

	public enum ExchangeVersionType { Exchange2007, Exchange2007_SP1, Exchange2010 }

	public enum ItemsChoiceType1 { Create, Update, Delete, ReadFlagChange }
}
