/*
 * A generic, name-labelled key/value store guards a dictionary of expiring entries with a
 * reader/writer lock and purges them on a timer. Each value sits in an Item that records its last
 * access time; reads refresh that time, so an entry expires only after going unread for its expiry
 * span. Add, GetItem, TryGetValue, Clear and GetEnumerator each take the lock with a 30-second
 * timeout, log a timeout through Trace and rethrow it. The constructor reads the cleanup interval
 * and default expiry from app settings and starts the timer, whose callback removes expired keys.
 * CacheEnum walks a key/value snapshot built by GetEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Configuration;
using System.Linq;

namespace Store.UpdatesNotification
{
    [Serializable]
    internal class Cache<TKey, TValue> : IEnumerable
    {
        #region Class item
        /// <summary>
        /// Wraps one cached value with its sliding-expiry data. A read-only item rejects assignment
        /// through Value, so its value can only change when a new Item is stored under the key.
        /// </summary>
        internal sealed class Item<T>
        {
            #region Members
            private DateTime lastAccessed;
            private T item;
            private bool readOnly;
            private TimeSpan expiry;
            #endregion

            #region Properties
            /// <summary>
            /// Gets/sets the value stored in the cache element.
            /// </summary>
            public T Value
            {
                // Reading counts as access: it moves lastAccessed to now, which pushes back
                // expiry.
                get
                {
                    lastAccessed = DateTime.Now;
                    return item;
                }
                set
                {
                    // Items built with the two-argument ctor are read-only and throw here.
                    // Cache.Add always uses that ctor.
                    if (readOnly)
                        throw new Exception("Item is marked as readonly");

                    lastAccessed = DateTime.Now;
                    item = value;
                }
            }
            #endregion

            #region Ctor
            /// <summary>
            /// Ctor
            /// </summary>
            /// <param name="item"></param>
            /// <param name="expiry"></param>
            public Item(T item, TimeSpan expiry)
            {
                lastAccessed = DateTime.Now;
                this.item = item;
                readOnly = true;
                this.expiry = expiry;
            }

            /// <summary>
            /// Ctor
            /// </summary>
            /// <param name="item"></param>
            /// <param name="expiry"></param>
            /// <param name="readWrite"></param>
            public Item(T item, TimeSpan expiry, bool readWrite)
            {
                lastAccessed = DateTime.Now;
                this.item = item;
                this.expiry = expiry;
                readOnly = !readWrite;
            }
            #endregion

            /// <summary>
            /// An item is expired when more than expiry has passed since the last access; a zero
            /// expiry never expires. Example: with a 30-minute expiry and last access at 10:00, at
            /// 10:31 now minus expiry is 10:01, which is later than 10:00, so the item is expired.
            /// At 10:20 it is 9:50, so the item is not expired.
            /// </summary>
            public bool IsExpired()
            {
                if (DateTime.Now.Subtract(expiry) > lastAccessed)
                    if (expiry.Duration().TotalSeconds != 0)
                        return true;
                return false;
            }
        }
        #endregion

        #region Members
        // Trace category.
        private const string CATEGORY = "Common.Cache";

        // Local locking mechanism for the cache.
        [NonSerialized]
        private ReaderWriterLock cacheLock;

        // Default value for item expiry in the cache.
        private TimeSpan expiryDefault;

        // Timeout value for aquiring locks.
        [NonSerialized]
        private TimeSpan cacheTimeout;

        // Timer for cache item expiration.
        [NonSerialized]
        private Timer cacheCleanup;

        // Contains the cache items.
        private Dictionary<TKey, Item<TValue>> cache;

        // Name of the cache set in the contructor.
        private readonly string cacheName;
        #endregion

        #region Properties
        /// <summary>
        /// Default expiry for cache items
        /// </summary>
        public TimeSpan DefaultExpiry { set { expiryDefault = value; } }

        public int Count
        {
            get { return cache.Count; }
        }
        #endregion

        #region Ctors
        // Default constructor.
        public Cache(string name)
        {
            cacheName = name;
            cache = new Dictionary<TKey, Item<TValue>>();
            cacheLock = new ReaderWriterLock();
            // This timeout applies to every lock acquisition in the class. A timeout surfaces as
            // an ApplicationException, which each catch block logs and rethrows.
            cacheTimeout = new TimeSpan(0, 0, 30);

            // Create the cleanup timer. Read from config file otherwise default to 30 minutes.
            int cleanupIntervalMinutes = 0;
            // A missing or non-numeric setting leaves 0. Zero gives 30 minutes, a negative value
            // is read as seconds and a positive one as minutes. For example, -45 gives 45 seconds
            // and 10 gives 10 minutes.
            int.TryParse(ConfigurationManager.AppSettings["CacheCleanupInterval"], out cleanupIntervalMinutes);
            TimeSpan cleanupInterval;
            if (cleanupIntervalMinutes == 0)
                cleanupInterval = new TimeSpan(0, 30, 0);
            else if (cleanupIntervalMinutes < 0)
                cleanupInterval = new TimeSpan(0, 0, Math.Abs(cleanupIntervalMinutes));
            else
                cleanupInterval = new TimeSpan(0, cleanupIntervalMinutes, 0);
            // The timer first fires after one interval and then every interval after that, calling
            // CleanupCallback on a thread-pool thread.
            cacheCleanup = new Timer(CleanupCallback, null, cleanupInterval, cleanupInterval);
            // TotalMinutes is logged, so a 45-second interval shows as 0.75 minutes.
            LogInfo(string.Format("Cache cleanup interval is set to {0} minutes.", cleanupInterval.TotalMinutes));

            // Create expiry timespan. Read from config file otherwise default to 30 minutes.
            int itemExpiryMinutes = 0;
            // This follows the same rules as the cleanup interval: 0 or unparsable gives 30
            // minutes, negative means seconds, positive means minutes. The result is used by Add
            // calls without validFor, and DefaultExpiry can overwrite it later.
            int.TryParse(ConfigurationManager.AppSettings["CacheItemExpiry"], out itemExpiryMinutes);
            TimeSpan itemExpiry;
            if (itemExpiryMinutes == 0)
                itemExpiry = new TimeSpan(0, 30, 0);
            else if (itemExpiryMinutes < 0)
                itemExpiry = new TimeSpan(0, 0, Math.Abs(itemExpiryMinutes));
            else
                itemExpiry = new TimeSpan(0, itemExpiryMinutes, 0);
            expiryDefault = itemExpiry;
            LogInfo(string.Format("Cache default item expiry is set to {0} minutes.", expiryDefault.TotalMinutes));
        }
        #endregion

        #region Methods
        private void LogInfo(string message)
        {
            Trace.WriteLine(string.Format("[{0}]: {1}", cacheName, message), CATEGORY);
        }

        private void LogError(string message)
        {
            Trace.WriteLine(string.Format("error: [{0}]: {1}", cacheName, message), CATEGORY);
        }

        /// <summary>
        /// Removes any expired items from the cache.
        /// </summary>
        /// <param name="state"></param>
        private void CleanupCallback(object state)
        {
            LogInfo("Cache cleanup.");

            try
            {
                // Expired keys are gathered first and removed afterwards, because a Dictionary
                // cannot be modified while it is being enumerated.
                List<TKey> removeList = new List<TKey>();

                // Enter reader lock.
                cacheLock.AcquireReaderLock(cacheTimeout);
                // The scan calls IsExpired, which reads lastAccessed directly rather than through
                // Value, so checking an entry does not refresh it.
                try
                {
                    // Check which items to remove.
                    foreach (KeyValuePair<TKey, Item<TValue>> pair in cache)
                        if (pair.Value.IsExpired())
                            removeList.Add(pair.Key);

                    // Upgrade to writer lock to remove the items.
                    LockCookie cookie = cacheLock.UpgradeToWriterLock(cacheTimeout);
                    try
                    {
                        // The upgraded writer lock is held only for the removals and logging.
                        // DowngradeFromWriterLock in the finally block restores the reader lock so
                        // the outer finally can release it.
                        foreach (TKey key in removeList)
                            cache.Remove(key);

                        if (removeList.Count > 0)
                        {
                            LogInfo(string.Format("Removed {0} items from cache.", removeList.Count));

                            if (cache.Count == 0)
                                LogInfo("Cache is now empty.");
                        }
                    }
                    finally
                    {
                        // Downgrade to reader lock.
                        cacheLock.DowngradeFromWriterLock(ref cookie);
                    }
                }
                finally
                {
                    // Release reader lock.
                    cacheLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("Cleanup() Failed to aquire lock. " + timeout.Message);
                throw;
            }
        }

        /// <summary>
        /// Add an item to the cache.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // Uses expiryDefault, which is 30 minutes unless set by configuration or through
            // DefaultExpiry.
            Add(key, value, expiryDefault);
        }

        /// <summary>
        /// Add an item to the cache.
        /// </summary>
        public void Add(TKey key, TValue value, TimeSpan validFor)
        {
            try
            {
                cacheLock.AcquireWriterLock(cacheTimeout);
                try
                {
                    // An existing key gets a fresh read-only Item, so replacing a value also
                    // resets its access time and applies the new validFor.
                    if (cache.ContainsKey(key))
                    {
                        cache.Remove(key);
                        cache[key] = new Item<TValue>(value, validFor);
                    }
                    else
                        cache.Add(key, new Item<TValue>(value, validFor));
                }
                finally
                {
                    cacheLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("Add() Failed to aquire writer lock. " + timeout.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns an item from the cache.
        /// </summary>
        public TValue GetItem(TKey key)
        {
            try
            {
                cacheLock.AcquireReaderLock(cacheTimeout);
                try
                {
                    // A missing key makes the dictionary indexer throw KeyNotFoundException. That
                    // is not an ApplicationException, so it passes out without being logged;
                    // TryGetValue avoids this.
                    return cache[key].Value;
                }
                finally
                {
                    cacheLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("GetItem() Failed to aquire reader lock. " + timeout.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes all objects in cache.
        /// </summary>
        public void Clear()
        {
            try
            {
                cacheLock.AcquireWriterLock(cacheTimeout);
                try
                {
                    cache.Clear();
                }
                finally
                {
                    cacheLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("Clear() Failed to aquire writer lock. " + timeout.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns whether the key exsits within the cache.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            try
            {
                cacheLock.AcquireReaderLock(cacheTimeout);
                try
                {
                    // A hit refreshes the entry's last access time.
                    Item<TValue> item;
                    bool result = cache.TryGetValue(key, out item);
                    if (result)
                    {
                        value = item.Value;
                    }
                    else
                    {
                        // On a miss, value is default(TValue), such as 0 for long or null for a
                        // list, and false is returned.
                        value = default(TValue);
                    }
                    return result;
                }
                finally
                {
                    cacheLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("TryGetValue() Failed to aquire reader lock. " + timeout.Message);
                throw;
            }
        }

        // Return Enumerator object
        public IEnumerator GetEnumerator()
        {
            // The keys and values are copied into arrays under the reader lock so callers
            // enumerate a snapshot and the dictionary is not held. Reading each Value also
            // refreshes every entry's access time.
            try
            {
                cacheLock.AcquireReaderLock(cacheTimeout);
                try
                {
                    // Both arrays are sized from the dictionary under the same lock, so their
                    // lengths match the entries enumerated below.
                    TKey[] keys = new TKey[cache.Keys.Count];
                    TValue[] values = new TValue[cache.Values.Count];
                    int i = 0;
                    foreach (KeyValuePair<TKey, Item<TValue>> kvp in cache)
                    {
                        keys[i] = kvp.Key;
                        values[i] = kvp.Value.Value;
                        i++;
                    }
                    // The enumerator holds only these arrays, so it does not see later changes to
                    // the cache.
                    return new CacheEnum<TKey, TValue>(keys, values);
                }
                finally
                {
                    cacheLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException timeout)
            {
                LogError("GetEnumerator() Failed to aquire reader lock. " + timeout.Message);
                throw;
            }
        }
        #endregion
    }

    #region Enumerator

    // Generic Enumerator
    public sealed class CacheEnum<TKey, TValue> : IEnumerator
    {
        #region Members
        private TKey[] keys;
        private TValue[] values;
        /// <summary>
        /// This index into keys and values is -1 before the first element.
        /// </summary>
        private int position;
        #endregion

        #region Properties
        public object Current
        {
            get
            {
                // Valid only after MoveNext has returned true. Each read builds a new pair from
                // the two parallel arrays at the same index.
                return new KeyValuePair<TKey, TValue>(keys[position], values[position]);
            }
        }
        #endregion

        #region Ctor
        internal CacheEnum(TKey[] keys, TValue[] values)
        {
            this.keys = keys;
            this.values = values;
            this.position = -1;
        }
        #endregion

        #region Methods
        public bool MoveNext()
        {
            position++;
            // keys and values have the same length, so checking keys alone bounds both arrays.
            return (position < keys.Length);
        }

        public void Reset()
        {
            // Rewinds over the same snapshot; it does not read the cache again.
            position = -1;
        }
        #endregion
    }
    #endregion
}
