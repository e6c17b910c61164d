/*
 * Exposes a remotable search service over dtSearch full-text indexes, each paired with a metadata
 * store. It sets engine options and an optional shared index cache, creates, checks, resets, holds
 * and drops indexes, reports their statistics and state, and runs searches. Each index root holds
 * index.xml, an index folder with numbered sibling folders, and a store folder with the meta
 * database; most members find roots through GetSearchCS or Management. Hint, IndexInfo and _search
 * take each index with Management.UseIndex and release it when done. A search turns SearchOptions
 * into a request through BuildQ and BuildXFilter, merges per-database access filters, runs one
 * SearchJob over every folder and maps hits back to database ids. Init has to run before members
 * that use the VSS listener, the options or the watcher map, and UnInit disposes the cache that
 * every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;

using Search.Common;
using Search.Management;
using Search.Meta;
using Search.Meta.Engine;

using dtSearch.Engine;

using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.CS;

using ML.Remoting;


namespace Search.Query {
    #region Enums
    #endregion


    #region Extension of SearchEmailResults
    internal partial class _searchresults {
        internal bool _isvalid;

        internal int curpos;
    }
    #endregion

    /// <summary>
    /// Derives from MarshalByRefObject, so remoting callers in other application domains hold a
    /// proxy and each call runs on this one instance and its fields.
    /// </summary>
    public class SearchQuery : MarshalByRefObject, IRemotingComponent {

        #region Protected variables
        /// <summary>
        /// Static, so every instance shares one meta store; Hint feeds it per user and _search
        /// hands it to each per-database filter generator.
        /// </summary>
        protected static MetaStore metaStore = MetaStore.CreateInstance();
        /// <summary>
        /// Shared open-index cache for all instances. Init turns off its automatic close and reopen
        /// when UseCache is on, FileWatcher objects receive it, DropIndex and ResetIndex close
        /// folders in it, and UnInit disposes it and sets the field to null, after which no
        /// instance can use it.
        /// </summary>
        protected static IndexCache m_searchCache = new IndexCache(50);
        #endregion

        #region Constants
        private const string cat = "SearchInterface";

        private const string configFile = "search.core.xml";
        /// <summary>
        /// indexPath, metaPath, metaDB and indexConfig fix the layout under every index root:
        /// root/index.xml, the engine index in root/index with numbered siblings root/index0 to
        /// root/index9, and the meta database at root/store/meta.fdb. VerifyIndex, IndexInfo,
        /// CreateIndex, Hint and _search all build their paths from these.
        /// </summary>
        private const string indexPath = "index";
        private const string metaPath = "store";
        private const string metaDB = "meta.fdb";
        private const string indexConfig = "index.xml";

        /// <summary>
        /// MaxWordLength and MaxStoredFieldLength feed Options.MaxWordLength and
        /// Options.MaxStoredFieldSize in Init.
        /// </summary>
        public const int MaxWordLength = 128;
        public const int MaxStoredFieldLength = 4096;
        public const int MaxXMLStoredFieldLength = 512;

        /// <summary>
        /// 24 * 60 * 60 = 86400, the number of seconds in one day.
        /// </summary>
        public const long CONVERSION_FROM_SECONDS_TO_DAYS = 24 * 60 * 60;

        /// <summary>
        /// CATEGORY is the trace category of GetDrives, GetFolders, GetLanguages and part of
        /// ResetIndex; LOG_FILE and SEARCH_LOG_FILE are the categories that the log_* and slog_*
        /// helpers write under.
        /// </summary>
        private const string CATEGORY = "SearchManagement";
        private const string LOG_FILE = "SearchInterface";
        private const string SEARCH_LOG_FILE = "SearchQuery";
        #endregion

        #region Enums
        /// <summary>
        /// Result of VerifyIndex, with implicit values valid = 0, invalid = 1, empty = 2. empty
        /// means the folder is missing or has no entries at all; invalid means it has entries but a
        /// layout check or the consistency check fails.
        /// </summary>
        public enum verification {
            valid = 0, invalid, empty
        }
        #endregion

        #region Private Member variables
        /// <summary>
        /// Set by GetSearchCS: true after a failed configuration fetch fell back to the safe copy,
        /// false again after the next fetch that succeeds.
        /// </summary>
        private bool safeMode;

        /// <summary>
        /// Created on the first GetSearchCS call and kept for every later call.
        /// </summary>
        private CSLocalCache csl;
        /// <summary>
        /// Set in Init only when the EnableSearchLA app setting is exactly the lowercase string
        /// true; then _search adds dtsSearchWildAllLetters to its search flags.
        /// </summary>
        private bool enableSearchLA;

        #region Properties
        /// <summary>
        /// Holds the engine's first error message from the last search that failed with an error of
        /// no known kind. The setter is the only writer, so the value stays until the next such
        /// failure overwrites it.
        /// </summary>
        public string lastError {
            get { return m_last_error; }
            set { m_last_error = value; }
        }
        #endregion

        private string m_last_error = "";
        #endregion

        #region Protected Member variables
        /// <summary>
        /// Per-search caps on files retrieved and on the engine's auto stop. _search resets both to
        /// 5000 on each call, then sets them to 0 when RestrictSearch is off or raises them to the
        /// largest MaxFiles and AutoStopLimit of the searched indexes. As instance fields they are
        /// shared by concurrent searches on the same instance.
        /// </summary>
        protected int m_autostoplimit = 5000;
        protected int m_maxfiles = 5000;
        #endregion

        #region Public variables
        /// <summary>
        /// Public logger writing under the SearchInterface category; it gives the same output as
        /// this class's own log_* methods.
        /// </summary>
        public logger log = new logger(LOG_FILE);
        #endregion

        #region Extended Classes

        /// <summary>
        /// Formats with string.Format and writes through Trace under the category passed to the
        /// constructor. All three methods write identical output, so the level shows only in which
        /// method is called and a message that needs a level must say so in its text. The format
        /// argument is a composite format string, so literal braces in it must be doubled.
        /// </summary>
        public class logger {
            public string LOG_FILE = "";
            public logger(string path) {
                LOG_FILE = path;
            }
            public void log_error(string format, params object[] values) {
                System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
            }
            public void log_warning(string format, params object[] values) {
                System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
            }
            public void log_info(string format, params object[] values) {
                System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
            }

        }

        #endregion

        /// <summary>
        /// Does no setup of its own; Init must still be called before members that use the VSS
        /// listener, the engine options or the file-watcher map.
        /// </summary>
        public SearchQuery() {
            System.Diagnostics.Trace.WriteLine("Search Constructor ", LOG_FILE);
        }

        /// <summary>
        /// Guards fileWatchers. Each add or remove follows one pattern: look under a reader lock,
        /// then take the writer lock and look again before changing the map, because another thread
        /// may change it between the two locks. A timeout of -1 waits without limit.
        /// </summary>
        private System.Threading.ReaderWriterLock fileWatchersLock = new System.Threading.ReaderWriterLock();
        private LANDETRO.VSS.VssWriterListener vssWriter;
        /// <summary>
        /// Read from the UseCache app setting in Init. When true, searches run through the shared
        /// index cache and each searched index root gets a FileWatcher; when false, fileWatchers
        /// stays null, so every access to it sits inside a useCache check.
        /// </summary>
        private bool useCache;
        /// <summary>
        /// Maps a lowercased database id to the FileWatcher started for that index root.
        /// </summary>
        Dictionary<string, FileWatcher> fileWatchers;

        #region ML Remoting Methods

        /// <summary>
        /// Returning null from InitializeLifetimeService gives the remoted object an infinite
        /// lease, so the remoting runtime never disconnects it for being idle.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }
        #endregion

        #region Init & Uninit methods
        /// <summary>
        /// Runs at start-up: logs the engine version, turns on engine debug logging when a marker
        /// file exists, saves engine-wide Options, starts the VSS listener and reads the
        /// EnableSearchLA and UseCache settings. It returns true whenever it finishes; an exception
        /// from any step reaches the caller instead.
        /// </summary>
        public bool Init(string ConfigDir) {

            System.Diagnostics.Trace.WriteLine(">> Init()", LOG_FILE);
            log_info("Search.Query started [2] - " + Environment.CurrentDirectory + " / " + ConfigDir);

            // Make absolute
            ConfigDir = System.IO.Path.Combine(Environment.CurrentDirectory, ConfigDir);

            Server s = new Server();

            log_info("Engine: {0} {1} {2}", s.MajorVersion, s.MinorVersion, s.Build);

            string debugdir = System.IO.Path.Combine(Environment.CurrentDirectory, "DebugLogs");
            string debugenable_path = System.IO.Path.Combine(debugdir, "dtsearchdebugenable");
            string debug_path = "";

            // Only the existence of DebugLogs/dtsearchdebugenable under the current directory
            // matters; its content is never read. When present, the engine log goes to
            // DebugLogs/dtSearchDebug.log with timestamps and is appended to, not replaced.
            bool debugenable = System.IO.File.Exists(debugenable_path);
            log_info("dtSearch debuglog path {0} logging: {1}", debugenable_path, debugenable);
            if (debugenable) {
                debug_path = System.IO.Path.Combine(debugdir, "dtSearchDebug.log");
                Server.SetDebugLogging(debug_path, DebugLogFlags.dtsLogTime | DebugLogFlags.dtsLogAppend);
            }

            // Save applies these options to later index and search jobs in this process, and the
            // object is disposed right after. The BooleanConnectors map gives each connector a
            // double-underscore name such as __and, __or, __not or __contains; BoolOpToString,
            // BuildQ and BuildXFilter emit exactly these names.
            Options o = new Options();
            o.MaxWordLength = MaxWordLength;
            o.MaxStoredFieldSize = MaxStoredFieldLength;
            o.FieldFlags = dtSearch.Engine.FieldFlags.dtsFieldDefsForNewIndex;
            o.TextFlags = dtSearch.Engine.TextFlags.dtsTextFlagSkipWebStyleHyphenatedWords;
            o.IndexNumbers = true;
            o.BooleanConnectors = "{__to=to}{__and=and}{__or=or}{__not=not}{__contains=contains}{__w/=w/}{__andany=andany}";
            o.Save();
            o.Dispose();

            vssWriter = new LANDETRO.VSS.VssWriterListener("SearchInterface_vss");

            // The comparison is exact and case-sensitive, so True or TRUE leave the feature off.
            // UseCache below goes through bool.Parse, which accepts any casing; an unparsable
            // value keeps the default false and is logged.
            string val = System.Configuration.ConfigurationManager.AppSettings["EnableSearchLA"];
            if (val == "true")
                enableSearchLA = true;

            string usecache = System.Configuration.ConfigurationManager.AppSettings["UseCache"];
            if (!string.IsNullOrEmpty(usecache)) {
                try {
                    useCache = bool.Parse(usecache);
                } catch {
                    System.Diagnostics.Trace.WriteLine(string.Format("UseCache was not updated from Configuration - set to {0}", useCache), LOG_FILE);
                }
            }

            // With the cache on, its automatic close and reopen are switched off with -1. This is
            // also the only place the watcher map is created.
            if (useCache) {
                m_searchCache.AutoCloseTime = -1;
                m_searchCache.AutoReopenTime = -1;
                fileWatchers = new Dictionary<string, FileWatcher>();
            }
            return true;
        }

        /// <summary>
        /// Stops the VSS listener, disposes the static cache and sets it to null. Because the cache
        /// is static, this affects every instance, and any later call that reaches m_searchCache
        /// finds null. vssWriter is created by Init, so UnInit needs Init to have run first.
        /// </summary>
        public void UnInit() {
            log_info("SearchQuery shutdown");

            vssWriter.Stop();

            m_searchCache.Dispose();

            m_searchCache = null;

            System.Diagnostics.Trace.WriteLine("<< UnInit()", LOG_FILE);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a fixed identification string; it does not read the engine version, which Init
        /// logs.
        /// </summary>
        public string Uname() {
            return "Search.Query v.01 Bradatro 6";
        }

        /// <summary>
        /// Collects every configured index that management allows for search and describes each as
        /// an IndexDetails: the meta database path plus the main index folder and any existing
        /// index0 to index9 siblings. It passes the list to the shared metaStore under the given
        /// user. Each index taken with UseIndex is recorded and released in finally, so the hold
        /// lasts only for this call. Errors are logged, not thrown.
        /// </summary>
        public void Hint(string user) {
            System.Diagnostics.Trace.WriteLine(">> Hint()", LOG_FILE);
            List<Search.Meta.IndexDetails> lidb = null;
            List<string> indexesUsed = null;
            Search.Management.Management man = null;
            try {
                List<BradaTro.CS.IndexData> ance = GetSearchCS().DBData;
                int nidb = ance.Count;
                lidb = new List<Search.Meta.IndexDetails>(nidb);
                indexesUsed = new List<string>();

                man = global::Search.Management.Management.CreateInstance();
                State state;

                for (int i = 0; i < nidb; i++) {
                    // A refused index is skipped, not retried, and never enters indexesUsed, so
                    // the finally block does not release it.
                    if (!man.UseIndex(IndexOperation.Search, ance[i].DatabaseId.ToLowerInvariant(), out state)) {
                        System.Diagnostics.Trace.WriteLine(string.Format("Index {0} not added to hint because it was not allowed by management", ance[i].DatabaseId), LOG_FILE);
                        continue;
                    }
                    string store = System.IO.Path.Combine(System.IO.Path.Combine(ance[i].RootPath, metaPath), metaDB);
                    string indexpath = System.IO.Path.Combine(ance[i].RootPath, indexPath);
                    List<string> paths = new List<string>();

                    // Starts a FileWatcher on the index root the first time this database id is
                    // seen. Lock failures raise ApplicationException, which is logged as a
                    // warning; the index is still hinted without a watcher.
                    if (useCache) {
                        try {
                            bool doAdd = false;
                            this.fileWatchersLock.AcquireReaderLock(-1);
                            try {
                                if (!fileWatchers.ContainsKey(ance[i].DatabaseId.ToLowerInvariant())) {
                                    doAdd = true;
                                }
                            } finally {
                                this.fileWatchersLock.ReleaseReaderLock();
                            }

                            if (doAdd) {
                                try {

                                    this.fileWatchersLock.AcquireWriterLock(-1);
                                    try {
                                        // Second check under the writer lock, since another thread
                                        // may have added the same id after the reader lock was
                                        // released; without it Dictionary.Add would throw for the
                                        // duplicate key.
                                        if (!fileWatchers.ContainsKey(ance[i].DatabaseId.ToLowerInvariant())) {
                                            FileWatcher watch = new FileWatcher(ance[i].RootPath, m_searchCache);
                                            watch.StartWatching();
                                            fileWatchers.Add(ance[i].DatabaseId.ToLowerInvariant(), watch);
                                            System.Diagnostics.Trace.WriteLine(string.Format("Added FileWatcher {0}", ance[i].RootPath), LOG_FILE);

                                        }
                                    } finally {
                                        this.fileWatchersLock.ReleaseWriterLock();
                                    }
                                } catch (ApplicationException e) {
                                    System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                                }
                            }
                        } catch (ApplicationException e) {
                            System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                        }
                    }

                    paths.Add(indexpath);

                    // Probes all ten suffixes index0 to index9 and adds each folder that exists,
                    // without stopping at a gap; IndexInfo stops at the first missing one instead.
                    // For a root with index, index0 and index2, paths holds those three.
                    string ipath = "";
                    for (int j = 0; j < 10; j++) {
                        ipath = indexpath + j;
                        if (System.IO.Directory.Exists(ipath))
                            paths.Add(ipath);
                    }

                    // new Guid throws FormatException for a DatabaseId that is not a GUID string.
                    // The catch below then ends the whole Hint call after logging, and the finally
                    // still releases the indexes taken so far.
                    Search.Meta.IndexDetails lid = new Search.Meta.IndexDetails(MetaDbEngine.FireBird, new Guid(ance[i].DatabaseId), paths.ToArray(), store, null);
                    lidb.Add(lid);
                    indexesUsed.Add(ance[i].DatabaseId);
                }

                if (lidb != null)
                    metaStore.Hint(user, lidb);
                else
                    log_warning("Warning: No index data returned.");
            } catch (System.Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error : Failed to Hint : {0}", e.Message), LOG_FILE);
            } finally {
                if (indexesUsed != null && man != null) {
                    // Release used indexes
                    foreach (string dbid in indexesUsed) {
                        man.ReleaseIndex(IndexOperation.Search, dbid);
                    }
                }
            }

            System.Diagnostics.Trace.WriteLine("<< Hint()", LOG_FILE);
        }

        /// <summary>
        /// Checks a root folder from cheapest to costliest: existence, having any entry, index.xml,
        /// the index folder, the store folder, store/meta.fdb, then VerifyIndexInternals, which
        /// opens the index and the meta store. The first failed check decides the result. Example:
        /// a folder holding only a stray file gives invalid at the index.xml check, while an
        /// existing but empty folder gives empty.
        /// </summary>
        public verification VerifyIndex(string indexFolder) {
            System.Diagnostics.Trace.WriteLine(string.Format(">> VerifyIndex() : {0}", indexFolder), LOG_FILE);
            if (!System.IO.Directory.Exists(indexFolder)) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - empty", LOG_FILE);
                return verification.empty;
            }

            int dircount;
            int filecount;
            // Listing errors such as denied access report invalid, not empty.
            try {
                dircount = System.IO.Directory.GetDirectories(indexFolder).Length;
                filecount = System.IO.Directory.GetFiles(indexFolder).Length;
                if (dircount + filecount == 0) {
                    System.Diagnostics.Trace.WriteLine("<<v VerifyIndex() - empty", LOG_FILE);
                    return verification.empty;
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Verify Index : {0}", e.Message), LOG_FILE);
                return verification.invalid;
            }

            if (!System.IO.File.Exists(System.IO.Path.Combine(indexFolder, indexConfig))) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - invalid", LOG_FILE);
                return verification.invalid;
            }
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(indexFolder, indexPath))) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - invalid", LOG_FILE);
                return verification.invalid;
            }
            string store = System.IO.Path.Combine(indexFolder, metaPath);

            if (!System.IO.Directory.Exists(store)) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - invalid", LOG_FILE);
                return verification.invalid;
            }
            if (!System.IO.File.Exists(System.IO.Path.Combine(store, metaDB))) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - invalid", LOG_FILE);
                return verification.invalid;
            }

            if (!VerifyIndexInternals(indexFolder)) {
                System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - invalid", LOG_FILE);
                return verification.invalid;
            }
            System.Diagnostics.Trace.WriteLine("<< VerifyIndex() - valid", LOG_FILE);

            return verification.valid;

        }

        /// <summary>
        /// Resolves the root path from the configuration through the ref overload of GetDBPath. An
        /// id not in the configuration leaves dbPath null, which is what the string overload then
        /// receives.
        /// </summary>
        private bool VerifyIndexInternals(Guid dbguid) {
            System.Diagnostics.Trace.WriteLine(string.Format(">> VerifyIndexInternals()  guid - {0}", dbguid), LOG_FILE);
            string dbPath = null;
            GetDBPath(dbguid, ref dbPath);
            bool ret = VerifyIndexInternals(dbPath);
            System.Diagnostics.Trace.WriteLine("<< verifyIndexInternals() ", LOG_FILE);
            return ret;
        }

        /// <summary>
        /// Loads statistics with the store included and accepts the index only when the document
        /// count (main index plus siblings, summed by IndexInfo) equals the store's TotalMessages
        /// and the index guid equals the store guid. Example: 1200 documents against 1198 stored
        /// messages gives false. A null from IndexInfo also gives false; that covers missing
        /// configuration, a refused UseIndex and any exception inside IndexInfo.
        /// </summary>
        private bool VerifyIndexInternals(string indexrootpath) {
            bool ret = false;

            System.Diagnostics.Trace.WriteLine(string.Format(">> VerifyIndexInternals() - {0}", indexrootpath), LOG_FILE);

            //load indexinfo	
            Search.Query.SearchIndexInfo sii = this.IndexInfo(indexrootpath, true);
            if (sii == null) {
                System.Diagnostics.Trace.WriteLine("Error: IndexInfo() returned null", LOG_FILE);
            } else {
                System.Diagnostics.Trace.WriteLine(string.Format("To Verify: #{0} #{1} [{2}] [{3}]", sii.IndexDocCount, sii.StoreInfo.TotalMessages, sii.MetaGuid, sii.StoreInfo.StoreGuid), LOG_FILE);

                // load index in question & verify
                if (sii.IndexDocCount != sii.StoreInfo.TotalMessages) {
                    System.Diagnostics.Trace.WriteLine("Error: Doc counts don't match", LOG_FILE);
                    ret = false;
                } else if (sii.MetaGuid != sii.StoreInfo.StoreGuid) {
                    System.Diagnostics.Trace.WriteLine("Error: Guids don't match", LOG_FILE);
                    ret = false;
                } else {
                    ret = true; // everything OK
                }
            }

            System.Diagnostics.Trace.WriteLine(string.Format("<< VerifyIndexInternals - {0}", ret), LOG_FILE);


            return ret;
        }
        #endregion

        #region Deprecated

        /// <summary>
        /// The two PrincipalPermission attributes demand the System and Administrator roles against
        /// the calling thread's principal before the body runs. Returns drive root names such as
        /// C:\ in the order the system reports them; failures are logged under CATEGORY and
        /// rethrown unchanged.
        /// </summary>
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "System")]
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "Administrator")]
        public string[] GetDrives() {

            List<string> results = new List<string>();
            try {
                System.Diagnostics.Trace.WriteLine("Getting list of drives >> ", CATEGORY);
                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

                foreach (System.IO.DriveInfo info in drives) {
                    results.Add(info.Name);
                }
                System.Diagnostics.Trace.WriteLine("Getting list of drives >> Successful ", CATEGORY);
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Getting list of drives: {0}", e.Message), CATEGORY);
                throw;
            }
            return results.ToArray();
        }

        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "System")]
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "Administrator")]
        public Dictionary<string, string[]> GetFolders(string path, bool getFiles) {
            List<string> directories = new List<string>();
            List<string> files = new List<string>();
            Dictionary<string, string[]> f = new Dictionary<string, string[]>();
            try {
                System.Diagnostics.Trace.WriteLine("Getting list of Folders >> ", CATEGORY);
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(path);
                System.IO.DirectoryInfo[] dir = dirInfo.GetDirectories("*");

                foreach (System.IO.DirectoryInfo d in dir) {
                    directories.Add(d.Name);
                }
                f.Add("Folders", directories.ToArray());

                if (getFiles) {
                    System.IO.FileInfo[] fileInfo = dirInfo.GetFiles("*");
                    foreach (System.IO.FileInfo fi in fileInfo) {
                        files.Add(fi.Name);
                    }
                    f.Add("Files", files.ToArray());
                }
                System.Diagnostics.Trace.WriteLine("Getting list of Folders >> Successful ", CATEGORY);
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Getting list of Folders: {0}", e.Message), CATEGORY);
                throw;
            }
            return f;
        }

        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "System")]
        [PrincipalPermissionAttribute(SecurityAction.Demand, Role = "Administrator")]
        public string GetRootFolder() {
            // A relative ProductPath resolves against the current directory; when the setting is
            // missing, GetFullPath throws for the null argument.
            return System.IO.Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["ProductPath"]);
        }
        #endregion

        /// <summary>
        /// Looks up the root path by comparing each configured DatabaseId as a string against the
        /// lowercase hyphenated form of the guid, so an id stored in upper case or in another
        /// format does not match. The ref overload below parses each id into a Guid and matches
        /// regardless of text form. Returns null when nothing matches; EstimateOptimizingTime and
        /// IsIndexFragmented rely on this overload.
        /// </summary>
        private string GetDBPath(Guid dbid) {
            List<BradaTro.CS.IndexData> ance = GetSearchCS().DBData;
            int nidb = ance.Count;
            for (int i = 0; i < nidb; i++) {
                if (ance[i].DatabaseId.CompareTo(dbid.ToString().ToLowerInvariant()) == 0) {
                    return ance[i].RootPath;
                }
            }
            return null;
        }

        /// <summary>
        /// To get Languages supported in the registry
        /// </summary>
        /// <returns></returns>
        public List<Search.Common.Language> GetLanguages() {
            // Reads each subkey under the content index Language key in HKLM, turns its Locale
            // value into a culture by LCID and returns display name and LCID pairs. A subkey whose
            // Locale is not an integer or not a known culture is skipped silently. When the
            // Language key is missing, OpenSubKey returns null and the resulting exception is
            // logged, so the caller gets whatever was collected, possibly an empty list.
            System.Diagnostics.Trace.WriteLine(">> GetLanguages()", CATEGORY);

            List<Search.Common.Language> names = new List<Common.Language>();
            System.Globalization.CultureInfo cultureinfo = null;
            try {
                Microsoft.Win32.RegistryKey key1;
                key1 = Microsoft.Win32.Registry.LocalMachine;
                key1 = key1.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\ContentIndex\\Language", false);
                string[] languages = key1.GetSubKeyNames();

                foreach (string language in languages) {
                    Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine;
                    key2 = key2.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\ContentIndex\\Language\\" + language, false);
                    string str_locale;
                    // A subkey with no Locale value throws here, outside the inner try, which ends
                    // the loop and keeps only the languages read before it.
                    str_locale = key2.GetValue("Locale").ToString();

                    try {
                        cultureinfo = System.Globalization.CultureInfo.GetCultureInfo(int.Parse(str_locale));
                        Search.Common.Language struct_temp = new Search.Common.Language();
                        struct_temp.LanguageName = cultureinfo.DisplayName;
                        struct_temp.Locale = cultureinfo.LCID;
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} : {1}", cultureinfo.DisplayName, cultureinfo.Name), CATEGORY);
                        names.Add(struct_temp);
                    } catch (Exception) {
                    }
                }

            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine("Error : << GetLanguages() :" + e.Message, CATEGORY);
            }
            System.Diagnostics.Trace.WriteLine("<< GetLanguages()", CATEGORY);

            return names;
        }

        /// <summary>
        /// Uses a divisor of 150 with the overload below.
        /// </summary>
        public long EstimateOptimizingTime(Guid dbid) {
            return EstimateOptimizingTime(dbid, 150);
        }
        /// <summary>
        /// Divides the main index size in bytes by 1024 * 1024 to get whole megabytes, then by k,
        /// both by integer division. Example: 3,221,225,472 bytes is 3072 MB, and with k = 150 the
        /// result is 20; an index under 150 MB gives 0. Only the main index folder counts, not
        /// index0 to index9. An id GetDBPath cannot find gives -1.
        /// </summary>
        public long EstimateOptimizingTime(Guid dbid, ulong k) {
            string path = GetDBPath(dbid);
            if (path == null) {
                return -1;
            }
            IndexInfo ii = IndexJob.GetIndexInfo(
                System.IO.Path.Combine(path, indexPath)
                );

            return (long)(ii.IndexSize / (1024 * 1024) / k);
        }


        // returns true if the index is fragmented
        public bool IsIndexFragmented(Guid dbid) {
            string path = GetDBPath(dbid);
            if (path != null) {
                IndexInfo ii = IndexJob.GetIndexInfo(
                    System.IO.Path.Combine(path, indexPath)
                );
                if ((ii.UpdatedDate - ii.CompressedDate).TotalHours > 96) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the management state is Bulk or New, false for every other state. An id that
        /// management does not know throws instead of returning false.
        /// </summary>
        public bool IsBulkReIndex(Guid dbid) {
            Search.Management.Management man = global::Search.Management.Management.CreateInstance();
            Search.Management.IndexData idata = man.GetIndex(dbid.ToString(), true);

            if (idata != null) {
                bool bulkIdxStatus = false;
                if (idata.CurrentState == IndexState.Bulk || idata.CurrentState == IndexState.New)
                    bulkIdxStatus = true;

                log_info("IsBulkReIndex() {0} for {1}", bulkIdxStatus, dbid);
                return bulkIdxStatus;
            } else {
                throw new Exception("Invalid database id passed: " + dbid);
            }
        }

        /// <summary>
        /// Maps the management record to a UI state. A running merge (MergeState other than None)
        /// outranks the index state, so a merging index reports Merge even if it is also Bulk. Hold
        /// matters only for merge, bulk and normal; Initialising, New and Unavailable map to
        /// Create, Pending and Invalid whatever the hold. An unknown id and any exception both give
        /// Unknown, so callers cannot tell a missing index from a failure.
        /// </summary>
        public Search.Common.IndexStateUI GetIndexState(Guid dbid) {
            System.Diagnostics.Trace.WriteLine(string.Format(">> GetIndexState : {0}", dbid), LOG_FILE);

            try {
                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                Search.Management.IndexData idata = man.GetIndex(dbid.ToString(), true);

                if (idata != null) {
                    IndexStateUI state;

                    // Get merge_db state
                    if (idata.MergeState != MergeState.None) {
                        if (idata.Hold)
                            state = IndexStateUI.MergeOnHold;
                        else
                            state = IndexStateUI.Merge;
                    }
                    // Get re-index db state
                    else if (idata.CurrentState == IndexState.Bulk) {
                        if (idata.Hold)
                            state = IndexStateUI.InitialAndBulkIndexingOnHold;
                        else
                            state = IndexStateUI.InitialAndBulkIndexing;
                    }
                    // Get online db state
                    else if (idata.CurrentState == IndexState.Normal) {
                        if (idata.Hold)
                            state = IndexStateUI.OnlineOnHold;
                        else
                            state = IndexStateUI.Online;
                    }
                    // Get initialising db state
                    else if (idata.CurrentState == IndexState.Initialising) {
                        state = IndexStateUI.Create;
                    }
                    // Get rebuild db state
                    else if (idata.CurrentState == IndexState.New) {
                        state = IndexStateUI.Pending;
                    }
                    // Get unavailable db state
                    else if (idata.CurrentState == IndexState.Unavailable) {
                        state = IndexStateUI.Invalid;
                    }
                    // Get unknown state
                    else {
                        state = IndexStateUI.Unknown;
                    }

                    System.Diagnostics.Trace.WriteLine(string.Format("<< GetIndexState : {0} - {1} ", dbid, state), LOG_FILE);

                    return state;
                } else {
                    return IndexStateUI.Unknown;
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error : GetIndexState() - {0}", e.Message), LOG_FILE);
                return IndexStateUI.Unknown;
            }
        }

        /// <summary>
        /// Simple test or OK status is returned
        /// </summary>
        /// <param name="fullTest"></param>
        /// <returns></returns>
        public Search.Common.Status Test(bool fullTest) {
            System.Diagnostics.Trace.WriteLine(">> Test()", LOG_FILE);

            try {
                if (fullTest) {
                    List<BradaTro.CS.IndexData> ance = GetSearchCS().DBData;
                    int nidb = ance.Count;

                    for (int i = 0; i < nidb; i++) {
                        // A full test fails on the first index whose state is Unknown or Invalid.
                        IndexStateUI uiState = GetIndexState(new Guid(ance[i].DatabaseId));
                        if (uiState == IndexStateUI.Unknown || uiState == IndexStateUI.Invalid) {
                            System.Diagnostics.Trace.WriteLine(string.Format("<< Text() - InvalidState, Index:{0} ", ance[i].DatabaseId), LOG_FILE);
                            return Status.SearchIndexesInvalid;
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine("<< Text() - OK", LOG_FILE);

                return Status.SearchIndexesValid;
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("<< Text() - Failed: {0} ", e.Message), LOG_FILE);
                throw new SearchException(SearchError.FailedAccessingSearchData);
            }
        }

        /// <summary>
        /// Resolves the root through management, not through the CS configuration, and closes its
        /// main index folder in the cache. Returns false for an unknown id or on any exception.
        /// </summary>
        public bool DropIndex(Guid databaseid) {
            System.Diagnostics.Trace.WriteLine("DropIndexDbId() Called ", LOG_FILE);
            try {
                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                Search.Management.IndexData idata = man.GetIndex(databaseid.ToString(), true);

                if (idata != null) {
                    return DropIndex(System.IO.Path.Combine(idata.IndexPath, indexPath), databaseid.ToString());
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error : DropIndex() : {0}", e.Message), LOG_FILE);
            }
            return false;
        }

        /// <summary>
        /// The indexPath parameter hides the constant of the same name, so inside this method
        /// indexPath is the caller's full path to the index folder. The watcher entry is keyed by
        /// the lowercased guid and is touched only with UseCache on; CloseIndex runs either way,
        /// and its answer, whether the cache had that exact path open, is the result.
        /// </summary>
        public bool DropIndex(string indexPath, string guid) {

            System.Diagnostics.Trace.WriteLine(string.Format("Removing index {0} from cache", indexPath), LOG_FILE);

            if (useCache) {
                try {
                    bool doRemove = false;
                    this.fileWatchersLock.AcquireReaderLock(-1);
                    try {
                        if (fileWatchers.ContainsKey(guid.ToLowerInvariant())) {
                            doRemove = true;
                        }
                    } finally {
                        this.fileWatchersLock.ReleaseReaderLock();
                    }

                    if (doRemove) {
                        try {
                            this.fileWatchersLock.AcquireWriterLock(-1);
                            try {
                                if (fileWatchers.ContainsKey(guid.ToLowerInvariant())) {
                                    fileWatchers.Remove(guid.ToLowerInvariant());
                                    System.Diagnostics.Trace.WriteLine(string.Format("Removed FileWatcher {0}", indexPath), LOG_FILE);
                                }
                            } finally {
                                this.fileWatchersLock.ReleaseWriterLock();
                            }
                        } catch (ApplicationException e) {
                            System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                        }
                    }
                } catch (ApplicationException e) {
                    System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                }
            }


            if (m_searchCache.CloseIndex(indexPath))
                return true;
            return false;
        }

        /// <summary>
        /// Creates Tables, Index folder and Meta
        /// </summary>
        /// <param name="databaseid"></param>
        /// <param name="fullpath2index"></param>
        /// <returns></returns>
        public bool CreateIndex(Guid databaseid, string fullpath2index) {
            log_info(">> CreateIndex()");

            fullpath2index = System.IO.Path.GetFullPath(fullpath2index);

            // Step I: Create Tables/index.xml + btreemeta
            try {
                if (!System.IO.Directory.Exists(fullpath2index))
                    System.IO.Directory.CreateDirectory(fullpath2index);

                // The new index is recorded with state New, which GetIndexState reports as Pending
                // and IsBulkReIndex counts as bulk.
                Search.Management.IndexData data = new Search.Management.IndexData();
                data.DatabaseGuid = databaseid.ToString().ToLowerInvariant();
                data.CurrentState = IndexState.New;

                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                man.CreateConfigFile(data, fullpath2index);

                if (!System.IO.Directory.Exists(System.IO.Path.Combine(fullpath2index, metaPath)))
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(fullpath2index, metaPath));
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Create Index Directory {0}", e.Message), LOG_FILE);
                return false;
            }

            // Step II: Create Meta Tables/Store if not created
            string mPath;
            try {
                mPath = System.IO.Path.Combine(fullpath2index, metaPath);
                System.Diagnostics.Trace.WriteLine(string.Format("Creating Meta Store : {0}", mPath), LOG_FILE);

                MetaStore mStore = MetaStore.CreateInstance();

                string mPathDb = System.IO.Path.Combine(mPath, metaDB);

                // This IndexDetails lists the root folder as its only index path, whereas Hint and
                // IndexInfo list the index folder and its numbered siblings.
                Search.Meta.IndexDetails lid = new Search.Meta.IndexDetails(MetaDbEngine.FireBird, databaseid, new string[] { fullpath2index }, mPathDb, null);
                MetaEngine me = mStore.GetMetaEngine(lid);
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Create MetaStore {0}", e.Message), LOG_FILE);
                return false;
            }

            // Step III: Create Index
            string indexPt = System.IO.Path.Combine(fullpath2index, indexPath);

            log_info("Creating index: {0}", indexPt);

            // ActionCreate makes the engine create an empty index at indexPt. A false from Execute
            // becomes an exception carrying the first engine message, so that one catch handles
            // both cases; the job is disposed in finally either way.
            IndexJob job = new IndexJob();
            try {
                job.IndexPath = indexPt;
                job.ActionCreate = true;

                if (!job.Execute()) {
                    log_error("Error on indexjob: " + job.Errors.Message(0));
                    throw new Exception("Error on indexjob: " + job.Errors.Message(0));
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Create Index {0}", e.Message), LOG_FILE);
                return false;
            } finally {
                if (job != null)
                    job.Dispose();
            }
            log_info("<< CreateIndex()");
            return true;
        }

        /// <summary>
        /// Passes the lowercased id to management and returns its answer; an exception gives false,
        /// so false means either refused or failed.
        /// </summary>
        public bool HoldIndex(Guid databaseid) {
            System.Diagnostics.Trace.WriteLine(">> HoldIndex()", LOG_FILE);
            try {
                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                bool ret = man.HoldIndex(databaseid.ToString().ToLowerInvariant());

                System.Diagnostics.Trace.WriteLine("<< HoldIndex()", LOG_FILE);
                return ret;
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: << HoldIndex() : {0}", e.Message), LOG_FILE);
                return false;
            }
        }

        /// <summary>
        /// Mirror of HoldIndex; its closing trace line reads HoldIndex, so a log search for
        /// UnHoldIndex finds only the entry line.
        /// </summary>
        public bool UnHoldIndex(Guid databaseid) {
            System.Diagnostics.Trace.WriteLine(">> UnHoldIndex()", LOG_FILE);
            try {
                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                bool ret = man.UnHoldIndex(databaseid.ToString().ToLowerInvariant());

                System.Diagnostics.Trace.WriteLine("<< HoldIndex()", LOG_FILE);
                return ret;
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: << UnHoldIndex() : {0}", e.Message), LOG_FILE);
                return false;
            }
        }

        /// <summary>
        /// CS must ensure - allow only recreate if all servers have recovered - since this might led to Index corruption
        /// </summary>
        /// <param name="databaseid"></param>
        /// <returns></returns>
        public bool ResetIndex(Guid databaseid) {
            System.Diagnostics.Trace.WriteLine(">> ResetIndex()", LOG_FILE);
            try {
                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                Search.Management.IndexData index = man.GetIndex(databaseid.ToString(), true);

                if (index != null) {
                    if (useCache) {
                        try {
                            bool doRemove = false;
                            this.fileWatchersLock.AcquireReaderLock(-1);
                            try {
                                if (fileWatchers.ContainsKey(databaseid.ToString().ToLowerInvariant())) {
                                    doRemove = true;
                                }
                            } finally {
                                this.fileWatchersLock.ReleaseReaderLock();
                            }

                            if (doRemove) {
                                try {
                                    this.fileWatchersLock.AcquireWriterLock(-1);
                                    try {
                                        if (fileWatchers.ContainsKey(databaseid.ToString().ToLowerInvariant())) {
                                            fileWatchers.Remove(databaseid.ToString().ToLowerInvariant());
                                            System.Diagnostics.Trace.WriteLine(string.Format("Removed FileWatcher {0}", index.IndexPath), LOG_FILE);
                                        }
                                    } finally {
                                        this.fileWatchersLock.ReleaseWriterLock();
                                    }
                                } catch (ApplicationException e) {
                                    System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                                }
                            }
                        } catch (ApplicationException e) {
                            System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                        }

                        string ipath = System.IO.Path.Combine(index.IndexPath, indexPath);

                        if (m_searchCache.CloseIndex(ipath))
                            System.Diagnostics.Trace.WriteLine(string.Format("Removed Index {0} from Cache ", ipath), LOG_FILE);

                        string isubpath = "";
                        for (int i = 0; i < 10; i++) {
                            // Combining with an empty string leaves the path unchanged, so
                            // isubpath is ipath followed by the digit, such as root/index3.
                            // CloseIndex returns false for folders the cache does not hold, and
                            // nothing is logged for those.
                            isubpath = System.IO.Path.Combine(ipath + i.ToString(), string.Empty);
                            if (m_searchCache.CloseIndex(isubpath))
                                System.Diagnostics.Trace.WriteLine(string.Format("Removed {0} from index cache", isubpath), CATEGORY);
                        }
                    }

                    if (man.RebuildIndex(databaseid.ToString())) {
                        System.Diagnostics.Trace.WriteLine(string.Format("Index {0} set to Rebuild State", databaseid), LOG_FILE);
                        return true;
                    } else {
                        System.Diagnostics.Trace.WriteLine(string.Format("Warning: Index {0} cannot set to Rebuild State", databaseid), LOG_FILE);
                        return false;
                    }
                } else {
                    System.Diagnostics.Trace.WriteLine(string.Format("Index {0} Not Found", databaseid), LOG_FILE);
                    return false;
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(string.Format("Error : Failed to set Index {0} to Rebuild State : {1} ", databaseid, e.Message), LOG_FILE);
                return false;
            }
        }

        /// <summary>
        /// Trace wrapper around IndexInfo_ns; both resolve the root with the ref overload of
        /// GetDBPath and return null for an id not in the configuration.
        /// </summary>
        public SearchIndexInfo IndexInfo(Guid dbguid, bool getStore) {
            System.Diagnostics.Trace.WriteLine(">> IndexInfo()", LOG_FILE);
            SearchIndexInfo info = IndexInfo_ns(dbguid, getStore);
            System.Diagnostics.Trace.WriteLine("<< IndexInfo()", LOG_FILE);
            return info;
        }

        public SearchIndexInfo IndexInfo_ns(Guid dbguid, bool getStore) {
            System.Diagnostics.Trace.WriteLine(" >> IndexInfo_ns()", LOG_FILE);

            string dbPath = null;
            if (GetDBPath(dbguid, ref dbPath)) {
                SearchIndexInfo info = IndexInfo(dbPath, getStore);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Parses every configured DatabaseId into a Guid, so matching ignores case and text
        /// format, but an id that is not a GUID string throws FormatException to the caller. The
        /// first match wins; path is left as it was when nothing matches.
        /// </summary>
        private bool GetDBPath(Guid guid, ref string path) {

            List<BradaTro.CS.IndexData> ance = GetSearchCS().DBData;
            foreach (BradaTro.CS.IndexData data in ance) {
                Guid guidIt = new Guid(data.DatabaseId);
                if (guidIt.Equals(guid)) {
                    path = data.RootPath;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the index configuration, takes the index for statistics with UseIndex, sums
        /// document count, size and word count over the main index and its numbered siblings,
        /// optionally reads the meta store's statistics and packs the results into a
        /// SearchIndexInfo. Any failure is logged and gives null, which VerifyIndexInternals treats
        /// as invalid.
        /// </summary>
        public SearchIndexInfo IndexInfo(string indexRootPath, bool getStore) {
            System.Diagnostics.Trace.WriteLine(string.Format(">> IndexInfo() - {0}", indexRootPath), LOG_FILE);

            SearchIndexInfo sii = null;
            DBInfo si;
            Search.Management.Management man = null;
            Search.Management.IndexData idata = null;
            bool used = false;
            try {
                // load index data
                string indexConfigFile = System.IO.Path.Combine(indexRootPath, indexConfig);

                man = global::Search.Management.Management.CreateInstance();
                idata = man.GetIndex(indexConfigFile);

                if (idata == null) {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: Loading IndexData from {0}", indexConfigFile), LOG_FILE);
                    return sii;
                }

                idata.IndexPath = indexRootPath;

                //Check whether the index is in use
                State state;
                // The index is held for management while its statistics are read, and released in
                // finally. A failed UseIndex holds nothing, so nothing is released for it.
                if (man.UseIndex(IndexOperation.Statistics, idata.DatabaseGuid, out state) == false) {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: Cannot get statistics from {0} at the moment", idata.DatabaseGuid), LOG_FILE);
                    return sii;
                }
                used = true;

                // OK, now get to work.
                List<string> indexes = new List<string>();
                string indexpath = System.IO.Path.Combine(indexRootPath, indexPath);
                string pathToIndex = indexpath;

                IndexInfo ii = IndexJob.GetIndexInfo(indexpath);
                uint totalDocCount = ii.DocCount;
                ulong totalIndexSize = ii.IndexSize;
                ulong totalWordCount = ii.WordCount;
                indexes.Add(indexpath);

                // Siblings are read in order index0, index1 and so on, and reading stops at the
                // first gap. Example: index, index0 and index1 exist but index2 does not, so three
                // folders are summed and index3 is never examined even if it exists. Hint, by
                // contrast, probes all ten.
                for (int d = 0; d < 10; d++) {
                    indexpath = pathToIndex + d;
                    if (!System.IO.Directory.Exists(indexpath))
                        break;

                    indexes.Add(indexpath);

                    IndexInfo indexInfo = IndexJob.GetIndexInfo(indexpath);
                    totalIndexSize += indexInfo.IndexSize;
                    totalWordCount += indexInfo.WordCount;
                    // Each sibling overwrites UpdatedDate, so after the loop it holds the last
                    // sibling's date, while CreatedDate and Fragmentation remain those of the main
                    // index.
                    ii.UpdatedDate = indexInfo.UpdatedDate;
                    totalDocCount += indexInfo.DocCount;
                    indexInfo = null;
                }

                log_info("GetIndexInfo: [{0}] {1} {2} {3} {4}", pathToIndex, totalDocCount, totalIndexSize, ii.CreatedDate, ii.UpdatedDate);

                // Get store statistics
                string storePath = System.IO.Path.Combine(indexRootPath, metaPath);
                string storeFile = System.IO.Path.Combine(storePath, metaDB);

                // With getStore false an empty DBInfo is used, so StoreInfo carries its default
                // values; VerifyIndexInternals always asks for the store because it compares
                // TotalMessages and StoreGuid.
                if (getStore) {
                    log_info("IndexInfo() - creating MetaEngine [{0}] for [{1}]", storeFile, indexRootPath);

                    MetaStore mStore = MetaStore.CreateInstance();

                    Search.Meta.IndexDetails lid = new Search.Meta.IndexDetails(MetaDbEngine.FireBird, new Guid(idata.DatabaseGuid), indexes.ToArray(), storeFile, null);
                    MetaEngine me = mStore.GetMetaEngine(lid);

                    log_info("Getting statistics from MetaEngine...");
                    si = me.GetStatistics();
                } else {
                    log_info("Skipping getting indexstore: [{0}] for [{1}]", storeFile, indexRootPath);
                    si = new DBInfo();
                }

                sii = new SearchIndexInfo(new Guid(idata.DatabaseGuid),
                    totalDocCount,
                    ii.Fragmentation,
                    totalIndexSize,
                    totalWordCount,
                    si
                );

                log_info("Statistics: {0} {1} {2} {3} [{4}]", sii.MetaGuid, sii.IndexDocCount, sii.IndexSize, sii.StoreInfo.TotalMessages, pathToIndex);
            } catch (Exception e) {
                log_error("Error: IndexInfo() [{0}] {1} {2} {3}", indexRootPath, e.Message, e.InnerException, e.StackTrace);
            } finally {
                try {
                    // Only an index that UseIndex handed out is released.
                    if (used)
                        man.ReleaseIndex(IndexOperation.Statistics, idata.DatabaseGuid);
                } catch (Exception e) {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Release Index : {0}", e.Message), LOG_FILE);
                }
            }
            System.Diagnostics.Trace.WriteLine("<< IndexInfo()", LOG_FILE);
            return sii;
        }

        /// <summary>
        /// Logs entry and exit and returns true for any path.
        /// </summary>
        public bool PrepareForAttachment(string indexRootPath) {
            log_info(">> PrepareForAttachment()");
            log_info("<< PrepareForAttachment()");
            return true;
        }
        #region Search Methods
        /// <summary>
        /// Turns an operator into the connector text that joins an item to the previous one. For
        /// AND and OR the first item gets an empty string, since nothing comes before it; ANDNOT
        /// yields __and __not in the first position as well, and NULL yields an empty string
        /// everywhere. The connector names match those Init registers in Options.BooleanConnectors.
        /// </summary>
        internal string BoolOpToString(booleanflag_t _b, bool isFirst) {
            string res = "";
            switch (_b) {
                case booleanflag_t.AND:
                    if (!isFirst)
                        res = "__and";
                    break;
                case booleanflag_t.OR:
                    if (!isFirst)
                        res = "__or";
                    break;
                case booleanflag_t.ANDNOT:
                    if (!isFirst)
                        res = "__and __not";
                    else
                        res = "__and __not";
                    break;
                case booleanflag_t.NULL:
                    break;
            }
            return res;
        }

        /// <summary>
        /// Removes every double quote when the query holds an odd number of them, then trims.
        /// Example: she said "hi has one quote and becomes she said hi, while "red car" keeps both
        /// quotes. BuildQ calls this first, so SplitIntoSearchTerms sees an even count when called
        /// from there.
        /// </summary>
        internal string FilterQuery(string q) {
            Regex regex = new Regex("\"", RegexOptions.IgnoreCase);
            MatchCollection numberOfMatches = regex.Matches(q);
            if ((numberOfMatches.Count > 0) && (numberOfMatches.Count % 2 != 0)) {
                q = q.Replace("\"", "");
            }

            return q.Trim();
        }

        /// <summary>
        /// Splits a query on whitespace into terms and joins quoted phrases back together; returns
        /// null when the quote count is odd. innerBool is changed to OR only by the address case
        /// below.
        /// </summary>
        internal System.Collections.Specialized.StringCollection SplitIntoSearchTerms(string query, ref booleanflag_t innerBool) {
            Regex qregex = new Regex("\"", RegexOptions.IgnoreCase);
            MatchCollection qnoOfMatches = qregex.Matches(query);
            if ((qnoOfMatches.Count > 0) && (qnoOfMatches.Count % 2 != 0)) {
                return null;
            }

            System.Collections.Specialized.StringCollection qres = new System.Collections.Specialized.StringCollection();
            System.Text.RegularExpressions.Regex fullregex = new Regex("\\s+", RegexOptions.IgnoreCase);
            string[] terms = fullregex.Split(query);
            string buffer = "";
            int inQuote = 0;

            foreach (string term_ in terms) {
                string term = term_;

                // Special handling of searching "@" ( and "<" and ">" )
                if (terms.Length == 1) {
                    term = term.Replace("\"", "");

                    int atpos = term.IndexOf('@');
                    if (atpos > 0 && atpos < term.Length - 1) { // is @ present? Second condition is not reall needed due to Trim() in beginning and Split()
                        qres.Add(string.Format("\"{0}\"", term));
                        if (term.StartsWith("<") && term.EndsWith(">")) {
                            string tTerm = term.Remove(0, 1).Remove(term.Length - 2).Replace('@', ' ');
                            qres.Add(string.Format("\"{0}\"", tTerm));
                            string wTerm = term.Remove(0, 1).Remove(term.Length - 2);
                            qres.Add(string.Format("mail({0})", wTerm));
                        } else {
                            qres.Add(term.Replace('@', ' '));
                        }
                        qres.Add(string.Format("mail({0})", term));
                        innerBool = booleanflag_t.OR;
                        return qres;
                    }
                }
                // Terms are grouped by their own quote count. Example: x "big red dog" y splits
                // into x, "big, red, dog", y; "big opens the buffer, red is appended, dog" closes
                // it and the buffer is added, giving x, "big red dog", y. A term with two quotes
                // such as "dog" has an even count and is added as it stands. Empty terms are
                // dropped.
                MatchCollection noOfMatches = qregex.Matches(term);

                if (noOfMatches.Count % 2 != 0) {
                    if (inQuote % 2 != 0) {
                        buffer = buffer + ' ' + term;
                        qres.Add(buffer);
                        buffer = "";
                        inQuote = 0;
                    } else {
                        buffer += term;
                        inQuote++;
                    }
                } else if (inQuote % 2 != 0) {
                    buffer = buffer + ' ' + term;
                } else {
                    //not in quote (1st case)
                    if (term.Length > 0)
                        qres.Add(string.Format("{0}", term));
                }
            }
            return qres;
        }

        /// <summary>
        /// Builds the engine request from the field list. Each field's boolop both joins the field
        /// to the previous one and joins the terms inside it, unless the address case switches the
        /// inner operator to OR. Fields other than body are wrapped as name __contains(...).
        /// Example: subject with hello world and AND, then body with foo and OR, gives (subject
        /// __contains( hello __and world )) __or ( foo ) once the extra spaces are ignored. With no
        /// fields the request is xfirstword.
        /// </summary>
        public string BuildQ(SearchOptions so) {
            StringBuilder sb = new StringBuilder();
            // build query
            for (int i = 0; i < so.Fields.Count; i++) {
                FieldOpt fo = so.Fields[i];
                string query = FilterQuery(fo.query);
                string boolop = BoolOpToString(fo.boolop, (i == 0));
                booleanflag_t innerBool = fo.boolop;
                System.Collections.Specialized.StringCollection terms = SplitIntoSearchTerms(query, ref innerBool);
                if (terms == null) {
                    throw new Exception("Invalid search term");
                }

                // Equals is case-sensitive, so a field named Body is wrapped in __contains like
                // any other named field.
                if (!fo.fieldname.Equals("body"))
                    sb.AppendFormat("{0} ({1} __contains(", boolop, fo.fieldname);
                else
                    sb.AppendFormat("{0} (", boolop);
                for (int idx = 0; idx < terms.Count; idx++) {
                    string term = terms[idx];
                    string innerboolop = BoolOpToString(innerBool, (idx == 0));
                    sb.AppendFormat("{0} {1} ", innerboolop, term);
                }
                if (!fo.fieldname.Equals("body"))
                    sb.AppendFormat(")) ");
                else
                    sb.AppendFormat(") ");
            }
            if (sb.Length == 0) // if no search fields, return a true query
                sb.Append("xfirstword");

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Builds file conditions from the range fields as two xfilter groups joined by __or: one
        /// with the exact fields and one with coarser fields (msgsizekb, recvdated, sentdated) for
        /// the three fields that have them. Zero-padding to ten digits keeps text order equal to
        /// numeric order for non-negative values of up to ten digits. Returns an empty string when
        /// there are no range fields.
        /// </summary>
        public string BuildXFilter(SearchOptions so) {
            StringBuilder sb = new StringBuilder();
            StringBuilder msb = new StringBuilder();

            if (so.RangeFields.Count > 0) {
                sb.Append("xfilter(");
                msb.Append("xfilter(");
            }

            DateTime Jan1_1970 = new DateTime(1970, 1, 1);
            foreach (RangeFieldOpt rf in so.RangeFields) {
                string start, end, mstart = null, mend = null, mfieldname = null;
                string fieldname = rf.fieldname;

                // Example: start 1536 and end 10240 bytes give exact words 0000001536 to
                // 0000010240, and kilobyte words 0000000002 (1.5 rounded away from zero) to
                // 0000000010.
                if (rf.fieldname.Equals("msgsize")) {
                    start = rf.start.ToString("0000000000");
                    end = rf.end.ToString("0000000000");

                    mfieldname = "msgsizekb";
                    double str = Math.Round(((double)rf.start) / 1024, MidpointRounding.AwayFromZero);
                    mstart = ((int)str).ToString("0000000000");
                    str = Math.Round((double)rf.end / 1024, MidpointRounding.AwayFromZero);
                    mend = ((int)str).ToString("0000000000");
                } else if (rf.fieldname.Equals("recvdate")) {
                    // The exact word takes the value divided by 10^9; the day word reads the same
                    // value as DateTime ticks and counts whole days since Jan1_1970, rounding
                    // down. A start of 0 is mapped to Jan1_1970 itself, since zero ticks is year 1
                    // and would give a negative day count. Example: an end 1.5 days after
                    // Jan1_1970 gives day word 0000000001.
                    start = (rf.start / (1000000000)).ToString("0000000000");
                    end = (rf.end / (1000000000)).ToString("0000000000");

                    mfieldname = "recvdated";
                    DateTime astart = Jan1_1970;
                    if (rf.start != 0)
                        astart = new DateTime(rf.start);
                    DateTime aend = new DateTime(rf.end);

                    TimeSpan tspan = (astart - Jan1_1970);
                    TimeSpan tend = (aend - Jan1_1970);
                    double days = Math.Floor(tspan.TotalDays);
                    mstart = days.ToString("0000000000");
                    days = Math.Floor(tend.TotalDays);
                    mend = days.ToString("0000000000");
                } else if (rf.fieldname.Equals("sentdate")) {
                    // Same conversion as recvdate, written into sentdated.
                    start = (rf.start / (1000000000)).ToString("0000000000");
                    end = (rf.end / (1000000000)).ToString("0000000000");

                    mfieldname = "sentdated";
                    DateTime astart = Jan1_1970;
                    if (rf.start != 0)
                        astart = new DateTime(rf.start);
                    DateTime aend = new DateTime(rf.end);

                    TimeSpan tspan = (astart - Jan1_1970);
                    TimeSpan tend = (aend - Jan1_1970);
                    double days = Math.Floor(tspan.TotalDays);
                    mstart = days.ToString("0000000000");
                    days = Math.Floor(tend.TotalDays);
                    mend = days.ToString("0000000000");
                } else {
                    // Other fields use plain numbers without padding and have no day-field
                    // counterpart.
                    start = rf.start.ToString();
                    end = rf.end.ToString();
                }

                sb.AppendFormat("word \"{0}::{1}~~{2}\" ", fieldname, start, end);
                if (mfieldname != null) // if exact hit nonexistant, fall back to day 
                    msb.AppendFormat("word \"{0}::{1}~~{2}\" ", mfieldname, mstart, mend);
            }
            if (so.RangeFields.Count > 0) {
                sb.Append(")");
                msb.Append(")");

                // Example for one msgsize range: (xfilter(word "msgsizekb::0000000002~~0000000010"
                // ) __or xfilter(word "msgsize::0000001536~~0000010240" )).
                return string.Format("({0} __or {1})", msb.ToString(), sb.ToString());
            }


            return "";
        }

        /// <summary>
        /// The overloads that take ownerids let exceptions from _search reach the caller; ownerids
        /// become the tags passed to the meta store for the per-database filters.
        /// </summary>
        public SearchEmailResults Search(SearchOptions so, List<string> ownerids) {
            return this.Search(so, new SearchOptions_ex(), ownerids);
        }

        public SearchEmailResults Search(SearchOptions so, SearchOptions_ex sox, List<string> ownerids) {
            var sr = new _searchresults();
            _search(so, sox, ref sr, ownerids);
            return (SearchEmailResults)sr;
        }
        public SearchEmailResults Search(SearchOptions so) {
            return Search(so, new SearchOptions_ex());
        }

        /// <summary>
        /// Exceptions are logged here and not rethrown, so a failed search returns the result
        /// object as far as _search had filled it.
        /// </summary>
        public SearchEmailResults Search(SearchOptions so, SearchOptions_ex sox) {
            var sr = new _searchresults();

            try {
                _search(so, sox, ref sr, null);
            } catch (Exception e) {
                log_error("[search] {0} {1}", e.Message, e.StackTrace);
            }

            return sr;
        }

        /// <summary>
        /// Runs one search across all requested databases: takes each index with UseIndex, collects
        /// its folders and a per-database access filter, merges the filters, builds the request
        /// (raw passthrough, unique-message lookup, or BuildQ with BuildXFilter), runs a single
        /// SearchJob over all folders and copies the requested page of hits into sr. Returns false
        /// only when the engine retrieved no files and no unique-message search ran; other failures
        /// throw. The finally releases every taken index and disposes the job and the merged
        /// filter.
        /// </summary>
        internal bool _search(SearchOptions so, SearchOptions_ex sox, ref _searchresults sr, List<string> ownerids) {
            System.Diagnostics.Trace.WriteLine(">> search()", LOG_FILE);

            m_autostoplimit = 5000;
            m_maxfiles = 5000;

            System.Diagnostics.Trace.WriteLine(">> search() ", "SearchLog");

            SearchFilterGenerator sfg = null;
            // indexesUsed holds one database id per searched folder, in the same order as
            // actualIdxs, so a hit's WhichIndex maps back to its database; indexesTaken holds each
            // id once, only after UseIndex succeeded, for the release in finally.
            List<string> indexesUsed = new List<string>();
            List<string> indexesTaken = new List<string>();
            SearchJob dataJob = new SearchJob();
            SearchJob eidSearch = null;
            string dbid = null;

            try {
                // For now build and use all the filters
                sfg = new SearchFilterGenerator();
                sfg.filter = new SearchFilter();
                sfg.searchquery = so.SearchQuery;

                string[] tags = null;
                if (ownerids != null)
                    tags = ownerids.ToArray();

                // One generator per requested id, created even when UseIndex refuses that id; such
                // an entry gets no filter and is only logged when the filters are merged.
                var sfd = new SearchFilterGenerator[so.DBIds.Count];

                System.Collections.Specialized.StringCollection actualIdxs = new System.Collections.Specialized.StringCollection();

                Search.Management.Management man = global::Search.Management.Management.CreateInstance();
                for (int i = 0; i < so.DBIds.Count; i++) {
                    var dbc = so.DBIds[i];

                    sfd[i] = new SearchFilterGenerator();
                    SearchFilterGenerator sfdi = sfd[i];
                    sfdi.m_metasearch = metaStore;

                    // new Guid throws for an id that is not a GUID string; the search then ends
                    // through the outer catch, and indexes already taken are released in finally.
                    Guid gdbid = new Guid(dbc);

                    State state;
                    if (man.UseIndex(IndexOperation.Search, dbc, out state) == false) {
                        continue;
                    }
                    indexesTaken.Add(dbc);

                    // The index slot is taken before GetIndex. A null idata leaves the slot held
                    // until the finally block releases every taken entry.
                    Search.Management.IndexData idata = man.GetIndex(dbc, true);

                    if (idata != null) {
                        string indexpath = System.IO.Path.Combine(idata.IndexPath, indexPath);

                        actualIdxs.Add(indexpath);
                        if (useCache) {
                            try {
                                bool doAdd = false;
                                this.fileWatchersLock.AcquireReaderLock(-1);
                                try {
                                    if (!fileWatchers.ContainsKey(dbc.ToLowerInvariant())) {
                                        doAdd = true;
                                    }
                                } finally {
                                    this.fileWatchersLock.ReleaseReaderLock();
                                }

                                if (doAdd) {
                                    try {

                                        this.fileWatchersLock.AcquireWriterLock(-1);
                                        try {
                                            if (!fileWatchers.ContainsKey(dbc.ToLowerInvariant())) {
                                                FileWatcher watch = new FileWatcher(idata.IndexPath, m_searchCache);
                                                watch.StartWatching();
                                                fileWatchers.Add(idata.DatabaseGuid.ToLowerInvariant(), watch);
                                                System.Diagnostics.Trace.WriteLine(string.Format("Added FileWatcher {0}", idata.IndexPath), LOG_FILE);

                                            }
                                        } finally {
                                            this.fileWatchersLock.ReleaseWriterLock();
                                        }
                                    } catch (ApplicationException e) {
                                        System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                                    }
                                }
                            } catch (ApplicationException e) {
                                System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", e.Message), LOG_FILE);
                            }
                        }

                        List<string> indexes = new List<string>();
                        indexes.Add(indexpath);

                        indexesUsed.Add(idata.DatabaseGuid);

                        sfdi.searchquery = so.SearchQuery;

                        string lidstore = System.IO.Path.Combine(System.IO.Path.Combine(idata.IndexPath, metaPath), metaDB);
                        slog_info("Adding index via meta {0}", indexpath);

                        // check for subindexes
                        string ipath = "";
                        // Sibling folders come from the count in SubIndexes, not from the file
                        // system: with a count of 2, index0 and index1 are added whether or not
                        // they exist. Each sibling also appends the database id to indexesUsed to
                        // keep the two lists aligned.
                        for (int j = 0; j < idata.SubIndexes.Count; j++) {
                            ipath = indexpath + j;
                            actualIdxs.Add(ipath);
                            indexes.Add(ipath);
                            indexesUsed.Add(idata.DatabaseGuid);
                        }
                        // Hands this database's folders, meta store path and owner-id tags to its
                        // generator, whose filter and FullAccessUser flag are merged below.
                        sfdi.addIndexViaMetaSearch(gdbid, indexes.ToArray(), lidstore, tags);
                        // Done getting the filter

                        int noOfTags = 0;

                        if (sfdi.searchquery != null && sfdi.searchquery.Tags != null) {
                            noOfTags = sfdi.searchquery.Tags.Length;
                            slog_info("SearchQuery #tags: {0} collected: {1}", noOfTags, sfdi.Collected);
                        }
                        // With RestrictSearch on, each limit becomes the largest of 5000 and the
                        // values of the searched indexes: MaxFiles of 8000 and 3000 give 8000.
                        // With it off, both are set to 0 for every index.
                        if (so.RestrictSearch == false) {
                            this.m_maxfiles = 0;
                            this.m_autostoplimit = 0;
                        } else {
                            if (this.m_maxfiles < idata.MaxFiles)
                                this.m_maxfiles = idata.MaxFiles;
                            if (this.m_autostoplimit < idata.AutoStopLimit)
                                this.m_autostoplimit = idata.AutoStopLimit;
                        }
                    }
                }
                if (actualIdxs.Count > 0) {
                    // Merge filters into one
                    try {
                        slog_info("Combining into one... {0}", so.DBIds.Count);
                        for (int i = 0; i < so.DBIds.Count; i++) {
                            if (sfg == null) {
                                slog_error("Error: sfa not set");
                                System.Diagnostics.Trace.WriteLine("<< search()", LOG_FILE);
                                throw new SearchException(SearchError.fatalError);
                            }
                            if (sfg.filter == null) {
                                slog_error("Error: sfa.filter not set");
                                System.Diagnostics.Trace.WriteLine("<< search()", LOG_FILE);
                                throw new SearchException(SearchError.fatalError);
                            }
                            if (sfd == null) {
                                slog_error("Error: sfd not set");
                                System.Diagnostics.Trace.WriteLine("<< search()", LOG_FILE);
                                throw new SearchException(SearchError.fatalError);
                            }
                            if (sfd[i] == null) {
                                slog_error("Error: sfd[dbc] not set");
                                System.Diagnostics.Trace.WriteLine("<< _search()", LOG_FILE);
                                throw new SearchException(SearchError.fatalError);
                            }

                            // FullAccessUser is ORed, so full access on any single database lifts
                            // the filter for the whole search at the SetFilter step below;
                            // otherwise the per-database filters are ORed into one covering all
                            // databases.
                            sfg.FullAccessUser |= sfd[i].FullAccessUser;

                            if (sfd[i].filter != null)
                                sfg.filter.Or(sfd[i].filter);
                            else {
                                slog_info("filter not set {0}", sfd[i].m_indexpath);
                            }
                        }

                    } catch (Exception e) {
                        slog_error("Error: {0} {1}", e.Message, e.StackTrace);
                        System.Diagnostics.Trace.WriteLine("<< _search()", LOG_FILE);
                        throw new SearchException(SearchError.fatalError, e);
                    }

                    // Query dtSearch AWS !
                    // Special case Passthrough
                    if (sox != null && sox.UsePassThrough == true) {
                        // Passthrough sends RawQuery and RawXFilter unchanged, bypassing BuildQ,
                        // BuildXFilter and their quote handling.
                        slog_info("Using raw query string");
                        string rq = sox.RawQuery;
                        sr.Q = rq;
                        slog_info("Query: [{0}]", rq);
                        dataJob.Request = rq;

                        string xfilter = sox.RawXFilter;
                        slog_info("Raw query xfilter: [{0}]", xfilter);
                        dataJob.FileConditions = xfilter;
                    } else if (sox != null && sox.UniqueMessage != null) {
                        // short-curcuits normal search since the only thing we need to do is:
                        // a) Get DBID
                        // b) Ask that index for message DbDoc and use that as raw query
                        System.Diagnostics.Trace.WriteLine("Searching using email unique id", SEARCH_LOG_FILE);
                        try {
                            // dbid is set before the lookup so the hit added later can carry it. A
                            // failure in this block is only logged, and the main search below
                            // still runs.
                            dbid = sox.UniqueMessage.DBid;

                            int messageId = sox.UniqueMessage.MessageId;
                            System.Diagnostics.Trace.WriteLine(string.Format("Message Id {0}, DBid {1}", messageId, dbid), SEARCH_LOG_FILE);

                            Search.Management.IndexData idata = man.GetIndex(dbid, true);

                            // Construct SearchJob
                            string indexpath = System.IO.Path.Combine(idata.IndexPath, indexPath);
                            // indexes_arr holds the main folder at position 0 and sibling i at i +
                            // 1; with two siblings it is index, index0, index1.
                            string[] indexes_arr = new string[idata.SubIndexes.Count + 1];

                            eidSearch = new SearchJob();
                            eidSearch.IndexesToSearch.Add(indexpath);
                            indexes_arr[0] = indexpath;

                            //now check for subindexes
                            string ipath = "";
                            for (int i = 0; i < idata.SubIndexes.Count; i++) {
                                ipath = indexpath + i;
                                indexes_arr[i + 1] = ipath;
                                eidSearch.IndexesToSearch.Add(ipath);
                            }

                            // Find the uid
                            string store = System.IO.Path.Combine(System.IO.Path.Combine(idata.IndexPath, metaPath), metaDB);
                            MetaStore mStore = MetaStore.CreateInstance();
                            MetaEngine me = mStore.GetMetaEngine(new Search.Meta.IndexDetails(MetaDbEngine.FireBird, new Guid(dbid), indexes_arr, store, null));

                            // Get the information about message id in question
                            var dbmes = me.GetDocumentId(indexes_arr, messageId, tags);
                            // Every filter the meta engine returns for the message is ORed into
                            // one, and the request xfirstword then matches each document that
                            // filter admits in this database's folders.
                            var ferr = new SearchFilter();
                            for (int i = 0; i < dbmes.Filters.Length; i++) {
                                ferr.Or(dbmes.Filters[i].Filter);
                            }

                            eidSearch.SetFilter(ferr);
                            eidSearch.Request = "xfirstword";
                            eidSearch.Execute();

                            System.Diagnostics.Trace.WriteLine(string.Concat("EID Results ", eidSearch.Results.Count), SEARCH_LOG_FILE);
                        } catch (Exception e) {
                            System.Diagnostics.Trace.WriteLine(string.Concat("EID Search Failed : ", e.Message), LOG_FILE);
                        }
                        // In this mode the main request is still built from the fields, with every
                        // colon and hyphen removed, no file conditions are set, and sr.Q is not
                        // filled.
                        dataJob.Request = BuildQ(so).Replace(":", ""); // email ids have sometime been seen to contain ":"
                        dataJob.Request = dataJob.Request.Replace("-", "");
                        System.Diagnostics.Trace.WriteLine(string.Concat("Query: ", dataJob.Request), SEARCH_LOG_FILE);
                    } else {
                        slog_info("Building query string");
                        string rq = BuildQ(so);
                        sr.Q = rq;
                        slog_info("Query: [{0}]", sr.Q);
                        dataJob.Request = rq;
                        // Build filter array
                        string xfilter = BuildXFilter(so);
                        slog_info("Query xfilter: [{0}]", xfilter);
                        dataJob.FileConditions = xfilter;
                    }

                    // Use limit
                    if (sox.UseLimit == true) {
                        dataJob.MaxFilesToRetrieve = sox.ResultCount;
                        dataJob.AutoStopLimit = sox.ResultCount;
                    } else {
                        dataJob.MaxFilesToRetrieve = (so.HitOffset) + (so.HitsPerPage);
                        if (so.Sort) {
                            dataJob.MaxFilesToRetrieve = m_maxfiles;
                        }

                        dataJob.AutoStopLimit = m_autostoplimit;
                    }
                    // The job searches actualIdxs in order; the position of each folder in it is
                    // the WhichIndex that hits report.
                    dataJob.IndexesToSearch = actualIdxs;

                    dataJob.SearchFlags = (SearchFlags.dtsSearchReturnUserFields |
                    (enableSearchLA == true ? SearchFlags.dtsSearchWildAllLetters : 0));

                    if (enableSearchLA == true) {
                        slog_info("WB enabled");
                    }

                    if (useCache) {
                        System.Diagnostics.Trace.WriteLine(string.Format("Setting Index Cache...No. of Indexes in Cache : {0}", m_searchCache.OpenIndexCount), LOG_FILE);
                        slog_info("Using search cache");
                        dataJob.SetIndexCache(m_searchCache);
                    }

                    // The merged access filter is applied only for users without full access; a
                    // full-access search sees every document in the folders.
                    if (!sfg.FullAccessUser) {
                        slog_info("Not full access user");
                        dataJob.SetFilter(sfg.filter);
                        slog_info(string.Format("Indexes in filter : {0} ", sfg.filter.IndexCount));
                    }
                    // A false Execute is classified by the first engine error code. No files
                    // retrieved returns false unless a unique-message search ran, whose hit is
                    // still collected. A syntax error becomes NotEmailQuery, code 137 becomes
                    // QueryTooGeneric, and anything else is stored in lastError and raised as
                    // FailedAccessingSearchData. Returning false here leaves sr unfilled and skips
                    // the audit call, but finally still runs.
                    var b1 = dataJob.Execute();
                    if (!b1) {
                        int ecode = dataJob.Errors.Code(0);
                        switch (ecode) {
                            case (int)ErrorCodes.dtsErrorNoFilesRetrieved:
                                slog_info("No files retrieved");
                                if (eidSearch != null) // EID may have hits (count property not set with this error)
                                    break;
                                return false;
                            case (int)ErrorCodes.dtsErrorSyntax:
                                slog_info("Warning: syntax error: {0}", dataJob.Errors.Message(0));
                                throw new SearchException(SearchError.NotEmailQuery);
                            default:
                                if (ecode == 137) { // indicate certain errors
                                    slog_warning("Warning: query too generic: {0}", dataJob.Errors.Message(0));
                                    throw new SearchException(SearchError.QueryTooGeneric);
                                }

                                lastError = dataJob.Errors.Message(0);
                                sr.done = false;
                                slog_error("Error: " + lastError);
                                throw new SearchException(SearchError.FailedAccessingSearchData, new ApplicationException(lastError));
                        }
                    }
                    if (dataJob.Results != null) {
                        slog_info("Sorting");
                        // Ascending sets dtsSortReverseOrder and descending clears it; the sort
                        // field is compared as a number and without regard to case.
                        if (so.Sort) {
                            SortFlags sortf = SortFlags.dtsSortFieldAsNumber | SortFlags.dtsSortCaseInsensitive;
                            if (so.Ascending) {
                                sortf |= SortFlags.dtsSortReverseOrder;
                            } else {
                                sortf = sortf & ~SortFlags.dtsSortReverseOrder;
                            }
                            dataJob.Results.Sort(sortf, so.SortField);
                        }

                        slog_info("Getting hits");
                    }

                    sr.hits = new List<_searchresults.hit>();

                    // count is the number of hits available for paging, with the unique-message
                    // results added when that search exists. When Results is null count is 1, but
                    // the hit loop below does not run then. end caps the page at the available
                    // hits: count 23, HitOffset 20 and HitsPerPage 10 give end = 20 + min(3, 10) =
                    // 23; an offset past count makes end smaller than HitOffset, so no hits are
                    // copied.
                    int count = 0;
                    if (dataJob.Results != null && eidSearch != null)
                        count = dataJob.Results.Count + eidSearch.Results.Count;
                    else if (dataJob.Results != null)
                        count = dataJob.Results.Count;
                    else
                        count = 1; // it's really > 1 here, but not 0

                    int end = so.HitOffset + System.Math.Min(count - so.HitOffset, so.HitsPerPage);

                    // A unique-message hit, when found, is added before any page hit and is tagged
                    // with the database id taken from sox.UniqueMessage.
                    if ((eidSearch != null) && (eidSearch.Results.GetNthDoc(0))) {
                        var to = new _searchresults.hit(eidSearch.Results.CurrentItem.UserFields);
                        to.fields["marcdatabaseid"] = dbid;
                        sr.hits.Add(to);
                        System.Diagnostics.Trace.WriteLine("Added Hit [EID Search]", SEARCH_LOG_FILE);
                    }

                    if (dataJob.Results != null)
                        for (int x = so.HitOffset; x < end; x++) {
                            if (dataJob.Results.GetNthDoc(x)) {
                                _searchresults.hit to = new _searchresults.hit(dataJob.Results.CurrentItem.UserFields);
                                // Example: database A with two siblings and database B with none
                                // give actualIdxs A/index, A/index0, A/index1, B/index and
                                // indexesUsed A, A, A, B, so a hit with WhichIndex 3 is tagged B.
                                to.fields["marcdatabaseid"] = indexesUsed[dataJob.Results.CurrentItem.WhichIndex];

                                sr.hits.Add(to);
                            }
                        }

                    // The reported total is the engine's FileCount; when a unique-message search
                    // ran, its result count replaces it.
                    int totalFiles = 0;
                    if (dataJob.Results != null)
                        totalFiles = dataJob.FileCount;

                    if (eidSearch != null)
                        totalFiles = eidSearch.Results.Count;

                    System.Diagnostics.Trace.WriteLine(string.Concat("Number of Hits : ", sr.hits.Count), SEARCH_LOG_FILE);
                    slog_info("<< search() - {0} hits", totalFiles);

                    sr.filecount = totalFiles;
                    sr.done = true;
                }
                // Also reached when no index could be used and actualIdxs is empty; sr is then
                // left unfilled and true is returned.
                AuditHelper.LogSearchRequest(so, sox, sr, ownerids, null);
                System.Diagnostics.Trace.WriteLine("<< search()", LOG_FILE);
                return true;
            } catch (Exception e) {
                AuditHelper.LogSearchRequest(so, sox, null, ownerids, e);
                System.Diagnostics.Trace.WriteLine("<< search()", LOG_FILE);
                throw;
            } finally {
                // Disposes the merged filter and the main job whether the search succeeded,
                // returned early or threw.
                if (sfg != null) {
                    if (sfg.filter != null)
                        sfg.filter.Dispose();
                }
                // Close job object

                if (dataJob != null)
                    dataJob.Dispose();

                try {
                    Search.Management.Management releaseMan = global::Search.Management.Management.CreateInstance();
                    // Only the ids whose UseIndex succeeded are released. The loop does not follow
                    // indexesUsed.
                    for (int i = 0; i < indexesTaken.Count; i++) {
                        releaseMan.ReleaseIndex(IndexOperation.Search, indexesTaken[i]);
                    }
                } catch (Exception e) {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: Failed to Release : {0}", e.Message), LOG_FILE);
                }

                System.Diagnostics.Trace.WriteLine("<< search() ", "SearchLog");
            }
        }
        #endregion

        #region Trace Print / Logging Methods

        /// <summary>
        /// Log Methods
        /// </summary>
        /// <param name="format"></param>
        /// <param name="values"></param>
        public void log_error(string format, params object[] values) {
            // Writes like the nested logger: string.Format, then Trace under LOG_FILE. The first
            // argument is a composite format string, so literal braces in it, including in
            // messages built by concatenation, must be doubled or string.Format throws.
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
        }
        public void log_warning(string format, params object[] values) {
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
        }
        public void log_info(string format, params object[] values) {
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), LOG_FILE);
        }

        /// <summary>
        /// Log Methods for Search
        /// </summary>
        /// <param name="format"></param>
        /// <param name="values"></param>
        public void slog_error(string format, params object[] values) {
            // The slog_* variants serve _search and write under SEARCH_LOG_FILE, so search traces
            // can be filtered apart from index management traces.
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), SEARCH_LOG_FILE);
        }
        public void slog_warning(string format, params object[] values) {
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), SEARCH_LOG_FILE);
        }
        public void slog_info(string format, params object[] values) {
            System.Diagnostics.Trace.WriteLine(string.Format(format, values), SEARCH_LOG_FILE);
        }

        #endregion


        #region Cached later
        /// <summary>
        /// Returns the search configuration whose DBData lists each index's DatabaseId and
        /// RootPath; Hint, Test and both GetDBPath overloads read it through here. A successful
        /// fetch clears safeMode. A failure is logged, sets safeMode and returns the safe copy, so
        /// callers get data in both cases unless creating the cache or the safe copy throws. The
        /// fetch runs inside an AdaCallContext that the using block disposes.
        /// </summary>
        private CSSearch GetSearchCS() {
            try {
                using (AdaCallContext cc = AdaCallContext.Enter(false)) {
                    if (csl == null)
                        csl = new CSLocalCache();
                    CSSearch ret = csl.Search;
                    safeMode = false;
                    return ret;
                }
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine("Warning: Failed to get CS configuration. Switching to safe mode: " + e.Message, LOG_FILE);
                safeMode = true;
                // The first call may fail before csl is assigned; the safe copy needs it too.
                if (csl == null)
                    csl = new CSLocalCache();
                return csl.GetSafeSearch();
            }
        }
        #endregion
    }
}
