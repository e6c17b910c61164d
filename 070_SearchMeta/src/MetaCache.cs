/*
 * Caches a computed search filter per store and owner in the ASP.NET application cache so repeated
 * requests skip the engine query. Each store gets an index entry keyed by its upper-cased GUID.
 * Each owner entry is keyed "GUID|OWNER" and depends on that index entry, so removing the index
 * entry also drops the store's owner entries. A ReaderWriterLock guards adding and removing
 * entries, and a per-item lock on Holder serializes filling the filter. Entries can be invalidated
 * by user across all stores, by store and user, or for a whole store.
 */
namespace Search.Meta
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Diagnostics;
	using System.Threading;
	using System.Text;
	using System.Web;
	using System.Web.Caching;

	using Search.Meta.Engine;

	internal sealed class MetaCache
	{
		const string CATEGORY="MetaCache";
		const char KEY_SEPARATOR='|';

		private Cache cache;
		private CacheItemRemovedCallback onRemove = null; // callback after an item is removed
        private MetaCacheStatistics metaStats;
        private TraceSwitch traceSwitch;
        /// <summary>
        /// Guards structural changes to the cache; every acquisition uses rwlCacheTimeout, and a
        /// timeout surfaces as ApplicationException.
        /// </summary>
        private ReaderWriterLock rwlCache = null;
        TimeSpan rwlCacheTimeout;
        private TraceSwitch globalSwitch;

        private double itemSlidingExpiration;
        private double indexSlidingExpiration;

		public MetaCache(  )
		{
			traceSwitch = new TraceSwitch("Global", "All purpose switch");
			metaStats = new MetaCacheStatistics();
			cache = HttpRuntime.Cache;
			onRemove = new CacheItemRemovedCallback(RemovedCallback);
			rwlCache = new ReaderWriterLock();
            int timeout = 0;
            // A missing, unparsable or non-positive setting leaves 0 or less, which falls back to
            // 15 seconds.
            int.TryParse(ConfigurationManager.AppSettings["CacheLockTimeout"], out timeout);
            if (timeout <= 0)
            {
                timeout = 15;
            }
            rwlCacheTimeout = TimeSpan.FromSeconds(timeout);

            // Both expirations are in minutes because they go through TimeSpan.FromMinutes; the
            // defaults are 30 for owner entries and 360 for index entries.
            double.TryParse(ConfigurationManager.AppSettings["SlidingExpiration"], out itemSlidingExpiration);
            if (itemSlidingExpiration <= 0)
            {
                itemSlidingExpiration = 30.0;
            }

            double.TryParse(ConfigurationManager.AppSettings["IndexSlidingExpiration"], out indexSlidingExpiration);
            if (indexSlidingExpiration <= 0 )
            {
                indexSlidingExpiration = 360.0;

            }
            globalSwitch = new TraceSwitch("Global", "all purpose switch");
		}

		/// <summary>
		/// Builds an owner entry key. For owner "'ann'" the result is the store GUID, '|' and
		/// "'ANN'", all upper-case, so both parts match regardless of case.
		/// </summary>
		private string GetKey(Guid indexGuid, string owner)
		{
			return string.Format("{0}{2}{1}", indexGuid.ToString(), owner, KEY_SEPARATOR).ToUpper();
		}

        private string GetKey(string indexGuid, string owner)
        {
            return string.Format("{0}{2}{1}", indexGuid, owner, KEY_SEPARATOR).ToUpper();
        }


        /// <summary>
        /// Removing the index entry makes the cache also remove every owner entry that depends on
        /// it, with reason DependencyChanged, so one call drops the whole store's filters. A lock
        /// timeout is only traced, and the entry stays.
        /// </summary>
        private void DropIndex(Guid indexGuid)
        {

            Trace.WriteLine(string.Format("Drop index [{0}]", indexGuid.ToString()), CATEGORY);

            try
            {
                rwlCache.AcquireWriterLock(rwlCacheTimeout);

                try
                {
                    cache.Remove(indexGuid.ToString().ToUpper());
                }
                finally
                {
                    rwlCache.ReleaseWriterLock();
                }
            }
            catch (ApplicationException e)
            {
                Trace.WriteLine("warning: DropIndex failed with: " + e.Message, CATEGORY);
            }
        }

		/// <summary>
		/// Registered for both kinds of entry, so it also fires for dependent removals and sliding
		/// expirations.
		/// </summary>
		private void RemovedCallback(string key, object value, CacheItemRemovedReason reason)
		{
			string message = String.Format("key:{0} removed for reason:{1}", key, reason.ToString());
			Trace.WriteLine( message, CATEGORY);
            Log(message);

		}

        private void Log(string message)
        {
            Trace.WriteLineIf(globalSwitch.TraceVerbose, message, string.Format("MetaCache{0}", Thread.CurrentThread.ManagedThreadId));
        }

        private void Log(string format, params object[] arg)
        {
            Trace.WriteLineIf(globalSwitch.TraceVerbose, string.Format(format, arg), string.Format("MetaCache{0}", Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Invalidate cache for all users
        /// </summary>
        internal void InvalidateCache(string[] users)
        {
            // Dumping takes and releases its own reader lock, so it finishes before the writer
            // lock below is requested.
            if (globalSwitch.TraceVerbose)
                DumpCache();

            // Null or empty users does nothing.
            if (users != null && users.Length > 0)
            {
                List<string> items = new List<string>();
                // Keys are collected by enumerating without the lock and removed later under it; a
                // key that disappears in between is just traced as not in cache.
                IDictionaryEnumerator enumerator = cache.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    foreach (string user in users)
                    {
                        // Matches keys ending in |'user'. The user name is upper-cased here to
                        // match the stored keys.
                        if (enumerator.Key.ToString().EndsWith(string.Format("{0}'{1}'", KEY_SEPARATOR, user.ToUpper())))
                        {
                            items.Add(enumerator.Key.ToString());
                            // Stops at the first matching user so each key is collected once.
                            break;
                        }
                    }
                }

                if (items.Count > 0)
                {
                    try
                    {
                        // A timeout here is caught below and only traced, so all collected entries
                        // stay cached.
                        rwlCache.AcquireWriterLock(rwlCacheTimeout);

                        try
                        {
                            foreach (string item in items)
                            {
                                // A failure on one key is traced, and the loop goes on to the next
                                // key.
                                try
                                {
                                    Trace.WriteLine(string.Format("Invalidate key: [{0}]", item), CATEGORY);
                                    if (cache.Get(item) != null)
                                    {
                                        cache.Remove(item);
                                    }
                                    else
                                    {
                                        Trace.WriteLine(string.Format("Key: [{0}] was not in cache.", item), CATEGORY);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine("error: Delete item from cache failed - " + e.Message, CATEGORY);
                                }
                            }
                        }
                        finally
                        {
                            rwlCache.ReleaseWriterLock();
                        }
                    }
                    catch (ApplicationException e)
                    {
                        string message = string.Format("warning: Invalidate cache failed - {0}", e.Message); 
                        Trace.WriteLine(message, CATEGORY);                        
                    }
                }
            }
        }

        /// <summary>
        /// Invalidates all cache items for a store and user (use with care !!!)
        /// </summary>
        internal void InvalidateCache(Guid indexGuid, string[] users)
        {
            if (globalSwitch.TraceVerbose)
                DumpCache();

            // Only this store's exact keys are touched, with each user wrapped in single quotes;
            // for user ann the key is "GUID|'ANN'". An entry is found only if GetSearchFilter was
            // given the owner in that quoted form.
            if (users != null && users.Length > 0)
            {
                try
                {
                    rwlCache.AcquireWriterLock(rwlCacheTimeout);

                    try
                    {
                        string indexKey = indexGuid.ToString();
                        string key = string.Empty;

                        foreach (string user in users)
                        {
                            try
                            {
                                key = GetKey(indexKey, string.Format("'{0}'", user));
                                if (cache.Get(key) != null)
                                {
                                    Trace.WriteLine(string.Format("Invalidate key: [{0}]", key), CATEGORY);
                                    cache.Remove(key);
                                }
                                else
                                {
                                    Log("Key: [{0}] was not in cache.", key);
                                }
                            }
                            catch (Exception e)
                            {
                                string message = string.Format("error: Delete item [{0}] from cache failed - {1}", key, e.Message);
                                Trace.WriteLine(message, CATEGORY);
                            }
                        }
                    }
                    finally
                    {
                        rwlCache.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException e)
                {
                    string message = string.Format("warning: Invalidate cache failed - {0}", e.Message);
                    Trace.WriteLine(message, CATEGORY);
                }
            }
        }

		/// <summary>
		/// Invalidates store agnostic cache
		/// </summary>
		internal void InvalidateCache(Guid indexGuid)
		{
			DropIndex(indexGuid);
		}

		/// <summary>
		/// Holds a reader lock while listing keys so no writer changes entries mid-dump; failing to
		/// get the lock is traced, not thrown.
		/// </summary>
		internal void DumpCache()
		{
			try
			{
				rwlCache.AcquireReaderLock(rwlCacheTimeout);

				try
				{
					StringBuilder sb = new StringBuilder();
					
					sb.AppendLine("********************* Cache dump *********************");
                    sb.AppendFormat("Number of items in cache: {0}", cache.Count);
					sb.AppendLine(); 
					IDictionaryEnumerator e = cache.GetEnumerator();
					while (e.MoveNext())
					{
						sb.AppendLine(e.Key.ToString());
					}
					sb.AppendLine("******************* Cache dump end *******************");
					Trace.WriteLine(sb.ToString(), CATEGORY);
				}
				finally
				{
					rwlCache.ReleaseReaderLock();
				}
			}
			catch (ApplicationException e)
			{
				Trace.WriteLine("warning: Dump cache cannot get read lock - " + e.Message, CATEGORY);
			}
		}


		/// <summary>
		/// Fills searchFilterInfo from the cached entry for this store and owner, or runs the
		/// engine query and caches its result. Lock timeouts are rethrown as MetaException with
		/// Error.CacheFailure.
		/// </summary>
		internal void GetSearchFilter( EngineBase engine, IndexDetails index, string owner, bool hasFullAccess, ref SearchFilterInfo searchFilterInfo )
		{

            string ownerStr =string.Format("GetSearchFilter: index[{0}], owner[{1}]", index.ToString(), owner );
            Trace.WriteLine( ownerStr, CATEGORY );
            Log(ownerStr);

			metaStats.IncrementRequests();
			MetaCacheItem item= null;

			// The index key is the bare upper-case GUID, which never contains the separator, so it
			// cannot clash with owner keys.
			string key_index = index.MetaEngineConfiguration.StoreGuid.ToString().ToUpper();
			string key = GetKey(index.MetaEngineConfiguration.StoreGuid, owner.ToUpper());
			// A new entry starts with this placeholder; the hit check below also requires its
			// Valid flag.
			SearchFilterInfo si = new SearchFilterInfo( index.IndexPaths, owner, null);
			si.SetAllNone();
			try
			{
				rwlCache.AcquireReaderLock( rwlCacheTimeout );
				try
				{
					if(cache.Get( key_index ) == null)
					{
						Trace.WriteLine( "GetSearchFilter: Index not in cache.", CATEGORY );
						try
						{
							// UpgradeToWriterLock may release the reader lock before granting the
							// writer lock, so another thread may have added the entries in
							// between; hence the check is repeated.
							LockCookie _lockCookie = rwlCache.UpgradeToWriterLock( rwlCacheTimeout );
							try
							{
								if(cache.Get( key_index ) == null)
								{
									item = new MetaCacheItem( si, new object() );
									// The index entry goes in first because the owner entry below
									// depends on its key. NotRemovable keeps both from eviction
									// under memory pressure, but sliding expiration still removes
									// them after that many idle minutes.
									cache.Add( key_index, index, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes( indexSlidingExpiration ), CacheItemPriority.NotRemovable, onRemove);
									Trace.WriteLine( "GetSearchFilter: Index added to cache.", CATEGORY );
									cache.Add( key, item, new CacheDependency( null, new string[] {key_index} ), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes( itemSlidingExpiration ), CacheItemPriority.NotRemovable, onRemove);
									Trace.WriteLine( "GetSearchFilter: Item added to cache.", CATEGORY );
								}
								else
								{
									Trace.WriteLine( "GetSearchFilter: Index and item has been added to cache by another thread.", CATEGORY );
									// The index entry can exist without this owner's entry, so
									// that case is handled here too.
									item = cache.Get( key ) as MetaCacheItem;
									if(item == null)
									{
										item = new MetaCacheItem( si, new object() );
										cache.Add( key, item, new CacheDependency( null, new string[] {key_index} ), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes( itemSlidingExpiration ), CacheItemPriority.NotRemovable, onRemove);
										Trace.WriteLine( "GetSearchFilter: Item added to cache.", CATEGORY );
									}
								}
							}
							finally
							{
								// Downgrading restores the reader lock so the outer finally
								// releases exactly one lock.
								rwlCache.DowngradeFromWriterLock( ref _lockCookie );
							}
						}
						catch(ApplicationException e)
						{
							Trace.WriteLine( "error: GetSearchFilter() failed to upgrade reader lock - " + e.Message, CATEGORY );
							throw new MetaException( Error.CacheFailure, e );
						}
					}
					else
					{
						// When the index entry is present, the owner entry is read under the
						// reader lock and created only if missing, with the same recheck after
						// upgrading.
						item = cache.Get( key ) as MetaCacheItem ;
						if(item == null)
						{
							Trace.WriteLine( string.Format( "GetSearchFilter: Item {0} not in cache.", key), CATEGORY );
							try
							{
								LockCookie handle = rwlCache.UpgradeToWriterLock(rwlCacheTimeout);
								try
								{
									item = cache.Get( key ) as MetaCacheItem;
									if(item == null)
									{
										item = new MetaCacheItem( si, new object() );
										cache.Add( key, item, new CacheDependency( null, new string[] {key_index} ), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes( itemSlidingExpiration ), CacheItemPriority.NotRemovable, onRemove);
										Trace.WriteLine( "GetSearchFilter: Item added to cache.", CATEGORY );
									}
									else
									{
										Trace.WriteLine( "GetSearchFilter: Item has been added to cache by another thread.", CATEGORY );
									}
								}
								finally
								{
									rwlCache.DowngradeFromWriterLock( ref handle );
								}
							}
							catch(ApplicationException e)
							{
								Trace.WriteLine( "error: GetSearchFilter() failed to upgrade reader lock - " + e.Message, CATEGORY );
								throw new MetaException( Error.CacheFailure, e );
							}
						}
						else
						{
							Trace.WriteLine( "Item is in cache.", CATEGORY );
						}
					}

				}
				finally
				{
					rwlCache.ReleaseReaderLock();
				}
			}
			catch(ApplicationException e)
			{
				Trace.WriteLine( "error: GetSearchFilter() failed to obtain reader lock - " + e.Message, CATEGORY );
				throw new MetaException( Error.CacheFailure, e );
			}

			// Every path above sets item. With the cache lock released, this per-entry lock lets
			// one caller per key run the query while others for that key wait and then use the
			// stored result. If the entry is removed meanwhile, the work still finishes on the
			// detached item.
			lock(item.Holder)
			{
				if( item.Filter != null && item.Valid )
				{
					metaStats.IncrementHits();
					// Only Filters is copied into the caller's object.
					searchFilterInfo.Filters = item.Filter.Filters;
				}
				else
				{
                    Trace.WriteLine("Executing query...", CATEGORY);
					engine.GetSearchFilter( owner, null, hasFullAccess, ref searchFilterInfo );
					// The caller's searchFilterInfo object itself is stored, so later hits read
					// the Filters it holds.
					item.Filter = searchFilterInfo;
					item.Valid=true;
                    Trace.WriteLine("Query executed...", CATEGORY);
				}
			}
            Trace.WriteLine(metaStats.ToString(), CATEGORY);
            Log(metaStats.ToString());
		}
	}
}
