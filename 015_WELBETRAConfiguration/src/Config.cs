/*
 * Keeps a list of archive databases in an XML settings file and reconciles it against the
 * databases reported by a local configuration cache. Config holds two Databases lists: dbs mirrors
 * what was last read from or written to disk, and tempDbs collects pending edits from Add, Remove
 * and ClearSettings. Save writes tempDbs and copies it into dbs, while Revert reloads both lists
 * from the file. Init must run first, because it sets the data folder, loads the file and creates
 * the cache and timer that the other methods use. A timer and the cache's change event both call
 * UpdateInfo, which drops saved entries the cache no longer reports.
 */
using System;
using System.Collections.Generic;

using BradaTro.CS;
using Store.Core;
using System.Xml.Serialization;
using System.IO;
using WELBETRA.Base;

namespace WELBETRA.Configuration
{
    /// <summary>
    /// Carries the flag passed to UpdatesInProgressEventHandler: PrepareForUpdates sends true and
    /// Revert sends false.
    /// </summary>
    [System.Serializable]
    public class UpdatesEventArgs : EventArgs
    {
        public bool State;
        public UpdatesEventArgs(bool updates)
        {
            State = updates;
        }
    }

    /// <summary>
    /// Main class for this component, producing summary for all configured databases.
    /// </summary>
    public class Config : MarshalByRefObject, ML.Remoting.IRemotingComponent
    {
        #region event handlers

        public delegate void UpdatesEventHandler(Object sender, UpdatesEventArgs e);
        /// <summary>
        /// Raised by Write only after the XML file has been written and dbs has been refreshed from
        /// tempDbs.
        /// </summary>
        public event EventHandler SettingsChangedEventHandler;
        public event UpdatesEventHandler UpdatesInProgressEventHandler;

        /// <summary>
        /// Signal subscribers that the config have changed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSettingsChanged(EventArgs e)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot leave a null delegate to be invoked.
            EventHandler handler = SettingsChangedEventHandler;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Signal subscribers that the config have been updated.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnUpdatesInProgress(UpdatesEventArgs e)
        {
            // Uses the same local copy as OnSettingsChanged, for the same reason.
            UpdatesEventHandler handler = UpdatesInProgressEventHandler;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region properties

        /// <summary>
        /// Get/Set settings changed from the client. To be used only by other components.
        /// </summary>
        public bool Reset
        {
            set { reset = value; }
            get { return reset; }
        }

        /// <summary>
        /// Whether not settings are modified and need saved.
        /// </summary>
        public bool Updated
        {
            // Set to true by Add, Remove and ClearSettings. Set back to false by a successful Read
            // or Write, and by Revert.
            get { return updated; }
            private set { updated = value; }
        }

        /// <summary>
        /// Returns a list of Databases.
        /// </summary>
        public DatabaseInfo[] DatabaseList
        {
            get
            {
                // Reflects the saved list dbs, not the pending edits in tempDbs; SetStoreActivity
                // walks this list.
                if (dbs == null)
                    return null;
                else
                    return dbs.DatabaseList;
            }
        }

        /// <summary>
        /// Returns a list of Databases.
        /// </summary>
        public DatabaseInfo[] CacheDatabaseList
        {
            get
            {
                // Pending list, which stays null until Read has run from Init or Revert.
                if (tempDbs == null)
                    return null;
                else
                    return tempDbs.DatabaseList;
            }
        }

        /// <summary>
        /// Message retrieval instance, created on first use.
        /// </summary>
        private Store.Core.EmailMessageRetrieval EMR
        {
            get
            {
                // Created on first access and reused afterwards; GetDatabases uses it only when
                // statistics are requested.
                if (emr == null)
                    emr = Store.Core.EmailMessageRetrieval.CreateInstance();
                return emr;
            }
        }

        #endregion

        #region variables

        private const string SETTINGS_FILE = "Configuration.xml";
        private const string CATEGORY = "Configuration";
        /// <summary>
        /// The first Config constructed, whether directly or through CreateInstance, becomes the
        /// shared instance, and later ones do not replace it.
        /// </summary>
        private static Config INSTANCE = null;

        /// <summary>
        /// Starts at 5 s in Init, then switches between 30 min and 15 s as handled in
        /// Event_updateTimer_Elapsed and UpdateInfo.
        /// </summary>
        private System.Timers.Timer updateTimer;
        private CSLocalCache csLocalCache;
        private Store.Core.EmailMessageRetrieval emr;
        /// <summary>
        /// Saved state: the list last read from or written to disk.
        /// </summary>
        private Databases dbs;
        /// <summary>
        /// Working copy edited by Add, Remove and ClearSettings; Write serializes this list, not
        /// dbs.
        /// </summary>
        private Databases tempDbs;
        private string dataFolder;
        private bool reset;
        private bool updated;

		#endregion

		/// <summary>
        /// Constructor
        /// </summary>
		public Config()
		{
            // dbs is non-null from construction, but tempDbs stays null until Read runs.
            dbs = new Databases();
			if(INSTANCE == null)
				INSTANCE = this;
		}

        #region accessor methods

        /// <summary>
        /// Initialization of this config class.
        /// </summary>
        /// <param name="ConfigDir"></param>
        public bool Init(string ConfigDir)
        {
            System.Diagnostics.Trace.WriteLine(">>Init...", CATEGORY);

            // Read and Write both combine this folder with SETTINGS_FILE, so it has to be set
            // before Read.
            dataFolder = ConfigDir;

            // Read runs before csLocalCache exists. If the file is missing, Read calls Write, and
            // Write's UpdateInfo skips the cache lookup because the fresh dbs list is empty.
            Read();

            csLocalCache = new CSLocalCache();
            csLocalCache.SettingsChanged += new BradaTro.CS.SettingsChangedEventHandler(Event_csLocalCache_SettingsChanged);

            // The first tick comes after 5 s, and the handler then stretches the interval to 30
            // min.
            this.updateTimer = new System.Timers.Timer(5 * 1000);
            this.updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(Event_updateTimer_Elapsed);
            this.updateTimer.Enabled = true;

            System.Diagnostics.Trace.WriteLine("<<Init.", CATEGORY);
            return true;
        }

        /// <summary>
        /// Cleanup upon object destruction.
        /// </summary>
        public void UnInit()
        {
            System.Diagnostics.Trace.WriteLine(">>UnInit...", CATEGORY);
            // Stops further scheduled refreshes; the timer object itself is not disposed here.
            if (this.updateTimer != null)
                this.updateTimer.Enabled = false;

            // Any exception from disposing the cache is swallowed, so UnInit still reaches its
            // closing trace.
            try
            {
                if (csLocalCache != null)
                    csLocalCache.Dispose();
            }
            catch (Exception)
            {
            }
            System.Diagnostics.Trace.WriteLine("<<UnInit.", CATEGORY);
        }

        /// <summary>
        /// Prevent the Lease object from Expiring when the client doesn't make request.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives this remoting object an unlimited lease, so it stays alive
            // while no client calls it.
            return null;
        }

        /// <summary>
        /// Create and instance of this class.
        /// </summary>
        /// <returns></returns>
        public static Config CreateInstance()
        {
            // Returns the shared instance and creates it only when none exists yet.
            if (INSTANCE == null)
                INSTANCE = new Config();
            return INSTANCE;
        }

        /// <summary>
        /// Just a test function for the client to see if this component is active/on.
        /// </summary>
        /// <returns></returns>
        public bool Test()
        {
            return true;
        }

        /// <summary>
        /// Notify subscribers that updating of config will commence soon.
        /// </summary>
        public void PrepareForUpdates()
        {
            // Only raises the event with State true; no settings change here.
            this.OnUpdatesInProgress(new UpdatesEventArgs(true));
        }   

        /// <summary>
        /// Save the config data.
        /// </summary>
        public void Save()
        {
            System.Diagnostics.Trace.WriteLine(">>Saving databases information to disk...", CATEGORY);

            // Write persists tempDbs, so the pending edits from Add and Remove become the saved
            // state at this point.
            Write();

            System.Diagnostics.Trace.WriteLine("<<Databases information saved.", CATEGORY);
        }

        /// <summary>
        /// Revert the databases back from the disk.
        /// </summary>
        public DatabaseInfo[] Revert()
        {
            System.Diagnostics.Trace.WriteLine(">>Reverting databases information from disk...", CATEGORY);

            // Pending edits are dropped. Read then replaces both dbs and tempDbs with the file's
            // contents, or writes a new empty file if none exists.
            this.updated = false;
            this.OnUpdatesInProgress(new UpdatesEventArgs(false));
            Read();
            
            System.Diagnostics.Trace.WriteLine("<<Databases information reverted.", CATEGORY);
            // Returns the saved list. After Read, the pending list holds equal contents.
            return dbs.DatabaseList;
        }

        /// <summary>
        /// Adds new database in cache.
        /// </summary>
        /// <param name="databaseInfo"></param>
        public void Add(DatabaseInfo databaseInfo)
        {
            System.Diagnostics.Trace.WriteLine(">>Add database [" + databaseInfo.StoreName + "]", CATEGORY);

            DatabaseInfo[] di;
            // Builds a copy one slot longer. For example, with 2 entries the new array has 3:
            // entries 0 and 1 are copied and slot 2 is left for the new item. A null list gives a
            // one-slot array. Entries are not checked for an existing StoreGuid.
            if (tempDbs.DatabaseList == null)
            {
                di = new DatabaseInfo[1];
            }
            else
            {
                di = new DatabaseInfo[tempDbs.DatabaseList.Length + 1];
                Array.Copy(tempDbs.DatabaseList, di, tempDbs.DatabaseList.Length);
            }

            // Only the final swap is locked. The new array replaces the old one as a single
            // reference.
            lock (tempDbs)
            {
                di[di.Length - 1] = databaseInfo;
                tempDbs.DatabaseList = di;
                Updated = true;
            }

            System.Diagnostics.Trace.WriteLine("<<Database added", CATEGORY);
        }

        /// <summary>
        /// Remove database from cache.
        /// </summary>
        /// <param name="storeGuid"></param>
        public void Remove(Guid storeGuid)
        {
            System.Diagnostics.Trace.WriteLine(">>Remove database [" + storeGuid.ToString() + "]", CATEGORY);

            lock (tempDbs)
            {
                // The list is rebuilt only when at least one entry has the guid, so an unknown
                // guid leaves the list and Updated untouched. For example, 3 entries with one
                // match give a 2-slot array.
                if (tempDbs.DatabaseList != null && tempDbs.DatabaseList.Length > 0 && tempDbs.Contains(storeGuid))
                {
                    DatabaseInfo[] di = new DatabaseInfo[tempDbs.DatabaseList.Length - 1];
                    int x = 0;

                    foreach (DatabaseInfo _di in tempDbs.DatabaseList)
                    {
                        // Entries whose StoreGuid differs are copied in their original order, and
                        // x counts how many have been copied.
                        if (_di.StoreGuid.CompareTo(storeGuid) != 0)
                        {
                            di[x] = _di;
                            x++;
                        }
                    }

                    tempDbs.DatabaseList = di;
                    Updated = true;
                }
            }

            System.Diagnostics.Trace.WriteLine("<<Database removed.", CATEGORY);
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearSettings()
        {
            // Uses an empty array rather than null. The saved list and the file are unchanged
            // until Save is called.
            this.tempDbs.DatabaseList = new DatabaseInfo[0];
            Updated = true;
        }

        /// <summary>
        /// Get databases information
        /// </summary>
        /// <param name="all">if true returns all databases, if false returns only databases not yet in cache.</param>
        /// <returns></returns>
        public DatabaseInfo[] GetDatabases(bool all, bool getStats)
        {
            // When getStats is true, one statistics call is made for each database that gets
            // listed.
            System.Diagnostics.Trace.WriteLine(">>GetDatabases [all? " + all.ToString() + "].", CATEGORY);

            List<DatabaseInfo> _dbs = new List<DatabaseInfo>();

            try
            {
                // csLocalCache is created in Init, so this call needs Init to have run first.
                CSDatabases csDbs = this.csLocalCache.Store;
                System.Diagnostics.Trace.WriteLine(csDbs.Databases.Length + " database(s) found in MA configuration", CATEGORY);

                string location1, location2, storeType;

                Store.Dal.SqlConfiguration eConfig;
                Store.Dal.FSConfiguration fsConfig;
                Store.Dal.Elements.DBStatistics dbStats;

                foreach (BradaTro.CS.Database storeDb in csDbs.Databases)
                {
                    // When all is false, databases already in the pending list are skipped, so
                    // callers get only those not yet added.
                    if (all || !tempDbs.Contains(new Guid(storeDb.Guid)))
                    {
                        // Databases of type BradaTro3 and read-only databases are never listed,
                        // whatever the value of all.
                        if ( storeDb.DatabaseType == DatabaseType.BradaTro3 )
                            continue;

                        if (storeDb.ReadOnly == true)
                            continue;

                        // The values are reset on each pass, so an unmatched MetaEngine leaves
                        // empty text instead of values from the previous database.
                        location1 = location2 = storeType = string.Empty;

                        switch (storeDb.DatabaseType)
                        {
                            // For example, server S and database D give the Location "Server:
                            // S;Database: D" once the DatabaseInfo constructor joins the two
                            // parts.
                            case DatabaseType.MsSql:
                                Store.Dal.ConfigParser.ParseMsSqlConfiguration(storeDb.ConfigArchive.OuterXml, out eConfig);
                                location1 = string.Format("Server: {0}", eConfig.Server);
                                location2 = string.Format("Database: {0}", eConfig.Database);
                                storeType = "Microsoft Sql Server";
                                break;

                            // File-system stores put the binary path in location2 and their
                            // metadata engine in location1. For example, MsSql metadata gives
                            // "Server: S;Database: D;Binary Files: P". Any other MetaEngine leaves
                            // location1 and storeType empty, which gives ";Binary Files: P".
                            case DatabaseType.FS:
                                fsConfig = Store.Dal.ConfigParser.ParseFSConfiguration(storeDb.ConfigArchive.OuterXml);
                                location2 = string.Format("Binary Files: {0}", fsConfig.BinaryPath);

                                switch (storeDb.MetaEngine)
                                {
                                    case MetaDbEngine.MsSql:
                                        Store.Dal.ConfigParser.ParseMsSqlConfiguration(storeDb.ConfigArchive.OuterXml, out eConfig);
                                        location1 = string.Format("Server: {0};Database: {1}", eConfig.Server, eConfig.Database);
                                        storeType = "Microsoft Sql Server and File System";
                                        break;

                                    case MetaDbEngine.FireBird:
                                        Store.Dal.ConfigParser.ParseFBConfiguration(storeDb.ConfigArchive.OuterXml, out eConfig);
                                        location1 = string.Format("Database: {0}", eConfig.File);
                                        storeType = "Embedded";
                                        break;
                                }
                                break;

                            // Other types show their enum name and no location, so Location
                            // becomes just ";".
                            default:
                                storeType = storeDb.DatabaseType.ToString();
                                break;
                        }

                        // A default statistics object is kept when stats are not requested or the
                        // call fails. A statistics failure therefore only traces a warning, and
                        // the database is still listed.
                        dbStats = new Store.Dal.Elements.DBStatistics();
                        if (getStats)
                        {
                            try
                            {
                                dbStats = this.EMR.GetStatistics(new Guid(storeDb.Guid));
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine("warning: Cannot get database statistics at this time. - " + ex.Message, CATEGORY);
                            }
                        }

                        _dbs.Add(new DatabaseInfo(new Guid(storeDb.Guid), storeType, storeDb.DatabaseName, location1, location2, dbStats));
                    }

                }
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                // Only configuration errors are turned into WELBETRAException. Any other exception
                // propagates unchanged.
                System.Diagnostics.Trace.WriteLine("warning: Cannot connect to Configuration Services. Make sure that the Core service is running. - " + ex.Message, CATEGORY);
                throw new Base.WELBETRAException("Cannot connect to LANDETRO MailArchiver Core service.");
            }

            System.Diagnostics.Trace.WriteLine("<<GetDatabases [|" + _dbs.Count + "|].", CATEGORY);

            return _dbs.ToArray();
        }

        /// <summary>
        /// Set the activity text of a configured database.
        /// </summary>
        /// <param name="storeGuid"></param>
        /// <param name="text"></param>
        public void SetStoreActivity(Guid storeGuid, string text)
        {
            // Walks the saved list and stops at the first match; an unknown guid does nothing.
            // DatabaseInfo.Clone does not copy Activity, so the text is not carried over when a
            // later Write replaces dbs with a clone of tempDbs.
            foreach (DatabaseInfo di in DatabaseList)
            {
                if (di.StoreGuid.CompareTo(storeGuid) == 0)
                {
                    di.Activity = text;
                    return;
                }
            }
        }

        #endregion

        #region logic methods

        /// <summary>
        /// Reads the configuration xml file and store to the class.
        /// </summary>
        private void Read()
        {
            string fileConfig = Path.Combine(dataFolder, SETTINGS_FILE);
            // dbs is replaced before the file is read. If the read fails, the saved list is left
            // empty and tempDbs keeps its previous value.
            dbs = new Databases();

            if (File.Exists(fileConfig))
            {
                XmlSerializer xmlConfig = new XmlSerializer(dbs.GetType());
                StreamReader streamReader = null;
                try
                {
                    streamReader = new StreamReader(fileConfig);
                    dbs = (Databases)xmlConfig.Deserialize(streamReader);
                    // The pending list starts as a deep copy, so edits to it do not touch dbs.
                    this.tempDbs = (Databases)dbs.Clone();
                    this.Updated = false;
                }
                catch (IOException ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Load settings IO - " + ex.Message, CATEGORY);
                    // IO and XML format failures are traced and rethrown as ConfigurationFailed;
                    // other exception types pass through unchanged.
                    throw new WELBETRAException(WELBETRAError.ConfigurationFailed, ex);
                }
                catch (System.Xml.XmlException ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Load settings Format - " + ex.Message, CATEGORY);
                    throw new WELBETRAException(WELBETRAError.ConfigurationFailed, ex);
                }
                finally
                {
                    if (streamReader != null)
                    {
                        streamReader.Close();
                        streamReader.Dispose();
                    }
                }
            }
            else
            {
                // With no file, both lists start empty, and Write creates the file so the next
                // Read finds one.
                this.tempDbs = (Databases)dbs.Clone();
                this.Write();
            }
        }

        /// <summary>
        /// Save cached config to file.
        /// </summary>
        private void Write()
        {
            if (dbs != null)
            {
                StreamWriter sw = null;
                Exception writeError = null;
                try
                {
                    XmlSerializer xmlDecoder = new XmlSerializer(tempDbs.GetType());
                    // Opening a StreamWriter on a path overwrites any existing file.
                    sw = new StreamWriter(Path.Combine(dataFolder, SETTINGS_FILE));
                    xmlDecoder.Serialize(sw, this.tempDbs);

                    // The saved list becomes a fresh deep copy of the pending one, so later edits
                    // to tempDbs do not reach dbs.
                    dbs = (Databases)this.tempDbs.Clone();
                    this.Updated = false;

                    // Subscribers are notified only after a successful write. Any failure is
                    // traced and raised to the caller once the lists have been pruned.
                    this.OnSettingsChanged(new EventArgs());
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("error: Write() failed - {0}", ex.Message), Config.CATEGORY);
                    writeError = ex;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                        sw.Dispose();
                    }
                }
                // UpdateInfo catches its own exceptions, so it cannot replace writeError before
                // the error is rethrown below.
                UpdateInfo();
                if (writeError != null)
                    throw new WELBETRAException(WELBETRAError.ConfigurationFailed, writeError);
            }
        }

        /// <summary>
        /// Refresh settings upon MA Configuration changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_csLocalCache_SettingsChanged(object sender, SettingsEventArgs e)
        {
            // The cache's change event triggers the same pruning as the timer.
            UpdateInfo();
        }

        /// <summary>
        /// Reconfigure timer at 30 min intervals when successful and default 15 s when unsuccessful.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Any interval under 30 min (1,800,000 ms) is raised to 30 min on this tick; this
            // covers the starting 5 s and the 15 s retry. The update below can set it back to 15 s
            // if it fails.
            if (this.updateTimer.Interval < (30 * 60 * 1000))
            {
                // Disabling the timer before changing Interval and then re-enabling it restarts
                // the countdown from the new interval.
                this.updateTimer.Enabled = false;
                this.updateTimer.Interval = (30 * 60 * 1000);
                this.updateTimer.Enabled = true;
            }

            UpdateInfo();
        }

        /// <summary>
        /// Keep settings up-to-date. 
        /// </summary>
        private void UpdateInfo()
        {
            try
            {
                if (dbs != null)
                {
                    // Nothing is pruned when nothing is saved, so the cache is not queried then.
                    if (dbs.DatabaseList != null && dbs.DatabaseList.Length > 0)
                    {
                        // all is true so pending entries are not filtered out, and no statistics
                        // are fetched.
                        DatabaseInfo[] currentDBs = GetDatabases(true, false);
                        if (currentDBs != null)
                        {
                            // Starts with every saved guid and removes those the cache still
                            // reports; whatever remains is stale. For example, with A and B saved
                            // and A and C reported, guids ends as [B], and B is removed from both
                            // lists. GetDatabases skips read-only and BradaTro3 databases, so
                            // saved entries of those kinds are removed too.
                            List<Guid> guids = new List<Guid>();

                            foreach (DatabaseInfo di in dbs.DatabaseList)
                            {
                                guids.Add(di.StoreGuid);
                            }

                            foreach (DatabaseInfo di in dbs.DatabaseList)
                            {
                                foreach (DatabaseInfo dcdi in currentDBs)
                                {
                                    if (di.StoreGuid.Equals(dcdi.StoreGuid))
                                    {
                                        guids.Remove(di.StoreGuid);
                                        break;
                                    }
                                }
                            }

                            foreach (Guid g in guids)
                            {
                                dbs.Remove(g);
                                tempDbs.Remove(g);
                            }
                        }
                        else
                        {
                            dbs.DatabaseList = new DatabaseInfo[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure switches the timer to a 15 s retry, including the WELBETRAException
                // that GetDatabases throws for configuration errors. The next tick raises the
                // interval back to 30 min.
                this.updateTimer.Enabled = false;
                this.updateTimer.Interval = 15 * 1000;
                this.updateTimer.Enabled = true;
            }
        }

		#endregion

    }

    [System.Serializable]
    [System.Xml.Serialization.XmlRoot("Databases")]
    public class Databases : ICloneable 
    {
        private DatabaseInfo[] databaseInfoArray;
        /// <summary>
        /// Each entry is written as a Configuration element directly under the Databases root, with
        /// no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Configuration")]
        public DatabaseInfo[] DatabaseList
        {
            get { return this.databaseInfoArray; }
            set { this.databaseInfoArray = value; }
        }
        public Databases()
        {
            // Starts as an empty array, so a fresh instance serializes and clones without special
            // cases.
            this.databaseInfoArray = new DatabaseInfo[0];
        }

        /// <summary>
        ///  Contains
        /// </summary>
        /// <param name="dbGuid"></param>
        /// <returns></returns>
        public bool Contains(Guid dbGuid)
        {
            bool bContains = false;
            int x = 0;
            if (null != this.databaseInfoArray && databaseInfoArray.Length > 0)
            {
                // Linear scan that stops at the first entry whose StoreGuid matches. A null or
                // empty array returns false.
                do
                {
                    if (this.databaseInfoArray[x].StoreGuid.CompareTo(dbGuid) == 0)
                    {
                        bContains = true;
                    }
                    x++;
                }
                while (bContains == false && x < this.databaseInfoArray.Length);
            }

            return bContains;
        }

        /// <summary>
        /// Remove a database from a Databases instance
        /// </summary>
        /// <param name="dbGuid"></param>
        public void Remove(Guid dbGuid)
        {
            // Rebuilds the array without any entry whose guid matches. A null array becomes empty,
            // and an unknown guid yields a new array with the same entries.
            List<DatabaseInfo> dis = new List<DatabaseInfo>();
            if (databaseInfoArray != null)
            {
                foreach (DatabaseInfo di in databaseInfoArray)
                {
                    if (!di.StoreGuid.Equals(dbGuid))
                        dis.Add(di);
                }
            }
            this.databaseInfoArray = dis.ToArray();
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Each entry is cloned, so the copy's entries can be edited without affecting the
            // source; the copy's array has the same length as the source's.
            Databases dbs = new Databases();
            if (null != this.databaseInfoArray)
            {
                dbs.DatabaseList = new DatabaseInfo[this.databaseInfoArray.Length];
                for (int x = 0; x < this.databaseInfoArray.Length; x++)
                {
                    dbs.DatabaseList[x] = (DatabaseInfo)this.databaseInfoArray[x].Clone();
                }
            }

            return dbs;
        }
    }

    /// <summary>
    /// One database entry, both in the saved XML and in the lists returned to callers.
    /// XmlSerializer uses the public parameterless constructor.
    /// </summary>
    [System.Serializable]
    public class DatabaseInfo : ICloneable
    {

        private Guid storeGuid;
        private string storeType;
        private string storeName;
        private string location;
        /// <summary>
        /// Set by SetStoreActivity; Clone does not copy it.
        /// </summary>
        private string activity;
        /// <summary>
        /// Clone passes this same statistics object to the copy rather than duplicating it.
        /// </summary>
        private Store.Dal.Elements.DBStatistics dbStats;
        private DateTime from;
        private DateTime to;


        public string StoreType
        {
            get { return storeType; }
            set { storeType = value; }
        }

        public Guid StoreGuid
        {
            get { return storeGuid; }
            set { storeGuid = value; }
        }

        public string StoreName
        {
            get { return storeName; }
            set { this.storeName = value; }
        }

        public string Location
		{
			get {  return location; }
            set { this.location = value; }
		}

        public string Activity
        {
            get { return activity; }
            set { activity = value; }
        }

        public DateTime FromDate
        {
            get { return this.from;  }
            set { this.from = value; }
        }
        
        public DateTime ToDate
        {
            get { return this.to; }
            set { this.to = value; }
        }

        public Store.Dal.Elements.DBStatistics StoreStats
		{
            get { return this.dbStats; }
            set { this.dbStats = value; }
		}

        /// <summary>
        /// XMLSerialization constructor
        /// </summary>
        public DatabaseInfo()
        {
            //Empty, used for XMLSerializer
        }

        /// <summary>
        /// DatabaseInfo class constructor
        /// </summary>
        /// <param name="storeGuid"></param>
        /// <param name="storeType"></param>
        /// <param name="storeName"></param>
        /// <param name="location1"></param>
        /// <param name="location2"></param>
        /// <param name="dbStats"></param>
        public DatabaseInfo(Guid storeGuid, string storeType, string storeName, string location1, string location2, Store.Dal.Elements.DBStatistics dbStats)
        {
            this.storeGuid = storeGuid;
            this.storeType = storeType;
            this.storeName = storeName;
            // Joins the two location parts with a semicolon. For example, "Server: S" and
            // "Database: D" give "Server: S;Database: D", and two empty parts give ";". FromDate
            // and ToDate keep their DateTime default.
            this.location = string.Format("{0};{1}", location1, location2);
            this.dbStats = dbStats;
        }

        /// <summary>
        /// Clone an instance of this class.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The empty parts would produce ";", so location is then copied directly from the
            // source, along with the dates.
            DatabaseInfo di = new DatabaseInfo(storeGuid, storeType, storeName, string.Empty, string.Empty, dbStats);
            di.location = location;
            di.from = from;
            di.to = to;
            return di;
        }
    }


}
