/*
 * Exports mail items through the Redemption COM library, from an Exchange mailbox or its public
 * folder store or from a PST file, into text files. Each file holds an item's RFC 822 form with
 * extra header lines in front. The code needs this call order: GetDal, then SetOption and Init to
 * open the store, then GetFolders to get a Tree of folders, then SetDestination, SetDateTime and
 * SetXOwner before SaveEmails for each folder, and UnInit at the end. SaveEmails writes each
 * message to a .tmp file, and Utilities.ConvertFile rewrites it as a .txt file with the headers
 * prepended. Items are marked in the store so later runs can skip them, and StopProcessing ends a
 * run between items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web;

using Redemption;
namespace eewiz2.DAL
{
    /// <summary>
    /// Static helpers shared by both backends: file names for exported items, the .tmp-to-.txt
    /// rewrite, Received-header extraction, COM registration and tracing.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Trace category under which every message from error and debug is written.
        /// </summary>
        private const string _cat = "eewiz";
        /// <summary>
        /// The name is unique per call through a fresh GUID, and the machine name prefix keeps
        /// names from different machines apart.
        /// </summary>
        public static string GetFileName()
        {
            return Environment.MachineName + "_" + System.Guid.NewGuid().ToString() + ".txt";

        }
        /// <summary>
        /// Same pattern as GetTempFileName but ending in .txt. For machine "HOST", guid g and i = 3
        /// it gives "HOST_g_3.txt", which is also the name ConvertFile produces from the .tmp form.
        /// </summary>
        public static string GetFileName(string guid, int i)
        {
            return Environment.MachineName +"_"+ guid + "_" + i.ToString() + ".txt";

        }
        /// <summary>
        /// SaveEmails writes each exported item to this name first. The guid is fixed per
        /// SaveEmails call and i counts exported items from 1, so names within one call never
        /// clash.
        /// </summary>
        public static string GetTempFileName(string guid, int i)
        {

            return Environment.MachineName + "_" + guid + "_" + i.ToString() + ".tmp";

        }
        /// <summary>
        /// Copies filename into a new file whose name has ".tmp" replaced by ".txt". It writes the
        /// non-empty headers first, each as one CRLF-ended line, then the original bytes unchanged,
        /// and finally deletes the source. Replace affects every ".tmp" in the path. If there is
        /// none, the target equals the source, CreateNew fails because the file exists, and the
        /// error is logged and rethrown. Any failure in the copy leaves the source in place.
        /// </summary>
        public static void ConvertFile(string filename, string[] headers)
        {
            string convfile = null;
            FileStream infile = null;
            FileStream outfile = null;
            try
            {
                infile = new FileStream(filename, FileMode.Open, FileAccess.Read);
                string oldfile = Path.GetFileName(filename);
                convfile = filename.Replace(".tmp", ".txt");
                // CreateNew throws if the .txt already exists, so an earlier output is never
                // overwritten.
                outfile = new FileStream(convfile, FileMode.CreateNew, FileAccess.Write, FileShare.None);

                // The writer uses its default encoding, UTF-8 without a byte order mark, and is
                // used for the header lines only.
                StreamWriter sw = new StreamWriter(outfile);
                // Header lines end in CRLF as in the RFC 822 text behind them (WriteLine would use the
                // platform's line end).
                sw.NewLine = "\r\n";
                // Write Headers
                foreach (string h in headers)
                {
                    // Null or empty entries are how callers leave out a header they don't have,
                    // such as a missing Received line, so they produce no blank line.
                    if (!string.IsNullOrEmpty(h))
                        sw.WriteLine(h);
                }
                // The writer buffers text. Flushing here puts the headers into the stream before
                // the raw copy below writes to the same stream; otherwise they would land after or
                // among the body bytes.
                sw.Flush();

                // Starting at 1 lets the loop run at least once; a read of 0 marks end of file.
                int bytesRead = 1;
                byte[] buffer = new byte[1024 * 5];
                while (bytesRead > 0)
                {
                    bytesRead = infile.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                        outfile.Write(buffer, 0, bytesRead);
                }
                outfile.Flush();
                outfile.Close();
                infile.Close();
            }
            catch (Exception e)
            {
                // The exception is logged, then rethrown unchanged so the caller's per-item
                // handler counts the item as failed.
                error("Convert File Failed " + e.Message);
                throw;
            }
            finally
            {
                // Runs on success and failure alike so neither file handle stays open, which
                // matters for the File.Delete below.
                if (infile != null)
                    infile.Dispose();
                if (outfile != null)
                    outfile.Dispose();
            }
            try
            {
                // Deleting is best effort: a failure only leaves the .tmp next to the .txt and
                // does not fail the export.
                File.Delete(filename);
            }
            catch { }
        }
        /// <summary>
        /// Convenience form for two headers; nulls are still skipped by the array version.
        /// </summary>
        public static void ConvertFile(string filename, string header1, string header2)
        {
            string[] a = { header1, header2 };
            ConvertFile(filename, a);

        }
        /// <summary>
        /// Takes the raw transport headers of a message and returns its first Received line, or
        /// null. Folded continuation lines are joined first, so "Received: from a\r\n\tby b\r\n"
        /// becomes "Received: from a by b". If no line starts with "Received: ", the first line
        /// starting with "from " and longer than seven characters is taken and given that prefix.
        /// Null, empty, or neither form found yields null, which ConvertFile then skips.
        /// </summary>
        public static string ConvertExchangeReceivedHeaders(string rechead)
        {
            if(string.IsNullOrEmpty(rechead))
                return null;
            // Unfolding must come before the split, or a continuation would become a line of its
            // own and be dropped.
            rechead = rechead.Replace("\r\n\t", " "); // Fold whitespace
            rechead = rechead.Replace("\r\n ", " "); // Fold whitespace

            // RemoveEmptyEntries drops the blank line that ends a header block.
            string[] norm = rechead.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string rh = null;
            foreach (string item in norm)
            {
                if (item.StartsWith("Received: "))
                {
                    rh = item.Trim(new char[] { '\r', '\n' });
                    break;
                }
                else if (item.StartsWith("from ") && item.Length>7)
                { // "from nnn mail1 (..):
                    rh = "Received: " + item.Trim(new char[] { '\r', '\n' });
                    break;
                }
            }
            return rh;
        }
        /// <summary>
        /// Runs regsvr32 silently on redemption.dll in the folder of the running assembly and waits
        /// for it to finish. The exit code is only traced, so success is judged by retrying COM
        /// creation, as both Inititialise methods do.
        /// </summary>
        public static void RegisterRedemption()
        {
            debug("Registering Redemption");
            ProcessStartInfo psi = new ProcessStartInfo("REGSVR32");
            string curpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string rpath = Path.Combine(curpath, "redemption.dll");
            // The path is quoted so a folder with spaces stays one argument; /s suppresses
            // regsvr32's message boxes.
            psi.Arguments = "\"" + rpath + "\" /s";
            debug(psi.Arguments);
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process regsvr32 = Process.Start(psi);
            // Waiting keeps the caller from retrying COM creation before registration has ended.
            regsvr32.WaitForExit();
            debug("Registering Redemption.. " + regsvr32.HasExited.ToString() + " " + regsvr32.ExitCode);


        }
        /// <summary>
        /// Errors and debug text both go to the trace listeners under the same category, told apart
        /// only by the "error:" prefix.
        /// </summary>
        public static void error(string s)
        {
            Trace.WriteLine("error:" + s, _cat);


        }
        public static void debug(string s)
        {
            Trace.WriteLine(s, _cat);

        }

    }
    /// <summary>
    /// Common contract for a mail source. State set through SetDestination, SetDateTime and
    /// StopProcessing is read by SaveEmails in the subclasses.
    /// </summary>
    public abstract class EEWizDAL
    {
        /// <summary>
        /// Folder that receives exported files; it must be set before SaveEmails, which combines it
        /// with each file name.
        /// </summary>
        protected string destination;
        /// <summary>
        /// Items whose SentOn is later than this are skipped. The default DateTime value would skip
        /// every item with a real sent date, so SetDateTime is needed before SaveEmails.
        /// </summary>
        protected DateTime cutoffTime;
        /// <summary>
        /// volatile so a StopProcessing call from another thread is seen by the SaveEmails loop,
        /// which checks it once before each item; the current item still finishes. It is never
        /// reset, so after a stop every later SaveEmails call on the same object ends at once.
        /// </summary>
        protected volatile bool stop;
        public abstract void Init(string path);
        public abstract void UnInit();
        public abstract Tree GetFolders();
        public abstract void SaveEmails(object folderTag, EmailUpdateDelegate upemailD, string folderHeader, out Status stat);
        public abstract void SetXOwner(string header);
        public abstract void SetOption(string option, object value);
        public void SetDestination(string s)
        {
            destination = s;
        }
        public void SetDateTime(DateTime dt)
        {
            cutoffTime = dt;
        }
        public void StopProcessing()
        {
            stop = true;
        }

    }
    /// <summary>
    /// Reads an Exchange mailbox, or its public folder store, through a Redemption RDOSession.
    /// Export state is recorded on each item in one of eleven named string properties.
    /// </summary>
    public class ExchDAL : EEWizDAL
    {
        /// <summary>
        /// MAPI property tags read with get_Fields, named as their comments say.
        /// </summary>
        const int PR_SOURCE_KEY = 0x65E00102; // PR_SOURCE_KEY
        const int PR_TRANSPORT_MESSAGE_HEADERS = 0x7D001F; // PR_TRANSPORT_MESSAGE_HEADERS

        /// <summary>
        /// Value written into a free named property to mark an item as exported; it is compared
        /// with ordinal equality.
        /// </summary>
        private const string MSEXC_ITEM_PROCESSED_FLAG = "255DAA0D-B0AF-4640-AEBB-4039B07E5F3B";
        private RDOSession session;
        private RDOStore store;
        private string config;
        /// <summary>
        /// Set by SetOption("publicfolders") and read by Init and SetXOwner, so it must be set
        /// before both.
        /// </summary>
        private bool publicFolderMode = false;
        private bool processMarkItems = false;
        private MAPIUtils mapiutils;
        private string email;
        private string userguid;
        private string xheader_owner;
        /// <summary>
        /// Slots checked in order by SaveEmails. The marker is written only when none of them holds
        /// it yet, into the first empty one. If all are filled with other values, the item is
        /// exported without a mark.
        /// </summary>
        private string[] extendedAttributes = new string[]{
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/804F001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8050001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8051001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8052001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8053001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8054001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8055001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8056001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8057001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8058001E",
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8059001E" };
        /// <summary>
        /// The "markitems" option clears this rather than setting it.
        /// </summary>
        private bool markItems = true;

        /// <summary>
        /// Both COM objects are created here, so construction fails if Redemption is not
        /// registered; Inititialise probes for this and repairs the registration.
        /// </summary>
        public ExchDAL()
        {
            session = new RDOSessionClass();
            mapiutils = new MAPIUtilsClass();
        }
        /// <summary>
        /// config holds two '$'-separated parts. The first is passed to LogonExchangeMailbox as the
        /// mailbox and kept as email; the second is passed as its second argument. Empty parts are
        /// dropped, so "a$$b" still gives two parts, while fewer than two throws
        /// IndexOutOfRangeException before logon.
        /// </summary>
        public override void Init(string config)
        {
            this.config = config;
            Utilities.debug("ExchangeDAL: " + this.config);

            string[] pa = config.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);

            session.LogonExchangeMailbox(pa[0], pa[1]);
            email = pa[0];

            // If the public folder store can't be found and the session has more than one store,
            // the first store in the collection is used instead; otherwise store stays null.
            if (publicFolderMode)
            {
                Utilities.debug("PublicFolderMode");
                RDOStores rdos = session.Stores;
                try
                {
                    store = rdos.FindExchangePublicFoldersStore();
                }
                catch (Exception e)
                {
                    Utilities.error("Failed to get PublicFolderDB " + e.Message);
                    if (rdos.Count > 1)
                    {
                        Utilities.debug("Get First Store for PublicFolderDB");
                        store = rdos.get__Item(1);

                    }
                }

            }
            else
            {
                Utilities.debug("Default Store");
                store = session.Stores.DefaultStore;
            }
        }

        /// <summary>
        /// Releases the store, logs off and releases the session, then releases the raw MAPI object
        /// and the MAPIUtils helper. Failures in the first two steps are ignored so the later
        /// releases still run. A second call returns at once because session is then null.
        /// </summary>
        public override void UnInit()
        {

            if (session == null)
                return;
            // RC2 Activate it to fix entry limiit problem.
            object mapi = session.MAPIOBJECT;
            // The MAPI object was fetched above, before the session is released and set to null,
            // since it can no longer be reached through session afterwards.
            try
            {


                if (store != null)
                    if (Marshal.IsComObject(store)) Marshal.FinalReleaseComObject(store);
                store = null;

                if (session != null)
                {
                    session.Logoff();
                    if (Marshal.IsComObject(session)) Marshal.FinalReleaseComObject(session);
                }
                session = null;
            }
            catch { }

            try
            {

                if (Marshal.IsComObject(mapi)) Marshal.FinalReleaseComObject(mapi);
                mapi = null;

            }
            catch { }
            if (mapiutils != null)
            {
                if (Marshal.IsComObject(mapiutils)) Marshal.FinalReleaseComObject(mapiutils);
                mapiutils = null;
            }
            Utilities.debug("ExchangeDAL UnInit OK");
        }

        /// <summary>
        /// Options only switch flags; value is read only for "userguid", and "markitems" turns
        /// marking off. Unknown names are ignored.
        /// </summary>
        public override void SetOption(string option, object value)
        {
            Utilities.debug("SetOption: " + option);
            if (string.Equals(option, "publicfolders", StringComparison.InvariantCultureIgnoreCase))
                publicFolderMode = true;
            else if (string.Equals(option, "markitems", StringComparison.InvariantCultureIgnoreCase))
                markItems = false;
            else if (string.Equals(option, "processmarkitems", StringComparison.InvariantCultureIgnoreCase))
                processMarkItems = true;
            else if (string.Equals(option, "userguid", StringComparison.InvariantCultureIgnoreCase))
                userguid = (string)value;
        }
        /// <summary>
        /// Adds fol and, recursively, all its subfolders to tree. On the first call tree is null
        /// and this folder becomes the root, which is why tree is passed by ref; deeper calls
        /// append the new node to the parent's nodes. Each node carries a '|'-joined path of names
        /// and of IDs. A folder that throws UnauthorizedAccessException is left out together with
        /// its subfolders.
        /// </summary>
        private void GetFolderDetails(RDOFolder fol, ref Tree tree, string parentPath, string idPath, Dictionary<string, string> folderIds)
        {
            try
            {
                RDOItems items = fol.Items;
                MAPITable mapitable = items.MAPITable;
                // The item count comes from the contents table's row count rather than from
                // enumerating items.
                int mailCount = mapitable.RowCount;

                string name = fol.Name;
                Utilities.debug("Folder: " + name);
                string entID = fol.EntryID; // full ID

                Tree newtree = new Tree(name, mailCount, entID, config, this);
                // The source key comes back as an object[]; HrArrayToString turns it into the text
                // used as ID and as the folderIds key.
                object[] ksd = (object[])fol.get_Fields(PR_SOURCE_KEY); // SOURCE KEY
                newtree.ID = mapiutils.HrArrayToString(ksd);
                // Inbox and Sent get IDs built from userguid instead of their source key; with
                // userguid unset these are just "I_" and "S_".
                if (folderIds.ContainsKey(newtree.ID))
                {
                    if (folderIds[newtree.ID] == "Inbox")
                        newtree.ID = "I_"+userguid;
                    else if (folderIds[newtree.ID] == "Sent")
                        newtree.ID = "S_"+userguid;
                }
                // Names holding '%' are taken as URL-encoded. A literal '+' would decode to a
                // space, so it is escaped first: "50%25+off" becomes "50%25%2boff" and decodes to
                // "50%+off".
                if (name.IndexOf('%') >= 0)
                {
                    if(name.IndexOf('+')>=0)
                        name = name.Replace("+", "%2b"); // Handle Urldecoding issue
                    name = HttpUtility.UrlDecode(name);
                }
                if (tree != null)
                {
                    // A '|' inside a name is escaped as "\|" so it cannot be read as the path
                    // separator.
                    newtree.fullPath = parentPath + '|' + name.Replace("|", @"\|");
                    newtree.ID_Path = idPath + '|' + newtree.ID;

                    tree.nodes.Add(newtree);

                }
                else
                {

                    // Only the root gets the mailbox address appended to its display name.
                    newtree.Name = name + " [" + email + "]";


                    tree = newtree;

                }
                RDOFolders folder = fol.Folders;
                if (folder != null && folder.Count > 0)
                {

                    foreach (RDOFolder item in folder)
                    {


                        // newtree is never null here, so the ref leaves it unchanged; children
                        // take this node's paths as their prefix.
                        GetFolderDetails(item, ref newtree, newtree.fullPath, newtree.ID_Path, folderIds);
                        // Each child COM object is released as soon as its subtree is done, so
                        // open MAPI objects don't pile up over a deep walk.
                        if (Marshal.IsComObject(item)) Marshal.FinalReleaseComObject(item);
                    }
                }
                if (Marshal.IsComObject(mapitable)) Marshal.FinalReleaseComObject(mapitable);
                if (Marshal.IsComObject(folder)) Marshal.FinalReleaseComObject(folder);
                if (Marshal.IsComObject(items)) Marshal.FinalReleaseComObject(items);

            }
            catch (UnauthorizedAccessException) { }

        }
        /// <summary>
        /// Maps the source keys of the default Inbox and Sent folders to their role, then walks the
        /// store from the IPM root. Returns null if the root itself cannot be read.
        /// </summary>
        public override Tree GetFolders()
        {

            RDOFolder rootfol = store.IPMRootFolder;

            Tree tree = null;
            // Default Folder ID and name HashTable
            Dictionary<string, string> folderIds = new Dictionary<string, string>();
            // If either lookup fails, as in public folder mode, the map keeps whatever was added
            // before the failure and the walk still runs.
            try
            {
                RDOFolder fol = store.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                object[] ksd = (object[])fol.get_Fields(PR_SOURCE_KEY);
                string id = mapiutils.HrArrayToString(ksd);
                folderIds.Add(id, "Inbox");
                if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);

                fol = store.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
                ksd = (object[])fol.get_Fields(PR_SOURCE_KEY);
                id = mapiutils.HrArrayToString(ksd);
                folderIds.Add(id, "Sent");
                if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);
            }
            catch {/* Only Catch for PF mode, when default folders is PF folder */}
          

            GetFolderDetails(rootfol, ref tree, "", "",folderIds);
            if (Marshal.IsComObject(rootfol)) Marshal.FinalReleaseComObject(rootfol);


            return tree;

        }
        /// <summary>
        /// folderTag is a folder EntryID. Only IPM.Note items sent no later than cutoffTime are
        /// considered. Those not yet marked, or all of them with processMarkItems, are marked if
        /// marking is on, saved as RFC 822 to a .tmp file and converted to .txt with the owner,
        /// folder and Received headers in front. Each item adds exactly one to stat.Total: the two
        /// early skip paths add before continue, every other path at the bottom. An exception on
        /// one item counts it as failed and moves on.
        /// </summary>
        public override void SaveEmails(object folderTag, EmailUpdateDelegate upemailD, string folderHeader, out Status stat)
        {
            string folderID = (string)folderTag;
            stat = new Status();
            RDOFolder fol;


            // Connect via entryid
            fol = store.GetFolderFromID(folderID, 0);


            Utilities.debug("Processing Folder: " + fol.Name);
            RDOItems items = fol.Items;

            // One guid per call keeps file names from different folders or runs apart; i counts
            // only exported items.
            string guid = Guid.NewGuid().ToString();
            int i = 0;

            foreach (RDOMail mail in items)
            {
                if (stop)
                    break;
                try
                {
                    string mClass = mail.MessageClass;
                    // Exact, case-insensitive match, so a class such as "IPM.Note.SMIME" is
                    // skipped too.
                    if (!string.Equals(mClass, "IPM.Note", StringComparison.InvariantCultureIgnoreCase))
                    {
                        stat.Skipped++;
                        stat.Total++;
                        Utilities.debug("Item not an Email....Skipping " + mClass);
                        if (Marshal.IsComObject(mail)) Marshal.FinalReleaseComObject(mail);
                        continue;
                    }

                    string subject = mail.Subject;
                    // Gather Email Details
                    Utilities.debug("Processing: " + subject);
                    // Check Send Date, skip if out of cutoff 
                    if (mail.SentOn > cutoffTime)
                    {
                        Utilities.debug("Email out of datetime range...Skipping");
                        stat.Skipped++;
                        stat.Total++;
                        if (Marshal.IsComObject(mail)) Marshal.FinalReleaseComObject(mail);
                        continue;
                    }

                    bool processed = false;
                    // -1 means no free slot has been found yet.
                    int firstFree = -1;
                    for (int j = 0; j < extendedAttributes.Length; j++)
                    {
                        object kf = mail.get_Fields(extendedAttributes[j]);
                        if (kf == null)
                        {
                            if (firstFree == -1)
                                firstFree = j;
                            continue;
                        }


                        // Finding the marker clears firstFree so a processed item is never marked
                        // a second time, even when processMarkItems exports it again.
                        if (string.Equals(kf.ToString(), MSEXC_ITEM_PROCESSED_FLAG, StringComparison.Ordinal))
                        {
                            processed = true;
                            Utilities.debug("Already Processed");
                            firstFree = -1;
                            break;
                        }
                    }

                    if (!processed || processMarkItems)
                    {
                        // The mark is saved before the export, so an item whose export then fails
                        // stays marked and is skipped on later runs unless processmarkitems is
                        // set.
                        if (markItems && firstFree >= 0)
                        {
                            mail.set_Fields(extendedAttributes[firstFree], MSEXC_ITEM_PROCESSED_FLAG);
                            mail.Save();
                            Utilities.debug("Marked");
                        }

                        i++;

                        string ef = Path.Combine(destination, Utilities.GetTempFileName(guid, i));
                        // Null when the item has no transport headers; no Received line is then
                        // written.
                        string rechead = (string)mail.get_Fields(PR_TRANSPORT_MESSAGE_HEADERS);
                        rechead = Utilities.ConvertExchangeReceivedHeaders(rechead);

                        // Progress callback with the subject, raised before the file is written.
                        upemailD.Invoke(subject);
                        mail.SaveAs(ef, rdoSaveAsType.olRFC822);
                        // Header order in the output is owner, folder header, Received; nulls are
                        // left out.
                        Utilities.ConvertFile(ef, new string[] { xheader_owner, folderHeader, rechead });
                        stat.Processed++;
                        Utilities.debug("Done");
                    }
                    else
                    {
                        Utilities.debug("Skipped");
                        stat.Skipped++;
                    }


                }
                catch (Exception e)
                {
                    Utilities.error("Exception: " + e.Message);
                    stat.Failed++;
                }

                stat.Total++;
                if (Marshal.IsComObject(mail)) Marshal.FinalReleaseComObject(mail);


            }
            Utilities.debug("Processing Folder ... OK");
            if (Marshal.IsComObject(items)) Marshal.FinalReleaseComObject(items);
            if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);
        }
        /// <summary>
        /// In public folder mode the given header is used as is. Otherwise h is ignored and the
        /// header is built from the mailbox given to Init, so Init must run first.
        /// </summary>
        public override void SetXOwner(string h)
        {
            if (publicFolderMode)
                xheader_owner = h;
            else
                xheader_owner = "X-Owner: " + email;
        }
        /// <summary>
        /// Factory returning the Exchange backend through the base type.
        /// </summary>
        public static EEWizDAL GetDal()
        {

            return new ExchDAL();
        }
        /// <summary>
        /// Probes whether Redemption's session class can be created. If not, it registers the DLL
        /// once and probes again, returning false only when the second attempt also fails. Each
        /// probe object is released at once.
        /// </summary>
        public static bool Inititialise()
        {

            try
            {
                RDOSession comm = new RDOSessionClass();
                if (Marshal.IsComObject(comm)) Marshal.FinalReleaseComObject(comm);
                return true;
            }
            catch
            {
                Utilities.debug("Redemption Failed");

                Utilities.RegisterRedemption();
                try
                {
                    RDOSession comm = new RDOSessionClass();
                    if (Marshal.IsComObject(comm)) Marshal.FinalReleaseComObject(comm);
                    return true;
                }
                catch(Exception e)
                {
                    Utilities.error("Redemption Failedx2 " + e.Message);
                    return false;
                }

            }

        }

    }
    /// <summary>
    /// Reads a PST file through Redemption. Export state is kept as a user property on each item,
    /// and conversation headers are added to the output.
    /// </summary>
    public class PSTDAL : EEWizDAL
    {
        /// <summary>
        /// Name of the integer user property marking an item as exported; only its presence is
        /// checked, not its value.
        /// </summary>
        const string _GFIPSTExporter_IsExported = "GFIPSTExporter_IsExported";
        const int PR_TRANSPORT_MESSAGE_HEADERS = 0x7D001F; // PR_TRANSPORT_MESSAGE_HEADERS
        const int PR_CONVERSATION_TOPIC = 0x70001E;
        const int PR_CONVERSATION_INDEX = 0x710102;

        private RDOSession session;
        private RDOPstStore store;
        private MAPIUtils mapiutils;
        private string path;
        private bool markItems = true;
        private bool processMarkItems = false;
        private string xheader_owner;

        public PSTDAL() { }
        /// <summary>
        /// path is the PST file, kept for Tree nodes and for the root's display name. The COM
        /// objects are created here rather than in the constructor, so UnInit before Init just
        /// returns.
        /// </summary>
        public override void Init(string path)
        {
            mapiutils = new MAPIUtilsClass();
            Utilities.debug("PSTDAL: " + path);
            this.path = path;
            session = new RDOSessionClass();
            store = session.LogonPstStore(path, 2, "", "", null);
            Utilities.debug("PSTDAL..OK");
        }
        /// <summary>
        /// mapiutils is released before the session check, so it is freed even if Init failed
        /// before logon. The store and session are then released as in ExchDAL, but errors there
        /// are not caught.
        /// </summary>
        public override void UnInit()
        {
            try
            {
                if (mapiutils != null)
                    if (Marshal.IsComObject(mapiutils)) Marshal.FinalReleaseComObject(mapiutils);
                mapiutils = null;
            }
            catch { mapiutils = null; }

            if (session == null)
                return;
            Utilities.debug("Uninit PSTDal");
            
            if (store != null)
                if (Marshal.IsComObject(store)) Marshal.FinalReleaseComObject(store);
            store = null;

            if (session != null)
            {
                session.Logoff();
                if (Marshal.IsComObject(session)) Marshal.FinalReleaseComObject(session);
            }
            session = null;


            Utilities.debug("Uninit PSTDal...ok");
        }
        /// <summary>
        /// Only two flags exist here; "publicfolders" and "userguid" are ignored, and value is
        /// never read.
        /// </summary>
        public override void SetOption(string option, object value)
        {
            if (string.Equals(option, "processmarkitems", StringComparison.InvariantCultureIgnoreCase))
                processMarkItems = true;

            else if (string.Equals(option, "markitems", StringComparison.InvariantCultureIgnoreCase))
            {
                markItems = false;
            }
        }
        /// <summary>
        /// Same recursive walk as ExchDAL.GetFolderDetails, but keyed on EntryIDs and with no
        /// access-denied handling, so an error in any folder ends the whole walk. Inbox and Sent
        /// get the path IDs "I_(userguid)" and "S_(userguid)" exactly as written.
        /// </summary>
        private void GetFolderDetails(RDOFolder fol, ref Tree tree, string parentPath,
            string idPath, Dictionary<string, string> defFolders)
        {
            RDOItems items = fol.Items;
            int mailCount = items.Count;

            string name = fol.Name;
            Utilities.debug("Folder: " + name);

            string ID = fol.EntryID;
            // Reduce ID style
            string actualID = ID;
            // Only ID_Path uses actualID; the node's ID uses ID.
            if (defFolders.ContainsKey(ID))
            {
                if (defFolders[ID] == "Inbox")
                    actualID = "I_(userguid)";
                else if (defFolders[ID] == "Sent")
                    actualID = "S_(userguid)";
            }
            else if (ID.Length > 45) // Other folders
            {

                // For any other EntryID longer than 45 characters, only the last 44 are kept in
                // ID: a 100-character ID gives i = 56 and a 44-character suffix. actualID was
                // copied before this, so ID_Path still holds the full EntryID.
                int i = ID.Length - (46-2);
                ID = ID.Substring(i);

            }

            if (name.IndexOf('%') >= 0)
            {
                if (name.IndexOf('+') >= 0)
                    name = name.Replace("+", "%2b"); // Handle Urldecoding issue
                name = HttpUtility.UrlDecode(name);
            }
            Tree newtree = new Tree(name, mailCount, fol.EntryID, path, this);
            newtree.ID = ID;

            if (tree != null)
            {
                newtree.fullPath = parentPath + '|' + name.Replace("|", @"\|");
                newtree.ID_Path = idPath + '|' + actualID;

                tree.nodes.Add(newtree);

            }
            else
            {
                // The root shows the PST's file name, not its full path.
                string filename = Path.GetFileName(path);
                newtree.Name = name + " [" + filename + "]";
                tree = newtree;


            }
            RDOFolders folder = fol.Folders;
            if (folder != null && folder.Count > 0)
            {

                foreach (RDOFolder item in folder)
                {


                    GetFolderDetails(item, ref newtree, newtree.fullPath, newtree.ID_Path, defFolders);
                    if (Marshal.IsComObject(item)) Marshal.FinalReleaseComObject(item);
                }
            }
            if (Marshal.IsComObject(folder)) Marshal.FinalReleaseComObject(folder);
            if (Marshal.IsComObject(items)) Marshal.FinalReleaseComObject(items);

        }
        /// <summary>
        /// Collects the EntryIDs of the default Inbox and Sent folders, then walks from the IPM
        /// root. There is no catch, so a failed lookup ends the call.
        /// </summary>
        public override Tree GetFolders()
        {

            RDOFolder rootfol = store.IPMRootFolder;
            RDOItems items = rootfol.Items;
            Tree tree = null;

            Dictionary<string, string> defFolders = new Dictionary<string, string>();
           
            RDOFolder fol = store.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
            string id = fol.EntryID;
            defFolders.Add(id, "Inbox");
            if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);
            fol = store.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
            id = fol.EntryID;
            defFolders.Add(id, "Sent");
            if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);

            GetFolderDetails(rootfol, ref tree, "", "", defFolders);
            if (Marshal.IsComObject(items)) Marshal.FinalReleaseComObject(items);
            if (Marshal.IsComObject(rootfol)) Marshal.FinalReleaseComObject(rootfol);

            return tree;


        }

        /// <summary>
        /// Stored as given; this backend has no mailbox address to build one from.
        /// </summary>
        public override void SetXOwner(string h)
        {
            xheader_owner = h;
        }
        
        
        /// <summary>
        /// Like ExchDAL.SaveEmails, but every item is tried regardless of message class, and the
        /// mark is a user property. The mark is added before export, but mail.Save is reached only
        /// after ConvertFile succeeds. Each item adds one to stat.Total.
        /// </summary>
        public override void SaveEmails(object folderTag, EmailUpdateDelegate upemailD, string folderHeader, out Status stat)
        {
            string folderID = (string)folderTag;
            stat = new Status();
            string guid = Guid.NewGuid().ToString();
            int i = 0;

            RDOFolder fol = store.GetFolderFromID(folderID, 16);
            RDOItems items = fol.Items;
            foreach (RDOMail mail in items)
            {
                if (stop)
                    break;
                try
                {
                    // Check Send Date, skip if out of cutoff 
                    if (mail.SentOn > cutoffTime)
                    {
                        Utilities.debug("Email out of datetime range...Skipping");
                        stat.Skipped++;
                        stat.Total++;
                        if (Marshal.IsComObject(mail)) Marshal.FinalReleaseComObject(mail);
                        continue;
                    }

                    string subject = mail.Subject;
                    Utilities.debug("Processing: " + subject);

                    bool alreadyProcessed = false;

                    try
                    {

                        // User properties are read by index from 1 to Count; the loop does not
                        // stop at the first match.
                        RDOUserProperties userProps = mail.UserProperties;
                        int prop = userProps.Count;
                        for (int x = 1; x <= prop; x++)
                        {
                            RDOUserProperty userProp = userProps.get__Item(x);
                            if (userProp.Name == _GFIPSTExporter_IsExported)
                                alreadyProcessed = true;
                        }


                        // The new property is set on the item object here and committed by
                        // mail.Save below.
                        if (markItems && !alreadyProcessed)
                        {
                            RDOUserProperty newProp = userProps.Add(_GFIPSTExporter_IsExported,
                            rdoUserPropertyType.olInteger, false, null);

                            newProp.Value = 1;
                        }

                        if (Marshal.IsComObject(userProps)) Marshal.FinalReleaseComObject(userProps);
                    }
                    catch (Exception e)
                    {
                        // A failure while checking or marking is only logged; alreadyProcessed
                        // keeps whatever the loop reached, and the item goes on to the export
                        // decision.
                        Utilities.error("Error Check ProcessedFlag " + e.Message);
                    }
                    // processMarkItems exports marked items again; without it they are only
                    // counted as skipped.
                    if (alreadyProcessed && !processMarkItems)
                    {
                        Utilities.debug("Already processed");
                        stat.Skipped++;
                    }
                    else
                    {
                        i++;

                        string ef = Path.Combine(destination, Utilities.GetTempFileName(guid, i));
                        string thrTopic = null;
                        string thrIndex = null;
                        try
                        {

                            object topic = mail.get_Fields(PR_CONVERSATION_TOPIC);
                            object index = mail.get_Fields(PR_CONVERSATION_INDEX);
                            // Both thread headers are written only when index and topic are both
                            // present. With an index but no topic both are cleared, and without an
                            // index both stay null, so ConvertFile leaves them out. Errors while
                            // reading them are swallowed.
                            if (index != null)
                            {
                                thrIndex = mapiutils.HrArrayToString(index);
                                if (topic != null)
                                {
                                    thrTopic = "Thread-topic: " + topic.ToString();
                                    if (thrIndex != null)
                                        thrIndex = "x-thread-index: " + thrIndex;
                                }
                                else
                                {
                                    thrIndex = null;
                                    thrTopic = null;
                                }
                            }

                        }
                        catch
                        {
                        }
                        // Same Received-line extraction as in ExchDAL.
                        string rechead = (string)mail.get_Fields(PR_TRANSPORT_MESSAGE_HEADERS);
                        rechead = Utilities.ConvertExchangeReceivedHeaders(rechead);

                        upemailD.Invoke(subject);
                        mail.SaveAs(ef, rdoSaveAsType.olRFC822);
                        // Header order is owner, folder header, x-thread-index, Thread-topic,
                        // Received; nulls are skipped.
                        Utilities.ConvertFile(ef,
                            new string[] { xheader_owner, folderHeader, thrIndex, thrTopic, rechead });

                        stat.Processed++;

                        // Runs also when marking is off, and only after the file is written, so an
                        // export that throws never reaches this commit.
                        mail.Save();
                        Utilities.debug("Ok");
                    }


                }
                catch (Exception e)
                {
                    stat.Failed++;
                    Utilities.error("Failed: " + e.Message);
                }
                stat.Total++;
                if (Marshal.IsComObject(mail)) Marshal.FinalReleaseComObject(mail);

            }
            if (Marshal.IsComObject(items)) Marshal.FinalReleaseComObject(items);
            if (Marshal.IsComObject(fol)) Marshal.FinalReleaseComObject(fol);
        }
        /// <summary>
        /// Factory for the PST backend; Init still has to open the file.
        /// </summary>
        public static EEWizDAL GetDal()
        {

            return new PSTDAL();
        }
        /// <summary>
        /// Same probe, register and retry as ExchDAL.Inititialise, but it creates the MAPIUtils
        /// class instead of a session.
        /// </summary>
        public static bool Inititialise()
        {

            try
            {
                MAPIUtils comm = new MAPIUtilsClass();
                if (Marshal.IsComObject(comm)) Marshal.FinalReleaseComObject(comm);
                return true;
            }
            catch
            {
                Utilities.debug("Redemption Failed");

                Utilities.RegisterRedemption();
                try
                {
                    MAPIUtils comm = new MAPIUtilsClass();
                    if (Marshal.IsComObject(comm)) Marshal.FinalReleaseComObject(comm);
                    return true;
                }
                catch(Exception e)
                {
                    Utilities.error("Redemption Failedx2 " + e.Message);
                    return false;
                }

            }

        }

    }


}
