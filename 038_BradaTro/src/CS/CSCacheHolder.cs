/*
 * Keeps one shared cache of configuration sections per module name, with each section held
 * separately for each caller role and loaded from a new CSCoordinator instance only when the
 * current role has no entry or the section's dirty flag is set. CreateCacheHolder and
 * DeleteCacheHolder hand out and release holders through a static map guarded by a static
 * ReaderWriterLock, counting references per module. Per-type timestamp maps record when each role
 * last loaded a section, and a missing role entry means dirty. A timer fetches the coordinator's
 * timestamps, drops role entries older than them and raises SettingsChanged. When a temp folder is
 * configured, each section loaded or set is also serialized, protected with DPAPI and written to a
 * file that the GetSafe methods read back without the coordinator.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using System.Timers;
using System.Diagnostics;
using System.Security.Principal;
using System.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;

namespace BradaTro.CS
{
    /// <summary>
    /// The constructor is private, so instances come only from CreateCacheHolder. A holder
    /// registered in the static map is disposed, which stops its timer, once DeleteCacheHolder
    /// brings its reference count to zero.
    /// </summary>
    internal class CSCacheHolder : IDisposable
    {
        //*************
        // Member variables
        //*************
        private static ReaderWriterLock holdersLock = new ReaderWriterLock();

        /// <summary>
        /// This is the trace category. The constructor appends the module name to it, so module
        /// "Web" traces under "CSHolderWeb".
        /// </summary>
        private string _cat = "CSHolder";

        /// <summary>
        /// Holds one dictionary per CSType value, indexed by (int)type, mapping each role to the
        /// UTC time that role last loaded the section. The array is sized by the count of enum
        /// names, so CSType values must run from zero without gaps.
        /// </summary>
        private Dictionary<string, DateTime> [] timestamps; //CSType size
        /// <summary>
        /// Guards the timestamps array and failCount. The timer handler holds the writer side for
        /// its whole run, so dirty-flag checks from property getters wait for it.
        /// </summary>
        private ReaderWriterLock updatesLock;
        /// <summary>
        /// Polls the coordinator's timestamps. The handler turns the timer off while it works and
        /// after repeated failures.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Each section map is keyed by role and is never changed in place. A setter or getter
        /// builds a new map with WithRoleValue and assigns it, so readers outside the type lock
        /// always see a finished map.
        /// </summary>
        private volatile Dictionary<string, CSArchiving> archiving = new Dictionary<string, CSArchiving>();
        private volatile Dictionary<string, CSDataSources> dataSources = new Dictionary<string, CSDataSources>();
        private volatile Dictionary<string, CSSecurity> security = new Dictionary<string, CSSecurity>();
        private volatile Dictionary<string, CSLicensing> licensing = new Dictionary<string, CSLicensing>();
        private volatile Dictionary<string, CSOther> other = new Dictionary<string, CSOther>();
        private volatile Dictionary<string, CSDatabases> store = new Dictionary<string, CSDatabases>();
        private volatile Dictionary<string, CSRetention> retention = new Dictionary<string, CSRetention>();
        private volatile Dictionary<string, CSSearch> search = new Dictionary<string, CSSearch>();
        private volatile Dictionary<string, CSDbPool> pool = new Dictionary<string, CSDbPool>();
        private volatile Dictionary<string, CSCategory> category = new Dictionary<string, CSCategory>();
        private volatile Dictionary<string, CSAuditing> auditing = new Dictionary<string, CSAuditing>();
        private volatile Dictionary<string, CSUMPolling> umPolling = new Dictionary<string, CSUMPolling>();
        //--------
        private int failCount;
        /// <summary>
        /// When this many consecutive polls fail, every timestamp is cleared and the timer is left
        /// disabled.
        /// </summary>
        private int failLimit = 3;
        /// <summary>
        /// Holds the folder for encrypted section files. When it is null, SafeStoreSection and
        /// SafeLoadSection do nothing, and every GetSafe method returns a default object.
        /// </summary>
        private string tempPath;
        /// <summary>
        /// Passed as the optional entropy to both ProtectedData.Protect and Unprotect. Both calls
        /// must use the same bytes, or files written earlier can no longer be read.
        /// </summary>
        private byte[] IV = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        /// <summary>
        /// Also used as the first part of every cache file name and as the key in the static
        /// holders map.
        /// </summary>
        private string moduleName; // name of the owner module that created this holder
        /// <summary>
        /// Changed only through Interlocked. It counts CreateCacheHolder calls that have not yet
        /// been matched by DeleteCacheHolder.
        /// </summary>
        private int referenceCount;
        /// <summary>
        /// This identity is impersonated around DPAPI file access. Under ASP.NET it comes from the
        /// request items and may be null, in which case file access runs under the current thread
        /// identity.
        /// </summary>
        private WindowsIdentity originalIdentity;
        /// <summary>
        /// Set only when the constructor ran with a current HttpContext. GetRole looks at the
        /// thread principal's roles only when this is true.
        /// </summary>
        private bool aspNetDetected;

        /// <summary>
        /// Maps module name to its shared holder. It is created on first use and read or changed
        /// only while holdersLock is held.
        /// </summary>
        private static Dictionary<string, CSCacheHolder> holders;
        
        //*************
        // Constructor
        //*************
        static public CSCacheHolder CreateCacheHolder(TimeSpan pollingInterval, string moduleName)
        {
            // Returns the registered holder for moduleName, creating and registering one if
            // needed, and adds one to its reference count. ReaderWriterLock throws
            // ApplicationException on a 5-second timeout. On that path the caller gets a new
            // holder with count zero that is never added to the map.
            try
            {
                holdersLock.AcquireReaderLock(TimeSpan.FromSeconds(5));

                try
                {
                    if (holders == null)
                    {
                        holders = new Dictionary<string, CSCacheHolder>();
                    }

                    // This is the fast path under the reader lock alone. The increment is atomic
                    // because other readers may be counting up the same holder at the same time.
                    if (holders.ContainsKey(moduleName))
                    {
                        CSCacheHolder sharedHolder = holders[moduleName];
                        Interlocked.Increment(ref sharedHolder.referenceCount);
                        return sharedHolder;
                    }

                    //-- upgrade lock
                    LockCookie cookie;
                    try
                    {
                        // Upgrading can let another writer run before this thread gets the writer
                        // lock, which is why the map is checked again below rather than trusting
                        // the check above.
                        cookie = holdersLock.UpgradeToWriterLock(TimeSpan.FromSeconds(5));

                        try
                        {
                            CSCacheHolder holder;

                            //-- check if somone else has created a holder for us

                            if (!holders.ContainsKey(moduleName))
                            {
                                // The constructor starts this holder's polling timer at once.
                                holder = new CSCacheHolder(pollingInterval, moduleName);
                                holders.Add(moduleName, holder);
                            }
                            else
                            {
                                holder = holders[moduleName];
                            }

                            // The count rises whether the holder was just created or found, so the
                            // first caller leaves it at 1.
                            Interlocked.Increment(ref holder.referenceCount);

                            return holder;
                        }
                        finally
                        {
                            // Downgrading puts back the reader lock, so the outer finally's
                            // ReleaseReaderLock still matches.
                            holdersLock.DowngradeFromWriterLock(ref cookie);
                        }
                    }
                    catch (ApplicationException)
                    {
                        Trace.WriteLine("Warning: acquire writer lock", "CSHolder");
                        // This holder is not in the map, so DeleteCacheHolder never disposes it.
                        // Only an explicit Dispose or the finalizer stops its timer.
                        return new CSCacheHolder(pollingInterval, moduleName);
                    }
                }
                finally
                {
                    holdersLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                Trace.WriteLine("Warning: acquire holders reader lock", "CSHolder");
                // The reader lock timed out. As above, the holder returned is not registered and
                // has count zero.
                return new CSCacheHolder(pollingInterval, moduleName);
            }
        }

        /// <summary>
        /// Returns true while the module's holder stays registered and false once none is
        /// registered. For example, two CreateCacheHolder calls give count 2: the first delete
        /// leaves 1 and returns true, and the second reaches 0, disposes the holder and returns
        /// false.
        /// </summary>
        static public bool DeleteCacheHolder(string moduleName)
        {
            try
            {
                holdersLock.AcquireReaderLock(TimeSpan.FromSeconds(5));

                try
                {
                    // An unknown module, or a map never created, returns false and changes no
                    // count.
                    if (holders == null || !holders.ContainsKey(moduleName))
                    {
                        return false;
                    }

                    // The decrement below is atomic, so the thread that takes the count to zero is
                    // the one that tries removal.
                    CSCacheHolder holder = holders[moduleName];

                    //-- if the ref count falls to 0 then remove the holder
                    if (Interlocked.Decrement(ref holder.referenceCount) == 0)
                    {
                        //-- upgrade lock
                        LockCookie cookie;
                        try
                        {
                            // While the lock is being upgraded, another thread may call
                            // CreateCacheHolder and raise the count again, so the count is checked
                            // a second time under the writer lock before disposing.
                            cookie = holdersLock.UpgradeToWriterLock(TimeSpan.FromSeconds(5));

                            try
                            {
                                //-- double check
                                if (holder.referenceCount == 0)
                                {
                                    // Dispose stops the timer before the entry is removed. The
                                    // next CreateCacheHolder for this module then builds a fresh
                                    // holder.
                                    holder.Dispose();
                                    holders.Remove(moduleName);
                                    return false;
                                }

                                // The count rose again during the upgrade, so the holder stays
                                // registered and in use.
                                return true;
                            }
                            finally
                            {
                                holdersLock.DowngradeFromWriterLock(ref cookie);
                            }
                        }
                        catch (ApplicationException)
                        {
                            Trace.WriteLine("Warning: acquire writer lock - remove", "CSHolder");
                            // On a writer-lock timeout the count stays at zero but the holder
                            // remains in the map. The next CreateCacheHolder finds it and raises
                            // the count to 1.
                            return true;
                        }
                        
                    }

                    // Other references remain, so the holder is kept.
                    return true;
                }
                finally
                {
                    holdersLock.ReleaseReaderLock();
                }
            }
            catch(ApplicationException)
            {
                Trace.WriteLine("Warning: acquire holders reader lock - remove", "CSHolder");
                // The reader lock timed out, so no count was changed and the holder, if any, is
                // still registered.
                return true;
            }
        }

        /// <summary>
        /// Sets the trace category, captures the identity for file access, builds an empty
        /// timestamp map per type so every section starts dirty, and reads the polling interval and
        /// temp folder from appSettings. Only then does it start the timer, which calls into those
        /// fields.
        /// </summary>
        private CSCacheHolder(TimeSpan pollingInterval, string moduleName)
        {
            _cat += moduleName;

            Trace.WriteLine("New holder created: " + moduleName, _cat);

            // HttpContext.Current is set only when this runs on an ASP.NET request thread.
            if (HttpContext.Current != null)
            {
                aspNetDetected = true;
                // The "as" cast yields null when the item is missing or is not a WindowsIdentity.
                originalIdentity = HttpContext.Current.Items["original_identity"] as WindowsIdentity;
            }
            else
            {
                // Outside ASP.NET, the identity running the constructor is kept for later
                // impersonation.
                originalIdentity = WindowsIdentity.GetCurrent();
            }

            this.moduleName = moduleName;

            //** allocate timestamps for all settings types
            if (timestamps == null)
            {
                // In a new instance this field is always null, so the array is always allocated
                // here.
                timestamps = new Dictionary<string, DateTime>[Enum.GetNames(typeof(CSType)).Length];
            }
            // An empty dictionary has no role entries, which GetDirtyFlag reads as dirty for every
            // role.
            for (int i = 0; i < timestamps.Length; i++)
            {
                timestamps[i] = new Dictionary<string,DateTime>();
            }
            // The lock must exist before SetDirtyFlag below, which acquires it.
            updatesLock = new ReaderWriterLock();
            
            //** initialize the dirty flags
            foreach (CSType dsType in Enum.GetValues(typeof(CSType)))
            {
                // Each type starts dirty, so the first get of every section property loads from
                // the coordinator.
                SetDirtyFlag(dsType, true);
            }

            //** Timer setup
            {
                string pollString;

                // TimeSpan.MinValue means the caller wants the configured value: "CScacheTimer" in
                // seconds, or 10 seconds when unset. For example, "30" gives 30 seconds, so the
                // timer is built with 30000 ms. A non-numeric value makes int.Parse throw out of
                // the constructor.
                if (pollingInterval == TimeSpan.MinValue)
                {
                    pollString = ConfigurationManager.AppSettings["CScacheTimer"];

                    pollingInterval = TimeSpan.FromSeconds(10);

                    if (!String.IsNullOrEmpty(pollString))
                    {
                        pollingInterval = TimeSpan.FromSeconds(int.Parse(pollString));
                    }                    
                }

                // A TempPath that exists is used as given. If it does not exist and ASP.NET
                // hosting is detected, it is tried again relative to the application's physical
                // folder. If that also does not exist, the file cache is turned off.
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TempPath"]))
                {
                    tempPath = ConfigurationManager.AppSettings["TempPath"];
                    if (!Directory.Exists(tempPath))
                    {
                        // Both the ".appVPath" domain data and HostingEnvironment.IsHosted must be
                        // set before the path is combined with ApplicationPhysicalPath.
                        if (AppDomain.CurrentDomain.GetData(".appVPath") != null && System.Web.Hosting.HostingEnvironment.IsHosted)
                        {
                            Trace.WriteLine("Hosted by ASPNET: " + System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, _cat);
                            tempPath = Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, tempPath);
                        }

                        if (!Directory.Exists(tempPath))
                        {
                            Trace.WriteLine("Warning: temp path does not exist: " + tempPath, _cat);
                            // A null tempPath makes every later store and load return early.
                            tempPath = null;
                        }
                    }
                }
                else
                {
                    // tempPath stays null here, so the file cache is off for this holder.
                    Trace.WriteLine("Warning: temp path is not defined", _cat);
                }

                Trace.WriteLine("Starting timer " + pollingInterval.TotalMilliseconds + " msec", _cat);
                // Elapsed runs on a thread-pool thread. The handler switches the timer off on
                // entry, so a slow poll cannot overlap with the next one.
                timer = new System.Timers.Timer(pollingInterval.TotalMilliseconds);
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
        }

        //-- events
        public event SettingsChangedEventHandler SettingsChanged;

        /// <summary>
        /// Always passes this holder as the sender, whatever was given. It is called from
        /// timer_Elapsed while the writer lock is held, so handlers run before any other thread can
        /// check or change dirty flags.
        /// </summary>
        protected virtual void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, e);
            }
        }

        //*************
        // Internal helpers
        //*************
        /// <summary>
        /// A copy of the map with the current caller's entry set to value, for the caller to publish in place of
        /// the map.
        /// </summary>
        private Dictionary<string, T> WithRoleValue<T>(Dictionary<string, T> map, T value)
        {
            // Copies the map and sets the current role's entry in the copy, leaving the original
            // unchanged. For example, {user: A} set by an administrator to B gives a new {user: A,
            // administrator: B}.
            Dictionary<string, T> updated = new Dictionary<string, T>(map);
            updated[GetRole()] = value;
            return updated;
        }

        private string GetRole()
        {
            // Returns "system" unless ASP.NET was detected at construction and the thread
            // principal is an AdaPrincipal. In that case "Administrator" membership wins over
            // "System", and any other principal is "user". The role keys the section maps, the
            // timestamps and the cache file names, so each role caches on its own.
            if (aspNetDetected && Thread.CurrentPrincipal is BradaTro.Ada.Security.AdaPrincipal)
            {
                string role = "user";
                if (Thread.CurrentPrincipal.IsInRole("Administrator"))
                {
                    role = "administrator";
                }
                else if (Thread.CurrentPrincipal.IsInRole("System"))
                {
                    role = "system";
                }
                return role;
            }
            return "system";
        }

        /// <summary>
        /// Setting dirty clears the stamps of every role for that type. Setting clean stamps only
        /// the current role with UtcNow. If the writer lock cannot be had within 10 seconds, the
        /// change is skipped and only traced.
        /// </summary>
        public void SetDirtyFlag(CSType type, bool dirty)
        {
            try
            {
                updatesLock.AcquireWriterLock(TimeSpan.FromSeconds(10));

                if (dirty)
                {
                    //-- the main loop will always reload a dirty object
                    timestamps[(int)type].Clear();
                }
                else
                {
                    // The poll compares this stamp with the coordinator's timestamp for the type
                    // to decide whether this role's copy is stale.
                    timestamps[(int)type][GetRole()] = DateTime.UtcNow;
                }

                updatesLock.ReleaseWriterLock();
            }
            catch (ApplicationException)
            {
                Trace.WriteLine("Warning: WLock timeout", _cat);
            }
        }

        /// <summary>
        /// A section is dirty for the current role when that role has no stamp. A reader-lock
        /// timeout also reports dirty, which makes the caller reload.
        /// </summary>
        public bool GetDirtyFlag(CSType type)
        {
            try
            {
                updatesLock.AcquireReaderLock(TimeSpan.FromSeconds(10));
                
                bool dirty = !timestamps[(int)type].ContainsKey(GetRole());
                updatesLock.ReleaseReaderLock();

                return dirty;
            }
            catch (ApplicationException)
            {
                Trace.WriteLine("Warning: RLock timeout", _cat);
                return true;
            }
        }

        //*************
        // Main Properties
        //*************
        public CSArchiving Archiving
        {
            //-----
            get
            {
                // The getter returns the current role's cached section. It reloads from a new
                // CSCoordinator when the role has no entry or the Archiving flag is dirty. Every
                // section property below repeats this pattern with its own map, type lock and
                // CSType.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!archiving.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Archiving))
                    {
                        // Locking on the Type object makes all holders in the AppDomain load this
                        // section one at a time. The second check stops threads that waited here
                        // from loading again what the first thread just loaded.
                        lock (typeof(CSArchiving))
                        {
                            //-- double check
                            if (!archiving.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Archiving))
                            {
                                // A new coordinator instance is made for each load.
                                holder = CSCoordinator.CreateInstance();
                                // A new map is filled and then published, so readers outside the
                                // lock never see a map while it is being changed.
                                archiving = WithRoleValue(archiving, holder.Archiving);
                                // The role is stamped clean only after the new map is published,
                                // so a clean flag always has a value behind it.
                                SetDirtyFlag(CSType.Archiving, false);

                                // Writes the file copy that GetSafeArchiving reads. Any failure
                                // here is traced inside SafeStoreSection and never fails the get.
                                SafeStoreSection(archiving[GetRole()], CSType.Archiving.ToString());
                            }
                        }
                    }

                    // If the timer cleared the stamp after the load, this still returns the loaded
                    // value, and the next get reloads.
                    return archiving[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    // Configuration errors from the coordinator pass up unchanged, and any other
                    // exception becomes a ConnectionFailed ConfigurationException. This split is
                    // the same in every property below.
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // The value goes to the coordinator first, so if that throws, the cache and file
                // stay as they were.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Archiving = value;
                    lock (typeof(CSArchiving))
                    {
                        // Clearing every role's stamp makes all roles, the caller included, reload
                        // from the coordinator on their next get, so the value published below
                        // serves only until then.
                        SetDirtyFlag(CSType.Archiving, true);
                        archiving = WithRoleValue(archiving, value);
                        SafeStoreSection(archiving[GetRole()], CSType.Archiving.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Reads the current role's encrypted file and never calls the coordinator or touches the
        /// map. With no temp folder, no file, or a failed decrypt or deserialize, it returns a new
        /// default CSArchiving.
        /// </summary>
        public CSArchiving GetSafeArchiving()
        {
            CSArchiving retval = (CSArchiving)SafeLoadSection(CSType.Archiving.ToString());

            if (retval == null)
            {
                retval = new CSArchiving();
            }
            return retval;
        }

        public CSSecurity Security
        {
            //-----
            get
            {
                // This follows the same load-on-dirty pattern as Archiving, using the security
                // map, the CSSecurity type lock and CSType.Security.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!security.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Security))
                    {
                        // Only loads of this section wait on this lock. Other sections load in
                        // parallel under their own type locks.
                        lock (typeof(CSSecurity))
                        {
                            //-- double check
                            if (!security.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Security))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Roles other than the caller keep their entries, because the new
                                // map is copied from the old one.
                                security = WithRoleValue(security, holder.Security);
                                SetDirtyFlag(CSType.Security, false);

                                SafeStoreSection(security[GetRole()], CSType.Security.ToString());
                            }
                        }
                    }

                    // Returns the current role's entry. If GetRole answers differently here than
                    // in the check above, the lookup throws and is wrapped as ConnectionFailed.
                    return security[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // Writes to the coordinator, then, under the type lock, clears every role's stamp,
                // publishes the value for the caller's role and writes its file.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Security = value;
                    lock (typeof(CSSecurity))
                    {
                        // Clearing the stamps before publishing means no role is left marked clean
                        // while the map changes.
                        SetDirtyFlag(CSType.Security, true);
                        security = WithRoleValue(security, value);
                        SafeStoreSection(security[GetRole()], CSType.Security.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Falls back to a default CSSecurity when the current role has no readable file.
        /// </summary>
        public CSSecurity GetSafeSecurity()
        {
            CSSecurity retval = (CSSecurity)SafeLoadSection(CSType.Security.ToString());

            if (retval == null)
            {
                retval = new CSSecurity();
            }
            return retval;
        }

        public CSDataSources DataSources
        {
            //-----
            get
            {
                // This is the same pattern for data sources, stamped under CSType.DataSources and
                // stored in a file named with "DataSources".
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!dataSources.ContainsKey(GetRole()) || GetDirtyFlag(CSType.DataSources))
                    {
                        // The double check inside the lock avoids a second coordinator round trip
                        // when several threads found the section dirty at once.
                        lock (typeof(CSDataSources))
                        {
                            //-- double check
                            if (!dataSources.ContainsKey(GetRole()) || GetDirtyFlag(CSType.DataSources))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // The new map is published by assigning the volatile field, so
                                // getters that skip the lock read either the old map or the new
                                // one, never one being filled.
                                dataSources = WithRoleValue(dataSources, holder.DataSources);
                                SetDirtyFlag(CSType.DataSources, false);

                                SafeStoreSection(dataSources[GetRole()], CSType.DataSources.ToString());
                            }
                        }
                    }

                    // On the common path there is no lock, only a map lookup and a dirty check
                    // under the reader lock.
                    return dataSources[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // If CSCoordinator.CreateInstance or the coordinator write fails, the error is
                // wrapped and nothing in the cache changes.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.DataSources = value;
                    lock (typeof(CSDataSources))
                    {
                        // Other threads waiting on this type lock see the dirty flag afterwards
                        // and reload from the coordinator.
                        SetDirtyFlag(CSType.DataSources, true);
                        dataSources = WithRoleValue(dataSources, value);
                        SafeStoreSection(dataSources[GetRole()], CSType.DataSources.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Returns the last file copy for the current role, so it can still answer while the
        /// coordinator is unreachable.
        /// </summary>
        public CSDataSources GetSafeDataSources()
        {
            CSDataSources retval = (CSDataSources)SafeLoadSection(CSType.DataSources.ToString());

            if (retval == null)
            {
                retval = new CSDataSources();
            }
            return retval;
        }

        public CSLicensing Licensing
        {
            //-----
            get
            {
                // This is the same pattern for licensing under CSType.Licensing.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!licensing.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Licensing))
                    {
                        // All holders share this lock, so two modules loading licensing at the
                        // same time take turns.
                        lock (typeof(CSLicensing))
                        {
                            //-- double check
                            if (!licensing.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Licensing))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // The coordinator's value is cached even when it is null. In that
                                // case SafeStoreSection writes no file, and any older file is
                                // kept.
                                licensing = WithRoleValue(licensing, holder.Licensing);
                                SetDirtyFlag(CSType.Licensing, false);

                                // The file name takes this section's enum name, "Licensing",
                                // between the module name and the role.
                                SafeStoreSection(licensing[GetRole()], CSType.Licensing.ToString());
                            }
                        }
                    }

                    // Returns the value just loaded, or the one cached earlier while it is still
                    // clean.
                    return licensing[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // The setter only applies the value in the cache and file after the coordinator
                // accepts it.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Licensing = value;
                    lock (typeof(CSLicensing))
                    {
                        // Other roles lose their stamps too, so they reload licensing even though
                        // only this role's entry is replaced.
                        SetDirtyFlag(CSType.Licensing, true);
                        licensing = WithRoleValue(licensing, value);
                        SafeStoreSection(licensing[GetRole()], CSType.Licensing.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// When no file can be read, a new CSLicensing is returned with its Key set to
        /// "evaluation", unlike the other GetSafe methods, which return the object as built.
        /// </summary>
        public CSLicensing GetSafeLicensing()
        {
            CSLicensing retval = (CSLicensing)SafeLoadSection(CSType.Licensing.ToString());

            if (retval == null)
            {
                retval = new CSLicensing();
                // This default applies only on the fallback path. A file that was read keeps
                // whatever Key it holds.
                retval.Key = "evaluation";
            }
            return retval;
        }

        public CSOther Other
        {
            //-----
            get
            {
                // This is the same pattern for CSOther under CSType.Other.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!other.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Other))
                    {
                        // The lock is on typeof(CSOther), so nothing else that locks that Type can
                        // run while a load is in progress.
                        lock (typeof(CSOther))
                        {
                            //-- double check
                            if (!other.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Other))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // The coordinator getter is read only when a reload is needed, not
                                // on every get.
                                other = WithRoleValue(other, holder.Other);
                                SetDirtyFlag(CSType.Other, false);

                                SafeStoreSection(other[GetRole()], CSType.Other.ToString());
                            }
                        }
                    }

                    // Repeated gets for a clean role return the same cached object without calling
                    // the coordinator.
                    return other[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // The write to the coordinator happens outside the type lock, so the lock is held
                // only for the cache and file update.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Other = value;
                    lock (typeof(CSOther))
                    {
                        // The caller's own stamp is cleared too, so its next get reloads the value
                        // back from the coordinator.
                        SetDirtyFlag(CSType.Other, true);
                        other = WithRoleValue(other, value);
                        SafeStoreSection(other[GetRole()], CSType.Other.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Falls back to a default CSOther when the cache file is missing or unreadable.
        /// </summary>
        public CSOther GetSafeOther()
        {
            CSOther retval = (CSOther)SafeLoadSection(CSType.Other.ToString());

            if (retval == null)
            {
                retval = new CSOther();
            }
            return retval;
        }

        public CSDatabases Store
        {
            //-----
            get
            {
                // The Store property caches CSDatabases under CSType.Store, so its flag, its timer
                // index and its file name all use "Store".
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!store.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Store))
                    {
                        // The lock is on the CSDatabases type, which is the cached value's type
                        // and not the property name.
                        lock (typeof(CSDatabases))
                        {
                            //-- double check
                            if (!store.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Store))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Reading holder.Store is the actual coordinator call. A failure
                                // there is wrapped and leaves the old map and stamps unchanged.
                                store = WithRoleValue(store, holder.Store);
                                SetDirtyFlag(CSType.Store, false);

                                // For module "Web" and role "user", this writes
                                // "Web_Store_user.cfg" in the temp folder.
                                SafeStoreSection(store[GetRole()], CSType.Store.ToString());
                            }
                        }
                    }

                    // Each role reads only its own entry, so a "user" caller never receives the
                    // administrator's copy.
                    return store[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // Setting Store writes to the coordinator before the local cache changes.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Store = value;
                    lock (typeof(CSDatabases))
                    {
                        // Every role becomes dirty for Store, so all of them reload from the
                        // coordinator on their next get.
                        SetDirtyFlag(CSType.Store, true);
                        store = WithRoleValue(store, value);
                        SafeStoreSection(store[GetRole()], CSType.Store.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Reads the "Store" file for the current role, or returns a new CSDatabases.
        /// </summary>
        public CSDatabases GetSafeStore()
        {
            CSDatabases retval = (CSDatabases)SafeLoadSection(CSType.Store.ToString());

            if (retval == null)
            {
                retval = new CSDatabases();
            }
            return retval;
        }

        public CSRetention Retention
        {
            //-----
            get
            {
                // This is the same pattern for retention under CSType.Retention.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!retention.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Retention))
                    {
                        // Taking the lock per section type keeps a slow retention load from
                        // blocking reads of any other section.
                        lock (typeof(CSRetention))
                        {
                            //-- double check
                            if (!retention.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Retention))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // The stamp is set on the next line, after this assignment, so a
                                // concurrent getter can only see this role as dirty until the
                                // value is in place.
                                retention = WithRoleValue(retention, holder.Retention);
                                SetDirtyFlag(CSType.Retention, false);

                                SafeStoreSection(retention[GetRole()], CSType.Retention.ToString());
                            }
                        }
                    }

                    // This lookup cannot miss for this role unless the role changes between calls.
                    return retention[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // A ConfigurationException from the coordinator's setter passes to the caller
                // unchanged.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Retention = value;
                    lock (typeof(CSRetention))
                    {
                        // The writer lock is taken inside SetDirtyFlag while the type lock is
                        // already held. The same lock order is used by every getter.
                        SetDirtyFlag(CSType.Retention, true);
                        retention = WithRoleValue(retention, value);
                        SafeStoreSection(retention[GetRole()], CSType.Retention.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Falls back to a new CSRetention when the file cannot be read.
        /// </summary>
        public CSRetention GetSafeRetention()
        {
            CSRetention retval = (CSRetention)SafeLoadSection(CSType.Retention.ToString());

            if (retval == null)
            {
                retval = new CSRetention();
            }
            return retval;
        }

        public CSSearch Search
        {
            //-----
            get
            {
                // This is the same pattern for search settings under CSType.Search.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!search.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Search))
                    {
                        // Threads that find search dirty at the same moment wait here, and only
                        // the first loads.
                        lock (typeof(CSSearch))
                        {
                            //-- double check
                            if (!search.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Search))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Copies the current search map, sets the caller's role and
                                // publishes the result.
                                search = WithRoleValue(search, holder.Search);
                                SetDirtyFlag(CSType.Search, false);

                                SafeStoreSection(search[GetRole()], CSType.Search.ToString());
                            }
                        }
                    }

                    // A role never loaded before always goes through the load above first, because
                    // the missing key forces it.
                    return search[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // A new coordinator instance is also made for each write.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Search = value;
                    lock (typeof(CSSearch))
                    {
                        // Once this runs, the timer no longer needs to find the section stale,
                        // because every role is already dirty.
                        SetDirtyFlag(CSType.Search, true);
                        search = WithRoleValue(search, value);
                        SafeStoreSection(search[GetRole()], CSType.Search.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }


        /// <summary>
        /// Returns the search file copy for the current role, or a new CSSearch.
        /// </summary>
        public CSSearch GetSafeSearch()
        {
            CSSearch retval = (CSSearch)SafeLoadSection(CSType.Search.ToString());

            if (retval == null)
            {
                retval = new CSSearch();
            }
            return retval;
        }

        public CSDbPool PoolConnections
        {
            //-----
            get
            {
                // The PoolConnections property caches CSDbPool under CSType.Pool, so its flag,
                // timer index and file name use "Pool", not the property name.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!pool.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Pool))
                    {
                        // Pool loads wait on the CSDbPool type lock.
                        lock (typeof(CSDbPool))
                        {
                            //-- double check
                            if (!pool.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Pool))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Reads the coordinator's PoolConnections and stores it under the
                                // current role.
                                pool = WithRoleValue(pool, holder.PoolConnections);
                                SetDirtyFlag(CSType.Pool, false);

                                // The file is named with "Pool", the enum name, which GetSafePool
                                // also uses.
                                SafeStoreSection(pool[GetRole()], CSType.Pool.ToString());
                            }
                        }
                    }

                    // Returns the current role's pool settings.
                    return pool[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // Writes through to the coordinator's PoolConnections before updating the cache.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.PoolConnections = value;
                    lock (typeof(CSDbPool))
                    {
                        // Marks Pool dirty for every role before the new value is published.
                        SetDirtyFlag(CSType.Pool, true);
                        pool = WithRoleValue(pool, value);
                        SafeStoreSection(pool[GetRole()], CSType.Pool.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Reads the "Pool" file, matching the name the property uses when storing.
        /// </summary>
        public CSDbPool GetSafePool()
        {
            CSDbPool retval = (CSDbPool)SafeLoadSection(CSType.Pool.ToString());

            if (retval == null)
            {
                retval = new CSDbPool();
            }
            return retval;
        }

        public CSCategory Category
        {
            //-----
            get
            {
                // This is the same pattern for categories under CSType.Category.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired 
                    if (!category.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Category))
                    {
                        // The category load takes the CSCategory type lock.
                        lock (typeof(CSCategory))
                        {
                            //-- double check
                            if (!category.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Category))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Other roles' category entries are copied over unchanged.
                                category = WithRoleValue(category, holder.Category);
                                SetDirtyFlag(CSType.Category, false);

                                SafeStoreSection(category[GetRole()], CSType.Category.ToString());
                            }
                        }
                    }

                    // Returns the cached or newly loaded categories for the current role.
                    return category[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // If the coordinator rejects the value, the cached categories stay as they were.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Category = value;
                    lock (typeof(CSCategory))
                    {
                        // All roles reload categories from the coordinator on their next get.
                        SetDirtyFlag(CSType.Category, true);
                        category = WithRoleValue(category, value);
                        SafeStoreSection(category[GetRole()], CSType.Category.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Returns the category file copy for the current role, or a new CSCategory.
        /// </summary>
        public CSCategory GetSafeCategory()
        {
            CSCategory retval = (CSCategory)SafeLoadSection(CSType.Category.ToString());

            if (retval == null)
            {
                retval = new CSCategory();
            }
            return retval;
        }

        public CSAuditing Auditing
        {
            //-----
            get
            {
                // This is the same pattern for auditing under CSType.Auditing.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!auditing.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Auditing))
                    {
                        // Only auditing loads are made to wait here.
                        lock (typeof(CSAuditing))
                        {
                            //-- double check
                            if (!auditing.ContainsKey(GetRole()) || GetDirtyFlag(CSType.Auditing))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Publishes a copied map with the new auditing entry for the
                                // caller's role.
                                auditing = WithRoleValue(auditing, holder.Auditing);
                                SetDirtyFlag(CSType.Auditing, false);

                                SafeStoreSection(auditing[GetRole()], CSType.Auditing.ToString());
                            }
                        }
                    }

                    // Returns the current role's auditing settings.
                    return auditing[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // Writes auditing settings to the coordinator first.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.Auditing = value;
                    lock (typeof(CSAuditing))
                    {
                        // Clears every role's auditing stamp, so the next get reloads.
                        SetDirtyFlag(CSType.Auditing, true);
                        auditing = WithRoleValue(auditing, value);
                        SafeStoreSection(auditing[GetRole()], CSType.Auditing.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        /// <summary>
        /// Returns the auditing file copy for the current role, or a new CSAuditing.
        /// </summary>
        public CSAuditing GetSafeAuditing()
        {
            CSAuditing retval = (CSAuditing)SafeLoadSection(CSType.Auditing.ToString());

            if (retval == null)
            {
                retval = new CSAuditing();
            }
            return retval;
        }

        public CSUMPolling UMPolling
        {
            //-----
            get
            {
                // This is the same pattern for UM polling settings under CSType.UMPolling.
                CSCoordinator holder;

                try
                {
                    //-- reload the config if dirty or timer expired
                    if (!umPolling.ContainsKey(GetRole()) || GetDirtyFlag(CSType.UMPolling))
                    {
                        // UM polling loads wait on the CSUMPolling type lock.
                        lock (typeof(CSUMPolling))
                        {
                            //-- double check
                            if (!umPolling.ContainsKey(GetRole()) || GetDirtyFlag(CSType.UMPolling))
                            {
                                holder = CSCoordinator.CreateInstance();
                                // Loads from the coordinator and publishes the new map.
                                umPolling = WithRoleValue(umPolling, holder.UMPolling);
                                SetDirtyFlag(CSType.UMPolling, false);

                                SafeStoreSection(umPolling[GetRole()], CSType.UMPolling.ToString());
                            }
                        }
                    }

                    // Returns the current role's UM polling settings.
                    return umPolling[GetRole()];
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }

            //-----
            set
            {
                // Writes to the coordinator, then updates the cache and file under the type lock.
                try
                {
                    CSCoordinator holder = CSCoordinator.CreateInstance();
                    holder.UMPolling = value;
                    lock (typeof(CSUMPolling))
                    {
                        // All roles become dirty for UMPolling.
                        SetDirtyFlag(CSType.UMPolling, true);
                        umPolling = WithRoleValue(umPolling, value);
                        SafeStoreSection(umPolling[GetRole()], CSType.UMPolling.ToString());
                    }
                }
                //-- don't mask CS exceptions
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Connection error " + ex, _cat);
                    throw new BradaTro.Exceptions.ConfigurationException(BradaTro.Exceptions.ConfigurationError.ConnectionFailed, ex);
                }
            }
            //-----
        }

        
        /// <summary>
        /// Returns the UM polling file copy for the current role, or a new CSUMPolling.
        /// </summary>
        public CSUMPolling GetSafeUMPolling()
        {
            CSUMPolling retval = (CSUMPolling)SafeLoadSection(CSType.UMPolling.ToString());

            if (retval == null)
            {
                retval = new CSUMPolling();
            }
            return retval;
        }

        //********************
        // Settings Retrival Polling
        //********************
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed can fire again on another thread while this one runs, so the timer is
            // switched off until the finally block decides whether to resume.
            timer.Enabled = false;
            // Only the failure branch sets this to false. Every other way out, early returns
            // included, turns the timer back on.
            bool shouldResume = true;

            try
            {
                //-- wait for 30 seconds
                updatesLock.AcquireWriterLock(TimeSpan.FromSeconds(30));
                
                //** first check if anything needs to be done
                bool skip = true;
                // When no type has a stamp for any role, nothing cached could go stale, so the
                // coordinator is not called.
                for (int i = 0; i < timestamps.Length; i++)
                {
                    if (timestamps[i].Count > 0)
                    {
                        skip = false;
                    }
                }
                if (skip)
                {
                    shouldResume = true;
                    return;
                }

                //** retrieve timestamps from CS
                CSCoordinator holder = CSCoordinator.CreateInstance();
                // Expected to hold one timestamp per CSType in enum order, matching the timestamps
                // array index for index.
                DateTime[] times = holder.GetAllTimestamps();
                
                // On a length mismatch the poll is abandoned without counting a failure, and the
                // timer resumes.
                if (times.Length != timestamps.Length)
                {
                    Trace.WriteLine("Error: Timestamp arrays do not match!", _cat);
                    return;
                }

                //-- connection is ok
                //-- it is critical to modify failCount only under the writer's lock
                if (failCount > 0)
                {
                    Trace.WriteLine("Connection restored", _cat);
                    // A successful fetch ends a run of failures, so failLimit counts only
                    // consecutive failures.
                    failCount = 0;
                }
                
                //**find potential updates
                for (int i = 0; i < times.Length; i++)
                {
                    // To avoid collection modifications, get the key list first
                    List<string> keys = new List<string>(timestamps[i].Keys);
                    // The keys are copied first because entries are removed inside the loop, and
                    // removing while enumerating a Dictionary's Keys throws.
                    foreach (string key in keys)
                    {
                        // A role whose stamp is older than the coordinator's loses it, which makes
                        // the role dirty, and one event is raised for each such role. For example,
                        // user stamped at 10:00, administrator at 10:05 and coordinator at 10:03:
                        // only user is removed and one event fires.
                        if (timestamps[i][key] < times[i])
                        {
                            timestamps[i].Remove(key);
                            OnSettingsChanged(this, new SettingsEventArgs((CSType)i));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception counts here, including a writer-lock timeout and a failing
                // coordinator call.
                Trace.WriteLine("Warning: Failed to retrieve timestamps: " + ex.Message, _cat);
                
                //-- total up the communication failures
                //-- it is critical to modify failCount only under the writer's lock
                Interlocked.Increment(ref failCount);
                // On the third consecutive failure every type is made dirty for all roles, an
                // event is raised for each type, and the timer stays off. Only SafeStoreSection
                // turns it back on, after a section is loaded or set and its file is written.
                if (failCount == failLimit)
                {
                    //-- if more than failLimit force a reset of the holders timestamps
                    for (int i = 0; i < timestamps.Length; i++)
                    {
                        timestamps[i].Clear();
                        OnSettingsChanged(this, new SettingsEventArgs((CSType)i));
                    }
                    Trace.WriteLine("Warning: Timestamps reset", _cat);

                    shouldResume = false;
                }
            }
            finally
            {
                //-- allow updates
                updatesLock.ReleaseWriterLock();
                // Runs on every exit path, restoring the timer unless the failure limit was just
                // reached.
                timer.Enabled = shouldResume;
            }
        }

        //*************
        // Safe Store
        //*************
        private void SafeStoreSection(object section, string name)
        {
            // With no temp folder, nothing is written.
            if (tempPath == null)
            {
                //-- the safe store is unavailable
                return;
            }

            // A null section is not written, so an earlier file for this section and role is kept.
            if (section == null)
            {
                //-- tried to cache a null -> CS was unavailable
                //-- cached version may be available
                return;
            }

            WindowsImpersonationContext impersonationContext = null;

            try
            {
                //-- impersonate a user that has privileges under which the DPAPI works
                //-- i.e request might be coming from an IIS (ASPNET) or some other *WKR process with no user profile!
                //-- do not use /u:domain\user

                if (originalIdentity != null)
                {
                    try
                    {
                        // DPAPI with CurrentUser scope uses the key of the impersonated user, so
                        // the same identity must be in place when the file is loaded. If
                        // impersonation fails, the write runs under the current thread identity.
                        impersonationContext = originalIdentity.Impersonate();
                    }
                    catch (Exception ex)
                    {
                        impersonationContext = null;
                        Trace.WriteLine("Warning: safe store impersonation failed " + ex.Message, _cat);
                    }
                }
                else
                {
                    Trace.WriteLine("Warning: internal identity not set", _cat);
                }

                // Serializing and encrypting can throw. The catch below only traces the error, so
                // the calling property still succeeds.
                SafeStoreSectionInternal(section, name);
                // This turns polling back on, including after the failure limit had stopped it.
                timer.Enabled = true;
            }
            catch (Exception ex)
            {
                //-- work not done
                Trace.WriteLine("Warning: safe store failed for: " + name + ", error:" + ex.ToString(), _cat);
            }
            finally
            {
                if (impersonationContext != null)
                {
                    // Reverts the thread identity even when the write threw.
                    impersonationContext.Undo();
                }
            }
        }

        /// <summary>
        /// Writes to "&lt;module&gt;_&lt;section&gt;_&lt;role&gt;.cfg" in the temp folder.
        /// FileMode.Create replaces any older file. The section is serialized with BinaryFormatter,
        /// so its type must be serializable, and the bytes are then protected with IV as entropy in
        /// CurrentUser scope.
        /// </summary>
        private void SafeStoreSectionInternal(object section, string name)
        {
            string path = Path.Combine(tempPath, moduleName + '_' + name + '_' + GetRole() + ".cfg");

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, section);

                    // The file holds only the protected bytes, so it can be read back only by the
                    // same Windows user with the same entropy.
                    byte[] dpapi = ProtectedData.Protect(ms.ToArray(), IV, DataProtectionScope.CurrentUser);
                    fs.Write(dpapi, 0, dpapi.Length);
                }
            }
        }

        /// <summary>
        /// Returns the deserialized section for the current role. It returns null when there is no
        /// temp folder, no file, or when decrypting or deserializing fails. Each GetSafe method
        /// then builds a default.
        /// </summary>
        private object SafeLoadSection(string name)
        {
            object retval = null;

            if (tempPath == null)
            {
                //-- the safe store is unavailable
                return null;
            }

            WindowsImpersonationContext impersonationContext = null;

            try
            {
                //-- impersonate a user that has privileges under which the DPAPI works
                //-- i.e request might be coming from an IIS (ASPNET) or some other *WKR process with no user profile!
                //-- do not use /u:domain\user
                if (originalIdentity != null)
                {
                    try
                    {
                        // Impersonates the same identity used when writing, so Unprotect finds the
                        // matching DPAPI user key.
                        impersonationContext = originalIdentity.Impersonate();
                    }
                    catch (Exception ex)
                    {
                        impersonationContext = null;
                        Trace.WriteLine("Warning: safe load impersonation failed " + ex.Message, _cat);
                    }
                }

                // Uses the same naming as SafeStoreSectionInternal, so each role reads only the
                // file it wrote.
                string path = Path.Combine(tempPath, moduleName + '_' + name + '_' + GetRole() + ".cfg");

                //-- check for file existance
                if (!File.Exists(path))
                {
                    Trace.WriteLine("Warning: cached section not found: " + name, _cat);
                    // The finally block still undoes the impersonation on this early return.
                    return null;
                }

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The whole file is buffered, since Unprotect needs the complete protected
                        // block.
                        byte[] fromFile = new byte[fs.Length];

                        fs.Read(fromFile, 0, fromFile.Length);
                        // Throws when the data was protected by another user or with other
                        // entropy. The catch below turns that into a null result.
                        byte[] deciph = ProtectedData.Unprotect(fromFile, IV, DataProtectionScope.CurrentUser);
                        ms.Write(deciph, 0, deciph.Length);

                        // The stream must be rewound to its start, after the write above, before
                        // it is deserialized.
                        ms.Seek(0, SeekOrigin.Begin);
                        BinaryFormatter bf = new BinaryFormatter();
                        retval = bf.Deserialize(ms);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are traced and never thrown, so callers always get a section or a
                // default.
                Trace.WriteLine("Warning: failed to load cached section:" + name + " - " + ex.Message, _cat);
                retval = null;
            }
            finally
            {
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }

            return retval;
        }

        #region IDisposable Members

        /// <summary>
        /// Stops and releases the timer and traces the module name. Exceptions during disposal are
        /// swallowed. Removing the holder from the static map is left to DeleteCacheHolder.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Trace.WriteLine("Dispose for: " + moduleName, _cat);

                if (timer != null)
                {
                    timer.Dispose();
                }
            }
            catch
            {
            }
            // Suppressing finalization keeps the finalizer from calling Dispose a second time.
            System.GC.SuppressFinalize(this);
        }

        #endregion

        ~CSCacheHolder()
        {
            // A holder never passed to Dispose still has its timer released when it is collected.
            Dispose();
            
        }
    }
}
