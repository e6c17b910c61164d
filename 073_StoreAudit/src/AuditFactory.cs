/*
 * Resolves an IAuditProvider for each AuditType by reading AuditSettings.xml from the
 * configuration directory, loading the assembly named there and creating the named class with that
 * directory as its only constructor argument. Created providers are kept in a dictionary keyed by
 * the enum name and guarded by a ReaderWriterLock, with a five-second timeout on every acquire and
 * upgrade. A System.Timers.Timer calls ClearCache on a pool thread at a configured interval and
 * drops entries older than the configured lifetime, so loading and cleanup can overlap and both go
 * through the same lock. Lock timeouts are traced and swallowed, and LoadAduitProvider then
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Collections.Specialized;
using System.IO;
using System.Timers;
using System.Reflection;
using System.Threading;

namespace Store.Audit
{
    /// <summary>
    /// This class handles the lookup of the type of audit provider
    /// based on the configuration information for different types of auditing.
    /// </summary>
    public class AuditFactory
    {
        /// <summary>
        /// Raises Elapsed on a thread-pool thread rather than the caller's thread, so ClearCache
        /// can run while LoadAduitProvider is reading or writing the cache.
        /// </summary>
        private System.Timers.Timer houseKeepingTimer;
        /// <summary>
        /// Minutes an entry may stay cached, measured from AuditProviderInfo.Age; the constructor
        /// leaves it positive, with 30 as the default.
        /// </summary>
        private int cacheObjectLifeTime;        
        /// <summary>
        /// Keyed by AuditType.ToString(). Only providers whose class was found and constructed are
        /// added; the null-provider result for a missing class is returned without being stored.
        /// </summary>
        private Dictionary<string, AuditProviderInfo> auditProvidersCache;
        private string configDir;
        private string appId;
        /// <summary>
        /// Shared by LoadAduitProvider and ClearCache; both take a reader lock first and upgrade
        /// only when they must change the dictionary.
        /// </summary>
        private ReaderWriterLock rwLock;                                         // reader-writer lock implementation 
        /// <summary>
        /// Used for every acquire and upgrade; when it expires, ReaderWriterLock throws
        /// ApplicationException, which both callers catch and trace.
        /// </summary>
        private TimeSpan rwLockTimeout;

        /// <summary>
        /// Combined with configDir on every LoadAduitProvider call, so the file is parsed again
        /// even when the provider then comes from the cache.
        /// </summary>
        private const string XMLFILE = "AuditSettings.xml";
        private const string CATEGORY = "AuditFactory";

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public AuditFactory(string configDir, string appId)
        {
            this.configDir = configDir;
            this.appId = appId;
            auditProvidersCache = new Dictionary<string, AuditProviderInfo>();
            rwLock = new ReaderWriterLock();
            rwLockTimeout = TimeSpan.FromSeconds(5);

            // Get the cleanup timer running
            this.houseKeepingTimer = new System.Timers.Timer();
            // The handler is attached before the interval is set and the timer enabled, so the
            // first cleanup runs one full interval after construction.
            this.houseKeepingTimer.Elapsed += new ElapsedEventHandler(this.Event_houseKeepingTimer_Elapsed);
            int houseKeepingTimeInterval;
            // When the setting is missing or not numeric, TryParse fails and leaves the value at
            // 0, which the check below replaces with the default. For example, a setting of "10"
            // becomes 10 * 1000 * 60 = 600000 ms.
            if (Int32.TryParse(ConfigurationManager.AppSettings["AuditProviderCacheHouseKeeping"], out houseKeepingTimeInterval))
            {
                // Convert minutes into milliseconds
                houseKeepingTimeInterval = houseKeepingTimeInterval * 1000 * 60;
            }

            // If 0 minutes or not set, use the default
            if (houseKeepingTimeInterval <= 0)
            {
                // 300000 ms is five minutes.
                houseKeepingTimeInterval = 300000;
            }

            this.houseKeepingTimer.Interval = houseKeepingTimeInterval;
            // AutoReset keeps its default of true, so ClearCache fires again every interval for
            // the life of the factory.
            this.houseKeepingTimer.Enabled = true;

            // Load the lifetime for housekeeping
            try
            {
                Int32.TryParse(ConfigurationManager.AppSettings["AuditProviderCacheLifetime"], out this.cacheObjectLifeTime);
            }
            catch (Exception)
            {
                this.cacheObjectLifeTime = 0;
            }

            // A missing, unparsable, zero or negative lifetime falls back to 30 minutes.
            if (this.cacheObjectLifeTime <= 0)
            {
                this.cacheObjectLifeTime = 30;
            }

            // The interval is converted back to minutes for the trace, so the default of 300000 ms
            // prints as 5.
            Trace.WriteLine(string.Format("Audit Provider Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes", houseKeepingTimeInterval / 1000 / 60, cacheObjectLifeTime), CATEGORY);
        }

        /// <summary>
        /// Load the class for audit according to configuration
        /// </summary>
        /// <param name="auditType">The audit type</param>
        /// <returns>An IAuditProvider object from the assembly configured for the type</returns>
        public IAuditProvider LoadAduitProvider(AuditType auditType)
        {
            // Returns the cached provider for auditType, or builds one while holding an upgraded
            // writer lock. Null comes back when a lock times out or the configured class is not in
            // the assembly. A missing builder entry, a missing assembly file and a constructor
            // failure each throw an AuditException inside the locked region.
            AuditProviderInfo auditProviderInfo = null;
            AuditSettings auditSettings = null;
            AuditBase auditBase = new AuditBase(CATEGORY);
            Trace.WriteLine("Load Audit builder ", CATEGORY);
            // The settings are parsed before any lock is taken and on every call, including cache
            // hits, so a parse failure surfaces even when the provider is already cached.
            auditSettings = auditBase.ParseAuditSettings(Path.Combine(this.configDir, XMLFILE));

            string cacheKey = auditType.ToString();
            try
            {
                // A reader lock lets concurrent callers check the cache together; only a miss
                // escalates to a writer lock.
                rwLock.AcquireReaderLock(rwLockTimeout);
                try
                {
                    if (!auditProvidersCache.TryGetValue(cacheKey, out auditProviderInfo))
                    {
                        try
                        {
                            // Upgrading releases the reader lock before the writer lock is
                            // granted, so another thread may add the same key in between; the
                            // second lookup below handles that case.
                            LockCookie lc = rwLock.UpgradeToWriterLock(rwLockTimeout);
                            try
                            {
                                if (!auditProvidersCache.TryGetValue(cacheKey, out auditProviderInfo))
                                {
                                    string assemblyName, objectName;
                                    // The matching builder entry supplies the assembly path and
                                    // the type name. When no entry matches, the lookup stops here
                                    // with BuilderNotFound.
                                    if (GetAuditBuilder(auditSettings, auditType, out assemblyName, out objectName) == false)
                                    {
                                        throw new BradaTro.Exceptions.AuditException(BradaTro.Exceptions.AuditError.BuilderNotFound, new Exception("Builder for type [" + auditType + "] is not found.  Please verify installation."));
                                    }

                                    try
                                    {
                                        // Load the new one
                                        Trace.WriteLine(string.Format("Loading audit builder from {0}", Path.Combine(Environment.CurrentDirectory, assemblyName)), CATEGORY);
                                        // A relative path is resolved against the process's
                                        // current directory, which is why the trace above combines
                                        // the path with Environment.CurrentDirectory.
                                        Assembly assembly = Assembly.LoadFrom(assemblyName);
                                        Trace.WriteLine(string.Format("Assembly loaded: {0}", assembly.Location), CATEGORY);

                                        Type objectType;
                                        // GetType returns null rather than throwing when the name
                                        // is not found in the assembly; the else branch below
                                        // handles that case.
                                        objectType = assembly.GetType(objectName);
                                        Trace.WriteLine(string.Format("Create Object: {0}, {1}", assembly.Location, objectName), CATEGORY);
                                        if (objectType != null)
                                        {
                                            Trace.WriteLine("Initialize builder", CATEGORY);
                                            // The class needs a public constructor that takes one
                                            // string, the config directory. A missing constructor,
                                            // or a class that does not implement IAuditProvider,
                                            // throws here and is wrapped as InitFailed below.
                                            auditProviderInfo = new AuditProviderInfo((IAuditProvider)Activator.CreateInstance(objectType, new object[] { this.configDir }));
                                            Trace.WriteLine("Component initialized OK", CATEGORY);

                                            // Add it to the cache
                                            auditProvidersCache.Add(cacheKey, auditProviderInfo);
                                            Trace.WriteLine(String.Format("Audit Provider {0} successfully added to cache.", objectName), CATEGORY);
                                        }
                                        else
                                        {
                                            // This null-provider result is not cached, so every
                                            // later call for the same type repeats the assembly
                                            // load and the type lookup.
                                            Trace.WriteLine(String.Format("error: Cannot find class [{0}] for type [{1}] in providers.", objectName, auditType), CATEGORY);
                                            // Caller should handle nulls appropriately
                                            auditProviderInfo = new AuditProviderInfo(null);
                                        }
                                    }
                                    catch (FileNotFoundException e1)
                                    {
                                        // Only a missing assembly file maps to BuilderNotFound;
                                        // any other load or construction failure becomes
                                        // InitFailed, with the original exception kept as the
                                        // inner exception.
                                        Trace.WriteLine(string.Format("error: [fex] {0}", e1.Message), CATEGORY);
                                        throw new BradaTro.Exceptions.AuditException(BradaTro.Exceptions.AuditError.BuilderNotFound, new Exception("Builder for type [" + auditType + "] is not found.  Please verify installation."));
                                    }
                                    catch (Exception e2)
                                    {
                                        Trace.WriteLine(string.Format("error: [ex] {0}", e2.Message), CATEGORY);
                                        throw new BradaTro.Exceptions.AuditException(BradaTro.Exceptions.AuditError.InitFailed, e2);
                                    }
                                }
                                else
                                {
                                    // Another thread filled the entry during the upgrade, and that
                                    // thread's provider is returned.
                                    Trace.WriteLine("Builder already found in cache - updated by another thread", CATEGORY);
                                }
                            }
                            finally
                            {
                                // Ensure that the lock is released.
                                rwLock.DowngradeFromWriterLock(ref lc);
                            }
                        }
                        catch (ApplicationException ae)
                        {
                            // After an upgrade timeout, auditProviderInfo is still null, so the
                            // method returns no provider.
                            Trace.WriteLine("Upgrade request timed out: " + ae.Message, CATEGORY);
                        }
                    }
                    else
                    {
                        // A cache hit does not refresh the entry's creation time, so a provider in
                        // constant use is still evicted once its lifetime passes and is rebuilt on
                        // the next call.
                        Trace.WriteLine(String.Format("Audit Provider {0} successfully loaded from cache.", auditProviderInfo.AuditProvider.ToString()), CATEGORY);
                    }
                }
                finally
                {
                    // Ensure that the readerlock is released
                    rwLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException ae)
            {
                // The reader lock was never acquired here, so auditProviderInfo stays null and the
                // caller receives null.
                Trace.WriteLine("Failed to get reader lock: " + ae.Message, CATEGORY);
            }
            // Null covers both lock timeouts and a class missing from the assembly; otherwise this
            // is the cached or newly built provider.
            return auditProviderInfo == null ? null : auditProviderInfo.AuditProvider;
        }

        /// <summary>
        /// Scans the AuditSettings XML file to find the Audit builder to invoke
        /// </summary>
        /// <param name="auditSettings">The XML file</param>
        /// <param name="auditType">The type of Audit object to lookup</param>
        /// <param name="assemblyName">ref param - the assemblyName for the requested type</param>
        /// <param name="objectName">ref param - the objectName for the requested type</param>
        /// <returns>true if the type is found; false otherwise.</returns>
        private bool GetAuditBuilder(AuditSettings auditSettings, AuditType auditType, out string assemblyName, out string objectName)
        {
            // The out values stay empty strings when nothing matches, and the method then returns
            // false.
            assemblyName = string.Empty;
            objectName = string.Empty;
            bool found = false;
            for (int i = 0; i < auditSettings.Builders.Length; i++)
            {
                // The scan is linear and stops at the first Builders entry whose Type equals the
                // enum name under CompareTo, which is case-sensitive and culture-sensitive. A
                // later duplicate entry for the same type is ignored.
                if (auditSettings.Builders[i].Type.CompareTo(auditType.ToString()) == 0)
                {
                    assemblyName = auditSettings.Builders[i].Path;
                    objectName = auditSettings.Builders[i].BuilderObject;
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// House keeping event handler
        /// </summary>
        private void Event_houseKeepingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Process the cleanup
            ClearCache(false);
        }

        /// <summary>
        /// Used to clear the AuditProvider cache
        /// </summary>
        /// <param name="clearAll">true = forcibly remove all objects from cache, false = remove only expired objects from cache</param>
        private void ClearCache(bool clearAll)
        {
            if (clearAll == false)
            {
                Trace.WriteLine("Audit Providers cache house keeping", CATEGORY);

                // Expired keys are collected first because a Dictionary cannot be changed while it
                // is being enumerated.
                StringCollection objectsToRemove = new StringCollection();

                // Determine the earliest creation date on which an object would still be valid
                DateTime minLifetime = DateTime.Now.AddMinutes(-1 * this.cacheObjectLifeTime);

                try
                {
                    rwLock.AcquireReaderLock(rwLockTimeout);
                    try
                    {
                        foreach (KeyValuePair<string, AuditProviderInfo> cachedObject in auditProvidersCache)
                        {
                            // Age is a creation time, not a span. With a 30-minute lifetime and a
                            // run at 12:00 the cutoff is 11:30, so an entry created at 11:20 is
                            // removed and one created at 11:45 stays.
                            if (cachedObject.Value.Age < minLifetime)
                            {
                                objectsToRemove.Add(cachedObject.Key);
                            }
                        }

                        try
                        {
                            // If the upgrade times out, nothing is removed; the same expired
                            // entries are found again on the next tick.
                            LockCookie lc = rwLock.UpgradeToWriterLock(rwLockTimeout);
                            try
                            {
                                foreach (String cachedObject in objectsToRemove)
                                {
                                    Trace.WriteLine(String.Format("Removing provider for {0} from cache.", cachedObject), CATEGORY);
                                    auditProvidersCache.Remove(cachedObject);
                                }
                            }
                            finally
                            {
                                // Ensure that the lock is released.
                                rwLock.DowngradeFromWriterLock(ref lc);
                            }
                        }
                        catch (ApplicationException ae)
                        {
                            Trace.WriteLine("Upgrade request timed out: " + ae.Message, CATEGORY);
                        }
                    }
                    finally
                    {
                        // Ensure that the reader lock is released
                        rwLock.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException ae)
                {
                    Trace.WriteLine("Failed to get reader lock: " + ae.Message, CATEGORY);
                }
            }
            else
            {
                // Forceably remove all objects for the cache
                try
                {
                    // A writer lock is requested directly because nothing has to be read before
                    // the whole dictionary is cleared.
                    rwLock.AcquireWriterLock(rwLockTimeout);
                    try
                    {
                        Trace.WriteLine("Audit Providers cache house keeping - forced clear", CATEGORY);
                        auditProvidersCache.Clear();
                    }
                    finally
                    {
                        rwLock.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException ae)
                {
                   Trace.WriteLine("The writer lock request timed out: " + ae.Message, CATEGORY);
                }
            }

        }

    }

    /// <summary>
    /// Pairs a provider with the moment it was wrapped. ClearCache compares that moment against now
    /// minus the lifetime to decide eviction.
    /// </summary>
    internal class AuditProviderInfo
    {
        #region Constructor
        public AuditProviderInfo(IAuditProvider auditProvider)
        {
            // Local time, which matches the DateTime.Now-based cutoff that ClearCache computes.
            this.age = DateTime.Now;
            this.auditProvider = auditProvider;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the object Age/Creation date
        /// </summary>
        public DateTime Age
        {
            get { return this.age; }
            set { this.age = value; }
        }

        /// <summary>
        /// Returns the AuditProvider object
        /// </summary>
        public IAuditProvider AuditProvider
        {
            get { return this.auditProvider; }
            set { this.auditProvider = value; }
        }
        #endregion
        #region Members
        private DateTime age;
        private IAuditProvider auditProvider;
        #endregion
    }




}
