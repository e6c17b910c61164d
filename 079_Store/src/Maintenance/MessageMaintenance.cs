/*
 * Runs regular and daily database maintenance for message stores, loading one data access factory
 * per message type by reflection and caching it in a shared dictionary. PerformMaintenance and
 * PerformDailyMaintenance look up the factory under a reader lock, and upgrade to a writer lock to
 * add one loaded from disk. A timer removes entries whose last-use time is older than the
 * configured lifetime. Regular maintenance can update threads, then sends hashed tokens of cached
 * users to the data layer and pushes the returned timestamps to the updates notification service.
 * Settings come from an XML loader for the config directory and from app settings, and
 * non-positive values fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using System.Threading;
using System.Configuration;


using Store.Maintenance.Base;
using Store.Dal;
using Store.Exceptions;
using Store.UpdatesNotification;
using BradaTro.Ada.Security;
using BradaTro.CS;

namespace Store.Maintenance
{
    #region Message maintenance class

    /// <summary>
    /// The factory cache, its lock and the housekeeping timer belong to each instance, so cached
    /// factories are shared only among calls on the same object.
    /// </summary>
    internal class MessageMaintenance: IMaintenance
    {
        /// <summary>
        /// Category tag passed with every Trace.WriteLine in this class.
        /// </summary>
        private const string CATEGORY = "EmailMessageMaintenance";

        private const int DEFAULT_BATCH_SIZE = 250;

        /// <summary>
        /// Keyed by message type. Each entry holds the factory and the time it was created or last
        /// fetched, which the housekeeping handler compares with the lifetime; reads happen under
        /// the reader lock and changes under the writer lock.
        /// </summary>
        private Dictionary<MessageType, FactoryInfo> dalFactoryCache;
        private Updates updatesNotification;
        private System.Timers.Timer houseKeepingTimer;
        /// <summary>
        /// Guards dalFactoryCache; every acquire uses a 5000 ms timeout, and ReaderWriterLock
        /// signals a timeout with ApplicationException, which the callers catch.
        /// </summary>
        private ReaderWriterLock rwlCache;
        /// <summary>
        /// Factory registrations from configuration, matched against the message type name without
        /// regard to case; the first match wins.
        /// </summary>
        private DalFactory[] factories;

        /// <summary>
        /// Passed to the data layer as whole seconds, since the double is cast to int (30.9 becomes
        /// 30).
        /// </summary>
        private TimeSpan commandTimeout;
        /// <summary>
        /// Minutes a cached factory may go unused before housekeeping removes it.
        /// </summary>
        private int cacheObjectLifeTime;
        private int uploadBatchSize;
		/// <summary>
		/// Minutes, passed on to the data layer's timestamp maintenance call.
		/// </summary>
		private int transactionIdTimeframe;

        /// <summary>
        /// Turns on the thread update step in PerformMaintenance; stays false when the setting is
        /// missing or not a valid boolean, because TryParse then yields false.
        /// </summary>
        private bool threadMaintenance;

        #region Constructor

        public MessageMaintenance(string configDir)
        {
            rwlCache = new ReaderWriterLock();

            // Notification service client used later to read and push database and user
            // timestamps.
            updatesNotification = Updates.CreateInstance();

            //
            // Caching the factories to conserv connection resources on the RDBMS...
            //
            dalFactoryCache = new Dictionary<MessageType, FactoryInfo>();

            MsgSettingsLoader xmlConfig = new MsgSettingsLoader(configDir);

            //
            // Connection settings
            //
            commandTimeout = TimeSpan.FromSeconds(xmlConfig.EmailMaintenanceSettings.CommandTimeout);

            //
            // Configuration settings
            //
            uploadBatchSize = xmlConfig.EmailMaintenanceSettings.UploadBatchSize;
            factories = xmlConfig.EmailMaintenanceSettings.DalFactories;

            Trace.WriteLine("Found " + factories.Length + " registered data access layer factories", CATEGORY);

            //
            // Cache house keeping
            //
            houseKeepingTimer = new System.Timers.Timer();
            // System.Timers.Timer raises Elapsed on a thread pool thread, which is why the handler
            // takes the writer lock before touching the cache.
            houseKeepingTimer.Elapsed += new ElapsedEventHandler(Event_houseKeepingTimer_Elapsed);

            int interval;
            try
            {
                // The setting is in minutes; if it is missing or not a number, TryParse leaves 0.
                int.TryParse(ConfigurationManager.AppSettings["DalCacheHouseKeeping"], out interval);

                // Converts minutes to milliseconds, for example 10 becomes 600000.
                interval = interval * 1000 * 60;
            }
            catch(Exception)
            {
                interval = 0;
            }
            // Zero or negative falls back to 5 minutes, that is 300000 ms.
            if(interval <= 0)
            {
                interval = 5 * 1000 * 60;
                houseKeepingTimer.Interval = interval;
            }
            else
            {
                houseKeepingTimer.Interval = interval;
            }
            // Starts the timer now; with the default AutoReset it fires again after every
            // interval.
            houseKeepingTimer.Enabled = true;

            try
            {
                // Lifetime in minutes; a missing or invalid value leaves 0 and becomes 30 below.
                int.TryParse(ConfigurationManager.AppSettings["DalCacheLifetime"], out cacheObjectLifeTime);
            }
            catch(Exception)
            {
                cacheObjectLifeTime = 0;
            }
            if(cacheObjectLifeTime <= 0)
            {
                cacheObjectLifeTime = 30;
            }

            // The interval goes back to minutes for the log, for example 300000 / 1000 / 60 = 5.
            Trace.WriteLine(string.Format("Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes, command timeout = {2} seconds",
                interval / 1000 / 60, cacheObjectLifeTime, commandTimeout.TotalSeconds), CATEGORY);

            //
            // database thread table maintenance support for AD
            //
            bool.TryParse(ConfigurationManager.AppSettings["Maintenance"], out threadMaintenance);
            if (threadMaintenance) Trace.WriteLine("Thread maintenance is turned ON.", CATEGORY);
			
			//
            // Setting for the timeframe of transaction ID validity
			//
			int.TryParse(ConfigurationManager.AppSettings["TransactionIDTimeframe"], out transactionIdTimeframe);
			if(transactionIdTimeframe <= 0) {
                transactionIdTimeframe = 30;
            }
			Trace.WriteLine(string.Format("Transaction ID timeframe: {0} minutes", transactionIdTimeframe), CATEGORY);
        }

        #endregion

        #region cache housekeeping

        /// <summary>
        /// Collects the expired keys first and removes them afterwards, because changing a
        /// Dictionary while enumerating it throws InvalidOperationException. An
        /// ApplicationException from the lock is swallowed, so expired entries just stay until the
        /// next tick.
        /// </summary>
        private void Event_houseKeepingTimer_Elapsed(
                        object sender, ElapsedEventArgs e)
        {
            Trace.WriteLine("Cache house keeping", CATEGORY);

            List<MessageType> removeFromCache = new List<MessageType>();

            // Cutoff time: with a 30 minute lifetime at 10:00, entries whose Age is before 9:30
            // are removed.
            DateTime expired = DateTime.Now.AddMinutes(-1 * cacheObjectLifeTime);

            try
            {
                try
                {
                    rwlCache.AcquireWriterLock(5000);

                    foreach(KeyValuePair<MessageType, FactoryInfo> kvp in dalFactoryCache)
                    {
                        if(kvp.Value.Age < expired)
                        {
                            removeFromCache.Add(kvp.Key);
                        }
                    }
                    foreach(MessageType key in removeFromCache)
                    {
                        Trace.WriteLine(string.Format("Removing provider for {0} from cache.", key.ToString()), CATEGORY);
                        dalFactoryCache.Remove(key);
                    }
                }
                finally
                {
                    rwlCache.ReleaseWriterLock();
                }
            }
            catch(ApplicationException)
            {
                // ignore, we'll catch it next iteration if this is a permanent condition
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Hashes each user GUID string into a token. An entry whose hashing throws is logged and
        /// skipped, so the array can be shorter than the input; a null or empty list gives an empty
        /// array.
        /// </summary>
        private AdaToken[] GetTokens(List<string> userGuids)
        {
            List<AdaToken> result = new List<AdaToken>();

            if ((null != userGuids) && (userGuids.Count > 0))
            {
                AdaAuthentication authentication = AdaAuthentication.CreateInstance();

                foreach (string userGuid in userGuids)
                {
                    try
                    {
                        result.Add(authentication.HashString(userGuid));
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error: GetTokens failed - " + e.Message, CATEGORY);
                    }
                }
            }

            return result.ToArray();

        }

        #endregion

        #region IMaintenance Members

        /// <summary>
        /// Display name that reports this maintenance task.
        /// </summary>
        public string Description
        {
            get { return "Email maintenance"; }
        }

        /// <summary>
        /// Resolves the factory for the message type, opens a maintenance connection for the
        /// database and runs the daily cleanup. Any failure, including a lock timeout, is logged
        /// and rethrown wrapped in a MaintenanceException.
        /// </summary>
        public void PerformDailyMaintenance(MessageType msgType, string dbGuid)
        {
            try
            {
                IDalFactory dalFactory;

                try
                {
                    rwlCache.AcquireReaderLock(5000);

                    FactoryInfo l_factoryInfo;
                    // A cache hit refreshes Age, so a factory that is still being used is not
                    // removed by housekeeping.
                    if(dalFactoryCache.TryGetValue(msgType, out l_factoryInfo))
                    {
                        Trace.WriteLine(">Processing daily maintenance: Getting factory for " + msgType.ToString() + 
                                                    " from cache for " + dbGuid + ".", CATEGORY);

                        dalFactory = l_factoryInfo.DalFactory;
                        l_factoryInfo.Age = DateTime.Now;
                    }
                    else
                    {
                        string assemblyName = string.Empty;
                        string objectName = string.Empty;
                        // Both sides are lowercased, so a registration typed "Email" matches a
                        // message type named "email".
                        string type = msgType.ToString().ToLower();

                        for (int i = 0; i < factories.Length; i++)
                        {
                            if (factories[i].Type.ToLower().CompareTo(type) == 0)
                            {
                                assemblyName = factories[i].AssemblyName;
                                objectName = factories[i].ObjectName;
                                break;
                            }
                        }

                        // Loads the assembly from the path given in the matching registration.
                        Assembly a = Assembly.LoadFrom(assemblyName);

                        Type t = a.GetType(objectName);

                        if (null != t)
                        {
                            Trace.WriteLine(">Processing daily maintenance: Loading factory for " + msgType.ToString() + 
                                                        " from disk for " + dbGuid + ".", CATEGORY);

                            // The factory type must expose a public static CreateInstance taking
                            // no arguments; invoking it with a null target calls it as a static
                            // method.
                            MethodInfo m = t.GetMethod("CreateInstance");

                            dalFactory = (IDalFactory)m.Invoke(null, null);

                            // Upgrades to a writer lock only for the insert. The downgrade
                            // restores the reader lock, so the ReleaseReaderLock in the finally
                            // block still matches.
                            LockCookie lockCookie = rwlCache.UpgradeToWriterLock(5000);
                            try
                            {
                                dalFactoryCache.Add(msgType, new FactoryInfo(dalFactory));
                            }
                            finally
                            {
                                rwlCache.DowngradeFromWriterLock(ref lockCookie);
                            }
                        }
                        else
                        {
                            // The named type was not found in the loaded assembly.
                            throw new MaintenanceException(MaintenanceError.MaintenanceFailed, new Exception("Failed to load object " + 
                                objectName + " from assembly " + assemblyName));
                        }
                    }
                }
                finally
                {
                    rwlCache.ReleaseReaderLock();
                }

                // Runs after the reader lock is released, so the database work does not hold up
                // housekeeping.
                IDalMaintenance maintenance = dalFactory.CreateConnectionForMaintenence(dbGuid);

                //
                // do it
                //

                Trace.WriteLine("   Cleaning up bodies", CATEGORY);
                // Daily cleanup with the command timeout in whole seconds.
                maintenance.DailyMaintenance((int)commandTimeout.TotalSeconds);

                Trace.WriteLine("<Processed daily maintenance.", CATEGORY);
            }
            catch (Exception e)
            {
                Trace.WriteLine("warning: Processing daily maintenance failed - " + e.Message, CATEGORY);

                throw new MaintenanceException(MaintenanceError.MaintenanceFailed, e);
            }
        }

        /// <summary>
        /// Same factory lookup as the daily path, but lock timeouts are only logged, not rethrown.
        /// The thread step and the notification step each catch their own data layer errors, so a
        /// failure in one still lets the other run.
        /// </summary>
        public void PerformMaintenance(MessageType msgType, string dbGuid)
        {
            try
            {
                try
                {
                    try
                    {
                        rwlCache.AcquireReaderLock(5000);

                        IDalFactory dalFactory;

                        FactoryInfo l_factoryInfo;
                        if (dalFactoryCache.TryGetValue(msgType, out l_factoryInfo))
                        {
                            Trace.WriteLine(">Processing: Getting factory for " + msgType.ToString() +
                                                        " from cache for " + dbGuid + ".", CATEGORY);

                            dalFactory = l_factoryInfo.DalFactory;
                            l_factoryInfo.Age = DateTime.Now;
                        }
                        else
                        {
                            string assemblyName = string.Empty;
                            string objectName = string.Empty;
                            string type = msgType.ToString().ToLower();

                            for (int i = 0; i < factories.Length; i++)
                            {
                                if (factories[i].Type.ToLower().CompareTo(type) == 0)
                                {
                                    assemblyName = factories[i].AssemblyName;
                                    objectName = factories[i].ObjectName;
                                    break;
                                }
                            }

                            Assembly a = Assembly.LoadFrom(assemblyName);

                            Type t = a.GetType(objectName);

                            if (null != t)
                            {
                                Trace.WriteLine(">Processing: Loading factory for " + msgType.ToString() +
                                                            " from disk for " + dbGuid + ".", CATEGORY);

                                MethodInfo m = t.GetMethod("CreateInstance");

                                dalFactory = (IDalFactory)m.Invoke(null, null);

                                //
                                // most likely to happen if not written to where we expect.  Anyway, don't care much
                                //
                                try
                                {
                                    // If the upgrade fails, the freshly created factory is still
                                    // used for this call but not cached, so the next call loads it
                                    // from disk again.
                                    LockCookie lockCookie = rwlCache.UpgradeToWriterLock(5000);
                                    try
                                    {
                                        dalFactoryCache.Add(msgType, new FactoryInfo(dalFactory));
                                    }
                                    finally
                                    {
                                        rwlCache.DowngradeFromWriterLock(ref lockCookie);
                                    }
                                }
                                catch (ApplicationException e)
                                {
                                    Trace.WriteLine("Upgrade/Downgrade of reader/writer lock failed. - " + 
                                                                                e.Message, CATEGORY);
                                }
                            }
                            else
                            {
                                throw new MaintenanceException(MaintenanceError.MaintenanceFailed, new Exception("Failed to load object " +
                                                                objectName + " from assembly " + assemblyName));
                            }
                        }

                        // Here the connection and both maintenance steps run while the reader lock
                        // is held, so a housekeeping tick waits up to 5 seconds for them and
                        // otherwise skips its run.
                        IDalMaintenance maintenance = dalFactory.CreateConnectionForMaintenence(dbGuid);

                        //
                        // do it
                        //
                        if (threadMaintenance)
                        {
                            try
                            {
                                Trace.WriteLine("   Updating threads", CATEGORY);
                                // A DalException here is logged and the notification step still
                                // runs.
                                maintenance.Maintenance((int)commandTimeout.TotalSeconds);
                            }
                            catch (DalException e)
                            {
                                Trace.WriteLine("error: Processing of update threads failed - " + e.Message, CATEGORY);
                            }
                        }

                        try
                        {
                            Trace.WriteLine("   Updating UpdatesNotification", CATEGORY);

                            // dbGuid must be in Guid format; a FormatException reaches the general
                            // catch and is wrapped in a MaintenanceException.
                            Guid dbId = new Guid(dbGuid);

                            // Passed by ref so the data layer can move the timestamp forward; the
                            // new value is what gets pushed back below.
                            long lastTimestamp = updatesNotification.GetDatabaseTimestamp(dbId);

                            List<string> users = updatesNotification.GetUsersInCache();

                            UserTimestampCollection userTimestampList
                            = maintenance.Maintenance(ref lastTimestamp, GetTokens(users), transactionIdTimeframe, (int)commandTimeout.TotalSeconds);

                            // A null result means there is nothing to push to the notification
                            // service.
                            if (null != userTimestampList)
                            {
                                //
                                // we need to update the updates notification server
                                //
                                updatesNotification.UpdateDatabaseTimestamp(new DatabaseTimestamp(dbId, lastTimestamp));
                                updatesNotification.UpdateUserTimestamps(userTimestampList);
                            }
                        }
                        catch (DalException e)
                        {
                            Trace.WriteLine("error: Update of UpdatesNotification failed (de) - " + e.Message, CATEGORY);
                        }
                        catch (UpdatesNotificationException e)
                        {
                            Trace.WriteLine("error: Update of UpdatesNotification failed (une) - " + e.Message, CATEGORY);
                        }

                        Trace.WriteLine("<Processed.", CATEGORY);
                    }
                    catch (ApplicationException e)
                    {
                        Trace.WriteLine("Cannot acquire reader/writer lock - " + e.Message, CATEGORY);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("warning: Processing failed - " + e.Message, CATEGORY);

                        throw new MaintenanceException(MaintenanceError.MaintenanceFailed, e);
                    }
                }
                finally
                {
                    // Released in finally; an ApplicationException from the release is caught and
                    // logged by the outer handler.
                    rwlCache.ReleaseReaderLock();
                }
            }
            catch(ApplicationException e)
            {
                Trace.WriteLine("Release of reader/writer lock failed - " + e.Message, CATEGORY);
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a cached factory with the time it was last created or fetched.
    /// </summary>
    internal class FactoryInfo
    {
        private IDalFactory dalFactory;
        private DateTime age;

        public IDalFactory DalFactory
        {
            get { return dalFactory; }
        }
        /// <summary>
        /// Writable so that cache hits can refresh it, and read by housekeeping to decide when to
        /// remove the entry.
        /// </summary>
        public DateTime Age
        {
            get { return age; }
            set { age = value; }
        }
        /// <summary>
        /// Age starts at creation time, so a new entry lasts one full lifetime before it can be
        /// removed.
        /// </summary>
        public FactoryInfo(IDalFactory dalFactory)
        {
            age = DateTime.Now;
            this.dalFactory = dalFactory;
        }
    }
    #endregion
}
