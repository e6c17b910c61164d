using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;
using System.Timers;
using System.Security.Principal;
using System.Security.AccessControl;

using Store.Dal.Elements.Email;
using BradaTro.Utilities;

namespace Store.Core
{
    /// <summary>
    /// The function of the email source cache is to provide a cache for email sources
    /// for faster delivery. This lets us:
    /// 1. Store the source but delay selection of header/body/attachments
    /// 2. Store the source with all fields, but populate only upon request
    /// </summary>
    class EmailSourceCache
    {
        const string CATEGORY = "EmailSourceCache";
        
        private ReaderWriterLock rwl;
        private Dictionary<String, SourceCacheObject> cache;

        private System.Timers.Timer houseKeepingTimer;

        /// <summary>
        /// Returns the number of minutes to keep cached items
        /// </summary>
        private int cacheObjectLifeTime;

        /// <summary>
        /// Blind return mode size; bodies larger than this are not returned when neither
        /// offset nor size is given. Values of zero or less fall back to the default.
        /// </summary>
        private int blindReturnSize;

        /// <summary>
        /// This returns if the internal cache should be populated with attachments upon
        /// body/source population.
        /// </summary>
        private bool preCacheAttachments;

        private int rwlTimeout = 60000;

        public EmailSourceCache()
        {
            cache = new Dictionary<string, SourceCacheObject>();
            rwl = new ReaderWriterLock();

            // A missing or unparsable value, or one that is zero or less, falls back to 5120
            // bytes.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["BlindReturnSize"], out blindReturnSize))
                blindReturnSize = 5120;

            if (blindReturnSize <= 0)
                blindReturnSize = 5120;

            // The lock timeout is in milliseconds. A missing, unparsable or non-positive value
            // falls back to 60000, which is one minute.
            if (!Int32.TryParse(
                ConfigurationManager.AppSettings["SourceCacheLockTimeout"],
                out rwlTimeout))
                rwlTimeout = 60000;

            if (rwlTimeout <= 0)
                rwlTimeout = 60000;

            // Create the Housekeeping timer
            houseKeepingTimer = new System.Timers.Timer();
            houseKeepingTimer.Elapsed += new ElapsedEventHandler(Event_houseKeepingTimer_Elapsed);

            // Tries to read the configured cache timeout and convert it to milliseconds
            int temp_interval;
            try
            {
                // TryParse does not throw on bad input; it sets temp_interval to zero, which falls
                // through to the default below. The setting is given in minutes, so 5 becomes
                // 300000 ms.
                Int32.TryParse(ConfigurationManager.AppSettings["SourceCacheHouseKeeping"], out temp_interval);
                temp_interval = temp_interval * 1000 * 60;
            }
            catch (Exception)
            {
                temp_interval = 0;
            }

            // If it isn't a valid number the default value is used
            if (temp_interval <= 0)
            {
                // The fallback is 60000 ms, so housekeeping runs once a minute.
                temp_interval = 60000;
                houseKeepingTimer.Interval = temp_interval;
            }
            else
            {
                houseKeepingTimer.Interval = temp_interval;
            }

            // Enable the timer
            houseKeepingTimer.Enabled = true;

            // Tries to read the configured lifetime of a cahce object
            try
            {
                // A lifetime of zero or less, or one that is missing, becomes 3 minutes.
                Int32.TryParse(ConfigurationManager.AppSettings["SourceCacheObjectLifetime"], out cacheObjectLifeTime);
            }
            catch (Exception)
            {
                cacheObjectLifeTime = 0;
            }

            // If it isn't a valid number the default value is used
            if (cacheObjectLifeTime <= 0)
            {
                cacheObjectLifeTime = 3;
            }


            Trace.WriteLine(String.Format("Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes",
                temp_interval / 1000 / 60, cacheObjectLifeTime), CATEGORY);

            // Nothing in this class sets preCacheAttachments, so it stays false.
            if (preCacheAttachments)
                Trace.WriteLine("Pre cache attachments is turned on", CATEGORY);
        }
        
        /// <summary>
        /// This functions takes care of removing items in the cache (since that is the 
        /// point with a cache...) from the cache if they exist there for to long without
        /// being used.
        /// 
        /// The trick is to get an lock but to make the time where no reads are possible as
        /// short as possible.
        /// </summary>>
        private void Event_houseKeepingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Expired keys are collected before the writer lock is taken, so readers are blocked
            // only for the removal itself.
            StringCollection removalIndex = new StringCollection();
            // With a lifetime of 3 minutes and a tick at 12:10, anything last used before 12:07 is
            // a candidate for removal.
            DateTime expired = DateTime.Now.AddMinutes(cacheObjectLifeTime * -1);

            // This first pass reads the dictionary under the reader lock.
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    foreach (KeyValuePair<String, SourceCacheObject> pair in cache)
                    {
                        if (pair.Value.Age < expired)
                        {
                            removalIndex.Add(pair.Key);
                        }
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: Cache houskeeping cannot aquire read lock. - " +
                    appException.Message, CATEGORY);
                return;
            }

            if (removalIndex.Count > 0)
            {
                try
                {
                    rwl.AcquireWriterLock(rwlTimeout);
                    try
                    {
                        foreach (String key in removalIndex)
                        {
                            // The age is checked again under the writer lock, because an item may
                            // have been touched after the first pass. Such an item survives this
                            // tick.
                            if (cache[key].Age < expired)
                            {
                                Trace.WriteLine(
                                    String.Format("Removing item [{0}] from cache.", key), CATEGORY);
                                // Dispose closes the delete-on-close files before the entry leaves
                                // the dictionary. A stream a caller is still reading becomes
                                // unusable.
                                cache[key].Dispose();
                                cache.Remove(key);
                            }
                            else
                            {
                                Trace.WriteLine(
                                String.Format("The item [{0}] survived the removal.", key), CATEGORY);
                            }
                        }
                    }
                    finally
                    {
                        rwl.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException appException)
                {
                    // If the writer lock cannot be taken, this tick is skipped and the expired
                    // items are tried again on the next tick.
                    Trace.WriteLine("warning: Cache houskeeping cannot aquire write lock. - " +
                        appException.Message, CATEGORY);
                }
            }
        }

        private static String FormatKey(String dbGuid, int msgId)
        {
            // The key is the guid followed directly by the id, with no separator. "ab" with 12 and
            // "ab1" with 2 both give "ab12".
            return String.Format("{0}{1}",dbGuid , msgId.ToString());
        }

        /// <summary>
        /// Returns how many bytes can be read from a stream of the given length when starting
        /// at offset and asking for size bytes.
        /// </summary>
        private static int ReadLength(long totalSize, int offset, int size)
        {
            // A negative offset or size, or an offset at or past the end, yields zero. For a
            // length of 100, offset 90 and size 50, the result is 10.
            if (offset < 0 || size < 0 || offset >= totalSize)
                return 0;
            return (int)Math.Min((long)size, totalSize - offset);
        }

        /// <summary>
        /// This function adds a Email Source to the cache. 
        /// 
        /// As this is a new click (as opposed to last used) it should be removed from cache last.
        /// eg.
        /// 
        /// Click 1  [new CacheObject("mailbox22/35")] Age = 0
        /// Click 2  [Contains("mailbox22/35")]        Age = 0
        /// Click 3  [GetSource("mailbox22/35")]       Age = 0
        /// Click 4  [GetBody("mailbox22/35")]         Age = 1
        /// Click 5  [Contains("mailbox22/35")]        Age = 1
        /// 
        /// If we wait 3 minutes this object will still have an Age = 5
        /// </summary>
        public void AddSource(String dbGuid, int messageId, Stream stream, Source source)
        {
            String key = FormatKey(dbGuid , messageId);
            try
            {
                rwl.AcquireWriterLock(rwlTimeout);
                try
                {
                    // An existing entry is kept, and the new stream is neither cached nor closed
                    // here.
                    if (!cache.ContainsKey(key))
                    {
                        // A SourceCacheObject failure raises DataStoreCoreException, which is not
                        // an ApplicationException. It passes up to the caller, and the writer lock
                        // is still released by the finally.
                        cache.Add(key, new SourceCacheObject(key, stream, source));
                    }
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: AddSource - " + appException.Message, CATEGORY);
            }
        }

        public void AddAttachmentNames(String dbGuid, int messageId, Attachment[] attachments)
        {
            String key = FormatKey(dbGuid , messageId);
            try
            {
                rwl.AcquireWriterLock(rwlTimeout);
                try
                {
                    // cache[key] throws KeyNotFoundException when the source is missing. That
                    // exception is not caught by the ApplicationException handler.
                    if (preCacheAttachments)
                    {
                        cache[key].PrePopulateAttachments(attachments);
                    }
                    else
                        cache[key].AddAttachmentNames(attachments);
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: AddAttachmentNames - " + appException.Message, CATEGORY);
            }

        }

        /// <summary>
        /// Gets the contents of the body of a message from the cache if existing. The last access
        /// to the cached item will reset the Age property of the item to zero.
        /// </summary>
        public byte[] GetBody(String dbGuid, int messageId, int offset, ref int size)
        {
            String key = FormatKey(dbGuid , messageId);
            SourceCacheObject sco = null;
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key, out sco))
                    {
                        Stream stream = sco.GetBody();
                        int totalsize = (int)stream.Length;
                        // Blind return mode applies when no offset or size is given. If the body
                        // is larger than blindReturnSize, only its length comes back, in size,
                        // with an empty array; a smaller body is read whole.
                        if (offset == 0 && size == 0 && totalsize > blindReturnSize)
                        {
                            size = totalsize;
                            return new byte[0];
                        }

                        // When offset and size are both zero for a small body, size is still zero
                        // here, so the sizing below sets count to the full length instead.
                        int count = (offset == 0 && size == 0) ? totalsize : ReadLength(totalsize, offset, size);
                        byte[] data = new byte[count];
                        if (count > 0)
                            stream.Position = offset;
                        int sizeRead = stream.Read(data, 0, count);

                        if (sizeRead < count)
                        {
                            byte[] tData = new byte[sizeRead];
                            System.Array.Copy(data, tData, sizeRead);
                            data = tData;
                        }
                        // On return, size always holds the total length rather than the number of
                        // bytes read. Callers use data.Length for the chunk.
                        size = totalsize;
                        return data;
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetBody - " + appException.Message, CATEGORY);
            }

            return null;
        }

        /// <summary>
        /// Gets the contents of the body of a message from the cache if existing. The last access 
        /// to the cached item will reset the Age property of the item to zero.
        /// </summary>
        public Stream GetBody(String dbGuid, int messageId)
        {
            String key = FormatKey(dbGuid , messageId);
            SourceCacheObject sco = null;
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key, out sco))
                    {
                        return sco.GetBody();
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }           
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetBody - " + appException.Message, CATEGORY);
            }
            return null;
        }

        /// <summary>
        /// Reads a source from cache. The last access to the cached item will reset the Age 
        /// property of the item to zero. 
        /// </summary>
        public byte[] GetSource(String dbGuid, int messageId, 
            int offset, ref int size, out Source source)
        {
            String key = FormatKey(dbGuid , messageId);
            SourceCacheObject sco = null;

            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key, out sco))
                    {
                        Stream stream = sco.GetSource(out source);

                        // With no offset and no size, the source always returns its length only,
                        // whatever its size; blind return mode is not applied.
                        if (offset == 0 && size == 0)
                        {
                            size = (int)stream.Length;
                            return new byte[0];
                        }
                        else if (offset != 0)
                            source = null;

                        int count = ReadLength(stream.Length, offset, size);
                        byte[] data = new byte[count];
                        if (count > 0)
                            stream.Position = offset;
                        int sizeRead = stream.Read(data, 0, count);

                        if (sizeRead < count)
                        {
                            byte[] tData = new byte[sizeRead];
                            System.Array.Copy(data, tData, sizeRead);
                            // Unlike GetBody, size is left as the caller passed it unless the
                            // request asked for the length only.
                            return tData;
                        }
                        return data;
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetSource - " + appException.Message, CATEGORY);
            }
            source = null;
            return null;
        }

        /// <summary>
        /// Reads a source from cache. The last access to the cached item will reset the Age 
        /// property of the item to zero.
        /// </summary>
        public Stream GetSource(String dbGuid, int messageId, out Source source)
        {
            String key = FormatKey(dbGuid, messageId);
            SourceCacheObject sco = null;
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key, out sco))
                    {
                        return sco.GetSource(out source);
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetSource - " + appException.Message, CATEGORY);
            }
            source = null;
            return null;
        }

        /// <summary>
        /// This functions gets the streams for an attachments from the source cache. If offset
        /// and requested size are zero only the total size of the attachment is returned. If data
        /// is obtained using an offset the filename will not be returned. 
        /// </summary>
        public byte[] GetAttachment(String dbGuid, int messageId, int attachmentId, 
            int offset, ref int size, out String filename)
        {
            String key = FormatKey(dbGuid , messageId);
            SourceCacheObject sco = null;
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key, out sco))
                    {
                        Stream stream = sco.GetAttachment(attachmentId, out filename);

                        // A missing attachment sets size to zero and returns null. This differs
                        // from a missing source, which leaves size untouched.
                        if (stream == null)
                        {
                            Trace.WriteLine("warning: GetAttachment() - Attachment is not present!",
                                CATEGORY);
                            filename = null;
                            size = 0;
                            return null;
                        }

                        int totalSize = (int)stream.Length;
                        if (offset == 0 && size == 0)
                        {
                            size = totalSize;
                            return new byte[0];
                        }
                        else if (offset != 0)
                            filename = null;

                        int count = ReadLength(totalSize, offset, size);
                        byte[] data = new byte[count];
                        if (count > 0)
                            stream.Position = offset;
                        int sizeRead = stream.Read(data, 0, count);

                        if (sizeRead < count)
                        {
                            byte[] tData = new byte[sizeRead];
                            System.Array.Copy(data, tData, sizeRead);
                            data = tData;
                        }

                        size = totalSize;
                        return data;
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetAttachment - " + appException.Message, CATEGORY);
            }
            // This warning is logged both when the source is absent and after a lock error.
            Trace.WriteLine("warning: GetAttachment() - Source is not present!",
                CATEGORY);
            filename = null;
            return null;
        }

        /// <summary>
        /// This functions assumes you have checked that the source exists in cache already.
        /// </summary>
        public String GetInternetHeader(String dbGuid, int messageId)
        {
            String key = FormatKey(dbGuid , messageId);
            SourceCacheObject sco = null;
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    if (cache.TryGetValue(key , out sco))
                    {
                        return sco.GetInternetHeader();
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: GetInternetHeader - " + appException.Message, CATEGORY);
            }
            return null;
        }

        /// <summary>
        /// This check if the Source is present in cache. If present the function also updates
        /// the Age property of the cached object.
        /// </summary>
        public bool Contains(String dbGuid , int messageId)
        {
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    String key = FormatKey(dbGuid , messageId);
                    bool exist = cache.ContainsKey(key);
                    // Refreshing the age needs the writer lock, so housekeeping sees a new age. If
                    // the upgrade fails, the object still reports true but its age stays stale.
                    if (exist)
                        try
                        {
                            LockCookie lock_cookie = rwl.UpgradeToWriterLock(rwlTimeout);
                            try
                            {
                                cache[key].Read();
                            }
                            finally
                            {
                                rwl.DowngradeFromWriterLock(ref lock_cookie);
                            }
                        }
                        catch (ApplicationException appException)
                        {
                            Trace.WriteLine("warning: Contains failed to upgrade lock - " +
                                appException.Message, CATEGORY);
                        }
                    return exist;
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: Contains - " + appException.Message, CATEGORY);
            }
            // Reached only after a lock timeout, when the result returned is true without any
            // check.
            return true;
        }

        /// <summary>
        /// This returns the number of attachments an email has in cache. The object must have 
        /// been populated with attachments since attachments names are not prepopulated
        /// with the source.
        /// </summary>
        public int AttachmentCount(String dbGuid, int messageId)
        {
            try
            {
                rwl.AcquireReaderLock(rwlTimeout);
                try
                {
                    // An unknown key throws KeyNotFoundException, which the ApplicationException
                    // handler does not catch. The count covers only attachments whose names were
                    // recorded.
                    return cache[FormatKey(dbGuid , messageId)].AttachmentCount;
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("warning: AttachmentCount - " + appException.Message, CATEGORY);
            }
            return 0;
        }
    }
}
