/*
 * Keeps one MetaEngine per store GUID in a dictionary guarded by a ReaderWriterLock, hands engines
 * out to remote callers and drops unused ones. GetMetaEngine scans under the reader lock for an
 * entry whose configuration equals the index's. On a miss it builds a new engine under the writer
 * lock, replacing any entry for the same GUID. Hint warms engines on a thread-pool thread. Init
 * starts a housekeeping thread that wakes once per interval and evicts stale entries when the
 * dictionary is over its size limit, and UnInit stops it. Settings come from appSettings, with
 * defaults when a value is absent or not positive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Configuration;
using System.Reflection;

using Search.Meta.Engine;

namespace Search.Meta
{
    /// <summary>
    /// Central point for managing the meta store. Constructs/Destructs the meta store and provides
    /// functionality to update the same.
    /// </summary>
    public class MetaStore : MarshalByRefObject, ML.Remoting.IRemotingComponent
    {
        /// <summary>
        /// Keyed by EngineConfiguration.StoreGuid; each item records when its engine was last
        /// handed out.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, RepositoryItem> repository;
        /// <summary>
        /// Guards repository; every acquisition uses lockTimeout, and a timeout surfaces as
        /// ApplicationException.
        /// </summary>
        private System.Threading.ReaderWriterLock rwl;

        private System.Threading.Thread houseKeepingThread;
        private System.Threading.ManualResetEvent stopEvent;

        private static string CATEGORY = "Meta";
        private static string CATEGORY_CLEANUP = "MetaCleanup";

        #region Meta data cache 

        /// <summary>
        /// Static, but set by each MetaStore constructor from EnableMetaCache.
        /// </summary>
        private static bool cacheEnable;

        internal static bool CacheEnabled
        {
            get
            {
                return cacheEnable;
            }
        }

        private static MetaCache metaCache = new MetaCache();

        internal static MetaCache Cache
        {
            get
            {
                return metaCache;
            }
        }

        #endregion        

        #region Configuration

        /// <summary>
        /// The interval (in hours) to run clean up on all backend meta engine. 
        /// </summary>
        private double houseKeepingInterval;
        /// <summary>
        /// Hours since last use after which an entry may be evicted; read from
        /// RepositoryEngineUsageThreshold.
        /// </summary>
        private double engineUsageThreshold;

        /// <summary>
        /// Safety limit to how many engines will be suggested cached before house keeping will reduce the numbers.
        /// </summary>
        private int suggestableMaxItems;

        /// <summary>
        /// Timeout on read/write locks for the repository.
        /// </summary>
        private int lockTimeout;
        #endregion

        /// <summary>
        /// Assigns INSTANCE directly, so constructing a MetaStore outside CreateInstance replaces
        /// the singleton. The housekeeping thread is created here but only started by Init.
        /// </summary>
        public MetaStore()
            : base()
        {            
            INSTANCE = this;

            System.Diagnostics.Trace.WriteLine(string.Format("Ctor [{0}] {1}", Assembly.GetExecutingAssembly().GetName().Version, AppDomain.CurrentDomain.FriendlyName), CATEGORY);

            // TryParse leaves 0 for a missing or malformed value, which the <= 0 checks turn into
            // the defaults: 5 items, 5000 ms, a 1 hour threshold and a 1 hour interval.
            int.TryParse(ConfigurationManager.AppSettings["MaxRepositorySize"], out suggestableMaxItems);
            if (suggestableMaxItems <= 0)
            {
                suggestableMaxItems = 5;
            }

            int.TryParse(ConfigurationManager.AppSettings["RepositoryLockTimeout"], out lockTimeout);
            if (lockTimeout <= 0)
            {
                lockTimeout = 5000;
            }

            double.TryParse(ConfigurationManager.AppSettings["RepositoryEngineUsageThreshold"], out engineUsageThreshold);
            if (engineUsageThreshold <= 0)
            {
                engineUsageThreshold = 1.0;
            }

            double.TryParse(ConfigurationManager.AppSettings["RepositoryHouseKeepingInterval"], out houseKeepingInterval);
            if (houseKeepingInterval <= 0)
            {
                houseKeepingInterval = 1.0;                
            }
            else
            {
                // Example: an interval of 0.5 hours is reported as 1800s.
                System.Diagnostics.Trace.WriteLine(string.Format("Repository clean up is set to run every {0}s", Convert.ToInt32(houseKeepingInterval * 60 * 60)), CATEGORY);
            }

            // A missing or non-boolean EnableMetaCache leaves the cache enabled.
            if (!bool.TryParse(ConfigurationManager.AppSettings["EnableMetaCache"], out cacheEnable))
            {
                cacheEnable = true;
            }

            System.Diagnostics.Trace.WriteLine(string.Format("Meta data cache is {0}.", cacheEnable ? "enabled" : "disabled"), CATEGORY);

            rwl = new ReaderWriterLock();
            // Initial capacity is half the limit with integer division, e.g. 5 gives 2; the
            // dictionary still grows past it.
            repository = new Dictionary<Guid, RepositoryItem>(suggestableMaxItems / 2);
            
            houseKeepingThread = new Thread(new ThreadStart(RepositoryCleanUp));
            stopEvent = new ManualResetEvent(false);
        }

        #region Hint
        /// <summary>
        /// Carries the owner and the index list into the single state argument that a thread-pool
        /// callback receives.
        /// </summary>
        private sealed class IndexDataWrapper
        {
            public List<IndexDetails> IndexList;
            public string Owner;

            public IndexDataWrapper(string owner, List<IndexDetails> indexList)
            {
                IndexList = indexList;
                Owner = owner;
            }
        }

        /// <summary>
        /// For each index whose meta store file exists, fetches or creates the engine and builds a
        /// search filter for the owner, which also refreshes the entry's last-use time. Each
        /// failure, including a null engine after a lock timeout, is traced, and the loop moves on
        /// to the next index.
        /// </summary>
        private void HintCallback(object state)
        {
            IndexDataWrapper data = state as IndexDataWrapper;
            if (data != null)
            {
                MetaEngine metaEngine;

                // Try to get cached meta engines for the specified index data
                foreach (IndexDetails indexData in data.IndexList)
                {
                    try
                    {
                        if (File.Exists(indexData.MetaStore))
                        {
                            metaEngine = GetMetaEngine(indexData);

                            metaEngine.GetSearchFilter(indexData.IndexPaths, new string[] { data.Owner }, null);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Skipping hint for index [" + indexData.ToString() +"] because meta store does not exists.", CATEGORY);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("error: Hint failed - " + ex.Message, CATEGORY);
                    }
                }
            }
        }
        #endregion

        #region Repository

        /// <summary>
        /// WaitOne returns false on timeout, which runs a pass, and true once stopEvent is set,
        /// which ends the thread. With the default interval of 1 hour the wait is 3,600,000 ms.
        /// </summary>
        private void RepositoryCleanUp()
        {
            while (!stopEvent.WaitOne(Convert.ToInt32(houseKeepingInterval * 60 * 60 * 1000), false))
            {
                try
                {
                    rwl.AcquireReaderLock(lockTimeout);
                    try
                    {
                        // Nothing is evicted until the count exceeds the limit; then every entry
                        // older than the threshold goes, not just enough to get back under the
                        // limit. Example: limit 5 and 7 entries, 3 of them unused for over an
                        // hour: all 3 are removed, leaving 4.
                        if (repository.Count > suggestableMaxItems)
                        {
                            // start checking repository entries.
                            List<Guid> keysToDelete = new List<Guid>();

                            foreach (KeyValuePair<Guid, RepositoryItem> engine in repository)
                            {
                                DateTime itemLastUsed = engine.Value.LastUsedTime;

                                // check if last usage of engine is below a defined usage threshold ...                            
                                if (itemLastUsed.CompareTo(DateTime.Now.AddHours(-1 * engineUsageThreshold)) < 0)
                                {
                                    // ... mark is for deletion...
                                    keysToDelete.Add(engine.Key);
                                }
                            }

                            // ... and take it out.
                            if (keysToDelete.Count > 0)
                            {
                                // start writing
                                try
                                {
                                    // UpgradeToWriterLock can release the reader lock before
                                    // granting the writer lock, so other writers may change the
                                    // dictionary in between; the ContainsKey check below skips
                                    // keys removed meanwhile.
                                    System.Threading.LockCookie cookie = rwl.UpgradeToWriterLock(lockTimeout);
                                    try
                                    {
                                        foreach (Guid keyToDelete in keysToDelete)
                                        {
                                            if (repository.ContainsKey(keyToDelete))
                                            {
                                                System.Diagnostics.Trace.WriteLine("Cleanup is removing [" + repository[keyToDelete].MetaEngine.StoreId.ToString() + "] from repository.", CATEGORY);
                                                repository.Remove(keyToDelete);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // downgrade to reader lock again (since I am only reading from the repostory)
                                        rwl.DowngradeFromWriterLock(ref cookie);
                                    }
                                }
                                catch (ApplicationException ex)
                                {
                                    // A failed upgrade only skips this pass's removals; the
                                    // entries are checked again at the next interval.
                                    System.Diagnostics.Trace.WriteLine("warning: Failed to upgrade to writer lock during cleanup. No action is necessary. - " + ex.Message, CATEGORY);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs after the downgrade, so the reader lock taken at the top of the
                        // pass is released exactly once.
                        rwl.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException ex)
                {
                    System.Diagnostics.Trace.WriteLine("error: Repository clean up failed during lock aquisition. - " + ex.Message, CATEGORY);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error: Cache cleanup faulty - " + ex.Message, CATEGORY);
                }
            }
        }

        #endregion
        #region Singleton

        /// <summary>
        /// Set by the constructor as well as by CreateInstance.
        /// </summary>
        private static MetaStore INSTANCE = null;
        private static readonly object INSTANCE_LOCK = new Object();

        /// <summary>
        /// Creates the instance on the first call under INSTANCE_LOCK and returns that same
        /// instance afterwards.
        /// </summary>
        public static MetaStore CreateInstance()
        {
            MetaStore ret;

            Monitor.Enter(INSTANCE_LOCK);

            try
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new MetaStore();
                }

                ret = INSTANCE;
            }
            finally
            {
                Monitor.Exit(INSTANCE_LOCK);
            }

            return ret;
        }
        #endregion

        #region IRemotingComponent Members

        /// <summary>
        /// Infinite lease assignment
        /// </summary>
        /// <returns>null</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Retrieves a cached link into the meta data for the specified index. This allows the caller to retrieve or store 
        /// meta data in a relative cheap manner.
        /// </summary>
        /// <param name="index">Holds some of the information necessary to construct this object</param>            
        /// <returns>Configured meta engine</returns>
        public MetaEngine GetMetaEngine(IndexDetails index)
        {            
            // IndexDetails builds MetaEngineConfiguration lazily and caches it, so the repeated
            // uses below refer to one object.
            System.Diagnostics.Trace.WriteLine("GetMetaEngine([" + index.MetaEngineConfiguration.StoreGuid.ToString() + "])", CATEGORY);

            MetaEngine metaEngine;

            try
            {
                rwl.AcquireReaderLock(lockTimeout);
                try
                {
                    // Matches on full configuration equality rather than the GUID key, so a store
                    // whose settings changed misses here and is rebuilt below. Reading
                    // Value.MetaEngine refreshes the entry's last-use time, and the return inside
                    // the try still releases the reader lock through finally.
                    foreach (KeyValuePair<Guid, RepositoryItem> repositoryItem in repository)
                    {
                        if (index.MetaEngineConfiguration.Equals(repositoryItem.Value.EngineConfig))
                        {
                            System.Diagnostics.Trace.WriteLine("[" + repositoryItem.Key.ToString() + "] serviced from repository.", CATEGORY);
                            return repositoryItem.Value.MetaEngine;
                        }
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }

                RepositoryItem item = null;

                try
                {
                    // Between releasing the reader lock and taking this one, other callers can
                    // run; the entry below is written without scanning again for a match.
                    rwl.AcquireWriterLock(lockTimeout);
                    try
                    {
                        bool update = false;

                        if (repository.ContainsKey(index.MetaEngineConfiguration.StoreGuid))
                        {       
                            // meta store configuration has changed
                            update = true;
                        }
                        
                        // Always builds a new engine and overwrites the slot for this GUID, so an
                        // older engine for the same store with different settings leaves the
                        // repository.
                        item = new RepositoryItem(new MetaEngine(index), index.MetaEngineConfiguration);

                        repository[index.MetaEngineConfiguration.StoreGuid] = item;

                        if (update)
                        {
                            System.Diagnostics.Trace.WriteLine(" Updated engine entry in repository", CATEGORY);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("[" + index.MetaEngineConfiguration.StoreGuid.ToString() + "] added to repository.", CATEGORY);
                        }
                    }
                    finally
                    {
                        rwl.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException ex)
                {
                    // On a writer-lock timeout item stays null, and the caller gets null.
                    System.Diagnostics.Trace.WriteLine("warning: The write request for lock failed. - " + ex.Message, CATEGORY);
                }

                metaEngine = item == null ? null : item.MetaEngine;
            }
            catch (ApplicationException ex)
            {
                // Reached when the reader lock times out; no engine is created and null is
                // returned.
                System.Diagnostics.Trace.WriteLine("warning: Failed to get lock on repository. - " + ex.Message, CATEGORY);
                // failed to get reader lock
                metaEngine = null;
            }

            return metaEngine;
        }

        /// <summary>
        /// Returns at once; the warm-up runs later on a thread-pool thread and reports failures
        /// only through tracing.
        /// </summary>
        public void Hint(string user, List<IndexDetails> indexList)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("Hint [{0}]", user), CATEGORY);
            ThreadPool.QueueUserWorkItem(new WaitCallback(HintCallback), new IndexDataWrapper(user, indexList));
        }

        /// <summary>
        /// Initializes the meta store component. This will make sure that necessary initial calls to the store
        /// are done.
        /// </summary>
        /// <param name="ConfigDir">Folder where the configuration file for the lifetime system resides.</param>
        /// <returns></returns>
        public bool Init(string ConfigDir)
        {
            System.Diagnostics.Trace.WriteLine("Init", CATEGORY);

            // Reset clears a stop signal left by an earlier UnInit. A Thread can be started only
            // once, so a second Init on this instance throws ThreadStateException.
            stopEvent.Reset();
            houseKeepingThread.Start();

            return true;
        }


        /// <summary>
        /// Uninitializes the meta store component.
        /// </summary>
        public void UnInit()
        {
            System.Diagnostics.Trace.WriteLine("UnInit", CATEGORY);

            // Signals the housekeeping loop to exit and waits up to 5 seconds for it, aborting the
            // thread otherwise; the thread reference is then cleared.
            if (this.stopEvent != null)
            {
                this.stopEvent.Set();
                if (houseKeepingThread != null)
                {
                    if (houseKeepingThread.Join(TimeSpan.FromSeconds(5)))
                    {
                        System.Diagnostics.Trace.WriteLine("Working thread stopped", CATEGORY);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Terminating working thread", CATEGORY);
                        this.houseKeepingThread.Abort();
                    }
                }

                this.houseKeepingThread = null;

                System.Diagnostics.Trace.WriteLine("Full stop", CATEGORY);
            }
        }
        #endregion
    }
}
