/*
 * Polls mailboxes over MAPI through the Redemption library and turns Exchange folder and message
 * changes into items on a shared remote queue. The constructor initialises MAPI, reads the
 * exclusion settings and prepares the cookie directory that holds sync state. processMailbox opens
 * or reuses one RDOSession, then calls CreateCookiesFile to walk the folder tree with GetFolders,
 * which queues folder creations, renames and deletions and saves the known folders. It then
 * reloads that file and runs an incremental Exchange sync on each folder, queuing message changes
 * and saving the new sync state. PostProcessMailboxCleanup and Dispose free the COM objects and
 * MAPI, and TestMailbox checks access on its own MAPI session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;
using BradaTro.MapiInit;
using BradaTro.UMPolling.ComputeHash;
using System.Configuration;
using Redemption;
using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.UMPolling.Remote;
using System.Runtime.Remoting;

namespace BradaTro.UMPolling.ExPolling {
    /// <summary>
    /// Redemption ICS Access
    /// </summary>
    internal class Red_ICS : IDisposable {
        /// <summary>
        /// Static, so every instance and the static helpers log under the same trace category;
        /// _SetDebugCategory replaces it for all of them.
        /// </summary>
        private static string _cat = "UMPoll.ExPoll";
        /// <summary>
        /// Separate trace category used only by debugFail, so per-folder failures can be filtered
        /// apart from normal logging.
        /// </summary>
        private const string _catFail = "UMPoll.ExPoll.Fail";

        /// <summary>
        /// File name prefix for the per-mailbox sync state files, which are named prefix + mailbox
        /// identifier + ".dat".
        /// </summary>
        private readonly string cookPathS = "UMPollCook_";
        /// <summary>
        /// Directory holding the sync state files, set once in the constructor to a "UMPolling"
        /// folder beside the executable's folder.
        /// </summary>
        private readonly string cookiesDir;
        /// <summary>
        /// Default folder ids (rdoDefaultFolders values) whose folders and subtrees are never
        /// walked; the constructor may put Deleted Items at the front.
        /// </summary>
        private readonly int[] folIDsExclude;
        /// <summary>
        /// Restriction passed to SyncItems for every folder; an empty configured value becomes null
        /// so no restriction is applied.
        /// </summary>
        private readonly string sqlRestriction;
        /// <summary>
        /// Redemption helper that turns source key byte arrays into strings and whose Cleanup runs
        /// at the end of each session.
        /// </summary>
        IMAPIUtils mapiutils = null;

        /// <summary>
        /// Builds the content hash that goes with each queued message change.
        /// </summary>
        private ComputeHash.ComputeHash computeHash = null;

        //Const are defined in MAPIdefs.Pas (Delphi) /MAPIx.h (C++)
        private const int MAPI_BEST_ACCESS = 0x00000010;
        /// <summary>
        /// MAPI property tags read with get_Fields; the source key tag gives the byte array that
        /// identifies folders and messages across polls.
        /// </summary>
        private const int PR_SOURCE_KEY = 0x65E00102;
        private const int PR_INTERNET_MESSAGE_ID = 0x1035001E;

        /// <summary>
        /// These two tags are not read anywhere in the code shown here.
        /// </summary>
        private const int PR_PROFILE_UNRESOLVED_NAME = 0x6607001E;
        private const int PR_PROFILE_UNRESOLVED_SERVER = 0x6608001E;

        /// <summary>
        /// Sender tags used as a fallback when the on-behalf-of sender gives no SMTP address.
        /// </summary>
        private const int PR_SENDER_ADDRTYPE = 0x0C1E001F;
        private const int PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;
        private const int PR_SENDER_NAME = 0x0C1A001F;

        /// <summary>
        /// When true, every folder that is still known and not renamed is queued again as a
        /// FOLUpdate on each folder walk.
        /// </summary>
        public bool SendFolderUpdates = false;
        /// <summary>
        /// Defaults to true; only the UMPollingSkipDeleted setting equal to "false" lets message
        /// deletions reach the queue.
        /// </summary>
        private readonly bool SkipDeleteNotifications = true;
        /// <summary>
        /// Set when Deleted Items was added to the exclusions, so getDefaultFolders then leaves it
        /// out of the folder type map.
        /// </summary>
        private readonly bool ExcludeDeleteFolder = false;
        /// <summary>
        /// Defaults to false; only UMPollingProcessFolderDelete equal to "true" makes vanished
        /// folders produce FOLDelete items.
        /// </summary>
        private readonly bool processFoldersDelete = false;

        /// <summary>
        /// Server name of the open _Session; processMailbox compares it with the requested server
        /// to decide whether the session can be reused.
        /// </summary>
        string ExchangeServer = null;
        /// <summary>
        /// Session kept across processMailbox calls; it is logged on with the first mailbox and
        /// later mailboxes on the same server are opened through it.
        /// </summary>
        private RDOSession _Session;

        /// <summary>
        /// Changes the static category, so it affects logging from all instances and the category
        /// handed to MapiInitialize by constructors created later.
        /// </summary>
        public static void _SetDebugCategory(string cat) {
            _cat = cat;
        }
        /// <summary>
        /// Queues a FOLUpdate for one folder with its path, source key, parent key and type; a
        /// RemotingException is logged and rethrown, and other exceptions reach the caller
        /// unlogged.
        /// </summary>
        private void SendUpdateFolderStructure(SyncObject synco, string userGuid, ISharedQueue s_queue) {
            try {
                using (AdaCallContext.Enter(false))
                    s_queue.Add(new SharedQueueItem(synco.folderPath, synco.sourcekey, synco.parentsourcekey, "", "", Operation.FOLUpdate, DateTime.Now, userGuid, (FolderType)synco.folderType));
            } catch (RemotingException eX) {
                error("Remoting Exception " + eX.Message);
                throw;
            }
        }

        /// <summary>
        /// Setup must run in this order: cookie directory, hash data, exclusion lists, MAPI debug
        /// category, MAPI Init, then the Redemption helper; any failure in the MAPI or Redemption
        /// steps is logged and rethrown, so no half-built instance is returned.
        /// </summary>
        public Red_ICS(ExPollingSettings exPollingConf) {
            // Paths are relative to the folder above the executable's folder: with the assembly in
            // C:\App\bin, dirname is C:\App, cookies go in C:\App\UMPolling and hash data comes
            // from C:\App\Data.
            string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dirname = exepath.Remove(exepath.LastIndexOf(Path.DirectorySeparatorChar));
            cookiesDir = Path.Combine(dirname, "UMPolling");

            if (!Directory.Exists(cookiesDir)) {
                debug("Creating Cookies Folder");
                Directory.CreateDirectory(cookiesDir);
                debug("Creating Cookies Folder...ok");
            }

            // Init reads its data from the Data folder, so the hash object must be ready before
            // any message is processed.
            computeHash = new ComputeHash.ComputeHash();
            computeHash.Init(Path.Combine(dirname, "Data"));

            folIDsExclude = exPollingConf.excludeFolderIDs;
            sqlRestriction = exPollingConf.sqlRestriction;
            // Treating "" as null means an empty configured restriction behaves like no
            // restriction when it reaches SyncItems.
            if (sqlRestriction == "")
                sqlRestriction = null;

            // ThreadAbortException is rethrown on its own so a thread abort is never logged as a
            // dependency failure.
            try {
                MapiInitialize.SetDebugCategory(_cat);
            } catch (ThreadAbortException) { throw; } catch {
                error("Failed to Call MapiInit ... check Dependencies?");
                throw;
            }

            try {
                MapiInitialize.Init();
            } catch (ThreadAbortException) { throw; } catch {
                error("Failed to Initialize MAPI ... is it installed?");
                throw;
            }


            // Creating the class fails when the Redemption COM component is not available, which
            // is why the error text points at registration.
            try {
                mapiutils = new MAPIUtilsClass(); //Wrapper for "MapiUtil.pas"
            } catch (ThreadAbortException) { throw; } catch {

                error("Redemption.dll Call Failed .. is it registered?");
                throw;
            }

            // A missing setting counts as "true", so Deleted Items is excluded unless the setting
            // says otherwise.
            string excludeDeleted = ConfigurationManager.AppSettings["UMPollingExcludeDeleted"];
            if (excludeDeleted == null || String.Equals(excludeDeleted, "true", StringComparison.InvariantCultureIgnoreCase)) {
                var deletedFolder = rdoDefaultFolders.olFolderDeletedItems;
                // Builds a new array one longer and copies the configured ids after slot 0:
                // configured ids [3, 5] become [DeletedItems, 3, 5].
                var newIDsExclude = new int[folIDsExclude.Length + 1];
                Array.Copy(folIDsExclude, 0, newIDsExclude, 1, folIDsExclude.Length);
                newIDsExclude[0] = (int)deletedFolder;
                this.folIDsExclude = newIDsExclude;
                ExcludeDeleteFolder = true;
            }
            // Only an exact case-insensitive "false" changes the default; any other value, or
            // none, keeps deletions skipped.
            string skipDelete = ConfigurationManager.AppSettings["UMPollingSkipDeleted"];
            if (skipDelete != null && String.Equals(skipDelete, "false", StringComparison.InvariantCultureIgnoreCase)) {
                SkipDeleteNotifications = false;
            }
            // Folder deletion reporting is off unless the setting is exactly "true" in any case.
            string processDelete = ConfigurationManager.AppSettings["UMPollingProcessFolderDelete"];
            if (processDelete != null && String.Equals(processDelete, "true", StringComparison.InvariantCultureIgnoreCase)) {
                processFoldersDelete = true;
            }
            // Changes the current directory of the whole process, not just of this object, to the
            // folder above the executable's folder.
            Environment.CurrentDirectory = dirname;
        }

        /// <summary>
        /// Walks a folder and its subfolders, updating the sync list and reporting new or renamed folders.
        /// </summary>
        void GetFolders(RDOFolder2 folder, ref List<SyncObject> SyncList, ref List<string> listFolderNamesExclude, ISharedQueue s_queue, string userguid, FolderType folderType) {
            // Name exclusion is tested before any recursion, so an excluded folder and its whole
            // subtree are skipped; the list holds lower-case names and the match is exact.
            string folderName = folder.Name;
            if (listFolderNamesExclude.Contains(folderName.ToLowerInvariant())) {
                debug("Excluding Usr Folder " + folderName);
                return;
            }

            // Entry id and store id are stored in the sync entry so processMailbox can later open
            // the folder with GetFolderFromID.
            string entryID = folder.EntryID;
            string path = folder.FolderPath;
            string storeID = folder.StoreID;
            //IRDOFolders: https://msdn.microsoft.com/sv-se/library/office/bb208619.aspx#vbmethods_folders
            RDOFolders folderFolders = folder.Folders;
            debug(String.Format("path:{0}, subfolders:{1}", path, folderFolders.Count));

            // The source key, not the path or entry id, is what matches a folder to its saved
            // entry, so a moved or renamed folder keeps its identity.
            object[] sourceKeys = (object[])folder.get_Fields(PR_SOURCE_KEY);
            string sourcekey = mapiutils.HrArrayToString(sourceKeys);
            // A folder without a parent gets the literal "ErrorUnavailable" as its parent key, and
            // that value is saved and queued like a real key.
            RDOFolder folderParent = folder.Parent;
            string parentBytes;
            if (folderParent != null) {
                sourceKeys = (object[])folderParent.get_Fields(PR_SOURCE_KEY);
                parentBytes = mapiutils.HrArrayToString(sourceKeys);
            } else {
                parentBytes = "ErrorUnavailable";
            }
            // The parent COM object is released at once because walking a large tree would
            // otherwise keep one wrapper per visited folder alive.
            try {
                if (Marshal.IsComObject(folderParent)) Marshal.FinalReleaseComObject(folderParent);
            } catch {
                error("Error releasing folderParent");
            }

            // Linear search of the saved list by source key; the first match is updated and the
            // loop stops, so at most one entry changes per folder.
            bool found = false;
            foreach (SyncObject synco in SyncList) {
                if (String.Equals(synco.sourcekey, sourcekey)) {
                    // Both paths are compared from the first backslash found at index 2 or later,
                    // which drops the leading store part: old "\\\\Box A\\Inbox\\X" and new
                    // "\\\\Box B\\Inbox\\X" both compare "\\Inbox\\X" and give no rename.
                    int oldIndex = synco.folderPath.IndexOf('\\', 2);
                    int newIndex = path.IndexOf('\\', 2);
                    // The length is one more than the longer remaining part, so a path that only
                    // grew or shrank at its end still compares unequal.
                    int compareLength = synco.folderPath.Length - oldIndex + 1;
                    int newLength = path.Length - newIndex + 1;
                    if (newLength > compareLength)
                        compareLength = newLength;
                    int cmp = 0;
                    try {
                        // When a path has no backslash after index 2, IndexOf gives -1, Compare
                        // throws ArgumentOutOfRangeException and cmp is forced non-zero, so the
                        // folder is reported as renamed.
                        cmp = String.Compare(synco.folderPath, oldIndex, path, newIndex, compareLength, StringComparison.InvariantCulture);
                    } catch (ArgumentOutOfRangeException) {
                        cmp = 5;
                    }
                    if (cmp != 0) {
                        warning("Folder Rename Detected!");
                        // The rename item carries the new path with the saved source key and
                        // parent key; remoting failures are rethrown, any other failed Add is only
                        // logged and the rename is still recorded locally.
                        var renameItem = new SharedQueueItem(path, synco.sourcekey, synco.parentsourcekey, "", "", Operation.FOLRename, DateTime.Now, userguid, folderType);
                        try {
                            using (AdaCallContext.Enter(false))
                                s_queue.Add(renameItem);
                        } catch (RemotingException eX) {
                            error("Remoting Exception " + eX.Message);
                            throw;
                        } catch (Exception eX) {
                            error("Failed to Add " + eX.Message);
                        }
                        synco.folderPath = path;
                        synco.folderType = (int)folderType;
                    } else if (SendFolderUpdates) {
                        SendUpdateFolderStructure(synco, userguid, s_queue);
                    }
                    // Every matched entry gets fresh ids and parent key and is flagged available,
                    // which is what keeps it from being treated as deleted after the walk.
                    synco.entryid = entryID;
                    synco.storeid = storeID;
                    synco.sourcekey = sourcekey;
                    synco.parentsourcekey = parentBytes;
                    synco.available = true;
                    synco.folderType = (int)folderType;
                    found = true;
                    break;
                }
            }

            // A folder with no saved entry is added to the list and queued as a FOLUpdate in the
            // same pass.
            if (!found) {
                var newSync = new SyncObject(path, entryID, sourcekey, parentBytes, storeID, (int)folderType);
                SyncList.Add(newSync);
                SendUpdateFolderStructure(newSync, userguid, s_queue);
            }

            // Redemption collections are 1-based, so the loop runs 1..Count; each child inherits
            // this folder's type, so subfolders of Inbox are also queued as Inbox folders.
            for (int ix = 1; ix <= folderFolders.Count; ix++) {
                var subfolder = (RDOFolder2)folderFolders.Item(ix);
                GetFolders(subfolder, ref SyncList, ref listFolderNamesExclude, s_queue, userguid, folderType);

                try
                {
                    // Each child is released after its own subtree is done, keeping only the
                    // wrappers along the current path alive.
                    if (Marshal.IsComObject(subfolder)) Marshal.FinalReleaseComObject(subfolder);
                }
                catch
                {
                    error("Release fol failed");
                }
            }
            try
            {
                if (Marshal.IsComObject(folderFolders)) Marshal.FinalReleaseComObject(folderFolders);
            }
            catch
            {
                error("Release folderFolders failed");
            }
        }

        /// <summary>
        /// Loads or creates the saved folder list for one mailbox, refreshes it by walking the
        /// store, handles vanished folders and writes the list back to cookPath.
        /// </summary>
        private void CreateCookiesFile(string cookPath, RDOStore store, bool checkFolders, ISharedQueue s_queue, string user, string emailaddr, string mailboxname, List<string> listFolderNamesExclude) {
            List<SyncObject> listSyncObjects = null;

            try {
                // With an existing file and checkFolders false the method returns at once, so no
                // walk happens and the saved list stays as it is.
                if (File.Exists(cookPath)) { //Load then check For folder changes
                    debug(String.Format("Polling File Found: {0}", Path.GetFileName(cookPath)));

                    if (!checkFolders)
                        return;
                    SyncObject.Load(cookPath, out listSyncObjects);
                } else {
                    // Falls back to a file named by mailbox name and moves it to the address-based
                    // name, so later polls find it under cookPath.
                    string altcookPath = Path.Combine(cookiesDir, String.Format("{0}{1}.dat", cookPathS, mailboxname));
                    if (File.Exists(altcookPath)) {
                        debug(String.Format("Polling File Found: {0}", Path.GetFileName(altcookPath)));
                        File.Move(altcookPath, cookPath);
                        if (!checkFolders)
                            return;

                        SyncObject.Load(cookPath, out listSyncObjects);
                    } else {
                        debug("Creating new Polling File");
                        listSyncObjects = new List<SyncObject>();
                    }
                }
            } catch (Exception eX) {
                // A file that exists but cannot be loaded is replaced by an empty list, so every
                // folder is then found again and queued as new.
                debug("Error loading Cookie file " + eX.Message);
                listSyncObjects = new List<SyncObject>();
            }

            // Source key to folder type map for Inbox, Sent and, unless excluded, Deleted Items;
            // any other folder is typed Normal.
            var defaultfoldermap = getDefaultFolders(store);

            debug("Trav Folders...");
            //https://msdn.microsoft.com/sv-se/library/office/ee160537.aspx --> Traverse all the folders

            RDOFolder2 folder2 = (RDOFolder2)store.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
            // The excluded default folders are matched later by source key, because the walk below
            // only sees folder objects, not default folder ids.
            int[] folIDsExcludes = folIDsExclude;
            List<string> excludedFoldersSourceKeys = new List<string>();

            //Exclude DefaultFolders
            for (int ix = 0; ix < folIDsExcludes.Length; ++ix) {
                // A default folder id that does not exist in this store only logs a warning and
                // the remaining ids are still processed.
                try {
                    var defaultFolderId = (rdoDefaultFolders)folIDsExcludes[ix];
                    var defaultFolder = store.GetDefaultFolder(defaultFolderId);
                    if (defaultFolder != null) {
                        var defSourceKeys = (object[])defaultFolder.get_Fields(PR_SOURCE_KEY);
                        var defsourceKey = mapiutils.HrArrayToString(defSourceKeys);
                        excludedFoldersSourceKeys.Add(defsourceKey);
                        if (Marshal.IsComObject(defaultFolder)) Marshal.FinalReleaseComObject(defaultFolder);
                    }
                }
                catch (Exception) {
                    warning("DefaultFolder does not exist " + folIDsExcludes[ix]);
                }
            }
            // The walk starts from the parent of Inbox and visits that parent's direct children,
            // so it covers the mailbox's top-level folders rather than Inbox alone.
            RDOFolder folderParent = folder2.Parent;
            RDOFolders parentFolders = folderParent.Folders;
            for (int ix = 1; ix <= parentFolders.Count; ix++) {

                //parentFolders.Item(i) return type IDispatch https://msdn.microsoft.com/sv-se/library/office/bb208619.aspx#RDOFolders_Item

                RDOFolder2 subfolder = (RDOFolder2)parentFolders.Item(ix);
                // Search folders are skipped, so they never get sync entries or queue items.
                if (subfolder.FolderKind != rdoFolderKind.olFolderSearch) {
                    object[] sourceKeys = (object[])subfolder.get_Fields(PR_SOURCE_KEY);
                    var itemsourceKey = mapiutils.HrArrayToString(sourceKeys);
                    // Matching by source key excludes the default folders together with their
                    // subtrees, since GetFolders is never called for them.
                    if (excludedFoldersSourceKeys.Contains(itemsourceKey)) {
                        debug("Exclude SysFolder " + subfolder.Name);
                    } else {
                        FolderType remFolType = FolderType.Normal;
                        // Only the top-level folder's type is looked up here; GetFolders passes it
                        // on unchanged to all descendants.
                        if (defaultfoldermap.ContainsKey(itemsourceKey)) {
                            remFolType = defaultfoldermap[itemsourceKey];
                        }
                        debug("GetFolders " + remFolType + ": " + subfolder.Name);
                        GetFolders(subfolder, ref listSyncObjects, ref listFolderNamesExclude, s_queue, user, remFolType);
                    }
                }
                // Released whether it was walked or skipped, because every Item call gives a new
                // COM reference.
                if (Marshal.IsComObject(subfolder)) Marshal.FinalReleaseComObject(subfolder);
            }
            // Each release has its own try so one failed release does not stop the others.
            try {
                if (Marshal.IsComObject(parentFolders)) Marshal.FinalReleaseComObject(parentFolders);
            } catch {
                error("Release parentFolders failed");
            }
            try {
                if (Marshal.IsComObject(folderParent)) Marshal.FinalReleaseComObject(folderParent);
            } catch {
                error("Release folderParent failed");
            }
            try {
                if (Marshal.IsComObject(folder2)) Marshal.FinalReleaseComObject(folder2);
            } catch {
                error("Release folder failed");
            }
            parentFolders = null;
            folderParent = null;
            folder2 = null;
            debug("GetFolders...ok");

            // Entries whose available flag is still false after the walk were not matched to any
            // folder and are treated as deleted.
            for (int ix = 0; ix < listSyncObjects.Count; ix++) {
                var synco = listSyncObjects[ix];
                // With processFoldersDelete off, the vanished folder is still dropped from the
                // list, only without a queue item.
                if (synco.available == false) {
                    if (processFoldersDelete) {
                        debug("Detected DELETED Folder " + synco.folderPath);
                        try {
                            using (AdaCallContext.Enter(false))
                                s_queue.Add(new SharedQueueItem(synco.folderPath, synco.sourcekey, synco.parentsourcekey, "", "", Operation.FOLDelete, DateTime.Now, user, (FolderType)synco.folderType));
                        } catch (RemotingException eX) {
                            error("Remoting Exception " + eX.Message);
                            throw;
                        }
                    } else {
                        debug("Detected DELETED Folder[NoNoif] " + synco.folderPath);
                    }
                    // The post-decrement keeps ix on the element that moved into the removed slot,
                    // so consecutive deleted entries are all seen.
                    listSyncObjects.RemoveAt(ix--);
                }
            }

            // Saving here means the message pass in processMailbox, which reloads this file, only
            // sees folders that exist now.
            SyncObject.Save(cookPath, listSyncObjects);
        }

        /// <summary>
        /// Polls all tracked folders of a mailbox and queues the detected changes.
        /// </summary>
        /// <returns>Returns the number of messages added successfully</returns>
        public int processMailbox(string userguid, string emailaddr, string mailboxname, string serverExch, ISharedQueue s_queue, bool checkFolders, CSUMPolling umpollsettings, out string failedFolders) {
            // Counts only new messages added to a folder's batch; changed read states and
            // deletions are not counted.
            int numAdded = 0;
            failedFolders = "";
            // A "*" in the name list is used as a marker for the whole mailbox, so the mailbox is
            // skipped and int.MinValue tells the caller it was skipped rather than failed.
            List<string> listFolderNamesExclude = getUserFoldersExclude(userguid, emailaddr, umpollsettings);

            if (listFolderNamesExclude.Contains("*")) {
                debug("Skipping this Mailbox");
                return int.MinValue;
            }

            // The store comes either from the kept session through GetSharedMailbox or from a
            // fresh logon to this mailbox below.
            RDOStore store = null;
            if (_Session != null) {
                // A session bound to another server is closed first; PostProcessMailboxCleanup
                // sets _Session to null through its ref argument.
                if (ExchangeServer != serverExch) {
                    PostProcessMailboxCleanup(ref _Session);
                    ExchangeServer = null;
                }
                // Any failure opening the shared mailbox drops the session, which sends the code
                // into the fresh logon branch below.
                try {
                    store = _Session.GetSharedMailbox(emailaddr);
                } catch (ThreadAbortException) { throw; } catch (Exception) {
                    error("Failed to GetSharedMailbox");
                    CleanupSession();
                    _Session = null;
                }
            }
            // A fresh session is logged on as this mailbox, so its default store is the mailbox's
            // own store.
            if (_Session == null) {
                ExchangeServer = serverExch;
                //https://msdn.microsoft.com/sv-se/library/office/dn448696.aspx#RDOSession_Logon_method
                _Session = new RDOSessionClass();
                _Session.LogonExchangeMailbox(emailaddr, serverExch);
                RDOStores storesdedfault = _Session.Stores;
                store = storesdedfault.DefaultStore;
                if (Marshal.IsComObject(storesdedfault)) Marshal.FinalReleaseComObject(storesdedfault);
            }

            List<SyncObject> listSyncObjects = null;
            // The sync state file is named by email address, as in UMPollCook_ plus the address
            // plus ".dat" in the cookie directory.
            string cookPath = Path.Combine(cookiesDir, String.Format("{0}{1}.dat", cookPathS, emailaddr));
            try {
                CreateCookiesFile(cookPath, store, checkFolders, s_queue, userguid, emailaddr, mailboxname, listFolderNamesExclude); // Load SyncData Per Folder Present
            } catch (COMException eX) {
                // This COM error code is the one logged as the Exchange store being down; any
                // other COMException is logged with its message only, and both end the mailbox
                // with -1.
                if (eX.ErrorCode == -2147221219) {
                    error("Failed Microsoft Exchange Information Store seems to be down ->" + eX.Message);
                } else {
                    error(eX.Message);
                }
                // After a failed folder walk the session is closed, so the next call logs on
                // again.
                PostProcessMailboxCleanup(ref _Session);
                return -1;
            } catch (Exception eX) {
                error(eX.Message);
                PostProcessMailboxCleanup(ref _Session);
                return -1;
            }

            // The list is read back from the file CreateCookiesFile wrote or left, so the
            // per-folder prevData values come from disk.
            SyncObject.Load(cookPath, out listSyncObjects);

            debug("Start Processing...");

            // Folders are handled one at a time; a failure in one is logged and added to
            // failedFolders without stopping the others.
            foreach (SyncObject listSyncObject in listSyncObjects) {
                string prevData = listSyncObject.prevData;
                string folderPathname = listSyncObject.folderPath;

                debug("Checking " + folderPathname);

                RDOFolder2 fol2 = null;
                try {
                    // The folder is opened by the entry id saved during the folder walk.
                    fol2 = (RDOFolder2)store.GetFolderFromID(listSyncObject.entryid, MAPI_BEST_ACCESS);
                    // A null folder without an exception is skipped quietly and its sync state is
                    // left unchanged.
                    if (fol2 == null) {
                        //No Exception, a folder created by Ex User exist locally that has been deleted on the server
                        // while the client was disconnected. 
                        debug("Folder Not Found. " + folderPathname);
                        continue;
                    }
                } catch (ThreadAbortException) { throw; } catch (COMException eX) {
                    // The store-down error code aborts the whole mailbox with -1 after closing the
                    // session, since later folders would fail the same way.
                    if (eX.ErrorCode == -2147221219) {
                        error("GetFolder Failed ... Microsoft Exchange Information Store seems to be down ->");
                        error(eX.Message);
                        PostProcessMailboxCleanup(ref _Session);
                        return -1;
                    }
                    // This error code is logged as a probably deleted folder; it and every other
                    // open failure only skip this folder.
                    if (eX.ErrorCode == -2147221233) {
                        warning("GetFolder Failed ... deleted?");
                        if (fol2 != null)
                            if (Marshal.IsComObject(fol2)) Marshal.FinalReleaseComObject(fol2);
                        continue;
                    }
                    warning("GetFolder Failed " + eX.Message);
                    if (fol2 != null)
                        if (Marshal.IsComObject(fol2)) Marshal.FinalReleaseComObject(fol2);
                    continue;
                } catch (Exception) {
                    warning("GetFolder Failed!");
                    if (fol2 != null)
                        if (Marshal.IsComObject(fol2)) Marshal.FinalReleaseComObject(fol2);
                    continue;
                }

                try {
                    // Incremental sync: SyncItems returns the changes since the saved prevData
                    // state, narrowed by sqlRestriction when one is set.
                    IRDOFolderSynchronizer synchronizerFol2 = fol2.ExchangeSynchonizer;
                    IRDOSyncMessagesCollection syncCollection = synchronizerFol2.SyncItems(prevData, sqlRestriction);
                    int syncCount = syncCollection.Count;

                    // With no changes the saved state is not updated, because the update code
                    // below runs only when items were returned.
                    if (syncCount <= 0) {
                        debug("No Updates");
                    } else {
                        debug("Updated items " + syncCount);
                        // The folder's own source key goes into every queue item from this folder
                        // as its parent key.
                        string inboxBytes = mapiutils.HrArrayToString(fol2.get_Fields(PR_SOURCE_KEY));
                        // Retry counter for COM failures on the current item; it is reset after
                        // each item that completes.
                        byte err = 0;
                        var LSharedQueueItemList = new List<SharedQueueItem>(syncCount + 1);

                        // 1-based loop; a COM failure decrements jx so the same item is fetched
                        // again.
                        for (int jx = 1; jx <= syncCount; jx++) {
                            IRDOSyncMessageItem item = null;
                            RDOMail mailItem = null;
                            try {
                                item = syncCollection.Item(jx);
                                var syncType = item.Kind;
                                string msgsourceKey;
                                // A deleted item has no message to read, so only its source key
                                // from the sync item is used.
                                if (syncType == rdoSyncItemKind.olSyncItemDeleted) {

                                    msgsourceKey = item.SourceKey;

                                    // With SkipDeleteNotifications on, deletions are logged and
                                    // dropped, so no ItemDeleted reaches the queue.
                                    if (SkipDeleteNotifications) {
                                        debug("ItemDeleted - Skip " + msgsourceKey);
                                    } else {
                                        debug("ItemDeleted. " + msgsourceKey);
                                        var itemDeleteditem = new SharedQueueItem(folderPathname, msgsourceKey, inboxBytes, "", "", Operation.ItemDeleted, System.DateTime.Now, userguid, (FolderType)listSyncObject.folderType);
                                        LSharedQueueItemList.Add(itemDeleteditem);
                                    }
                                } else {
                                    mailItem = item.Item;
                                    bool newMessage = item.IsNewMessage;

                                    // Only changed or new items are queued; other sync kinds fall
                                    // through and are only released.
                                    if (syncType == rdoSyncItemKind.olSyncItemChanged || newMessage == true) {
                                        msgsourceKey = item.SourceKey;
                                        string strSubject = mailItem.Subject;
                                        DateTime dttmsentDateTemp = mailItem.SentOn;
                                        // Sent and received times lose their milliseconds before
                                        // hashing, and the truncated sent time also becomes the
                                        // queue item's date.
                                        DateTime dttmsentDate = ComputeHash.ComputeHash.truncateMilliSeconds(dttmsentDateTemp);
                                        DateTime dttmreceivedDateTemp = mailItem.ReceivedTime;
                                        DateTime dttmreceivedDate = ComputeHash.ComputeHash.truncateMilliSeconds(dttmreceivedDateTemp);
                                        Operation msgOperation = Operation.ItemAdded;
                                        //PR_INTERNET_MESSAGE_ID
                                        string emailMessageID = (string)mailItem.get_Fields(PR_INTERNET_MESSAGE_ID);
                                        // A message without an Internet message id is skipped,
                                        // because the id is part of both the hash and the queue
                                        // item.
                                        if (string.IsNullOrEmpty(emailMessageID)) {
                                            warning("Empty MessageID - Skipping");
                                            continue;
                                        }
                                        // The operation comes from two flags: new and unread gives
                                        // ItemAdded, new and read gives ItemAddedRead, changed and
                                        // unread gives UnreadStatusChange, changed and read gives
                                        // ReadStatusChange.
                                        if (newMessage) {
                                            debug("New " + emailMessageID);
                                            msgOperation = Operation.ItemAddedRead;
                                            if (mailItem.UnRead)
                                                msgOperation = Operation.ItemAdded;
                                        } else {
                                            debug("ReadStatusChange " + emailMessageID);
                                            msgOperation = Operation.ReadStatusChange;
                                            if (mailItem.UnRead)
                                                msgOperation = Operation.UnreadStatusChange;
                                        }
                                        // The sender address is tried in order: on-behalf-of SMTP
                                        // address, then the sender address property when the
                                        // address type is "SMTP", then the Sender entry's SMTP
                                        // address.
                                        string sendertype = null;
                                        // An empty or failing on-behalf-of lookup leaves
                                        // sendertype null so the next source is tried.
                                        try {
                                            RDOAddressEntry obj_secsender = mailItem.SentOnBehalfOf;
                                            if (obj_secsender != null) {
                                                sendertype = obj_secsender.SMTPAddress;
                                                if (string.IsNullOrEmpty(sendertype))
                                                    sendertype = null;
                                                if (Marshal.IsComObject(obj_secsender)) Marshal.FinalReleaseComObject(obj_secsender);
                                                obj_secsender = null;
                                            }
                                        } catch {
                                            sendertype = null;
                                        }

                                        if (sendertype == null) {
                                            try {
                                                // Any failure reading these properties is ignored
                                                // and leaves the Sender lookup as the last source.
                                                string emailtype = (string)mailItem.get_Fields(PR_SENDER_ADDRTYPE);
                                                if (emailtype == "SMTP") {
                                                    sendertype = (string)mailItem.get_Fields(PR_SENDER_EMAIL_ADDRESS);
                                                }
                                            } catch { }
                                        }

                                        if (sendertype == null) {
                                            try {
                                                RDOAddressEntry itemSender = mailItem.Sender;
                                                // With no sender at all the message is skipped, as
                                                // the hash needs a sender value.
                                                if (itemSender == null) {
                                                    //could happen in the computation of emailHash
                                                    warning("Empty Sender ... Item never sent SKIPPING");
                                                    continue;
                                                }
                                                sendertype = itemSender.SMTPAddress;
                                                try {
                                                    if (Marshal.IsComObject(itemSender)) Marshal.FinalReleaseComObject(itemSender);
                                                } catch {
                                                    error("Failed to Release itemSender");
                                                }
                                                itemSender = null;
                                            } catch (Exception eX) {
                                                sendertype = (string)mailItem.get_Fields(PR_SENDER_NAME);
                                                error(String.Format("Failed to get itemSender {0} {1}", sendertype, eX.Message));
                                                continue;
                                            }
                                        }

                                        // The hash combines sender, subject, both truncated times
                                        // and the message id, so any change in them gives a
                                        // different hash.
                                        string emailHash = computeHash.ComputeHashS(sendertype, strSubject, dttmsentDate, dttmreceivedDate, emailMessageID);

                                        var queueItem = new SharedQueueItem(folderPathname, msgsourceKey, inboxBytes, emailHash, emailMessageID, msgOperation, dttmsentDate, userguid, (FolderType)listSyncObject.folderType);
                                        LSharedQueueItemList.Add(queueItem);
                                        // The count rises only for new messages, after the item is
                                        // in the batch.
                                        if (newMessage) {
                                            ++numAdded;
                                        }
                                    }
                                }
                                // The sync item and its message are released per iteration,
                                // keeping COM references flat over large change sets.
                                try {
                                    if (item != null) {
                                        if (Marshal.IsComObject(item)) Marshal.FinalReleaseComObject(item);
                                    }
                                } catch {
                                    error("item release Failed");
                                }
                                item = null;
                                try {
                                    if (mailItem != null) {
                                        if (Marshal.IsComObject(mailItem)) Marshal.FinalReleaseComObject(mailItem);
                                    }
                                } catch {
                                    error("item.Item release failed");
                                }
                                mailItem = null;
                                err = 0;
                            } catch (RemotingException eX) {
                                error(eX.Message);
                                // A remoting failure closes the session and is rethrown, so the
                                // caller sees the queue as unreachable.
                                PostProcessMailboxCleanup(ref _Session);
                                throw;
                            } catch (ThreadAbortException) { throw; } catch (COMException eX) {
                                // Releases what was fetched and runs a garbage collection before
                                // retrying, so a retry starts without leftover COM references.
                                try {
                                    if (item != null)
                                        if (Marshal.IsComObject(item)) Marshal.FinalReleaseComObject(item);
                                    if (mailItem != null)
                                        if (Marshal.IsComObject(mailItem)) Marshal.FinalReleaseComObject(mailItem);
                                } catch { }
                                item = null;
                                mailItem = null;
                                GC.Collect();
                                // With err starting at 0, the item is retried while err is 0
                                // through 5, six retries in total; the seventh failure logs an
                                // error, resets err and moves to the next item.
                                if (err <= 5) {
                                    debug("COMEx failed " + eX.ErrorCode);
                                    Thread.Sleep(0);
                                    jx--;
                                    err++;
                                } else {
                                    error(String.Format("COMEx {0} {1}", eX.ErrorCode, eX.Message));
                                    err = 0;
                                }
                            } catch (Exception eX) {
                                // Any other failure drops the references without releasing them
                                // and goes on with the next item.
                                item = null;
                                mailItem = null;
                                error(eX.Message);
                            }
                        }
                        // All changes of one folder go to the queue in one call. On a
                        // RemotingException the session is closed and prevData is not saved, so
                        // the same changes come back on the next poll. On any other failure the
                        // folder is reported as failed and the sync state below is not advanced.
                        if (LSharedQueueItemList.Count > 0) {

                            //Add Items to RemoteQueue
                            try {
                                // The whole batch goes to the queue in one Add call inside an
                                // AdaCallContext scope.
                                var arrQueueItem = LSharedQueueItemList.ToArray();
                                using (AdaCallContext.Enter(false))
                                    s_queue.Add(arrQueueItem);
                                // Both failure paths rethrow: a remoting failure after closing the
                                // session, any other failure to the folder-level catch, which
                                // marks the folder failed.
                                LSharedQueueItemList = null;
                            } catch (RemotingException eX) {
                                debug("Remoting Exception " + eX.Message);
                                PostProcessMailboxCleanup(ref _Session);
                                throw;
                            } catch (ThreadAbortException) { throw; } catch (Exception eX) {
                                error("Failed to Add " + eX.Message);
                                throw;
                            }
                        }

                        // The new sync state is read after the batch is queued, so it is saved
                        // only once the changes were handed over.
                        string currentData = syncCollection.SyncData;

                        // The whole list is saved after each folder, so state reached for earlier
                        // folders survives a later failure in the same mailbox.
                        if (string.Equals(prevData, currentData) == false) {
                            listSyncObject.prevData = currentData;
                            SyncObject.Save(cookPath, listSyncObjects);
                        }
                    }
                    // The collection, synchronizer and folder are released in this order; if one
                    // release throws, the references are dropped and a collection is forced.
                    try {

                        if (Marshal.IsComObject(syncCollection)) Marshal.FinalReleaseComObject(syncCollection);
                        if (Marshal.IsComObject(synchronizerFol2)) Marshal.FinalReleaseComObject(synchronizerFol2);
                        if (Marshal.IsComObject(fol2)) Marshal.FinalReleaseComObject(fol2);
                    } catch {
                        error("failed to release sync");
                        fol2 = null;
                        synchronizerFol2 = null;
                        syncCollection = null;
                        GC.Collect();
                    }
                    fol2 = null;
                    synchronizerFol2 = null;
                    syncCollection = null;
                } catch (RemotingException) {
                    throw;
                } catch (ThreadAbortException) { throw; } catch (Exception eX) {
                    // failedFolders starts empty and each failed folder adds a comma and its path,
                    // so the result begins with a comma, as in ",\\\\Box\\Inbox".
                    failedFolders += "," + listSyncObject.folderPath;
                    var debugStr = "Folder " + listSyncObject.folderPath + "Error: " + eX.Message;
                    error(debugStr);
                    debugFail(debugStr);
                }
            }
            // Reached after every folder was tried; the session is left open for the next mailbox.
            debug("Processing Mailbox Done.");
            return numAdded;
        }

        /// <summary>
        /// Closes the kept session; _Session ends up null whether or not the cleanup throws.
        /// </summary>
        public void CleanupSession() {
            try {
                PostProcessMailboxCleanup(ref _Session);
                _Session = null;
            } catch (Exception eX) {
                error("CleanupSession Error: " + eX.Message);
                _Session = null;
            }
        }
        /// <summary>
        /// Logs off and releases a session, sets the caller's variable to null, clears
        /// ExchangeServer and runs the Redemption helper cleanup; a null session returns at once
        /// and touches none of these.
        /// </summary>
        void PostProcessMailboxCleanup(ref RDOSession session) {
            if (session == null)
                return;
            // The underlying MAPI object is taken before Logoff so it can still be released after
            // the session wrapper is gone.
            object sessobj = session.MAPIOBJECT; //pointer
            try {
                // A failed logoff is only logged; the releases below still run.
                session.Logoff();
            } catch (Exception eX) {
                error("Session Logoff Error: " + eX.Message);
            }
            // The session wrapper is released before the MAPI object it was holding.
            try {
                if (session != null) {
                    if (Marshal.IsComObject(session)) Marshal.FinalReleaseComObject(session);
                }
                try {
                    if (sessobj != null) {
                        if (Marshal.IsComObject(sessobj)) Marshal.FinalReleaseComObject(sessobj);
                    }
                } catch {
                    error("release MAPIOBJECT failed");
                }
            } catch (Exception eX) {
                error("postprocess release failed " + eX.Message);
                session = null;
                sessobj = null;
                GC.Collect();
            }
            // Assigning null through the ref parameter clears the caller's field, such as
            // _Session.
            session = null;
            sessobj = null;
            // Clearing the server name makes the next processMailbox call log on again.
            ExchangeServer = null;
            try {
                mapiutils.Cleanup();
            } catch (Exception eX) {
                error("MAPI Cleanup " + eX.Message);
            }
        }
#region IDisposable Interface Implementation

        /// <summary>
        /// Finalizer
        /// </summary>
        ~Red_ICS () {
            // Runs the same cleanup as Dispose when the object is collected without being
            // disposed.
            Dispose();
        }

        /// <summary>
        /// Volatile so the flag written by one thread, such as the finalizer thread, is seen by
        /// others; it makes a second Dispose call do nothing.
        /// </summary>
        volatile bool alreadyDisposed;

        /// <summary>
        /// Releases the Redemption helper and uninitialises MAPI; the kept session is released only
        /// through CleanupSession or PostProcessMailboxCleanup.
        /// </summary>
        public void Dispose () {
            if (!alreadyDisposed) {
                try {
                    // DISPOSABLE NATIVE MEMBER(S)
                    if (mapiutils != null) {
                        try {
                            if (Marshal.IsComObject(mapiutils)) Marshal.FinalReleaseComObject(mapiutils);
                        } catch {
                        }
                        mapiutils = null;
                    }
                    MapiInitialize.UnInit();

                    // The flag is set on success and on failure, so a failed Dispose is never
                    // tried again.
                    alreadyDisposed = true;

                    // Suppressing finalization after a successful dispose stops the finalizer from
                    // running UnInit a second time.
                    GC.SuppressFinalize(this);
                } catch {
                    alreadyDisposed = true;
                }
            }
        }

#endregion IDisposable Interface Implementation

        /// <summary>
        /// Builds the lower-case folder names to skip for one mailbox from the enabled exclusion
        /// rules; a null settings object gives an empty list.
        /// </summary>
        List<string> getUserFoldersExclude(string userguid, string email, CSUMPolling expoll) {
            var retList = new List<string>();

            // An empty list excludes nothing, so every folder of the mailbox is polled.
            if (expoll == null) {
                warning("Empty Exclude List");
                return retList;
            }
            // A rule adds its folder names once for each of its mailbox entries that matches, so
            // duplicates are possible; callers only use Contains, which they do not affect.
            for (int ix = 0; ix < expoll.ExcludeFolderRules.Count; ix++) {
                FolderRule fr = expoll.ExcludeFolderRules[ix];
                if (fr.Enabled) {
                    for (int jx = 0; jx < fr.Mailboxes.Count; jx++) {
                        Mailbox mailb = fr.Mailboxes[jx];
                        // A mailbox value of "*" matches every mailbox whatever its type.
                        if (mailb.Data == "*") {
                            foreach (string s in fr.Folders)
                                retList.Add(s.ToLowerInvariant());
                        } else if (mailb.Type == MailboxType.Email) {
                            // Email entries match the address exactly in any case, or, if they
                            // hold * or ?, as a wildcard pattern.
                            if (String.Equals(mailb.Data, email, StringComparison.InvariantCultureIgnoreCase)) {
                                foreach (string s in fr.Folders)
                                    retList.Add(s.ToLowerInvariant());
                            } else if (mailb.Data.Contains("*") || mailb.Data.Contains("?")) {
                                try {
                                    // The pattern becomes a regular expression: "." is escaped,
                                    // "*" becomes ".+" (at least one character) and "?" becomes
                                    // "."; as it is not anchored it can match anywhere in the
                                    // address, so "a*b" matches any address holding "a", then one
                                    // or more characters, then "b".
                                    string wildcardLike = mailb.Data;
                                    wildcardLike = wildcardLike.Replace(".", "\\.");
                                    wildcardLike = wildcardLike.Replace("*", ".+");
                                    wildcardLike = wildcardLike.Replace('?', '.');
                                    // A pattern that fails to build or match is logged and that
                                    // entry excludes nothing.
                                    Regex r = new Regex(wildcardLike);
                                    var m = r.Match(email);
                                    if (m.Success) {
                                        foreach (string s in fr.Folders)
                                            retList.Add(s.ToLowerInvariant());
                                    }
                                } catch(Exception eX) {
                                    error("EmailWildcard : "+eX.Message);
                                }
                            }
                        } else if (mailb.Type == MailboxType.User) {
                            // User entries match the user guid, ignoring case.
                            if (String.Equals(mailb.Data, userguid, StringComparison.InvariantCultureIgnoreCase)) {
                                foreach (string s in fr.Folders)
                                    retList.Add(s.ToLowerInvariant());
                            }
                        } else {
                            // Entries of any other type are logged and excluded nothing.
                            error("Unhandled User ExcludeFolder");
                        }
                    }
                }
            }
            return retList;
        }
        /// <summary>
        /// Logs on to a mailbox and reads the inbox to check access.
        /// </summary>
        /// <returns>Returns 55 on success, a negative error code on failure</returns>
        public static int TestMailbox(string emailAddr, string serverExch) {
            // Uses its own session and its own MAPI Init and UnInit, so it does not touch the kept
            // session of any instance.
            debug("Testing Mailbox : " + emailAddr + " on " + serverExch);
            // Return codes: 55 on success, -95 when MAPI Init fails, -98 for any other failure,
            // including a failed SetDebugCategory, which is rethrown to the outer catch.
            try {
                try {
                    MapiInitialize.SetDebugCategory(_cat);
                } catch (Exception eX) {
                    error("Failed to Call MapiInit ... check Dependencies?");
                    error(eX.Message);
                    throw;
                }

                try {
                    MapiInitialize.Init();
                } catch (Exception eX) {
                    error("Failed to Initialize MAPI ... is it installed?");
                    error(eX.Message);
                    return -95;
                }

                // Logging on and reading the inbox checks both server reachability and access to
                // the mailbox.
                RDOSession session = new RDOSessionClass();
                session.LogonExchangeMailbox(emailAddr, serverExch);
                RDOFolder inboxFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                RDOItems inboxItems = inboxFolder.Items; //gives Item Collection 
                // Reading the row count makes the store actually be read; the number is only
                // logged.
                int inboxMessages = inboxItems.MAPITable.RowCount;
                debug("Inbox Contains: " + inboxMessages);
                debug("Testing Mailbox...ok");

                // Taken before Logoff so the MAPI object can be released after the session.
                object sessobj = session.MAPIOBJECT;
                session.Logoff();
                try {
                    if (Marshal.IsComObject(inboxItems)) Marshal.FinalReleaseComObject(inboxItems);
                    if (Marshal.IsComObject(inboxFolder)) Marshal.FinalReleaseComObject(inboxFolder);
                } catch (Exception eX) {
                    error("Folder: " + eX.Message);
                }
                try {
                    if (Marshal.IsComObject(session)) Marshal.FinalReleaseComObject(session);
                    session = null;
                    if (Marshal.IsComObject(sessobj)) Marshal.FinalReleaseComObject(sessobj);
                    sessobj = null;
                } catch (Exception eX) {
                    error("Free session " + eX.Message);
                }
                MapiInitialize.UnInit();
                return 55;
            } catch (COMException eX) {
                // Every failure after Init reaches an UnInit here, matching the Init above.
                MapiInitialize.UnInit();
                // The known COM codes only choose a more specific log line; the result is -98 in
                // every case.
                if (eX.ErrorCode == -2147221219) {
                    error("Test Failed : Microsoft Exchange Information Store seems to be down / Permissions Issue->");
                } else if(eX.ErrorCode == -2147221233){
                    error("Test Failed : Mailbox Not found");
                }
                error("Testing Mailbox...Failed " + eX.Message);
                return -98;         // Error code returned to Service
            } catch (Exception eX) {
                MapiInitialize.UnInit();
                error("Testing Mailbox...Failed " + eX.Message);
                return -98;         // Error code returned to Service
            }
        }

        /// <summary>
        /// Makes "_046" plus the 9 characters after the first three of a new Guid's last group: in
        /// a 36-character Guid string the last '-' is at index 23, so Substring(27) returns the
        /// final 9 hex digits.
        /// </summary>
        internal static string RandomShortString() {
            string guid = Guid.NewGuid().ToString();
            string eiStr = guid.TrimEnd('}');
            int index = eiStr.LastIndexOf('-');
            return String.Format("_046{0}", eiStr.Substring(index + 4));
        }

        /// <summary>
        /// Maps default folder source keys to folder types so CreateCookiesFile can type the
        /// top-level folders it walks.
        /// </summary>
        Dictionary<string, FolderType> getDefaultFolders(RDOStore store) {
            // Each default folder has its own try: a missing folder, or a duplicate key throwing
            // in Add, only logs a warning and the map keeps the other entries.
            Dictionary<string, FolderType> r = new Dictionary<string, FolderType>();
            try {
                RDOFolder inboxFolder = store.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                object[] sourceKeys1 = (object[])inboxFolder.get_Fields(PR_SOURCE_KEY);
                string inboxKey = mapiutils.HrArrayToString(sourceKeys1);
                r.Add(inboxKey, FolderType.Inbox);
                if (Marshal.IsComObject(inboxFolder)) Marshal.FinalReleaseComObject(inboxFolder);
            } catch{
                warning("Failed get DefaultFolder inbox");
            }

            try {
                RDOFolder sentFolder = store.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
                object[] sourceKeys1 = (object[])sentFolder.get_Fields(PR_SOURCE_KEY);
                string sentKey = mapiutils.HrArrayToString(sourceKeys1);
                r.Add(sentKey, FolderType.Sent);
                if (Marshal.IsComObject(sentFolder)) Marshal.FinalReleaseComObject(sentFolder);
            } catch {
                warning("Failed get DefaultFolder sent");
            }
            // Deleted Items is typed only when it is not excluded, since excluded folders are
            // never walked.
            if (!ExcludeDeleteFolder) {
                try {
                    RDOFolder delFolder = store.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems);
                    object[] sourceKeys1 = (object[])delFolder.get_Fields(PR_SOURCE_KEY);
                    string delKey = mapiutils.HrArrayToString(sourceKeys1);
                    r.Add(delKey, FolderType.DeletedItems);
                    if (Marshal.IsComObject(delFolder)) Marshal.FinalReleaseComObject(delFolder);
                } catch {
                    warning("Failed get DefaultFolder deleted");
                }
            }
            return r;
        }

        #region Alarms etc
        /// <summary>
        /// All logging goes through Trace with the shared category; warnings and errors get a text
        /// prefix, not a separate category.
        /// </summary>
        static void debug(string s) { Trace.WriteLine(s, _cat); }
        /// <summary>
        /// Writes under the failure category, used for folders that failed during processMailbox.
        /// </summary>
        static void debugFail(string s) { Trace.WriteLine(s, _catFail); }
        static void warning(string s) { Trace.WriteLine(String.Format("warning:{0}", s), _cat); }
        static void error(string s) { Trace.WriteLine(String.Format("error:{0}", s), _cat); }
        #endregion

    }
}
