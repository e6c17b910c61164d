// Stand-in for the data classes of the Exchange Web Services proxy (generated from types.xsd and
// messages.xsd); Exchange cannot be had here. Only the members the mailbox poller uses, with the
// generated classes' names and shapes.
using System;

namespace BradaTro.UMPolling.EWSPolling.ExchangeEWS
{
	public class ConnectingSIDType { public string PrimarySmtpAddress; }
	public class ExchangeImpersonationType { public ConnectingSIDType ConnectingSID; }
	public class RequestServerVersion { public ExchangeVersionType Version; }

	public abstract class BaseFolderIdType { }
	public class FolderIdType : BaseFolderIdType { public string Id; public string ChangeKey; }
	public class EmailAddressType { public string Name; public string EmailAddress; }
	public class DistinguishedFolderIdType : BaseFolderIdType { public DistinguishedFolderIdNameType Id; public EmailAddressType Mailbox; }
	public class TargetFolderIdType { public BaseFolderIdType Item; }

	public abstract class BasePathToElementType { }
	public class PathToUnindexedFieldType : BasePathToElementType { public UnindexedFieldURIType FieldURI; }
	public class PathToExtendedFieldType : BasePathToElementType { public string PropertyTag; public MapiPropertyTypeType PropertyType; }
	public class ExtendedPropertyType { public PathToExtendedFieldType ExtendedFieldURI; public object Item; }

	public class FolderResponseShapeType { public DefaultShapeNamesType BaseShape; public BasePathToElementType[] AdditionalProperties; }
	public class ItemResponseShapeType { public DefaultShapeNamesType BaseShape; public BasePathToElementType[] AdditionalProperties; }

	public abstract class BaseFolderType
	{
		public FolderIdType FolderId;
		public string DisplayName;
		public ExtendedPropertyType[] ExtendedProperty;
	}
	public class FolderType : BaseFolderType { public int UnreadCount; }

	public class ItemIdType { public string Id; public string ChangeKey; }
	public class ItemType
	{
		public ItemIdType ItemId;
		public string Subject;
		public DateTime DateTimeSent;
		public DateTime DateTimeReceived;
		public ExtendedPropertyType[] ExtendedProperty;
	}
	public class MessageType : ItemType { public bool IsRead; }

	public abstract class AlternateIdBaseType { public IdFormatType Format; }
	public class AlternateIdType : AlternateIdBaseType { public string Id; public string Mailbox; }

	public class ResponseMessageType
	{
		public string MessageText;
		public ResponseCodeType ResponseCode;
		public ResponseClassType ResponseClass;
	}
	public class ArrayOfResponseMessagesType { public ResponseMessageType[] Items; }
	public abstract class BaseResponseMessageType { public ArrayOfResponseMessagesType ResponseMessages; }

	// FindFolder
	public class FindFolderType
	{
		public FolderResponseShapeType FolderShape;
		public BaseFolderIdType[] ParentFolderIds;
		public FolderQueryTraversalType Traversal;
	}
	public class FindFolderParentType { public BaseFolderType[] Folders; public bool IncludesLastItemInRange; public int TotalItemsInView; }
	public class FindFolderResponseMessageType : ResponseMessageType { public FindFolderParentType RootFolder; }
	public class FindFolderResponseType : BaseResponseMessageType { }

	// GetFolder
	public class GetFolderType { public FolderResponseShapeType FolderShape; public BaseFolderIdType[] FolderIds; }
	public class FolderInfoResponseMessageType : ResponseMessageType { public BaseFolderType[] Folders; }
	public class GetFolderResponseType : BaseResponseMessageType { }

	// GetItem
	public class GetItemType { public ItemResponseShapeType ItemShape; public ItemIdType[] ItemIds; }
	public class ArrayOfRealItemsType { public ItemType[] Items; }
	public class ItemInfoResponseMessageType : ResponseMessageType { public ArrayOfRealItemsType Items; }
	public class GetItemResponseType : BaseResponseMessageType { }

	// SyncFolderItems
	public class SyncFolderItemsType
	{
		public ItemResponseShapeType ItemShape;
		public TargetFolderIdType SyncFolderId;
		public string SyncState;
		public ItemIdType[] Ignore;
		public int MaxChangesReturned;
	}
	public class SyncFolderItemsCreateOrUpdateType { public ItemType Item; }
	public class SyncFolderItemsDeleteType { public ItemIdType ItemId; }
	public class SyncFolderItemsReadFlagType { public ItemIdType ItemId; public bool IsRead; }
	public class SyncFolderItemsChangesType { public object[] Items; public ItemsChoiceType1[] ItemsElementName; }
	public class SyncFolderItemsResponseMessageType : ResponseMessageType
	{
		public string SyncState;
		public bool IncludesLastItemInRange;
		public SyncFolderItemsChangesType Changes;
	}
	public class SyncFolderItemsResponseType : BaseResponseMessageType { }

	// ConvertId
	public class ConvertIdType { public AlternateIdBaseType[] SourceIds; public IdFormatType DestinationFormat; }
	public class ConvertIdResponseMessageType : ResponseMessageType { public AlternateIdBaseType AlternateId; }
	public class ConvertIdResponseType : BaseResponseMessageType { }

	// ResolveNames
	public class ResolveNamesType { public bool ReturnFullContactData; public string UnresolvedEntry; }
	public class ResolutionType { public EmailAddressType Mailbox; }
	public class ArrayOfResolutionType { public ResolutionType[] Resolution; }
	public class ResolveNamesResponseMessageType : ResponseMessageType { public ArrayOfResolutionType ResolutionSet; }
	public class ResolveNamesResponseType : BaseResponseMessageType { }
}
