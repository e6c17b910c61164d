/*
 * Front end for schema management. Each public method asks ManagementFactory for the
 * ISchemaProvider that matches the SchemaDetails and hands the work to it, first loading the
 * parsed schema XML from configDir when the provider needs it. Parsed schemas are cached per
 * schema guid and database type in a dictionary shared by request threads and a housekeeping
 * timer, so every read and write of it goes through one ReaderWriterLock with a five-second wait.
 * The timer drops entries older than the configured lifetime, so a changed schema file is read
 * again after expiry. The provider is always loaded before the schema file is read, so a provider
 * failure is reported before any file error.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;
using System.Configuration;
using System.Security.Principal;
using System.Collections.Generic;

using BradaTro.Exceptions;

namespace Store.Management
{
	public class ManagementHelper
	{
        

        #region Private Members

        private const string XMLFILE = "ManagementSettings.xml";
        private const string CATEGORY = "ManagementHelper";

        // Store schema config cache needs ...
        private System.Timers.Timer houseKeepingTimer;
        /// <summary>
        /// Minutes a cached schema may live before housekeeping removes it; set from the
        /// SchemaConfigCacheLifetime setting, default 30.
        /// </summary>
        private int cacheObjectLifeTime;
        /// <summary>
        /// Parsed schemas keyed by "guid.dbType" as built in LoadSchema; only read or changed while
        /// rwLock is held.
        /// </summary>
        private Dictionary<string, SchemaConfigInfo> schemaConfigCache;

        private string appId;
        /// <summary>
        /// Supplies the provider and the management settings for a SchemaDetails; built with the
        /// same configDir and appId kept here.
        /// </summary>
        private ManagementFactory mngFactory;
        private string configDir;

        /// <summary>
        /// Guards schemaConfigCache between request threads and the timer thread. Waits for it give
        /// up after rwLockTimeout with an ApplicationException.
        /// </summary>
        private ReaderWriterLock rwLock;
        private TimeSpan rwLockTimeout;
        
        #endregion

        #region Constructors

        public ManagementHelper(string configDir, string appId)
		{
            mngFactory = new ManagementFactory(configDir, appId);
            this.configDir = configDir;
            this.appId = appId;
            this.schemaConfigCache = new Dictionary<string, SchemaConfigInfo>();

            rwLock = new ReaderWriterLock();
            rwLockTimeout = TimeSpan.FromSeconds(5);

            // house keeping
            houseKeepingTimer = new System.Timers.Timer();
            houseKeepingTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Event_houseKeepingTimer_Elapsed);
            int houseKeepingInterval;
            // TryParse sets the value to 0 when the setting is missing or not a number, so such
            // values fall through to the default below. Example: a setting of 5 becomes 5 * 1000 *
            // 60 = 300000 ms.
            if (int.TryParse(ConfigurationManager.AppSettings["SchemaConfigCacheHouseKeeping"], out houseKeepingInterval))
            {
                // convert to milliseconds - value expected in minutes
                houseKeepingInterval = houseKeepingInterval * 1000 * 60;
            }
            // Zero or negative, including an unparsable setting, gives the 15-minute default.
            if (houseKeepingInterval <= 0)
            {
                // default house keeping interval is 15 minutes (specified in milliseconds)
                houseKeepingInterval = 900000;
            }
            houseKeepingTimer.Interval = houseKeepingInterval;
            // Enabling starts the timer. Its Elapsed handler runs on a thread-pool thread at the
            // same time as callers of LoadSchema, which is why the cache is locked.
            houseKeepingTimer.Enabled = true;
            // cache object lifetime
            try
            {
                // lifetime is expected in minutes
                int.TryParse(ConfigurationManager.AppSettings["SchemaConfigCacheLifetime"], out cacheObjectLifeTime);
            }
            catch (Exception)
            {
                cacheObjectLifeTime = 0;
            }
            if (cacheObjectLifeTime <= 0)
            {
                // default lifetime is 30 minutes
                cacheObjectLifeTime = 30;
            }
            // The interval is converted back from milliseconds for the trace, e.g. 900000 / 1000 /
            // 60 = 15 minutes.
            Trace.WriteLine(string.Format("Schema Configuration Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes", houseKeepingInterval / 1000 / 60, cacheObjectLifeTime), CATEGORY);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// No result of the provider call is used. True is returned as soon as it returns, so a
        /// failed connection can reach the caller only as an exception.
        /// </summary>
        public bool CheckConnection(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            provider.CheckConnection(connectionString, schemaDetails);
            return true;
        }

        /// <summary>
        /// Compares SchemaDetails.DbVersion with the Version of the first Databases entry in the
        /// schema file whose ID matches. Example: DbVersion 4 and a matching entry with Version 5
        /// give false; both 5 give true.
        /// </summary>
        public bool CheckVersion(string connectionString, SchemaDetails schemaDetails)
        {
            // just testing to see if there is an issue with loading the schema provider machinery.
            this.mngFactory.LoadSchemaProvider(schemaDetails);

            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            int dbversion = schemaDetails.DbVersion;
            // Stays 0 when no entry matches, so the result is then true only for a database whose
            // DbVersion is 0.
            int schemaVersion = 0;
            bool isEqual = false;
            try
            {
                Trace.WriteLine("Check Version >>", CATEGORY);
                for (int x = 0; x < schemaConfig.Databases.Length; x++)
                {
                    // IDs are matched by substring, trying the guid, then the DbType name, then
                    // the MetaEngine name within one entry. The first entry that matches any of
                    // them wins and ends the loop.
                    if (schemaConfig.Databases[x].ID.Contains(schemaDetails.SchemaGuid) ||
                        schemaConfig.Databases[x].ID.Contains(schemaDetails.DbType.ToString()) ||
                        schemaConfig.Databases[x].ID.Contains(schemaDetails.MetaEngine.ToString()))
                    {
                        schemaVersion = schemaConfig.Databases[x].Version;
                        break;
                    }
                }
                Trace.WriteLine(string.Format("Database version [{0}], Latest schema version [{1}]", dbversion,schemaVersion), CATEGORY);
                isEqual = (dbversion == schemaVersion);
            }
            catch (Exception e)
            {
                // Any failure while scanning, such as a null Databases array or a null entry ID,
                // is rethrown as QueryFailed. Errors from loading the provider or schema above lie
                // outside this try and pass through unchanged.
                Trace.WriteLine("Error: Get Version. " + e.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, e);
            }
            return isEqual;
        }

        /// <summary>
        /// The provider receives the parsed schema and may change schemaDetails through the ref
        /// parameter; its bool result is returned as is.
        /// </summary>
        public bool GetSchemaType(string connectionString, ref SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            
            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            return provider.GetSchemaType(connectionString, schemaConfig, ref schemaDetails);
        }

        /// <summary>
        /// Unlike the schema methods, this passes the management settings entries for the details
        /// instead of the schema XML file, and the provider fills schemaDetails through ref.
        /// </summary>
        public void GetSchemaDetails(string connectionString, ref SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            SchemaData[] settingsData = this.mngFactory.LoadManagementSettings(schemaDetails);
            provider.GetSchemaDetails(connectionString, settingsData, ref schemaDetails);
        }

        /// <summary>
        /// CreateSchema, VerifySchema, UpgradeSchema, UpdateSchema and DeleteSchema share one
        /// shape. Each loads the provider, gets the cached or freshly parsed schema for configDir
        /// plus SchemaName, then returns the provider's result.
        /// </summary>
        public bool CreateSchema(string connectionString, ref SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);

            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            return provider.CreateSchema(connectionString, schemaConfig, ref schemaDetails);
        }
        
        /// <summary>
        /// checkFS is passed to the provider untouched.
        /// </summary>
        public bool VerifySchema(string connectionString, ref SchemaDetails schemaDetails, bool checkFS)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            
            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            return provider.VerifySchema(connectionString, schemaConfig, ref schemaDetails, checkFS);
        }

        public bool UpgradeSchema(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            
            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            return provider.UpgradeSchema(connectionString, schemaConfig, schemaDetails);
        }

        public bool UpdateSchema(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            
            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);

            // Only the schema guid goes to the provider here, not the whole SchemaDetails.
            return provider.UpdateSchema(connectionString, schemaConfig, schemaDetails.SchemaGuid);
        }

        /// <summary>
        /// UpdateTokens and UpdateFolders read no schema file; the details only choose the provider
        /// and are passed on.
        /// </summary>
        public bool UpdateTokens(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.UpdateTokens(connectionString, schemaDetails);
        }

        public bool UpdateFolders(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.UpdateFolders(connectionString, schemaDetails);
        }

        public bool DeleteSchema(string connectionString, SchemaDetails schemaDetails)
        {   
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);

            // load the schema config for compare
            string schemaPath = Path.Combine(this.configDir, schemaDetails.SchemaName);
            Schema schemaConfig = LoadSchema(schemaPath, schemaDetails.SchemaGuid, schemaDetails.DbType);
           
            return provider.DeleteSchema(connectionString, schemaConfig, schemaDetails);
        }

        /// <summary>
        /// The login and password go straight to the provider. The archiving and browsing user
        /// methods read no schema file.
        /// </summary>
        public bool CreateArchivingUser(string connectionString, SchemaDetails schemaDetails, string login, string password)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.CreateArchivingUser(connectionString, login, password, schemaDetails);
        }

        public bool CreateBrowsingUser(string connectionString, SchemaDetails schemaDetails, string login, string password)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.CreateBrowsingUser(connectionString, login, password, schemaDetails);
        }

        /// <summary>
        /// As in CheckConnection, the provider call's outcome is not inspected and true is returned
        /// once it returns, so failure shows only as an exception.
        /// </summary>
        public bool TestArchivingUser(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            provider.TestArchivingUser(connectionString, schemaDetails);
            return true;
        }

        public bool TestBrowsingUser(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            provider.TestBrowsingUser(connectionString, schemaDetails);
            return true;
        }

        /// <summary>
        /// The remaining methods pick the provider from the details and return its answer
        /// unchanged.
        /// </summary>
        public DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.GetDatabases(connectionString, schemaDetails);
        }

        public Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.GetDbStats(connectionString, schemaDetails);
        }

        /// <summary>
        /// The provider is given only the details, no connection string.
        /// </summary>
        public string[] GetServers(SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.GetServers(schemaDetails);
        }

        public bool CheckServerRoleMember(string connectionString, string login, 
            bool sysadmin, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.CheckServerRoleMember(connectionString, login, sysadmin, 
                schemaDetails);
        }

        /// <summary>
        /// The details only choose the provider. CreateDatabase itself gets just the connection
        /// string and the database name.
        /// </summary>
        public bool CreateDatabase(string connectionString, string databaseName,
            SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.CreateDatabase(connectionString, databaseName);
        }

        public string GetServerName(string connectionString, SchemaDetails schemaDetails)
        {
            ISchemaProvider provider = this.mngFactory.LoadSchemaProvider(schemaDetails);
            return provider.GetServerName(connectionString, schemaDetails);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the parsed schema for a guid and database type, parsing schemaPath only on a
        /// cache miss. The key leaves out schemaPath, so two paths with the same guid and type
        /// share one entry. The first one parsed is served until it expires.
        /// </summary>
        private Schema LoadSchema(string schemaPath, string schemaGuid, DatabaseType dbType)
        {
            SchemaConfigInfo schemaConfigInfo = null;
            string key = String.Format("{0}.{1}", schemaGuid, dbType);
            try
            {
                rwLock.AcquireReaderLock(this.rwLockTimeout);
                try
                {
                    // On a hit, readers share the lock and run together. Only a miss needs the
                    // writer lock.
                    if (!this.schemaConfigCache.TryGetValue(key, out schemaConfigInfo))
                    {
                        try
                        {
                            // UpgradeToWriterLock gives up the reader lock while it waits, so
                            // another thread may add the key in the meantime; hence the second
                            // lookup.
                            LockCookie lc = rwLock.UpgradeToWriterLock(this.rwLockTimeout);
                            try
                            {
                                if (!this.schemaConfigCache.TryGetValue(key, out schemaConfigInfo))
                                {
                                    Trace.WriteLine(string.Format("Loading [{0}] Schema from {1}", dbType, schemaPath), CATEGORY);
                                    // Age is stamped now and never refreshed on later hits, so an
                                    // entry expires by creation time however often it is read. A
                                    // parse failure leaves the cache unchanged, and the finally
                                    // blocks still downgrade and release the lock.
                                    schemaConfigInfo = new SchemaConfigInfo(ParseSchemaConfiguration(schemaPath));
                                    Trace.WriteLine("Schema Loaded ", CATEGORY);

                                    // add to the cache
                                    this.schemaConfigCache.Add(key, schemaConfigInfo);
                                    Trace.WriteLine(String.Format("Schema {0} successfully added to cache.", schemaPath), CATEGORY);
                                }
                                else
                                {
                                    Trace.WriteLine("Schema already found in cache - updated by another thread", CATEGORY);
                                }
                            }
                            finally
                            {
                                // Downgrading returns this thread to the reader lock it held
                                // before, so the outer ReleaseReaderLock stays balanced.
                                rwLock.DowngradeFromWriterLock(ref lc);
                            }
                        }
                        catch (ApplicationException ae)
                        {
                            // An upgrade timeout is only traced, and schemaConfigInfo is then
                            // still null.
                            Trace.WriteLine("Upgrade request timed out: " + ae.Message, CATEGORY);
                        }
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("[{0}] schema successfully loaded from cache", dbType), CATEGORY);
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    rwLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException ae)
            {
                // A reader-lock timeout is likewise only traced.
                Trace.WriteLine("Failed to get reader lock: " + ae.Message, CATEGORY);
            }

            // schemaConfigInfo is null here after either timeout, and this line then throws
            // NullReferenceException to the caller.
            return schemaConfigInfo.SchemaConfiguration;
        }

        #endregion

        #region House Keeping
        /// <summary>
        /// Timer ticks only expire old entries; they never empty the whole cache.
        /// </summary>
        private void Event_houseKeepingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.ClearCache(false);
        }

        /// <summary>
        /// clearAll false removes entries older than the lifetime; true empties the cache under a
        /// writer lock. Lock timeouts are traced and swallowed, and the next tick tries again.
        /// </summary>
        private void ClearCache(bool clearAll)
        {
            if (!clearAll)
            {
                System.Diagnostics.Trace.WriteLine("Schema config cache house keeping", CATEGORY);
                List<string> removal = new List<string>();
                // schema configuration does not change very often ... so a decent lifetime should suffice for most caching scenarios
                DateTime expired = System.DateTime.Now.AddMinutes(-1 * cacheObjectLifeTime);
                try
                {
                    rwLock.AcquireReaderLock(this.rwLockTimeout);
                    try
                    {
                        // Keys are gathered first because removing from a Dictionary while
                        // enumerating it throws.
                        foreach (KeyValuePair<string, SchemaConfigInfo> pair in this.schemaConfigCache)
                        {
                            if (pair.Value.Age < expired)
                            {
                                removal.Add(pair.Key);
                            }
                        }
                        try
                        {
                            // The upgrade may let another writer in first. Removing a key that is
                            // already gone is a no-op.
                            LockCookie lc = rwLock.UpgradeToWriterLock(this.rwLockTimeout);
                            try
                            {
                                foreach (string key in removal)
                                {
                                    Trace.WriteLine(string.Format("Removing schema configuration for {0} from cache.", key), CATEGORY);
                                    this.schemaConfigCache.Remove(key);
                                }
                            }
                            finally
                            {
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
                try
                {
                    // The writer lock is taken directly, as nothing needs to be read first.
                    rwLock.AcquireWriterLock(this.rwLockTimeout);
                    try
                    {
                        Trace.WriteLine("Schema config cache house keeping - forced clear", CATEGORY);
                        this.schemaConfigCache.Clear();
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
        #endregion

        #region Xml Helpers

        /// <summary>
        /// Deserializes the whole file into a Schema. Every failure, including a missing file
        /// reported by the StreamReader, is rethrown as SettingsLoadFailed with the original as
        /// inner exception. XmlSerializer reports malformed XML as InvalidOperationException, so
        /// the middle catch is the usual path for a bad file.
        /// </summary>
        private Schema ParseSchemaConfiguration(string xmlPath)
        {
            Schema xs = null;
            TextReader tr = null;
            try
            {
                XmlSerializer schemaConfigSerializer = new XmlSerializer(typeof(Schema));
                // open a reader on the passed in schema configuration file.
                tr = new StreamReader(xmlPath);
                // convert the xml element to a structured object.
                xs = (Schema)schemaConfigSerializer.Deserialize(tr);
                // close the text reader to free up resources.
                tr.Close();
            }
            catch (XmlException serXE)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: cannot parse schema", CATEGORY);
                throw new ManagementException(ManagementError.SettingsLoadFailed, serXE);
            }
            catch (InvalidOperationException ioe)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: cannot parse schena", CATEGORY);
                throw new ManagementException(ManagementError.SettingsLoadFailed, ioe);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: cannot parse schena", CATEGORY);
                throw new ManagementException(ManagementError.SettingsLoadFailed, e);
            }
            finally
            {
                // Covers the throw paths. On success the reader is already closed, and a second
                // Close has no effect.
                if (tr != null)
                {
                    tr.Close();
                }
            }
            return xs;
        }
        #endregion
    }

    /// <summary>
    /// Pairs a parsed schema with the local time it was cached. Age is that timestamp, not a
    /// duration, and ClearCache compares it against a cutoff taken from DateTime.Now.
    /// </summary>
    class SchemaConfigInfo
    {
        // members
        DateTime age;
        Schema schemaConfiguration;

        public SchemaConfigInfo(Schema schemaConfigurtaion)
        {
            this.age = DateTime.Now;
            this.schemaConfiguration = schemaConfigurtaion;
        }

        public DateTime Age
        {
            get { return this.age; }
            set { this.age = value; }
        }

        public Schema SchemaConfiguration
        {
            get { return this.schemaConfiguration; }
            set { this.schemaConfiguration = value; }
        }
    }
}
