/*
 * Hands out schema provider objects chosen by database type and schema guid, and keeps them in a
 * time-limited cache. Each call re-reads ManagementSettings.xml from the config directory. When
 * the caller gives no schema guid, one is taken from the schemas listed for this application. The
 * provider class named in the settings is then loaded by reflection and cached under a
 * guid-plus-type key. A ReaderWriterLock guards the cache: lookups hold a reader lock and upgrade
 * it only to add an entry. A timer periodically removes entries that were loaded longer ago than
 * the configured lifetime.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using BradaTro.Exceptions;

namespace Store.Management
{
    /// <summary>
    /// Manages the loading of SchemaProvider objects
    /// If there is an already instance of a schemaProvider it gives this object
    /// If not, it tries to load it dynamically
    /// </summary>
    public class ManagementFactory
    {
        /// <summary>
        /// Settings file name, combined with configDir on every read.
        /// </summary>
        private const string XMLFILE = "ManagementSettings.xml";
        private const string CATEGORY = "ManagementFactory";

        /// <summary>
        /// Fires ClearCache(false) on its own schedule, independent of callers.
        /// </summary>
        private System.Timers.Timer houseKeepingTimer;
        /// <summary>
        /// Lifetime of cache entries in minutes, measured from when each provider was loaded.
        /// </summary>
        private int cacheObjectLifeTime;

        //Thread safe cache management
        private Dictionary<string, SchemaProviderInfo> schemaProvidersCache;
        /// <summary>
        /// Folder holding ManagementSettings.xml; it is also passed to the file-system provider's
        /// constructor.
        /// </summary>
        private string configDir;
        /// <summary>
        /// Matched against each provider's Type in the settings to select this application's
        /// schemas.
        /// </summary>
        private string appId;
        /// <summary>
        /// Guards schemaProvidersCache for both lookups and the timer's housekeeping; every acquire
        /// waits at most rwLockTimeout.
        /// </summary>
        ReaderWriterLock rwLock;
        TimeSpan rwLockTimeout;
        /// <summary>
        /// A constructor for the factory 
        /// </summary>
        /// <param name="configDir"></param>
		public ManagementFactory(string configDir, string appId)
        {
            this.configDir = configDir;
            this.appId = appId;
            schemaProvidersCache = new Dictionary<string, SchemaProviderInfo>();

            rwLock = new ReaderWriterLock();
            // When a lock request times out, ReaderWriterLock throws ApplicationException; the
            // catch blocks below depend on this.
            rwLockTimeout = TimeSpan.FromSeconds(5);

            houseKeepingTimer = new System.Timers.Timer();
            houseKeepingTimer.Elapsed += new ElapsedEventHandler(Event_houseKeepingTimer_Elapsed);
            int housekeepingMinutes;
            // The setting is in minutes and is converted to milliseconds for the timer, so "10"
            // becomes 600000.
            if (Int32.TryParse(
                           ConfigurationManager.AppSettings["SchemaProviderCacheHouseKeeping"],
                           out housekeepingMinutes
                        )
                 ) { housekeepingMinutes = housekeepingMinutes * 1000 * 60; }
            // A missing, invalid or non-positive setting leaves 0 or less, which falls back to
            // 900000 ms, that is 15 minutes.
            if (housekeepingMinutes <= 0) { housekeepingMinutes = 900000; }
            houseKeepingTimer.Interval = housekeepingMinutes;
            // With no synchronizing object set, the Elapsed handler runs on a thread-pool thread,
            // so it can run at the same time as LoadSchemaProvider calls.
            houseKeepingTimer.Enabled = true;
            try
            {
                Int32.TryParse(
                    ConfigurationManager.AppSettings["SchemaProviderCacheLifetime"],
                    out cacheObjectLifeTime
                 );
            }
            catch (Exception)
            {
                cacheObjectLifeTime = 0;
            }
            // A missing, invalid or non-positive lifetime falls back to 30 minutes.
            if (cacheObjectLifeTime <= 0) { cacheObjectLifeTime = 30; }
            System.Diagnostics.Trace.WriteLine(
                 string.Format("Schema Provider Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes",
                        (housekeepingMinutes / 1000 / 60), cacheObjectLifeTime),
                CATEGORY
            );
        }

        /// <summary>
        /// Returns a schema provider.
        /// </summary>
        /// <param name="schemaDetails">Schema details (database type, message type, schema guid)</param>
        /// <returns></returns>
        /// <exception cref="BradaTro.Exceptions.ManagementException">Management exception</exception>
        public ISchemaProvider LoadSchemaProvider(
                    SchemaDetails schemaDetails
            )
        {
            SchemaProviderInfo spInfo = null;
            // Try to find the schemaProvider in the cache
            ManagementSettings schemaSettings = null;
            DatabaseType dbType = schemaDetails.DbType;

            // The file is parsed on every call, including cache hits, so a missing or broken
            // settings file fails the call even when a provider is already cached.
            schemaSettings = ParseSchemaSettings(System.IO.Path.Combine(configDir, XMLFILE));

            // Without a guid, the first schema for this message type whose schema type is Current
            // or Views supplies the version table, guid and version. If none matches, the guid
            // stays empty and the key becomes just "." plus the type.
            if (string.IsNullOrEmpty(schemaDetails.SchemaGuid))
            {
                SchemaData[] branding = LoadManagementSettings(schemaDetails);

                for (int x = 0; x < branding.Length; x++)
                {
                    if (branding[x].MessageType.CompareTo(schemaDetails.MsgType) == 0)
                    {
                        if ((branding[x].SchemaType.CompareTo(SchemaTypes.Current) == 0) ||
                             (branding[x].SchemaType.CompareTo(SchemaTypes.Views) == 0))
                        {
                            schemaDetails.DleTable = branding[x].VersionTable;
                            schemaDetails.SchemaGuid = branding[x].SchemaGuid;
                            schemaDetails.DbVersion = branding[x].Version;
                            break;
                        }
                    }
                }
            }

            // For example, guid "abc" with type FS gives key "abc.FS". Each guid gets its own
            // provider instance, even when several guids share one provider class.
            string key = string.Format("{0}.{1}", schemaDetails.SchemaGuid, dbType);
            System.Diagnostics.Trace.WriteLine(
				string.Format("Load Schema builder: key [{0}] ", key), 
				CATEGORY
			);

            try
            {
                // If the reader lock times out, ApplicationException is caught below, logged and
                // rethrown to the caller.
                rwLock.AcquireReaderLock(rwLockTimeout);
                try
                {
                    //First check if Dictionary is already there
                    if (!schemaProvidersCache.TryGetValue(key, out spInfo))
                    {
                        try
                        {
                            // During an upgrade another thread may take the writer lock first,
                            // which is why the key is looked up again below before anything is
                            // added.
                            LockCookie lc = rwLock.UpgradeToWriterLock(rwLockTimeout);
                            try
                            {
                                if (!schemaProvidersCache.TryGetValue(key, out spInfo))//double-checked locking pattern
                                {

                                    string assemblyName;
                                    string objectName;
                                    // The builder assembly and class come from the first database
                                    // entry of this type, regardless of its meta engine.
                                    if (!GetSchemaBuilder(schemaSettings, dbType, out assemblyName, out objectName))
                                    {
                                        throw new ManagementException(
                                                            ManagementError.BuilderNotFound,
                                                            new Exception("Builder for type [" + dbType + "] is not found.  Please verify installation.")
                                                       );

                                    }
                                    try
                                    {
                                        System.Diagnostics.Trace.WriteLine(
                                            string.Format("Loading schema builder from {0}", System.IO.Path.Combine(Environment.CurrentDirectory, assemblyName)),
                                            CATEGORY
                                        );
                                        Assembly dynEntryRef = Assembly.LoadFrom(
                                                        assemblyName                        //This must be a fully qualified name
                                                    );

                                        System.Diagnostics.Trace.WriteLine(
                                            string.Format("Assembly loaded: {0}", dynEntryRef.Location),
                                                        CATEGORY
                                        );

                                        // This overload returns null rather than throwing when the
                                        // class is not found, which leads to the else branch
                                        // below.
                                        Type entryType = dynEntryRef.GetType(
                                                            objectName                       //Namespace + Object
                                                            );

                                        System.Diagnostics.Trace.WriteLine(
                                            string.Format("Create Object: {0}, {1}", dynEntryRef.Location, objectName),
                                                        CATEGORY
                                        );

                                        if (entryType != null)
                                        {
                                            System.Diagnostics.Trace.WriteLine(
                                                        "Initialize builder",
                                                        CATEGORY
                                            );
                                            /*
											 * FS Configuration path.
											 * Initialize the file-system provider with the configuration folder.
											 */
                                            if (schemaDetails.DbType == DatabaseType.FS)
                                            {
                                                // The file-system provider needs a constructor that
                                                // takes the config directory as its only argument.
                                                // Other providers need a parameterless constructor.
                                                spInfo = new SchemaProviderInfo((ISchemaProvider)Activator.CreateInstance(entryType, new System.Object[] { configDir }));
                                            }
                                            else
                                            {
                                                // If the class has no suitable constructor or does
                                                // not implement ISchemaProvider, the exception lands
                                                // in the general catch below and becomes
                                                // BuilderNotFound.
                                                spInfo = new SchemaProviderInfo((ISchemaProvider)Activator.CreateInstance(entryType));
                                            }
                                            System.Diagnostics.Trace.WriteLine(
                                                        "Component initialized OK",
                                                        CATEGORY
                                            );

                                            // Only providers that were actually created are
                                            // cached.
                                            schemaProvidersCache.Add(key, spInfo);

                                            System.Diagnostics.Trace.WriteLine(
                                                string.Format("Schema Provider {0} successfully added to cache.", objectName),
                                                CATEGORY
                                            );
                                        }
                                        else
                                        {
                                            System.Diagnostics.Trace.WriteLine(
                                                string.Format("error: Cannot find class [{0}] for type [{1}] in providers.", objectName, dbType),
                                                CATEGORY
                                            );
                                            // This wrapper is not cached, so every later call
                                            // retries the load and the method returns a null
                                            // provider.
                                            spInfo = new SchemaProviderInfo(null);
                                        }

                                    }
                                    catch (FileNotFoundException fex)
                                    {
                                        System.Diagnostics.Trace.WriteLine(
                                            string.Format("error: [fex] {0}", fex.Message),
                                            CATEGORY
                                        );
                                        // A missing assembly file is reported with a generic
                                        // message; the FileNotFoundException itself is not
                                        // attached.
                                        throw new ManagementException(
                                                        ManagementError.BuilderNotFound,
                                                        new Exception("Builder for type [" + dbType + "] is not found.  Please verify installation.")
                                        );
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Diagnostics.Trace.WriteLine(
                                            string.Format("error: [ex] {0}", ex.Message),
                                            CATEGORY
                                        );
                                        throw new ManagementException(ManagementError.BuilderNotFound, ex);
                                    }
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Builder already found in cache - updated by another thread", CATEGORY);
                                }
                            }
                            finally
                            {
                                // Ensure that the lock is released.
                                rwLock.DowngradeFromWriterLock(ref lc);
                            }
                        }
                        catch (ApplicationException appEx)
                        {
                            // If the upgrade times out, the exception is logged and rethrown to
                            // the caller.
                            System.Diagnostics.Trace.WriteLine(
                                        "Upgrade request timed out: " + appEx.Message,
                                        CATEGORY
                            );
                            throw;
                        }
                    }
                    else
                    {
                        // A cache hit does not refresh Age, so entries expire by load time even
                        // when they are used often.
                        System.Diagnostics.Trace.WriteLine(
                            string.Format("Schema Provider {0} successfully loaded from cache.", spInfo.SchemaProvider.ToString()),
                            CATEGORY
                        );
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    rwLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appEx)
            {
                System.Diagnostics.Trace.WriteLine(
                            "Failed to get reader lock: " + appEx.Message,
                            CATEGORY
                );
                throw;
            }
            // SchemaProvider is null here if the provider class was not found.
            return spInfo.SchemaProvider;
        }


        /// <summary>
        /// Returns Version Schema Loader or DLE
        /// </summary>
        /// <param name="schemaDetails">Schema details (database type and meta engine)</param>
        /// <exception cref="BradaTro.Exceptions.ManagementException">Management Error</exception>
        public SchemaData[] LoadManagementSettings(
                        SchemaDetails schemaDetails)
        {
            // Scans the settings for this database type and meta engine, then for this
            // application's provider, and returns that provider's schemas.
            ManagementSettings schemaSettings = null;
            List<SchemaData> branding = new List<SchemaData>();

            schemaSettings = ParseSchemaSettings(System.IO.Path.Combine(configDir, XMLFILE));

            for (int x = 0; x < schemaSettings.Databases.Length; x++)
            {
                if (schemaSettings.Databases[x].Type.CompareTo(schemaDetails.DbType) == 0)
                {
                    if (schemaSettings.Databases[x].MetaEngine.CompareTo(schemaDetails.MetaEngine) == 0)
                    {
                        for (int y = 0; y < schemaSettings.Databases[x].Providers.Length; y++)
                        {
                            // The first provider whose Type equals appId decides the result; its
                            // schemas are returned at once and later providers are never examined.
                            if (schemaSettings.Databases[x].Providers[y].Type.CompareTo(this.appId) == 0)
                            {
                                for (int z = 0; z < schemaSettings.Databases[x].Providers[y].Schemas.Length; z++)
                                {
                                    branding.Add(schemaSettings.Databases[x].Providers[y].Schemas[z]);
                                }
                                return branding.ToArray();
                            }
                        }
                        // Only the first database entry matching type and meta engine is searched,
                        // so an empty array comes back if its providers do not include appId.
                        break;
                    }
                }
            }
            // Reached when nothing matched; the list is still empty, so callers get a zero-length
            // array rather than null.
            return branding.ToArray();
        }

        /// <summary>
        /// Returns true with the first matching database entry's assembly and class names, or false
        /// with both set to empty strings.
        /// </summary>
        private bool GetSchemaBuilder(ManagementSettings schemaSettings, DatabaseType dbType, out string assemblyName, out string objectName)
        {
            assemblyName = string.Empty;
            objectName = string.Empty;

            bool foundBuilder = false;
            for (int x = 0; x < schemaSettings.Databases.Length; x++)
            {
                if (schemaSettings.Databases[x].Type.CompareTo(dbType) == 0)
                {
                    assemblyName = schemaSettings.Databases[x].AssemblyName;
                    objectName = schemaSettings.Databases[x].ObjectName;
                    foundBuilder = true;
                    break;
                }
            }

            return foundBuilder;
        }

        //Cache Clearout methods follow

        /// <summary>
        /// Performs cache housekeeping, removing items older than cacheObjectLifeTime
        /// </summary>
        private void Event_houseKeepingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only entries older than the lifetime are removed here; a full clear is a separate
            // path.
            ClearCache(false);
        }
        /// <summary>
        /// Clears the cache and resets to default.
        /// </summary>
        private void ClearCache(bool clearAll)
        {
            //Complex hold and release structure follows
            try
            {
                if (!clearAll)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Schema Providers cache house keeping",
                        CATEGORY
                    );
                    // Keys are collected first because the dictionary cannot be changed while it
                    // is being enumerated.
                    StringCollection keysToDelete = new StringCollection();
                    // With a 30-minute lifetime, a tick at 10:00 gives a threshold of 09:30, so an
                    // entry loaded at 09:20 is removed while one loaded at 09:45 stays.
                    DateTime thresholdDate = DateTime.Now.AddMinutes(-1 * cacheObjectLifeTime);

                    //lock reads
                    rwLock.AcquireReaderLock(rwLockTimeout);
                    try
                    {
                        //Read-lock the cache and identify items to remove

                        foreach (KeyValuePair<string, SchemaProviderInfo> spiKVP in schemaProvidersCache)
                        {
                            if (spiKVP.Value.Age < thresholdDate)
                            {
                                keysToDelete.Add(spiKVP.Key);
                            }
                        }

                        //upgrade to allow writes
                        try
                        {
                            // Removal needs the writer lock; if the upgrade times out the catch
                            // below only logs, and expired entries stay until a later tick.
                            LockCookie lc = rwLock.UpgradeToWriterLock(rwLockTimeout);
                            try
                            {
                                //Perform cache housekeeping in the write-locked cache
                                foreach (string key in keysToDelete)
                                {
                                    System.Diagnostics.Trace.WriteLine(
                                        string.Format("Removing provider for {0} from cache.", key),
                                        CATEGORY
                                    );

                                    schemaProvidersCache.Remove(key);
                                }
                            }
                            finally
                            {
                                // Ensure that the lock is released.
                                rwLock.DowngradeFromWriterLock(ref lc);
                            }
                        }
                        catch (ApplicationException appEx)
                        {
                            System.Diagnostics.Trace.WriteLine(
                                        "Upgrade request timed out: " + appEx.Message,
                                        CATEGORY
                            );
                        }
                    }
                    finally
                    {
                        // Ensure that the lock is released.
                        rwLock.ReleaseReaderLock();
                    }
                }
                else
                {
                    try
                    {
                        // The forced clear takes the writer lock directly and empties the cache.
                        rwLock.AcquireWriterLock(rwLockTimeout);
                        try
                        {
                            System.Diagnostics.Trace.WriteLine(
                                "Schema Providers cache house keeping - forced clear",
                                CATEGORY
                            );

                            schemaProvidersCache.Clear();
                        }
                        finally
                        {
                            rwLock.ReleaseWriterLock();
                        }
                    }
                    catch (ApplicationException appEx)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            "The writer lock request timed out: " + appEx.Message,
                            CATEGORY
                        );
                    }
                }
            }
            catch (ApplicationException appEx)
            {
                // Timeouts are only logged here, since a timer handler has no caller to pass the
                // exception to.
                System.Diagnostics.Trace.WriteLine(
                            "Failed to get reader lock: " + appEx.Message,
                            CATEGORY
                );
            }
        }


        /// <summary>
        /// Every failure is logged and rethrown as SettingsLoadFailed, including a missing file,
        /// which falls into the general catch.
        /// </summary>
        private ManagementSettings ParseSchemaSettings(string xmlPath)
        {
            ManagementSettings schemaSettings = null;
            TextReader tr2 = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ManagementSettings));
                tr2 = new StreamReader(xmlPath);
                schemaSettings = (ManagementSettings)xs.Deserialize(tr2);
                tr2.Close();
            }
            catch (XmlException xmlex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "ERROR: cannot parse xml file",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, xmlex);
            }
            catch (InvalidOperationException iex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "ERROR: cannot parse xml file",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, iex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "ERROR: cannot parse xml file",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, ex);
            }
            finally
            {
                if (tr2 != null) { tr2.Close(); }
            }
            return schemaSettings;
        }
    }
    /// <summary>
    /// Wrapper object to allow caching of schemaProvider objects and their
    /// original load dates
    /// </summary>
    class SchemaProviderInfo
    {
        /// <summary>
        /// Time the wrapper was created, which is the provider's load time; housekeeping compares
        /// it with its threshold.
        /// </summary>
        private DateTime age;
        /// <summary>
        /// Null when the provider class could not be found; such wrappers are returned but never
        /// cached.
        /// </summary>
        private ISchemaProvider schemaProvider;

        public SchemaProviderInfo(ISchemaProvider schemaProvider)
        {
            age = DateTime.Now;
            this.schemaProvider = schemaProvider;
        }

        public DateTime Age
        {
            get { return age; }
            set { age = value; }
        }

        public ISchemaProvider SchemaProvider
        {
            get { return schemaProvider; }
            set { schemaProvider = value; }
        }
    }
}
