/*
 * A remotable singleton exposes the update-notification caches: clients read per-database and
 * per-user timestamps, and callers in the System role push new timestamps in. Each call forwards
 * to one UpdatesCache created in the constructor and logs to Trace under the Updates category. Any
 * failure is wrapped in an UpdatesNotificationException: DataRetrievalFailed for reads,
 * DataUpdateFailed for writes. Init and UnInit form the component lifecycle; UnInit disposes the
 * cache, which stops its VSS listener.
 */
using System;
using System.Collections.Generic;
using ML.Remoting;
using System.Diagnostics;
using System.Security.Permissions;
using Store.Exceptions;

namespace Store.UpdatesNotification
{
    /// <summary>
    /// Provides support for MailArchiver Outlook client.
    /// </summary>
    public sealed class Updates : MarshalByRefObject, IRemotingComponent
    {
        private const string CATEGORY = "Updates";
        #region Singleton and accessors
        //singleton instance
        private static Updates INSTANCE = null;
        private static readonly object INSTANCE_LOCK = new object();

        // Private instance of the cache manager object.
        private UpdatesCache cache;
        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public Updates()
        {
            Trace.WriteLine("Ctor Updates.", CATEGORY);
            // Every construction, including one made by the remoting host, replaces the static
            // instance. CreateInstance then returns that object rather than creating another.
            INSTANCE = this;
            cache = new UpdatesCache();
        }

        /// <summary>
        /// Returns timestamp for a database.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <returns></returns>
        public long GetDatabaseTimestamp(Guid databaseId)
        {
            try
            {
                // UpdatesCache returns -1 for a database it does not hold. The value is passed to
                // the caller unchanged as the not-cached marker.
                long result = cache.GetDatabaseTimestamps(databaseId);
                if (result < 0)
                    Trace.WriteLine(string.Format("Timestamp for [{0}] is not in cache.", databaseId.ToString()), CATEGORY);
                else
                    Trace.WriteLine(string.Format("Timestamp for [{0}] in cache. Value = {1}", databaseId.ToString(), result), CATEGORY);
                return result;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: GetDatabaseTimestamp failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataRetrievalFailed, exception);
            }
        }

        /// <summary>
        /// Returns collection of DatabaseTimestamps.
        /// </summary>
        /// <returns></returns>
        public TimestampCollection GetDatabaseTimestamps()
        {
            try
            {
                // Only cached databases that are visible in the configuration store are included.
                TimestampCollection result = new TimestampCollection(cache.GetDatabaseTimestamps());
                Trace.WriteLine(string.Format("Found {0} databases in cache.", result.Count), CATEGORY);
                return result;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: GetDatabaseTimestamps failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataRetrievalFailed, exception);
            }
        }

        /// <summary>
        /// Returns collection of UserTimestamps for particular user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public TimestampCollection GetUserTimestamps(string userId)
        {
            try
            {
                // Starts as the shared Empty instance, which is what a caller without access to
                // userId receives.
                TimestampCollection result = TimestampCollection.Empty;
                string username;
                // Access is granted to full-access, search-service and system principals, to the
                // user itself, and to the user's superiors. username is filled in on both the
                // allowed and the denied path, so the log lines below can use it.
                if (AdaHelper.CanAccessUser(userId, out username))
                {
                    // On a cache miss, UpdatesCache loads the user's timestamps from the
                    // databases. It also adds a -1 entry for each configured database that has no
                    // data.
                    result = new TimestampCollection(cache.GetUserTimestamps(userId));

                    Trace.WriteLine(
                        string.Format(
                            "Found {0} timsestamps for {1} [{2}] in cache.",
                            result.Count, userId, username), CATEGORY);

                    for (int i = 0; i < result.Count; i++)
                        Trace.WriteLine(
                            string.Format(
                                "  DB: {0}, Timestamp: {1}", result.Collection[i].DatabaseId, result.Collection[i].Timestamp), CATEGORY);
                }
                else
                {
                    Trace.WriteLine("Current user does not have access to " + username, CATEGORY);
                }
                return result;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: GetUserTimestamps failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataRetrievalFailed, exception);
            }
        }

        /// <summary>
        /// Updates DatabaseTimestamp in cache.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void UpdateDatabaseTimestamp(DatabaseTimestamp timestamp)
        {
            try
            {
                // Overwrites any timestamp already held for the database and restarts its expiry.
                cache.Add(timestamp.DatabaseId, timestamp.Timestamp);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: UpdateDatabaseTimestamp failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataUpdateFailed, exception);
            }
        }

        /// <summary>
        /// Updates UserTimestamp in cache.
        /// </summary>
       [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void UpdateUserTimestamp(UserTimestamp timestamp)
        {
            try
            {
                // Replaces this user's entry for the same database, because DatabaseTimestamp
                // equality compares only the database id.
                cache.Add(timestamp.UserId, timestamp.DatabaseId, timestamp.Timestamp);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: UpdateUserTimestamp failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataUpdateFailed, exception);
            }
        }

        /// <summary>
        /// Updates UserTimestamps in cache.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void UpdateUserTimestamps(UserTimestampCollection timestamps)
        {
            try
            {
                // UpdatesCache.Add skips a null Collection. A null timestamps argument fails here
                // instead and is reported as DataUpdateFailed.
                cache.Add(timestamps.Collection);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: UpdateUserTimestamps failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataUpdateFailed, exception);
            }
        }

        /// <summary>
        /// Returns list of users in cache.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public List<string> GetUsersInCache()
        {
            try
            {
                // Returns the lowercased user keys currently cached, read from a snapshot of the
                // user cache.
                return cache.GetUsersList();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("error: GetUsersInCache failed - " + exception.Message, CATEGORY);
                throw new UpdatesNotificationException(UpdatesNotificationError.DataRetrievalFailed, exception);
            }
        }

        /// <summary>
        /// Returns an sigleton instance of the class
        /// </summary>
        public static Updates CreateInstance()
        {
            // The instance is created lazily under INSTANCE_LOCK, so concurrent first calls
            // produce a single object.
            lock (INSTANCE_LOCK)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new Updates();
                }
            }
            return INSTANCE;
        }

        public override string ToString()
        {
            return "Store.UpdatesNotification version 3";
        }

        //make sure we don't go out of process at any time
        public override object InitializeLifetimeService()
        {
            // A null lifetime lease means the remoting infrastructure never expires this object's
            // lease.
            return null;
        }

        public bool Init(string ConfigDir)
        {
            Trace.WriteLine("Init.", CATEGORY);
            // ConfigDir is not used. Init always reports success because the cache is already
            // built in the constructor.
            return true;
        }

        public void UnInit()
        {
            Trace.WriteLine("Uninit", CATEGORY);
            // Dispose only stops the VSS writer listener; cached data stays in memory.
            if (cache != null)
                cache.Dispose();
        }
    }
}
