using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using BradaTro.UMPolling.EWSPolling.ExchangeEWS;

namespace BradaTro.UMPolling.EWSPolling
{
    /// <summary>
    /// The Exchange Web Services calls the mailbox poller makes: the binding for a server and an
    /// account, the folder walk (root, well-known folders, sub folders with their source keys) and
    /// the item synchronisation of one folder.
    /// </summary>
    internal static class EWSUtil
    {
        const string _cat = "UMPoll.EWSUtil";

        /// <summary>PR_SOURCE_KEY, asked for with every folder.</summary>
        const string SourceKeyTag = "0x65E0";

        /// <summary>
        /// "DOMAIN\user" gives DOMAIN and user; any other form (user, user@domain) is the user name
        /// as it is, with an empty domain.
        /// </summary>
        public static void SplitUserDomain(string fullUsername, out string domain, out string username)
        {
            domain = String.Empty;
            username = fullUsername ?? String.Empty;
            int slash = username.IndexOf('\\');
            if (slash >= 0)
            {
                domain = username.Substring(0, slash);
                username = username.Substring(slash + 1);
            }
        }

        /// <summary>
        /// A binding to the server's EWS endpoint (https://host/EWS/Exchange.asmx; a host given as a
        /// full URL is used as it is) with the account's credentials.
        /// </summary>
        public static ExchangeServiceBinding GetExchangeServerBinding(string host, string username, string password, string domain)
        {
            if (String.IsNullOrEmpty(host))
                throw new ArgumentException("No Exchange server", "host");
            ExchangeServiceBinding binding = new ExchangeServiceBinding();
            binding.Url = host.Contains("://") ? host : "https://" + host + "/EWS/Exchange.asmx";
            binding.Credentials = new NetworkCredential(username, password, domain);
            binding.RequestServerVersionValue = new RequestServerVersion();
            binding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
            return binding;
        }

        private static FolderResponseShapeType FolderShape()
        {
            FolderResponseShapeType shape = new FolderResponseShapeType();
            shape.BaseShape = DefaultShapeNamesType.Default;
            PathToExtendedFieldType sourceKey = new PathToExtendedFieldType();
            sourceKey.PropertyTag = SourceKeyTag;
            sourceKey.PropertyType = MapiPropertyTypeType.Binary;
            shape.AdditionalProperties = new BasePathToElementType[] { sourceKey };
            return shape;
        }

        private static string GetFolderId(ExchangeServiceBinding binding, BaseFolderIdType id)
        {
            GetFolderType request = new GetFolderType();
            request.FolderShape = new FolderResponseShapeType();
            request.FolderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            request.FolderIds = new BaseFolderIdType[] { id };
            GetFolderResponseType response = binding.GetFolder(request);
            FolderInfoResponseMessageType message = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            if (message == null || message.ResponseClass == ResponseClassType.Error || message.Folders == null || message.Folders.Length == 0)
            {
                Trace.WriteLine("warning: no folder " + (message == null ? "" : message.ResponseCode + " " + message.MessageText), _cat);
                return null;
            }
            return message.Folders[0].FolderId.Id;
        }

        /// <summary>
        /// The id of the mailbox's top folder (msgfolderroot); throws when the mailbox can't be opened.
        /// </summary>
        public static string GetRootFolderId(ExchangeServiceBinding binding)
        {
            DistinguishedFolderIdType root = new DistinguishedFolderIdType();
            root.Id = DistinguishedFolderIdNameType.msgfolderroot;
            string id = GetFolderId(binding, root);
            if (id == null)
                throw new ApplicationException("The mailbox root folder can't be opened");
            return id;
        }

        /// <summary>
        /// The id of a well-known folder, or null when the mailbox has none.
        /// </summary>
        public static string GetRootFolderId(ExchangeServiceBinding binding, DistinguishedFolderIdNameType name)
        {
            DistinguishedFolderIdType folder = new DistinguishedFolderIdType();
            folder.Id = name;
            return GetFolderId(binding, folder);
        }

        /// <summary>
        /// The direct sub folders of a folder, each with its source key (PR_SOURCE_KEY).
        /// </summary>
        public static BaseFolderType[] FindAllFolder(ExchangeServiceBinding binding, string folderId)
        {
            FindFolderType request = new FindFolderType();
            request.Traversal = FolderQueryTraversalType.Shallow;
            request.FolderShape = FolderShape();
            FolderIdType parent = new FolderIdType();
            parent.Id = folderId;
            request.ParentFolderIds = new BaseFolderIdType[] { parent };

            FindFolderResponseType response = binding.FindFolder(request);
            FindFolderResponseMessageType message = response.ResponseMessages.Items[0] as FindFolderResponseMessageType;
            if (message == null || message.ResponseClass == ResponseClassType.Error)
                throw new ApplicationException("FindFolder failed: " + (message == null ? "" : message.ResponseCode + " " + message.MessageText));
            if (message.RootFolder == null || message.RootFolder.Folders == null)
                return new BaseFolderType[0];
            foreach (BaseFolderType folder in message.RootFolder.Folders)
            {
                if (folder.ExtendedProperty == null)
                    folder.ExtendedProperty = new ExtendedPropertyType[0];
            }
            return message.RootFolder.Folders;
        }

        /// <summary>
        /// One round of item synchronisation of a folder from syncState (updated in place): new items,
        /// changed items (read flag or other changes, fetched whole with the item shape) and deleted
        /// item ids; a list is null when it has nothing. True when this round reached the folder's
        /// current state, false when more changes wait (call again with the new syncState).
        /// </summary>
        public static bool SyncFolderItemsWithChange(ExchangeServiceBinding binding, FolderIdType folder, ref string syncState,
            ItemResponseShapeType itemShape, out List<ItemType> updatedItems, out List<ItemType> readUnreadItems,
            out List<ItemIdType> deletedItems, int maxChanges)
        {
            updatedItems = null;
            readUnreadItems = null;
            deletedItems = null;

            SyncFolderItemsType request = new SyncFolderItemsType();
            request.ItemShape = itemShape;
            request.SyncFolderId = new TargetFolderIdType();
            request.SyncFolderId.Item = folder;
            request.SyncState = String.IsNullOrEmpty(syncState) ? null : syncState;
            request.MaxChangesReturned = maxChanges;

            SyncFolderItemsResponseType response = binding.SyncFolderItems(request);
            SyncFolderItemsResponseMessageType message = response.ResponseMessages.Items[0] as SyncFolderItemsResponseMessageType;
            if (message == null || message.ResponseClass == ResponseClassType.Error)
                throw new ApplicationException("SyncFolderItems failed: " + (message == null ? "" : message.ResponseCode + " " + message.MessageText));

            List<ItemIdType> readFlagChanged = new List<ItemIdType>();
            if (message.Changes != null && message.Changes.Items != null)
            {
                for (int i = 0; i < message.Changes.Items.Length; i++)
                {
                    object change = message.Changes.Items[i];
                    ItemsChoiceType1 kind = message.Changes.ItemsElementName[i];
                    switch (kind)
                    {
                        case ItemsChoiceType1.Create:
                            (updatedItems ?? (updatedItems = new List<ItemType>())).Add(((SyncFolderItemsCreateOrUpdateType)change).Item);
                            break;
                        case ItemsChoiceType1.Update:
                            (readUnreadItems ?? (readUnreadItems = new List<ItemType>())).Add(((SyncFolderItemsCreateOrUpdateType)change).Item);
                            break;
                        case ItemsChoiceType1.ReadFlagChange:
                            readFlagChanged.Add(((SyncFolderItemsReadFlagType)change).ItemId);
                            break;
                        case ItemsChoiceType1.Delete:
                            (deletedItems ?? (deletedItems = new List<ItemIdType>())).Add(((SyncFolderItemsDeleteType)change).ItemId);
                            break;
                    }
                }
            }

            if (readFlagChanged.Count > 0)
            {
                // A read-flag change carries only the id: the item is fetched with the same shape.
                GetItemType get = new GetItemType();
                get.ItemShape = itemShape;
                get.ItemIds = readFlagChanged.ToArray();
                GetItemResponseType items = binding.GetItem(get);
                foreach (ResponseMessageType rmt in items.ResponseMessages.Items)
                {
                    ItemInfoResponseMessageType info = rmt as ItemInfoResponseMessageType;
                    if (info == null || info.ResponseClass == ResponseClassType.Error || info.Items == null || info.Items.Items == null)
                        continue;
                    (readUnreadItems ?? (readUnreadItems = new List<ItemType>())).AddRange(info.Items.Items);
                }
            }

            syncState = message.SyncState;
            return message.IncludesLastItemInRange;
        }
    }
}
