/*
 * Polls Exchange mailboxes over EWS under impersonation of one address per call, and turns folder
 * and item changes into SharedQueueItem entries pushed onto a shared queue. Polling first sets the
 * impersonated address. RetrieveFolders then loads that address's saved folder list, walks the
 * folder tree through GetMailboxFolders to queue new, renamed and removed folders, and saves the
 * list again. Polling then syncs each folder's items in batches and hands them to GetUpdateItems
 * and GetDeletedItems. SyncObject carries each folder's keys, type and sync token between runs
 * through a binary file. The public sharedQueue field is used unchecked, so the caller must assign
 * it before polling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Threading;
using BradaTro.UMPolling.Remote;
using System.Diagnostics;
using System.Configuration;
using BradaTro.Ada.Elements;
using System.IO;
using BradaTro.UMPolling.ComputeHash;
using BradaTro.Ada.Security;
using System.Reflection;
using BradaTro.UMPolling.EWSPolling.ExchangeEWS;
using FolderType = BradaTro.UMPolling.Remote.FolderType;

namespace BradaTro.UMPolling.EWSPolling
{
    /// <summary>
    /// One instance owns a single EWS binding built from fixed credentials; Polling overwrites that
    /// binding's impersonated address on every call, so one instance can poll several mailboxes in
    /// turn.
    /// </summary>
    class EWSPoll
    {
        const string _cookieFile = "UMPEWSCook_";
        /// <summary>
        /// Directory for the state files, set in the constructor to a "UMPolling" folder beside the
        /// assembly's directory.
        /// </summary>
        string cookiesDir;
        const string _cat = "UMPoll.EWSPoll";
        /// <summary>
        /// Hash helper initialised once per instance against the "Data" directory and reused for
        /// every item hash.
        /// </summary>
        ComputeHash.ComputeHash computeHash;
        ExchangeServiceBinding exBinding;
        /// <summary>
        /// Each Add on this queue is wrapped in AdaCallContext.Enter(false).
        /// </summary>
        public ISharedQueue sharedQueue;
        EWSPollingSettings ewsPollSettings;
        List<int> excludeFoldersIDs;
        /// <summary>
        /// Source of the per-mailbox exclude-folder rules; when it is null, getUserFoldersExclude
        /// returns an empty list and no folders are excluded by name.
        /// </summary>
        public BradaTro.CS.CSUMPolling csUMPolling;
        /// <summary>
        /// When true, every already known folder whose path is unchanged is queued again as
        /// FOLUpdate on each folder scan; when false, only new and renamed folders are queued.
        /// </summary>
        public bool SendFolderUpdates = false;
        /// <summary>
        /// The values of these three flags are only defaults; the static constructor may replace
        /// them from app settings.
        /// </summary>
        static readonly bool SkipDeleteNotifications = true;
        static readonly bool ExcludeDeleteFolder = false;
        static readonly bool ProcessFoldersDelete = false;

        /// <summary>
        /// Runs once per process, so a change to any of these settings needs a restart. The
        /// defaults differ on purpose: a missing UMPollingExcludeDeleted means exclude, and any
        /// value other than "true" turns exclusion off. UMPollingSkipDeleted only changes with
        /// "false", and UMPollingProcessFolderDelete only with "true".
        /// </summary>
        static EWSPoll()
        {
            string ExDel = ConfigurationManager.AppSettings["UMPollingExcludeDeleted"];
            if (ExDel == null || String.Equals(ExDel, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                ExcludeDeleteFolder = true;
            }

            string SkipDel = ConfigurationManager.AppSettings["UMPollingSkipDeleted"];
            if (SkipDel != null && String.Equals(SkipDel, "false", StringComparison.InvariantCultureIgnoreCase))
            {
                SkipDeleteNotifications = false;
            }

            string ProcessGroupDel = ConfigurationManager.AppSettings["UMPollingProcessFolderDelete"];
            if (ProcessGroupDel != null && String.Equals(ProcessGroupDel, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                ProcessFoldersDelete = true;
            }
        }

        /// <summary>
        /// Builds the binding without any impersonation; Polling adds it per mailbox. The state and
        /// hash directories are derived from where the executing assembly lives.
        /// </summary>
        public EWSPoll(string host, string fullUsername, string password, EWSPollingSettings ewsPollSett)
        {
            ewsPollSettings = ewsPollSett;
            if (ewsPollSettings.excludeFolderIDs == null)
            {
                excludeFoldersIDs = new List<int>();
            }
            else
            {
                // The List<int> constructor copies the IDs, so later changes to the settings
                // object do not change which default folders are excluded.
                excludeFoldersIDs = new List<int>( ewsPollSettings.excludeFolderIDs);
            }

            // Example: assembly at C:\App\bin\x.dll gives dllpath C:\App\bin, then bin C:\App (the
            // last segment is cut), so cookiesDir is C:\App\UMPolling. A path without any
            // separator makes LastIndexOf return -1 and Remove throw.
            string dllpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string bin = dllpath.Remove(dllpath.LastIndexOf(Path.DirectorySeparatorChar));
            cookiesDir = Path.Combine(bin, "UMPolling");

            string domain;
            string username;
            EWSUtil.SplitUserDomain(fullUsername, out domain, out username);

            exBinding = EWSUtil.GetExchangeServerBinding(host, username, password, domain);

            computeHash = new ComputeHash.ComputeHash();
            computeHash.Init(Path.Combine(bin, "Data"));
        }

        /// <summary>
        /// Upper-case hex with two characters per byte, e.g. {0x0A, 0xFF} becomes "0AFF"; a 22-byte
        /// short key gives exactly the 44 characters of the initial capacity.
        /// </summary>
        private static string HrArrayToString(byte[] bit)
        {
            StringBuilder Result = new StringBuilder(44);
            foreach (Byte Temp in bit)
            {
                Result.Append(Temp.ToString("X2"));
            }

            return Result.ToString();
        }

        /// <summary>
        /// Depth-first walk over the children of folderID that reconciles each child with
        /// folderIDAll, queuing FOLUpdate for new folders and FOLRename for moved or renamed ones.
        /// It marks every matched entry as available so that RetrieveFolders can treat the unmarked
        /// ones as deleted. The list is only changed in place, even though it is passed by ref.
        /// </summary>
        private void GetMailboxFolders(string folderID, string path, string user, string parentSourceKey, Dictionary<string, FolderType> defaultFolders
            , ref List<SyncObject> folderIDAll, List<string> folderNamesExclude, FolderType parentFolderType)
        {
            BaseFolderType[] folders = EWSUtil.FindAllFolder(exBinding, folderID);

            foreach (BaseFolderType bft in folders)
            {
                // Slashes are percent-escaped so that "\\" can serve as the path separator, e.g.
                // "A/B" becomes "A%2FB". The exclude check compares this escaped leaf name in
                // lower case, at any depth. Because the recursion comes after the continue, an
                // excluded folder's whole subtree is skipped.
                string entryID = bft.DisplayName.Replace("\\", "%5C");
                entryID = entryID.Replace("/", "%2F");
                if (folderNamesExclude.Contains(entryID.ToLowerInvariant()))
                {
                    debug("Excluding Usr Folder " + entryID);
                    continue;
                }

                string folderPath;

                if (string.IsNullOrEmpty(path))
                {
                    folderPath = entryID;
                }
                else
                {
                    folderPath = path + "\\" + entryID;
                }

                string EntryID = "";

                // Picks the 0x65e0 extended property, which arrives as base64 text; its hex form
                // becomes this folder's source key and the parent key passed to its children.
                foreach (ExtendedPropertyType ept in bft.ExtendedProperty)
                {
                    switch (ept.ExtendedFieldURI.PropertyTag.ToLowerInvariant())
                    {
                        case "0x65e0":
                            EntryID = ept.Item.ToString();
                            break;
                    }

                }

                byte[] storeIdBitLong = System.Convert.FromBase64String(EntryID);
                EntryID = HrArrayToString(storeIdBitLong);

                // Folders inherit the parent's type unless they are a known default folder, so a
                // subfolder of Inbox is also typed Inbox.
                FolderType ft = parentFolderType;

                if (defaultFolders.ContainsKey(bft.FolderId.Id))
                {
                    ft = defaultFolders[bft.FolderId.Id];
                    // Normal in defaultFolders is the marker RetrieveFolders uses for excluded
                    // folders; continue skips both the folder and its subtree.
                    if (ft == FolderType.Normal) //exclude
                    {
                        continue;
                    }
                }

                // The verbatim prefix adds three backslashes to every path. The field named
                // entryid receives the EWS folder id, and sourcekey receives the hex property
                // value.
                SyncObject so = new SyncObject(@"\\\" + folderPath, bft.FolderId.Id, EntryID, parentSourceKey, "", (int)ft);

                // Matching uses the EWS folder id with a linear scan, so it is quadratic in folder
                // count. Entries loaded from disk start with available false because that field is
                // not serialized; setting it here is what keeps them from being treated as
                // deleted.
                bool Found = false;
                foreach (SyncObject _so in folderIDAll)
                {
                    if (string.Equals(_so.entryid, so.entryid))
                    {
                        Found = true;
                        if (_so.folderPath != so.folderPath)
                        {
                            debug("Folder Rename " + folderPath);
                            _so.folderPath = so.folderPath;
                            using (AdaCallContext.Enter(false))
                            {
                                sharedQueue.Add(new SharedQueueItem(_so.folderPath, _so.sourcekey,
                                    _so.parentsourcekey, "", "", Operation.FOLRename, DateTime.Now, user, (FolderType)_so.folderType));
                            }
                        }
                        else
                        {
                            debug("Found Existing Folder " + folderPath);
                            if (SendFolderUpdates)
                            {
                                using (AdaCallContext.Enter(false))
                                {
                                    sharedQueue.Add(new SharedQueueItem(so.folderPath, so.sourcekey,
                                        so.parentsourcekey, "", "", Operation.FOLUpdate, DateTime.Now, user, (FolderType)so.folderType));
                                }
                            }
                        }

                        _so.available = true;
                    }
                }

                // A folder seen for the first time is stored and announced with the same FOLUpdate
                // operation used for updates, not a separate add operation.
                if (!Found)
                {
                    debug("Found New Folder " + folderPath);
                    folderIDAll.Add(so);

                    using (AdaCallContext.Enter(false))
                    {
                        sharedQueue.Add(new SharedQueueItem(so.folderPath, so.sourcekey,
                            so.parentsourcekey, "", "", Operation.FOLUpdate, DateTime.Now, user, (FolderType)so.folderType));
                    }
                }

                // Recurse with this folder's path, hex key and resolved type, so every descendant
                // carries the parent key and inherited type.
                GetMailboxFolders(bft.FolderId.Id, folderPath, user, EntryID, defaultFolders, ref folderIDAll, folderNamesExclude, ft);
            }

        }

        /// <summary>
        /// Null or empty ids, which occur when a distinguished folder is not found, are ignored.
        /// Dictionary.Add throws if two distinguished folders resolve to the same id.
        /// </summary>
        private void AddDefaultFolder(Dictionary<string, FolderType> defaultFolders, string folderId, FolderType umft)
        {
            if(!string.IsNullOrEmpty(folderId))
                 defaultFolders.Add(folderId, umft);
        }

        /// <summary>
        /// Builds the map of default folder ids to types and loads the saved list. Unless the load
        /// succeeds with getFolders false, it rescans the tree, drops folders that were not seen,
        /// and saves the result. The map must be complete before the scan because GetMailboxFolders
        /// reads it to type and exclude folders.
        /// </summary>
        private void RetrieveFolders(string address, string user, bool getFolders, out List<SyncObject> folderIDAll, List<string> folderNamesExclude)
        {
            Dictionary<string, FolderType> defaultFolders = new Dictionary<string, FolderType>();

            AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.inbox), FolderType.Inbox);
            AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.sentitems), FolderType.Sent);
            if (ExcludeDeleteFolder)
            {
                // Mapping Deleted Items to Normal makes GetMailboxFolders skip it along with its
                // subfolders.
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.deleteditems), FolderType.Normal); //exclude
            }
            else
            {
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.deleteditems), FolderType.DeletedItems); 
            }

            // Each numeric ID in the settings excludes one distinguished folder, paired here as 9
            // calendar, 10 contacts, 16 drafts, 11 journal, 23 junk, 12 notes, 4 outbox and 13
            // tasks; other numbers have no effect.
            if (excludeFoldersIDs.Contains(9))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.calendar), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(10))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.contacts), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(16))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.drafts), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(11))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.journal), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(23))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.junkemail), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(12))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.notes), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(4))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.outbox), FolderType.Normal); //exclude
            if (excludeFoldersIDs.Contains(13))
                AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.tasks), FolderType.Normal); //exclude

            // Search folders are always excluded, whatever the settings say.
            AddDefaultFolder(defaultFolders, EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.searchfolders), FolderType.Normal); //exclude

            
            // The address is used verbatim in the file name, so each mailbox keeps its own state
            // file.
            string cookieName = Path.Combine(cookiesDir, _cookieFile + address + ".dat");
            if (File.Exists(cookieName))
            {
                // With saved state and getFolders false, the loaded list is returned without any
                // scan, rename or delete detection. A corrupt file is deleted by Load and yields
                // an empty list.
                SyncObject.Load(cookieName, out folderIDAll);
                if (!getFolders)
                {
                    return;
                }
            }
            else
            {
                folderIDAll = new List<SyncObject>();
            }

            string rootId = EWSUtil.GetRootFolderId(exBinding);
            // The scan starts at the mailbox root with an empty path and parent key; the root
            // itself never becomes an entry, only its descendants do.
            GetMailboxFolders(rootId, null, user, @"", defaultFolders, ref folderIDAll, folderNamesExclude, FolderType.MailboxRoot);

            // The index is stepped back after RemoveAt so the next element is not skipped.
            // Example: for [A, B, C] with B unseen, i=1 removes B, --i gives 0, ++i gives 1, which
            // is now C.
            for (int i = 0; i < folderIDAll.Count; ++i)
            {
                SyncObject so = folderIDAll[i];
                if (!so.available)
                {
                    // When the queue call throws a RemotingException, the rethrow stops the method
                    // before Save. The saved file therefore still lists the folder, and the next
                    // scan detects the deletion again.
                    if (ProcessFoldersDelete)
                    {
                        debug("Detected DELETED Folder " + so.folderPath);
                        try
                        {
                            using (AdaCallContext.Enter(false))
                            {
                                sharedQueue.Add(new SharedQueueItem(so.folderPath, so.sourcekey,
                                    so.parentsourcekey, "", "", Operation.FOLDelete, DateTime.Now, user, (FolderType)so.folderType));
                            }
                        }
                        catch (System.Runtime.Remoting.RemotingException re)
                        {
                            error("Remoting Exception " + re.Message);
                            throw;
                        }
                    }
                    else
                    {
                        debug("Detected DELETED Folder[NoNoif] " + so.folderPath);
                    }
                    so = null;
                    folderIDAll.RemoveAt(i);
                    --i;

                }
            }

            // The saved list keeps each entry's prevData sync token, so item syncing resumes from
            // where the previous run stopped.
            SyncObject.Save(cookieName, folderIDAll);
        }


        /// <summary>
        /// Returns the number of new or changed items across all folders; read-state changes and
        /// deletions are not counted. It returns Int32.MinValue when a rule excludes the whole
        /// mailbox. failedFolders collects the paths of folders that threw, each prefixed by a
        /// comma, e.g. ",\\\Inbox,\\\Inbox\Sub".
        /// </summary>
        public int Polling(string address, string user, bool getFolders, out string failedFolders)
        {
            int totalNumberofItems = 0;
            failedFolders = "";
            debug("Processing mailbox: " + address);

            // Must run before RetrieveFolders, because the folder scan uses these names to exclude
            // folders.
            List<string> folderNamesExclude = getUserFoldersExclude(user, address, csUMPolling);
            if (folderNamesExclude.Contains("*"))
            {
                debug("Skipping this Mailbox");
                return Int32.MinValue;
            }

            // Impersonation is set on the shared binding, so every later EWS call in this poll,
            // folder scan included, runs as this address.
            exBinding.ExchangeImpersonation = new ExchangeImpersonationType();
            exBinding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
            exBinding.ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress = address;

            List<SyncObject> folderIDAll;
            RetrieveFolders(address, user, getFolders, out folderIDAll, folderNamesExclude);

            // Same file name that RetrieveFolders builds, so per-folder token saves overwrite the
            // list it just stored.
            string cookieName = Path.Combine(cookiesDir, _cookieFile + address + ".dat");

            debug("Start Processing Items...");
            foreach (SyncObject so in folderIDAll)
            {
                try
                {
                    debug("Processing " + so.folderPath);

                    // so.entryid holds the EWS folder id assigned in GetMailboxFolders.
                    FolderIdType folder = new FolderIdType();
                    folder.Id = so.entryid;

                    // Only ids plus the listed fields are requested. The switch in GetUpdateItems
                    // looks for the extended tags as "0x1035", "0x65e0", "0x65" and "0xe69", so
                    // any change here needs a matching change there.
                    ItemResponseShapeType itemShape = new ItemResponseShapeType();
                    itemShape.BaseShape = DefaultShapeNamesType.IdOnly;

                    PathToUnindexedFieldType path1 = new PathToUnindexedFieldType();
                    path1.FieldURI = UnindexedFieldURIType.itemSubject;
                    PathToUnindexedFieldType path2 = new PathToUnindexedFieldType();
                    path2.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;
                    PathToUnindexedFieldType path3 = new PathToUnindexedFieldType();
                    path3.FieldURI = UnindexedFieldURIType.itemDateTimeSent;

                    PathToExtendedFieldType path5 = new PathToExtendedFieldType();
                    path5.PropertyTag = "0x0E69";
                    path5.PropertyType = MapiPropertyTypeType.Boolean;

                    PathToExtendedFieldType path6 = new PathToExtendedFieldType();
                    path6.PropertyTag = "0x65E0";
                    path6.PropertyType = MapiPropertyTypeType.Binary;

                    PathToExtendedFieldType path7 = new PathToExtendedFieldType();
                    path7.PropertyTag = "0x1035";
                    path7.PropertyType = MapiPropertyTypeType.String;

                    PathToExtendedFieldType path8 = new PathToExtendedFieldType();
                    path8.PropertyTag = "0x0065";
                    path8.PropertyType = MapiPropertyTypeType.String;


                    itemShape.AdditionalProperties = new BasePathToElementType[] { path7, path6, path8, path5, path1, path2, path3 };

                    // Passed unchanged to every SyncFolderItemsWithChange call in this folder.
                    int currentOffset = 500;
                    bool MoreChangesAvailable = false;
                    // A working copy of the folder's sync token, advanced by ref on each call.
                    // Writing it back only after the loop means that an exception mid-folder
                    // leaves the saved token unchanged, and that folder is synced again from the
                    // old point next time.
                    string loopPrevData = so.prevData;
                    // The loop repeats while SyncFolderItemsWithChange returns false, and ends
                    // once it returns true or returns no lists at all.
                    while (MoreChangesAvailable == false)
                    {
                        List<ItemType> updatedItems = null;
                        List<ItemType> readUnreadItems = null;
                        List<ItemIdType> deletedItems = null;

                        MoreChangesAvailable = EWSUtil.SyncFolderItemsWithChange(exBinding, folder, ref loopPrevData, itemShape
                            , out updatedItems, out readUnreadItems, out deletedItems, currentOffset);
                        if ((updatedItems == null) && (readUnreadItems == null) && (deletedItems == null))
                        {
                            debug("No Updates");
                            break;
                        }

                        if (updatedItems != null)
                        {
                            GetUpdateItems(updatedItems, (FolderType)so.folderType, true, address, user, so);
                            // Only the updated list counts toward the return value.
                            totalNumberofItems += updatedItems.Count;
                        }
                        if (readUnreadItems != null)
                        {
                            GetUpdateItems(readUnreadItems, (FolderType)so.folderType, false, address, user, so);
                        }
                        if (deletedItems != null)
                        {
                            GetDeletedItems(deletedItems, address, user, so);
                        }

                    }
                    // Saving the whole list after each folder whose token moved keeps that
                    // progress, even if a later folder fails.
                    if (so.prevData != loopPrevData)
                    {
                        so.prevData = loopPrevData;
                        SyncObject.Save(cookieName, folderIDAll);
                    }

                }
                catch (System.Threading.ThreadAbortException) { }
                catch (System.Runtime.Remoting.RemotingException) { }
                catch (Exception)
                {
                    // Only exceptions other than thread aborts and remoting errors are recorded
                    // here; remoting errors are swallowed without a record. A ThreadAbortException
                    // is raised again by the runtime at the end of its catch block.
                    failedFolders = failedFolders + "," + so.folderPath;
                    continue;
                }
            }

            return totalNumberofItems;
        }

        /// <summary>
        /// Check of credentials and impersonation using a separate binding, so instance state is
        /// untouched. Any failure surfaces as an exception from the inbox lookup, and 55 is
        /// returned only when that call completes.
        /// </summary>
        public static int Test(string emailAddress, string userName, string password, string exchangeHost)
        {
            string domain;
            string username;
            EWSUtil.SplitUserDomain(userName, out domain, out username);

            ExchangeServiceBinding tstexBinding = EWSUtil.GetExchangeServerBinding(exchangeHost, username, password, domain);
            tstexBinding.ExchangeImpersonation = new ExchangeImpersonationType();
            tstexBinding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
            tstexBinding.ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress = emailAddress;

            EWSUtil.GetRootFolderId(tstexBinding, DistinguishedFolderIdNameType.inbox);

            return 55;
        }

        /// <summary>
        /// While SkipDeleteNotifications is set, the method returns before any EWS call. Otherwise
        /// it converts all deleted item ids to store ids in one ConvertId request. Each result is
        /// shortened, hex-encoded and queued as ItemDeleted, with the folder's source key as
        /// parent.
        /// </summary>
        private void GetDeletedItems(List<ItemIdType> deletedItems, string address, string user, SyncObject syo)
        {
            if (SkipDeleteNotifications)
            {
                debug("Deleted Items Skipping " + deletedItems.Count);
                return;
            }
            List<SharedQueueItem> sqitmv = new List<SharedQueueItem>();
            List<AlternateIdType> ids = new List<AlternateIdType>();

            foreach (ItemIdType id in deletedItems)
            {
                AlternateIdType sourceId = new AlternateIdType();
                sourceId.Format = IdFormatType.EwsId;
                sourceId.Id = id.Id;
                sourceId.Mailbox = address;
                ids.Add(sourceId);
            }

            ConvertIdType request = new ConvertIdType();
            request.DestinationFormat = IdFormatType.StoreId;
            request.SourceIds = ids.ToArray();

            ConvertIdResponseType response = exBinding.ConvertId(request);

            ResponseMessageType[] rmta = response.ResponseMessages.Items;
            foreach (ResponseMessageType rmt in rmta)
            {
                ConvertIdResponseMessageType cirmt = rmt as ConvertIdResponseMessageType;
                AlternateIdType ConvId = cirmt.AlternateId as AlternateIdType;
                byte[] storeIdBitLong = Convert.FromBase64String(ConvId.Id);
                // Example: a converted id must decode to at least 69 bytes, since bytes 47 to 68
                // are taken; the hex key is then 44 characters.
                byte[] storeIdBitShort = LongSourceIDtoShort(storeIdBitLong);
                string sourceKey = HrArrayToString(storeIdBitShort);

                if (SkipDeleteNotifications)
                {
                    debug("ItemDeleted - Skip " + sourceKey);
                    continue;
                }
                debug("ItemDeleted " + sourceKey);
                sqitmv.Add(new SharedQueueItem(syo.folderPath, sourceKey,
                    syo.sourcekey, "", "",
                    Operation.ItemDeleted, DateTime.Now, user, (FolderType)syo.folderType));
            }

            // The whole batch goes to the queue in a single Add call.
            using (AdaCallContext.Enter(false))
            {
                sharedQueue.Add(sqitmv.ToArray());
            }
        }

        /// <summary>
        /// Builds one queue item per item, except those skipped for a missing sender or message
        /// class, or for a failed name lookup. newItem picks the operation family. Queueing happens
        /// once at the end, so the early return on a thread abort drops the entire batch, including
        /// items already processed.
        /// </summary>
        private void GetUpdateItems(List<ItemType> updatedItems, FolderType ft, bool newItem, string address, string user, SyncObject syo)
        {
            List<SharedQueueItem> sqitmv = new List<SharedQueueItem>();
            foreach (ItemType id in updatedItems)
            {
                string MessageClass = null;
                string EmailFrom = null;
                string EntryID = "";
                bool ReadOrUnread = false;


                foreach (ExtendedPropertyType ept in id.ExtendedProperty)
                {
                    switch (ept.ExtendedFieldURI.PropertyTag.ToLowerInvariant())
                    {
                        case "0x1035":
                            MessageClass = (string)ept.Item;
                            break;
                        case "0x65e0":
                            EntryID = ept.Item.ToString();
                            break;
                        case "0x65":
                            EmailFrom = (string)ept.Item;
                            break;
                        case "0xe69":
                            // TryParse leaves ReadOrUnread false when the text is not a boolean,
                            // so such items count as unread.
                            Boolean.TryParse(ept.Item.ToString(), out ReadOrUnread);
                            break;

                    }
                }

                if (String.IsNullOrEmpty(EmailFrom))
                {
                    warning("Empty Sender");
                    continue;
                }

                if (String.IsNullOrEmpty(MessageClass))
                {
                    warning("Empty MessageID");
                    continue;
                }

                // A sender containing "/" is looked up with ResolveNames to get an SMTP address.
                // With NoError and a null first resolution, the raw value is kept; an exception
                // skips the item.
                if (EmailFrom.Contains(@"/"))
                {
                    try
                    {
                        ResolveNamesType resolveNames = new ResolveNamesType();
                        resolveNames.ReturnFullContactData = true;
                        resolveNames.UnresolvedEntry = EmailFrom;

                        ResolveNamesResponseType response = exBinding.ResolveNames(resolveNames);
                        // Only the first response message and its first resolution are used; other
                        // candidates are ignored.
                        ResolveNamesResponseMessageType rnrmt = (ResolveNamesResponseMessageType)response.ResponseMessages.Items[0];
    						
                        if (rnrmt.ResponseCode == ResponseCodeType.NoError)
                        {
                            ResolutionType rt = rnrmt.ResolutionSet.Resolution[0];
                            if (rt == null)
                            {
                                error("NULL EmailResolve " + EmailFrom);
                            }
                            else
                            {
                                EmailFrom = rt.Mailbox.EmailAddress;
                            }
                        }
                        else
                        {
                            error("Failed to Resolve Name " + EmailFrom);
                        }
                    }
                    catch (System.Threading.ThreadAbortException) { return; }
                    catch (Exception)
                    {
                        warning("Failed to Resolve EMAIL");
                        continue;
                    }
                }

                // The item's 0x65e0 value, hex-encoded, becomes its key in the queue.
                byte[] storeIdBitLong = Convert.FromBase64String(EntryID);
                EntryID = HrArrayToString(storeIdBitLong);

                // Both times are converted to local time and passed through truncateMilliSeconds
                // before hashing. The hash combines sender, subject, both times and message class,
                // and the truncated send time is also the queue item's timestamp.
                DateTime dateTimeSent = id.DateTimeSent.ToLocalTime();
                DateTime dateTimeRcv = id.DateTimeReceived.ToLocalTime();
                string subject = id.Subject;

                DateTime dateTimeSent2 = ComputeHash.ComputeHash.truncateMilliSeconds(dateTimeSent);
                DateTime dateTimeRcv2 = ComputeHash.ComputeHash.truncateMilliSeconds(dateTimeRcv);

                string hashstr = computeHash.ComputeHashS(EmailFrom, subject, dateTimeSent2, dateTimeRcv2, MessageClass);

                Operation op = Operation.ItemAdded;

                // For new or changed items, the boolean read into ReadOrUnread picks between
                // ItemAddedRead and ItemAdded. For the second list, it picks between
                // ReadStatusChange and UnreadStatusChange.
                if (newItem)
                {
                    debug("New " + MessageClass);
                    op = (ReadOrUnread ? Operation.ItemAddedRead : Operation.ItemAdded);
                }
                else
                {
                    debug("ReadUpdateChange " + MessageClass);
                    op = (ReadOrUnread ? Operation.ReadStatusChange : Operation.UnreadStatusChange);
                }

                // Unlike folder operations, which use DateTime.Now, item entries carry the
                // truncated send time; the folder's source key is their parent key.
                sqitmv.Add(new SharedQueueItem(syo.folderPath, EntryID, syo.sourcekey,
                    hashstr, MessageClass,
                    op, dateTimeSent2, user, (FolderType)syo.folderType));
            }

            using (AdaCallContext.Enter(false))
            {
                sharedQueue.Add(sqitmv.ToArray());
            }
        }

        /// <summary>
        /// Array.Copy throws ArgumentException when the input is shorter than 69 bytes.
        /// </summary>
        private static byte[] LongSourceIDtoShort(byte[] bitlong)
        {
            byte[] bitShort = new byte[22];
            Array.Copy(bitlong, 47, bitShort, 0, 22);

            return bitShort;
        }

        /// <summary>
        /// Gathers lower-cased folder names from enabled rules whose mailbox entries match. Data
        /// "*" matches every mailbox, Email entries match exactly (case-insensitive) or by
        /// wildcard, and User entries match the user id. Names may repeat. A returned "*" tells
        /// Polling to skip the whole mailbox.
        /// </summary>
        private List<string> getUserFoldersExclude(string userguid, string email, BradaTro.CS.CSUMPolling expoll)
        {
            List<string> xf = new List<string>();

            if (expoll == null)
            {
                warning("Empty Exclude List");
                return xf;
            }

            for (int i = 0; i < expoll.ExcludeFolderRules.Count; ++i)
            {
                BradaTro.CS.FolderRule f = expoll.ExcludeFolderRules[i];
                if (!f.Enabled)
                    continue;

                for (int j = 0; j < f.Mailboxes.Count; ++j)
                {
                    BradaTro.CS.Mailbox m = f.Mailboxes[j];
                    if (m.Data == "*")
                    {
                        foreach (string fex in f.Folders)
                        {
                            xf.Add(fex.ToLowerInvariant());
                        }
                    }
                    else if (m.Type == BradaTro.CS.MailboxType.Email)
                    {
                        if (String.Equals(m.Data, email, StringComparison.InvariantCultureIgnoreCase))
                        {
                            foreach (string fex in f.Folders)
                            {
                                xf.Add(fex.ToLowerInvariant());
                            }

                        }
                        else if ((m.Data.Contains("*")) ||
                           (m.Data.Contains("?")))
                        {
                            try
                            {
                                String site = m.Data;

                                // Wildcard to regex, e.g. "*@example.com" becomes
                                // ".+@example\.com" and "a?c" becomes "a.c". A pattern that fails
                                // to compile is logged, and that entry adds nothing.
                                site = site.Replace(".", "\\.");
                                site = site.Replace("*", ".+");
                                site = site.Replace('?', '.');

                                System.Text.RegularExpressions.Regex r =
                                    new System.Text.RegularExpressions.Regex(site);
                                System.Text.RegularExpressions.Match Match = r.Match(email);
                                if (Match.Success)
                                {
                                    foreach (string fex in f.Folders)
                                    {
                                        xf.Add(fex.ToLowerInvariant());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                error("EmailWildcard : " + ex.Message);
                            }
                        }
                    }
                    else if (m.Type == BradaTro.CS.MailboxType.User)
                    {
                        if (String.Equals(m.Data, userguid, StringComparison.InvariantCultureIgnoreCase))
                        {
                            foreach (string fex in f.Folders)
                            {
                                xf.Add(fex.ToLowerInvariant());
                            }
                        }
                    }
                    else
                    {
                        // Mailbox types other than Email and User add no folders.
                        error("Unhandled User ExcludeFolder");
                    }
                }
            }

            return xf;
        }

        /// <summary>
        /// Trace helpers that write under the "UMPoll.EWSPoll" category; error and warning only add
        /// a text prefix.
        /// </summary>
        private static void debug(string s)
        {
            Trace.WriteLine(s, _cat);
        }

        private static void error(string s)
        {
            Trace.WriteLine("error:" + s, _cat);
        }

        private static void warning(string s)
        {
            Trace.WriteLine("warning:" + s, _cat);
        }

    }

    /// <summary>
    /// Persisted state of one folder. available is not serialized, so it reads false after Load and
    /// becomes true only when GetMailboxFolders finds the folder again.
    /// </summary>
    [Serializable]
    class SyncObject
    {
        public string folderPath;
        public string prevData;
        public string sourcekey;
        public string parentsourcekey;
        public string entryid;
        public string storeid;
        public int folderType;
        [NonSerialized]
        public bool available;

        /// <summary>
        /// New entries are marked available and start with an empty sync token; storeid is stored
        /// but not read anywhere in this class.
        /// </summary>
        public SyncObject(string folpath, string entryid, string sourcekey, string parentsourcekey, string storeid, int folderType)
        {
            this.folderPath = folpath;
            this.entryid = entryid;
            this.sourcekey = sourcekey;
            this.parentsourcekey = parentsourcekey;
            this.prevData = "";
            this.available = true;
            this.storeid = storeid;
            this.folderType = folderType;
        }

        /// <summary>
        /// Writes the whole list in one BinaryFormatter call; both RetrieveFolders and Polling pass
        /// the full folder list, never a subset.
        /// </summary>
        public static void Save(string filename, List<SyncObject> syncObj)
        {
         using(Stream stream = new FileStream(filename, FileMode.OpenOrCreate))
         {
             System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
             formatter.Serialize(stream, syncObj);  
             stream.Close(); 
         }
        }

        /// <summary>
        /// A SerializationException, which includes any type the binder rejects, deletes the file
        /// and returns an empty list, so the next scan treats every folder as new. Errors from
        /// opening the file still propagate.
        /// </summary>
        public static void Load(string filename, out List<SyncObject> syncObj)
        {
                 using (Stream stream = new FileStream(filename, FileMode.Open))
                 {
                     try
                     {
                         System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                         formatter.Binder = new SyncObjectBinder();
                         syncObj = (List<SyncObject>)formatter.Deserialize(stream);
                     }
                     catch (System.Runtime.Serialization.SerializationException)
                     {
                         try { File.Delete(filename); }
                         catch { }
                         syncObj = new List<SyncObject>();
                     }
                     finally
                     {
                         stream.Close();
                     }
                 }
        }

        /// <summary>
        /// Accepts only SyncObject, SyncObject[] and List&lt;SyncObject&gt; by full type name,
        /// ignoring the assembly name. The array is listed because a serialized
        /// List&lt;SyncObject&gt; keeps its elements in an array, and every other type throws.
        /// </summary>
        private sealed class SyncObjectBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(SyncObject).FullName)
                    return typeof(SyncObject);
                if (typeName == typeof(SyncObject[]).FullName)
                    return typeof(SyncObject[]);
                if (typeName == typeof(List<SyncObject>).FullName)
                    return typeof(List<SyncObject>);

                throw new System.Runtime.Serialization.SerializationException("Unexpected type " + typeName);
            }
        }
    }
}
