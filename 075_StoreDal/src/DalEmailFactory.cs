using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Principal;

using System.Diagnostics;
using System.Configuration;

using System.Timers;

using BradaTro.CS;
using BradaTro.Exceptions;

using Store.Exceptions;

namespace Store.Dal
{
    /// <summary>
    /// Singleton instance of a connection to the dal provider
    /// </summary>
    public class DalEmailFactory : IDalFactory, IDisposable
    {
        #region PRIVATE MEMBERS
        private const string CATEGORY = "DalEmailFactory";
        private static DalEmailFactory INSTANCE;

        private IPrincipal principal;

        /// <summary>
        /// This is a wrapper around csLocalCache - the caching configuration services
        /// object, from the MetaArchiving configuration services library
        /// </summary>
        private CSLocalCache csLocalCache;

        /// <summary>
        /// A cache of dal providers
        /// </summary>
        private Dictionary<string, DalProviderInfo> dalProvidersCache;

        /// <summary>
        /// This is the place where the dal builder definitions are stored.
        /// </summary>
        private DalSettings dalBuilders;

        /// <summary>
        /// House keeping for the timer
        /// </summary> 
        private System.Timers.Timer houseKeepingTimer;

        /// <summary>
        /// The lifetime of an object in the cache in minutes
        /// after which it will be aged off.  Default is 30 minutes
        /// </summary>
        private int cacheObjectLifeTime;

        /// <summary>
        /// Trace category, qualified with the name of the hosting application domain
        /// </summary>
        private string Category
        {
            get
            {
                // Strips the ".exe" suffix and path and wildcard characters from the domain's
                // friendly name before appending it, so "Host.exe" gives the category
                // "DalEmailFactoryHost".
                string category = AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "").Replace("/", "").Replace("\\", "").Replace("*", "").Replace("?", "");
                category = String.Format("{0}{1}", CATEGORY, category);
                return category;
            }
        }

        /// <summary>
        /// This value will tell us if the store is in safe mode because its initialisation faild, or something went wrong
        /// </summary> 
        private bool safeMode = true;
        #endregion PRIVATE MEMBERS

        #region INITIALISATION
        /// <summary>
        /// Default constructor
        /// </summary>
        internal DalEmailFactory()
        {
            Trace.WriteLine("Initialising DalFactory", CATEGORY);

            // Get the principal
            principal = Thread.CurrentPrincipal;

            csLocalCache = new CSLocalCache();

            // Create a new dictionary of providers
            dalProvidersCache = new Dictionary<string, DalProviderInfo>();

            // Get the dal providers available
            DalSettingsLoader settingsLoader = new DalSettingsLoader();
            dalBuilders = settingsLoader.DalProviders;

            // Create a house keeping timer
            houseKeepingTimer = new System.Timers.Timer();
            houseKeepingTimer.Elapsed += new ElapsedEventHandler(Event_houseKeepingTimer_Elapsed);

            // Try to get the house keeping interval
            int houseKeeping = 300000;
            try
            {
                // TryParse writes 0 when the setting is missing or not numeric, so any bad value
                // ends up in the default branch below. A setting of "10" gives 10 * 1000 * 60 =
                // 600000 ms.
                int.TryParse(ConfigurationManager.AppSettings["DalFactoryCacheHouseKeeping"], out houseKeeping);
                houseKeeping = houseKeeping * 1000 * 60; // minute interval
            }
            catch (Exception)
            {
                houseKeeping = 0;
            }

            // A zero, negative or unparsable interval falls back to 5 minutes (300000 ms).
            if (houseKeeping <= 0)
            {
                houseKeeping = 300000; // 5 minutes 
                houseKeepingTimer.Interval = houseKeeping;
            }
            else
            {
                houseKeepingTimer.Interval = houseKeeping;
            } 

            // Now start the timer
            houseKeepingTimer.Enabled = true;

            // Get the object life time in the cache
            try
            {
                // A missing or non-numeric value leaves 0 here, which the check below turns into
                // 30 minutes.
                int.TryParse(ConfigurationManager.AppSettings["DalFactoryCacheLifetime"], out cacheObjectLifeTime);
            }
            catch (Exception)
            {
                cacheObjectLifeTime = 0;
            }

            // Any non-positive lifetime falls back to 30 minutes.
            if (cacheObjectLifeTime <= 0)
            {
                cacheObjectLifeTime = 30;
            }

            // The interval is logged in minutes, so the default of 300000 ms prints as 5.
            Trace.WriteLine(String.Format("Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes", houseKeeping / 1000 / 60, cacheObjectLifeTime), CATEGORY); 
        }
        #endregion INITIALISATION

        #region DESTRUCTOR
        /// <summary>
        /// Classic dotnet destructor
        /// </summary>
        ~DalEmailFactory()
        {
            // The finalizer passes false so that csLocalCache, a managed object that may already
            // be finalized, is not touched.
            Dispose(false);
        }
        #endregion DESTRUCTOR

        #region PUBLIC methods
        /// <summary>
        /// Create an instance of the DalFactory class.
        /// </summary>
        /// <returns>An instance of the DalFactory class</returns>
        public static DalEmailFactory CreateInstance()
        {
            if (INSTANCE != null)
            {
                return INSTANCE;
            }

            // Only the first call constructs the factory. Later calls return the same instance.
            INSTANCE = new DalEmailFactory();
            return INSTANCE;
        }

        /// <summary>
        /// Method used to create an instance of the dal connection.  This method is used when it is critical to be able to successfully create a valid dal provider, and raise an exception if one is not.
        /// </summary>
        /// <param name="operation">Archive/Browse</param>
        /// <returns>An instance of a valid dal provider which could be any type of dal provider, archive or browse</returns>
        public IDalEmailProvider CreateConnection(DataStoreOperation operation)
        {
            // Get the active database information
            string activeDatabaseGuid = GetCSDatabases().GetActiveDatabase(MessageType.Eml);
            // now just use the database guid to get/create the dal provider from the list of existing dal providers.
            return (CreateConnection(activeDatabaseGuid, operation));
        }

        /// <summary>
        /// Method used to create an instance of the dal connection.
        /// </summary>
        /// <param name="dbGuid">The guid of the database we are requesting</param>
        /// <param name="operation">Archive/Browse</param>
        /// <returns>An instance of a valid dal provider which could be any type of dal provider, archive or browse</returns>
        public IDalEmailProvider CreateConnection(string dbGuid, DataStoreOperation operation)
        {
            DalProviderInfo dalProviderInfo;

            // Create the key
            string id = String.Format("{0}-{1}-{2}", dbGuid, Thread.CurrentThread.ManagedThreadId, operation).ToLower();

            // In syncronised, find the dal provider in the collection.
            lock (dalProvidersCache)
            {
                if (dalProvidersCache.TryGetValue(id, out dalProviderInfo))
                {
                    Trace.WriteLine("Getting [" + id + "] from cache.", this.Category);
                    // Refreshing Age on every hit keeps providers in use from being aged out by
                    // housekeeping.
                    dalProviderInfo.Age = DateTime.Now;
                }
                else
                {
                    Trace.WriteLine("Loading [" + id + "] from disk.", this.Category);

                    // Create a new instance
                    DatabaseType dbType;
                    MetaDbEngine metaEngine;
                    XmlElement archiveConfig;
                    XmlElement browseConfig;

                    // Get the database configuration.
                    GetDBConfig(dbGuid, out dbType, out metaEngine, out archiveConfig, out browseConfig);

                    // Check if a matching database was found
                    if (dbType == DatabaseType.None)
                    {
                        Trace.WriteLine("warning: [" + id + "] is not yet in local configuration services cache.", this.Category);
                        // Unknown is the value GetDBConfig leaves when no database guid matched.
                        throw new DalException(DalError.FactoryFailed);
                    }

                    // Check if any of the builders match the database type.
                    string path, builderObject;
                    if (GetDalBuilder(dbType, out path, out builderObject))
                    {
                        // Found a matching provider.                    
                        Assembly providerAssembly; // Holder for our assembly
                        Type providerObject; // The type we load.

                        try
                        {
                            // Our assembly should be loaded from disk.
                            // A relative path in DalSettings.xml is taken from the application's folder.
                            providerAssembly = Assembly.LoadFrom(Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));

                            // Get the provider object
                            providerObject = providerAssembly.GetType(builderObject);
                            // Check for nulls
                            if (providerObject != null)
                            {
                                // Create a new instance of the dal provider.
                                if (dbType != DatabaseType.FS)
                                {
                                    // Activator chooses the constructor by argument types. Jet
                                    // providers need a (string, string, string) constructor, and
                                    // other engines need one that also takes the MetaDbEngine as
                                    // the second argument.
                                    dalProviderInfo = new DalProviderInfo((IDalEmailProvider)Activator.CreateInstance(providerObject, dbGuid, archiveConfig.OuterXml, browseConfig.OuterXml));
                                }
                                else
                                {
                                    dalProviderInfo = new DalProviderInfo((IDalEmailProvider)Activator.CreateInstance(providerObject, dbGuid, metaEngine, archiveConfig.OuterXml, browseConfig.OuterXml));
                                }

                                // Add this object to the cache
                                dalProvidersCache.Add(id, dalProviderInfo); // this should be ok because we are running in a lock
                                Trace.WriteLine("Provider is added to the cache.", this.Category);
                            }
                            else
                            {
                                // Could not create a matching object
                                Trace.WriteLine(String.Format("error: Cannot find class [{0}] for type [{1}] in providers.", builderObject, dbType.ToString()), this.Category);
                                // When the assembly loads but lacks the named class, nothing is
                                // cached and the returned provider is null.
                                dalProviderInfo = new DalProviderInfo(null);
                            }
                        }
                        catch (FileNotFoundException fex)
                        {
                            Trace.WriteLine(String.Format("error: [fex] {0}", fex.Message), this.Category);
                            throw new DalException(DalError.BuilderFailed, fex);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(String.Format("error: [ex] {0}", ex.Message), this.Category);
                            throw new DalException(DalError.BuilderFailed, ex);
                        }
                    }
                    else
                    {
                        // Could not find a matching database type
                        throw new DalException(DalError.BuilderNotFound, new Exception("Builder for type [" + dbType.ToString() + "] is not found.  Please verify installation."));
                    }
                }
            }

            // A cache hit and a fresh load both return through the same holder, so the caller sees
            // the same provider instance until housekeeping removes it.
            return dalProviderInfo.DalProvider;
        }
        #endregion PUBLIC methods

        #region EVENTS
        /// <summary>
        /// Called when the housekeeping timer elapses
        /// </summary>
        /// <param name="sender">The object that called the event - timer</param>
        /// <param name="e">None</param>
        void Event_houseKeepingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Clear the cache
            PerformHouseKeeping(false);
        }
        #endregion EVENTS

        #region PRIVATE methods        
        /// <summary>
        /// Get all the CSDatabases
        /// </summary>
        /// <returns>A list of all the databases within the hive</returns>
        private CSDatabases GetCSDatabases()
        {
            IPrincipal originalPrincipal = null;
            try
            {
                originalPrincipal = Thread.CurrentPrincipal;
                // The configuration store is read under the principal captured at construction,
                // not under whatever principal the calling thread carries.
                Thread.CurrentPrincipal = principal;
                // safeMode records whether the last configuration read succeeded. A
                // ConfigurationException switches to the safe store instead of propagating.
                safeMode = false;
                return csLocalCache.Store;
            }
            catch (BradaTro.Exceptions.ConfigurationException cex)
            {
                // It may be that we are in safe mode - not able to operate, but dont stop anything
                safeMode = true;
                Trace.WriteLine("warning: GetCSDatabases - " + cex.Message, this.Category);
                return csLocalCache.GetSafeStore();
            }
            finally
            {
                // The caller's principal is put back only when one was captured before the swap.
                if (originalPrincipal != null)
                {
                    Thread.CurrentPrincipal = originalPrincipal;
                }
            }
        }

        /// <summary>
        /// Method to cleanup the cache
        /// </summary>
        /// <param name="clearAll">If true purge everything, if false purge items older than the lifetime set by configuration</param>
        private void PerformHouseKeeping(bool clearAll)
        {
            lock (dalProvidersCache)
            {
                if (!clearAll)
                {
                    // We are doing a selective cleanup of items in the cache
                    Trace.WriteLine("DalFactory house keeping", this.Category);

                    // Keys are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    StringCollection purgeList = new StringCollection();
                    // With a lifetime of 30 minutes and housekeeping at 10:00, entries last
                    // touched before 09:30 are removed.
                    DateTime purgeDate = DateTime.Now.AddMinutes(-1 * cacheObjectLifeTime);

                    foreach (KeyValuePair<string, DalProviderInfo> dalInstance in dalProvidersCache)
                    {
                        if (dalInstance.Value.Age < purgeDate)
                        {
                            // This object has aged out, so purge it
                            purgeList.Add(dalInstance.Key);
                        }
                    }

                    foreach (string key in purgeList)
                    {
                        Trace.WriteLine(String.Format("Removing provider for {0} from cache.", key), this.Category);
                        dalProvidersCache.Remove(key);
                    }
                }
                else
                {
                    // We are doing a complete cleanup of items in the cache
                    Trace.WriteLine("DalFactory house keeping - forced clear", this.Category);
                    dalProvidersCache.Clear();
                }
            }
        }

        /// <summary>
        /// Method to find the dal builder
        /// </summary>
        /// <param name="type">The database type to derive the dal for</param>
        /// <param name="assemblyName">[Output] The assembly to load</param>
        /// <param name="objectName">[Output] The class to be used for creation</param>
        /// <returns>True for found, False for not found</returns>
        private bool GetDalBuilder(DatabaseType type, out string assemblyName, out string objectName)
        {
            assemblyName = String.Empty;
            objectName = String.Empty;

            bool found = false;
            // Get the database type as a string.  Convert to lower case to eliminate
            // problems with case insensitives later (or, just handle the problem here ?
            string lowerCaseDatabaseType = type.ToString().ToLower();

            // The loop stops at the first builder whose type matches the database type, ignoring
            // case, so later duplicates are never used.
            for (int count = 0; count < dalBuilders.Builders.Length && found == false; count++)
            {
                // Check to see if the builder name matches the actual database type.
                // If it does, indicate that we found a matching builder.
                if (dalBuilders.Builders[count].Type.ToLower().CompareTo(lowerCaseDatabaseType) == 0)
                {
                    assemblyName = dalBuilders.Builders[count].Path;
                    objectName = dalBuilders.Builders[count].BuilderObject;
                    found = true;
                }
            }
            if (!found)
            {
                Trace.WriteLine("warning: GetDalBuilder() - No matching builder was found.", this.Category);
            }
            else
            {
                Trace.WriteLine("GetDalBuilder() - [" + assemblyName + ", " + objectName + "]", this.Category);
            }

            return found;
        }

        /// <summary>
        /// Returns the configuration for the specific database.
        /// </summary>
        /// <param name="dbGuid">The database guid</param>
        /// <param name="dbType">The type of database this is (either infostore or documentstore at the moment)</param>
        /// <param name="metaEngine">Jet or Sql</param>
        /// <param name="archiveConfig">the archive configuration</param>
        /// <param name="browseConfig">the browse configuration</param>
        private void GetDBConfig(string dbGuid, out DatabaseType dbType, out MetaDbEngine metaEngine, out XmlElement archiveConfig, out XmlElement browseConfig)
        {
            // Convert to lower case for comparisons.
            string lowerCaseDatabaseId = dbGuid.ToLower();
            bool found = false;

            dbType = DatabaseType.None;
            metaEngine = MetaDbEngine.None;
            // Empty "archive" and "browse" elements are the defaults, so the out parameters are
            // never null even when no guid matches.
            XmlDocument tXmlDoc = new XmlDocument();
            archiveConfig = tXmlDoc.CreateElement("archive");
            browseConfig = tXmlDoc.CreateElement("browse");

            // Get the configuration object.
            CSDatabases csDBs = GetCSDatabases();

            for (int count = 0; count < csDBs.Databases.Length; count++)
            {
                // Guids are compared ignoring case, and the break keeps the first matching
                // database.
                if (csDBs.Databases[count].Guid.ToLower().CompareTo(lowerCaseDatabaseId) == 0)
                {
                    dbType = csDBs.Databases[count].DatabaseType;
                    metaEngine = csDBs.Databases[count].MetaEngine;
                    archiveConfig = csDBs.Databases[count].ConfigArchive;
                    browseConfig = csDBs.Databases[count].ConfigBrowse;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Trace.WriteLine("warning: GetDBConfig() - No matching database in CS was found.", this.Category);
            }
        }
        #endregion PRIVATE methods        
        
        #region IDalEmailFactory class implementation

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">dispose of objects if this is true.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed members are released only on an explicit Dispose, never from the finalizer.
            if (disposing)
            {
                if (csLocalCache != null)
                {
                    csLocalCache.Dispose();
                }
            }
        }
        #endregion      

        #region IDalFactory Members


        public IDalMaintenance CreateConnectionForMaintenence(string dbGuid)
        {
            // Maintenance connections use the Archive operation, so they share the cached provider
            // with Archive callers on the same thread and database.
            return CreateConnection(dbGuid, DataStoreOperation.Archive);
        }

        #endregion

        #region IDisposable Members

        bool disposed = false;
        /// <summary>
        /// Dispose object
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls no-ops and suppresses finalization only once.
            if (!disposed)
            {
                // Dispose of the object
                Dispose(true);

                // Take yourself off the Finalization queue 
                // to prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);

                disposed = true;
            }
        }
        #endregion
    }
}
