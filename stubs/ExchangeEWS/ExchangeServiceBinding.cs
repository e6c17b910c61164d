// Stand-in for the Exchange Web Services SOAP proxy class ExchangeServiceBinding (generated from
// Services.wsdl) and the Exchange server it talks to. Exchange cannot be had here, so the server is
// a folder tree: the binding's Url "file:///<root>" (or, for an https URL, the app setting
// ExchangeMailboxRoot) is the mailbox root, <root>/<smtp address> is a mailbox and its sub folders
// are the mailbox folders (Inbox, Sent Items, Deleted Items, Drafts, Outbox, Junk E-mail, Calendar,
// Contacts, Journal, Notes, Tasks are the well-known ones). Every *.eml file is a message; a
// message whose name ends in ".seen.eml" is read. Each folder keeps its id in a ".folderid" file,
// so a renamed folder keeps its id. When <root>/logins.txt exists (lines "user:password"), the
// credentials must match one line, else the call fails as Exchange's HTTP 401 does.
// Only the operations the mailbox poller calls: FindFolder, GetFolder, GetItem, SyncFolderItems,
// ConvertId, ResolveNames.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;

namespace BradaTro.UMPolling.EWSPolling.ExchangeEWS
{
	public class ExchangeServiceBinding
	{
		public string Url;
		public ICredentials Credentials;
		public int Timeout = 100000;
		public ExchangeImpersonationType ExchangeImpersonation;
		public RequestServerVersion RequestServerVersionValue;

		private MailboxStore Open(EmailAddressType mailbox)
		{
			string root = null;
			if (!String.IsNullOrEmpty(this.Url) && this.Url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				root = new Uri(this.Url).LocalPath;
			else
				root = ConfigurationManager.AppSettings["ExchangeMailboxRoot"];
			if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
				throw new WebException("Unable to connect to the remote server " + this.Url, WebExceptionStatus.ConnectFailure);

			NetworkCredential credential = this.Credentials == null ? null : this.Credentials.GetCredential(new Uri("https://exchange/"), "Basic");
			string logins = Path.Combine(root, "logins.txt");
			if (File.Exists(logins))
			{
				bool known = credential != null && File.ReadAllLines(logins).Any(line =>
				{
					int colon = line.IndexOf(':');
					return colon > 0 && String.Equals(line.Substring(0, colon).Trim(), credential.UserName, StringComparison.OrdinalIgnoreCase)
						&& line.Substring(colon + 1) == credential.Password;
				});
				if (!known)
					throw new WebException("The request failed with HTTP status 401: Unauthorized.", WebExceptionStatus.ProtocolError);
			}

			string address = null;
			if (this.ExchangeImpersonation != null && this.ExchangeImpersonation.ConnectingSID != null)
				address = this.ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress;
			if (String.IsNullOrEmpty(address) && mailbox != null)
				address = mailbox.EmailAddress;
			if (String.IsNullOrEmpty(address) && credential != null && credential.UserName.Contains("@"))
				address = credential.UserName;
			return new MailboxStore(root, address);
		}

		private static T Error<T>(ResponseCodeType code, string text) where T : ResponseMessageType, new()
		{
			T message = new T();
			message.ResponseClass = ResponseClassType.Error;
			message.ResponseCode = code;
			message.MessageText = text;
			return message;
		}

		private static T Success<T>() where T : ResponseMessageType, new()
		{
			T message = new T();
			message.ResponseClass = ResponseClassType.Success;
			message.ResponseCode = ResponseCodeType.NoError;
			return message;
		}

		private static TResponse Respond<TResponse>(IEnumerable<ResponseMessageType> messages) where TResponse : BaseResponseMessageType, new()
		{
			TResponse response = new TResponse();
			response.ResponseMessages = new ArrayOfResponseMessagesType();
			response.ResponseMessages.Items = messages.ToArray();
			return response;
		}

		private static EmailAddressType MailboxOf(BaseFolderIdType id)
		{
			DistinguishedFolderIdType distinguished = id as DistinguishedFolderIdType;
			return distinguished == null ? null : distinguished.Mailbox;
		}

		public FindFolderResponseType FindFolder(FindFolderType request)
		{
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (BaseFolderIdType parentId in request.ParentFolderIds)
			{
				MailboxStore store = this.Open(MailboxOf(parentId));
				string parent = store.Resolve(parentId);
				if (parent == null)
				{
					messages.Add(Error<FindFolderResponseMessageType>(store.Exists ? ResponseCodeType.ErrorFolderNotFound : ResponseCodeType.ErrorNonExistentMailbox, "The specified folder could not be found in the store."));
					continue;
				}
				FindFolderResponseMessageType message = Success<FindFolderResponseMessageType>();
				IEnumerable<string> folders = request.Traversal == FolderQueryTraversalType.Deep ? store.SubFoldersDeep(parent) : store.SubFolders(parent);
				message.RootFolder = new FindFolderParentType();
				message.RootFolder.Folders = folders.Select(f => store.Folder(f, request.FolderShape)).ToArray();
				message.RootFolder.TotalItemsInView = message.RootFolder.Folders.Length;
				message.RootFolder.IncludesLastItemInRange = true;
				messages.Add(message);
			}
			return Respond<FindFolderResponseType>(messages);
		}

		public GetFolderResponseType GetFolder(GetFolderType request)
		{
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (BaseFolderIdType id in request.FolderIds)
			{
				MailboxStore store = this.Open(MailboxOf(id));
				string folder = store.Resolve(id);
				if (folder == null)
				{
					messages.Add(Error<FolderInfoResponseMessageType>(store.Exists ? ResponseCodeType.ErrorFolderNotFound : ResponseCodeType.ErrorNonExistentMailbox, "The specified folder could not be found in the store."));
					continue;
				}
				FolderInfoResponseMessageType message = Success<FolderInfoResponseMessageType>();
				message.Folders = new BaseFolderType[] { store.Folder(folder, request.FolderShape) };
				messages.Add(message);
			}
			return Respond<GetFolderResponseType>(messages);
		}

		public GetItemResponseType GetItem(GetItemType request)
		{
			MailboxStore store = this.Open(null);
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (ItemIdType id in request.ItemIds)
			{
				ItemType item = store.Item(id.Id, request.ItemShape);
				if (item == null)
				{
					messages.Add(Error<ItemInfoResponseMessageType>(ResponseCodeType.ErrorItemNotFound, "The specified object was not found in the store."));
					continue;
				}
				ItemInfoResponseMessageType message = Success<ItemInfoResponseMessageType>();
				message.Items = new ArrayOfRealItemsType();
				message.Items.Items = new ItemType[] { item };
				messages.Add(message);
			}
			return Respond<GetItemResponseType>(messages);
		}

		public SyncFolderItemsResponseType SyncFolderItems(SyncFolderItemsType request)
		{
			MailboxStore store = this.Open(MailboxOf(request.SyncFolderId.Item));
			string folder = store.Resolve(request.SyncFolderId.Item);
			ResponseMessageType message;
			if (folder == null)
				message = Error<SyncFolderItemsResponseMessageType>(store.Exists ? ResponseCodeType.ErrorFolderNotFound : ResponseCodeType.ErrorNonExistentMailbox, "The specified folder could not be found in the store.");
			else
				message = store.Sync(folder, request.SyncState, request.MaxChangesReturned, request.ItemShape) ??
					Error<SyncFolderItemsResponseMessageType>(ResponseCodeType.ErrorInvalidSyncStateData, "Synchronization state data is corrupt or otherwise invalid.");
			return Respond<SyncFolderItemsResponseType>(new ResponseMessageType[] { message });
		}

		public ConvertIdResponseType ConvertId(ConvertIdType request)
		{
			List<ResponseMessageType> messages = new List<ResponseMessageType>();
			foreach (AlternateIdBaseType source in request.SourceIds)
			{
				AlternateIdType id = source as AlternateIdType;
				byte[] sourceKey = id == null ? null : MailboxStore.ItemSourceKey(id.Id);
				if (sourceKey == null || request.DestinationFormat != IdFormatType.StoreId)
				{
					messages.Add(Error<ConvertIdResponseMessageType>(ResponseCodeType.ErrorInvalidRequest, "The id cannot be converted."));
					continue;
				}
				// A store id (long entry id) carries the item's 22-byte source key at offset 47.
				byte[] storeId = new byte[70];
				Array.Copy(sourceKey, 0, storeId, 47, 22);
				ConvertIdResponseMessageType message = Success<ConvertIdResponseMessageType>();
				message.AlternateId = new AlternateIdType { Format = IdFormatType.StoreId, Id = Convert.ToBase64String(storeId), Mailbox = id.Mailbox };
				messages.Add(message);
			}
			return Respond<ConvertIdResponseType>(messages);
		}

		public ResolveNamesResponseType ResolveNames(ResolveNamesType request)
		{
			MailboxStore store = this.Open(null);
			string address = store.ResolveName(request.UnresolvedEntry);
			ResponseMessageType message;
			if (address == null)
				message = Error<ResolveNamesResponseMessageType>(ResponseCodeType.ErrorNameResolutionNoResults, "No results were found.");
			else
			{
				ResolveNamesResponseMessageType resolved = Success<ResolveNamesResponseMessageType>();
				resolved.ResolutionSet = new ArrayOfResolutionType();
				resolved.ResolutionSet.Resolution = new ResolutionType[] { new ResolutionType { Mailbox = new EmailAddressType { EmailAddress = address } } };
				message = resolved;
			}
			return Respond<ResolveNamesResponseType>(new ResponseMessageType[] { message });
		}
	}
}
