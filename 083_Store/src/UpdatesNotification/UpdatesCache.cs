/*
 * Two expiring caches back the update notifications: one maps a database id to its latest
 * timestamp, the other maps a lowercased user id to that user's per-database timestamps. Writers
 * push values in through the Add overloads. On a user-cache miss, GetUserTimestamps queries each
 * database already in the database cache with a token hashed under the principal captured at
 * construction. It caches the result only when every database answered. Both read paths filter
 * against the databases listed in the configuration store, and the user path pads missing
 * databases with -1. A VSS writer listener refuses loading during shutdown and is stopped by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using BradaTro.CS;
using System.Diagnostics;
using LANDETRO.VSS;
using Store.Dal;
using Store.Exceptions;
using BradaTro.Ada.Security;
using System.Security.Principal;
using System.Threading;
using System.Configuration;
using BradaTro.Ada.Services;
using System.Linq;


namespace Store.UpdatesNotification
{
    internal sealed class UpdatesCache : IDisposable
    {
        #region Members
        private const string CATEGORY = "UpdatesCache";
        private Cache<string, List<DatabaseTimestamp>> userCache;
        private Cache<Guid, long> databaseCache;
        private CSLocalCache localCache;
        private VssWriterListener vssWriterListener;
        private DalEmailFactory emailDalFactory;
        private IPrincipal principal;
        private int transactionIdTimeframe;
        private int commandTimeout;
        private bool synchNonVisibleDatabases;
        #endregion

        #region Methods
        /// <summary>
        /// Ctor
        /// </summary>
        public UpdatesCache()
        {
            // Captured here and reused by GetTokens, so hashing runs under the identity that
            // created the cache rather than the current caller's identity.
            principal = Thread.CurrentPrincipal;

            // Create user cache.
            userCache = new Cache<string, List<DatabaseTimestamp>>("User");
            // A user entry lasts seven days after its last read or write. The database cache keeps
            // the configured default expiry.
            userCache.DefaultExpiry = new TimeSpan(7, 0, 0, 0);

            // Create database cache.
            databaseCache = new Cache<Guid, long>("Database");

            // Create VSS listener.
            vssWriterListener = new VssWriterListener("Updates.VSS", "LANDETRO.MailArchiver.Store");

            // Read settings.
            int.TryParse(ConfigurationManager.AppSettings["TransactionIDTimeframe"], out transactionIdTimeframe);
            // Missing, unparsable, zero or negative settings fall back to 30 and 120. Both values
            // are passed to the maintenance query in GetUserTimestamps.
            if (transactionIdTimeframe <= 0)
                transactionIdTimeframe = 30;

            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out commandTimeout);
            if (commandTimeout <= 0)
                commandTimeout = 120;

            // If the setting is absent or not a boolean, TryParse leaves false, so only visible
            // databases are reported for users.
            if (bool.TryParse(ConfigurationManager.AppSettings["SynchNonVisibleDBsInOC"], out synchNonVisibleDatabases))
                Trace.WriteLine("SynchNonVisibleDBsInOC is set to " + synchNonVisibleDatabases, CATEGORY);
        }

        /// <summary>
        /// Adds a list of UserTimestamps to cache.
        /// </summary>
        /// <param name="userTimestampList"></param>
        public void Add(List<UserTimestamp> userTimestampList)
        {
            // A null list adds nothing. Each item goes through the single-user Add, so a later
            // item for the same user and database replaces an earlier one.
            if (userTimestampList != null)
            {
                foreach (UserTimestamp timestamp in userTimestampList)
                    Add(timestamp.UserId, timestamp.DatabaseId, timestamp.Timestamp);
            }
        }

        /// <summary>
        /// Adds a UserTimestamps in cache.
        /// </summary>
        public void Add(string userId, Guid databaseId, long timestamp)
        {
            List<DatabaseTimestamp> timestamps;
            // On a hit, timestamps is the cached list itself, which is changed in place below.
            if (!userCache.TryGetValue(userId.ToLower(), out timestamps))
                timestamps = new List<DatabaseTimestamp>();

            DatabaseTimestamp databaseTimestamp = new DatabaseTimestamp(databaseId, timestamp);
            // Contains and Remove rely on DatabaseTimestamp equality by database id. Example:
            // [(A,5),(B,7)] plus (A,9) becomes [(B,7),(A,9)].
            if (timestamps.Contains(databaseTimestamp))
                timestamps.Remove(databaseTimestamp);
            timestamps.Add(databaseTimestamp);

            // Re-adding stores a fresh cache item, which restarts the seven-day expiry for this
            // user.
            userCache.Add(userId.ToLower(), timestamps);
        }

        /// <summary>
        /// Adds a DatabaseTimestamps in cache.
        /// </summary>
        public void Add(Guid databaseId, long timestamp)
        {
            // Replaces any existing value for the database and restarts its expiry.
            databaseCache.Add(databaseId, timestamp);
        }

        /// <summary>
        /// Returns a list of users in cache.
        /// </summary>
        public List<string> GetUsersList()
        {
            List<string> users = new List<string>();

            // Enumeration works on a snapshot, and building it refreshes each user's access time.
            foreach (KeyValuePair<string, List<DatabaseTimestamp>> user in userCache)
                users.Add(user.Key);

            return users;
        }

        /// <summary>
        /// Returns all DatabaseTimestamps for a particular user. Retrieving these timestamps from the DB if 
        /// not currently in cache.
        /// </summary>
        public List<DatabaseTimestamp> GetUserTimestamps(string userId)
        {
            List<DatabaseTimestamp> userTimestamps = new List<DatabaseTimestamp>();
            // A hit skips all database queries. The lookup key is lowercased, like the keys
            // written by Add.
            if (!userCache.TryGetValue(userId.ToLowerInvariant(), out userTimestamps))
            {
                Trace.WriteLine("DEBUG: GetUserTimestamps() - User not in cache", CATEGORY);

                userTimestamps = new List<DatabaseTimestamp>();

                bool addToCache = true;
                // Loading runs inside a VSS participation scope. If shutdown is under way, the
                // call fails with ShutdownInProgress before any database is touched.
                using (VssWriterListener.VssParticipation participation = vssWriterListener.CheckVssParticipation())
                {
                    if (participation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                        throw new UpdatesNotificationException(UpdatesNotificationError.ShutdownInProgress);

                    emailDalFactory = DalEmailFactory.CreateInstance();
                    // Only databases that already have a timestamp in the database cache are
                    // queried. A user loaded before any database timestamp was pushed therefore
                    // gets an empty list, which is then cached.
                    foreach (KeyValuePair<Guid, long> databasePair in databaseCache)
                    {
                        try
                        {
                            // Get database last update stamp.
                            IDalEmailProvider dalEmail = emailDalFactory.CreateConnection(databasePair.Key.ToString(), DataStoreOperation.Browse);
                            long timestamp = 0;
                            // The timestamp returned by reference is not used here; only the
                            // returned collection of user timestamps is copied.
                            UserTimestampCollection stampCollection = ((IDalMaintenance)dalEmail).Maintenance(ref timestamp, GetTokens(userId), transactionIdTimeframe, commandTimeout);

                            foreach (UserTimestamp timestampItem in stampCollection.Collection)
                                userTimestamps.Add(new DatabaseTimestamp(timestampItem.DatabaseId, timestampItem.Timestamp));
                        }
                        catch (Exception e)
                        {
                            // If a database cannot be queried, the partial list is still returned
                            // but not cached, so the next call queries every database again.
                            addToCache = false;
                            Trace.WriteLine(string.Format("warning: Unable to connect to {0}. Exception: {1}", databasePair.Key.ToString(), e.Message), CATEGORY);
                        }
                    }

                    if(addToCache)
                        userCache.Add(userId.ToLowerInvariant(), userTimestamps);
                }
            }

            List<DatabaseTimestamp> result = new List<DatabaseTimestamp>();
            // The result first holds the user's entries whose database is in the configuration
            // list, then a -1 entry for each listed database without one. Example: listed
            // databases [a, b] and user entries [(a,10),(c,3)] give [(a,10),(b,-1)].
            List<string> databases = GetCSDatabases(synchNonVisibleDatabases);

            List<Guid> addedDatabases = new List<Guid>();
            for (int i = 0; i < userTimestamps.Count; i++)
            {
                // Guid.ToString yields lowercase hex digits, which matches the lowercased
                // configuration ids.
                if (databases.Contains(userTimestamps[i].DatabaseId.ToString().ToLowerInvariant()))
                {
                    result.Add(userTimestamps[i]);
                    addedDatabases.Add(userTimestamps[i].DatabaseId);
                }
            }

            foreach (string guid in databases)
            {
                if (!addedDatabases.Contains(new Guid(guid)))
                    result.Add(new DatabaseTimestamp(new Guid(guid), -1));
            }

            return result;
        }

        /// <summary>
        /// Returns all DatabaseTimestamps currently in cache.
        /// </summary>
        public List<DatabaseTimestamp> GetDatabaseTimestamps()
        {
            // Only visible databases are listed here, so a cached database that is hidden or
            // missing from the configuration is left out.
            List<DatabaseTimestamp> timestamps = new List<DatabaseTimestamp>(databaseCache.Count);
            List<string> databases = GetCSDatabases(false);
            foreach (KeyValuePair<Guid, long> databasePair in databaseCache)
            {
                if(databases.Contains(databasePair.Key.ToString()))
                    timestamps.Add(new DatabaseTimestamp(databasePair.Key, databasePair.Value));
            }
            return timestamps;
        }

        /// <summary>
        /// Returns the timestamp for a particular database.
        /// </summary>
        public long GetDatabaseTimestamps(Guid databaseId)
        {
            long timestamp = 0;
            // Unlike the list form, this lookup is not filtered by the configuration store; -1
            // marks a database that is not cached.
            if (!databaseCache.TryGetValue(databaseId, out timestamp))
                timestamp = -1;
            return timestamp;
        }

        /// <summary>
        /// Retrieves avilable databases from config store.
        /// </summary>
        private List<string> GetCSDatabases(bool synchNonVisibleDBs)
        {
            List<string> result = new List<string>();
            Database[] ConfigStore = new Database[0];
            // The configuration cache is created on first use and reused by later calls.
            if (localCache == null)
                localCache = new CSLocalCache();
            try
            {
                ConfigStore = localCache.Store.Databases;
            }
            catch (BradaTro.Exceptions.ConfigurationException configEx)
            {
                Trace.WriteLine("warning: CSDatabases - " + configEx.Message, CATEGORY);
                // On a configuration error, the store from GetSafeStore is used instead, so
                // callers still receive a list.
                ConfigStore = localCache.GetSafeStore().Databases;
            }

            foreach (Database database in ConfigStore)
            {
                // Check visible.
                if (synchNonVisibleDBs || database.Visible)
                {
                    // Ids are lowercased so they compare equal to Guid.ToString output.
                    result.Add(database.Guid.ToLowerInvariant());
                }
            }
            return result;
        }

        /// <summary>
        /// Returns Ada Tokens for the User
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        private AdaToken[] GetTokens(string userGuid)
        {
            List<AdaToken> result = new List<AdaToken>();

            // A null or empty user id gives an empty token array without touching the principal.
            if (!string.IsNullOrEmpty(userGuid))
            {
                IPrincipal stashPrincipal = Thread.CurrentPrincipal;

                try
                {
                    // The thread principal is switched to the constructor's principal for the
                    // authentication call and restored in finally, even on failure.
                    Thread.CurrentPrincipal = this.principal;

                    //get token
                    AdaAuthentication authentication = AdaAuthentication.CreateInstance();

                    result.Add(authentication.HashString(userGuid));
                }
                catch (Exception e)
                {
                    // A failure is only logged. An empty array is then returned and passed on to
                    // the maintenance query.
                    Trace.WriteLine("error: GetTokens failed - " + e.Message, CATEGORY);
                }
                finally
                {
                    Thread.CurrentPrincipal = stashPrincipal;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the VSS listener is stopped; the two caches are left as they are.
            if (vssWriterListener != null)
                vssWriterListener.Stop();
        }
        #endregion
    }
}
