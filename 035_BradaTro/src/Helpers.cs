/*
 * Holds the XML-serializable settings containers and the per-session cache helper that the mail
 * pages use. DataSourcesHelper wraps a CSDataSources object. It edits the object's Locations array
 * by copying it into a list, changing the list and writing a new array back. It, ExOleDbLocation,
 * ImapLocation and LocationHolder each round-trip through XmlSerializer as a string. CacheHelper
 * keys browse data by ASP.NET session id and chains cache-key dependencies, so removing one reset
 * key evicts all the data that hangs below it. UIMessage is a plain row object for message lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Diagnostics;
using BradaTro.Ada.Services;
using BradaTro.Ada.Security;
using BradaTro.DS;
using Store.Dal.Elements.Email;
using System.Collections;
using BradaTro.CS;
using System.Web;
using System.Web.Caching;
using Store.Dal;
using ML.NS;


/// <summary>
/// Datasource helper encapsulating db config and location helpers
/// </summary>
[Serializable]
[XmlRoot("DataSourcesSettings", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
public class DataSourcesHelper
{
    #region fields, ctors
    /// <summary>
    /// Trace category for every diagnostic line this class writes.
    /// </summary>
    const string _cat = "MailServers";

    BradaTro.CS.CSDataSources dataSources;
    /// <summary>
    /// Set by CreateTest and used by Test, so CreateTest must run first on the same instance.
    /// </summary>
    BradaTro.DS.IProviderTest idst;
    #endregion

    #region properties
    /// <summary>
    /// Datasource object
    /// </summary>
    public BradaTro.CS.CSDataSources DataSources
    {
        get { return dataSources; }
        set { dataSources = value; }
    }


    /// <summary>
    /// Location array in underlying CS datasources
    /// </summary>
    BradaTro.CS.Location[] Locations
    {
        // Null-guarded view of the wrapped array: reads yield null and writes are dropped while no
        // data sources are attached.
        get
        {
            if (dataSources == null)
                return null;
            return dataSources.Locations;
        }
        set
        {
            if (dataSources == null)
                return;
            dataSources.Locations = value;
        }
    }
    #endregion

    /// <summary>
    /// Ctor
    /// </summary>
    public DataSourcesHelper()
    {
    }
    /// <summary>
    /// Init ctor
    /// </summary>
    /// <param name="source"></param>
    public DataSourcesHelper(CSDataSources source)
    {
        dataSources = source;
    }

    /// <summary>
    /// get datasource locations
    /// </summary>
    /// <returns></returns>
    public List<Location> GetLocations()
    {
        // Returns a new list copied from the array, so changing the list leaves the stored array
        // alone until the caller assigns Locations again.
        if (Locations != null)
        {
            List<Location> locations = new List<Location>(dataSources.Locations);
            return locations;
        }       
        return null;
    }
    /// <summary>
    /// update a location
    /// </summary>
    /// <param name="newLocation"></param>
    /// <param name="oldName"></param>
    public void UpdateLocation(Location newLocation, string oldName)
    {
        // The index from FindByDataSourceName refers to a separate copy of the same array, so
        // positions line up with this list only while nothing else changes Locations in between.
        List<Location> locations = GetLocations();
        // Matching is by data source name, case-insensitively, so a renamed location is found
        // through its old name and replaced in place.
        int ind = FindByDataSourceName(oldName);
        if(ind != -1)
        {
            locations[ind] = newLocation;
        }
        else
        {
            // An unknown old name appends the location at the end. For example, with two locations
            // and no match, the new one lands at index 2.
            locations.Add(newLocation);
        }
        // Writing a fresh array back is the only way the change reaches the wrapped data sources.
        Locations = locations.ToArray();
    }

    public void DeleteLocation(string name)
    {
        List<Location> locations = GetLocations();
        // A name that is not found leaves Locations untouched, and no array is written back.
        int ind = FindByDataSourceName(name);
        if (ind != -1)
        {
            locations.RemoveAt(ind);
            Locations = locations.ToArray();
        }
    }

    /// <summary>
    /// Returns the first index whose DatasourceName equals the name under invariant,
    /// case-insensitive comparison, or -1 when none matches; "Main" and "MAIN" find the same entry.
    /// </summary>
    public int FindByDataSourceName(string name)
    {
        List<Location> loc = GetLocations();
        for(int i = 0; i < loc.Count; i++)
        {
            if (loc[i].DatasourceName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                return i;
        }   
        return -1;
    }

    /// <summary>
    /// Serialization
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static string SaveXml(DataSourcesHelper source)
    {
        // The serializer uses the XmlRoot name and namespace declared on this class; LoadXml reads
        // back the same shape.
        XmlSerializer serializer = new XmlSerializer(typeof(DataSourcesHelper));

        StringWriter sw = null;
        try
        {
            sw = new StringWriter();
            serializer.Serialize(sw, source);
            return sw.ToString();
        }
        finally
        {
            // Closing in finally releases the writer even when Serialize throws; the exception
            // still propagates to the caller.
            if (sw != null)
                sw.Close();
        }
    }
    /// <summary>
    /// Retrieves ad locations for no exchange source
    /// </summary>
    /// <returns></returns>
    public AdaExchangeLocation[] GetExchangeLocations()
    {
        // Two failure results: an error inside the location lookup is traced and yields an empty
        // array, while an error outside that inner block yields null, so callers must handle both.
        try
        {
            AdaExchange exchange = AdaExchange.CreateInstance();
            AdaExchangeLocation[] locations = new AdaExchangeLocation[0];
            if(locations.Length == 0)
            {
                try
                {
                    // The lookup runs inside the context scope returned by AdaCallContext.Enter,
                    // which the using block disposes even if GetLocations throws.
                    using (AdaCallContext.Enter(false))
                    {
                        locations = exchange.GetLocations();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: Ada GetExchangeLocations failed: " + ex.Message, _cat);
                }
            }

            // Fix for updated Ada: it returns gc:// prefixed locations
            for (int i = 0; i < locations.Length; i++)
            {
                // Entries or paths that are null are skipped rather than failing the whole list.
                if (locations[i] != null && locations[i].ADSPath != null)
                {
                    // Replace is ordinal and case-sensitive; it rewrites every occurrence of the
                    // exact prefix text in the path.
                    locations[i].ADSPath = locations[i].ADSPath.Replace("GC://", "LDAP://");
                }
            }

            return locations;
        }
        catch (Exception)
        {
            return null;
        }
        
    }

    public bool IsLocalExchange
    {
        get
        {
            // A failed query is traced and reported as false, the same result as a non-local
            // exchange.
            bool isLocal = false;
            // A new AdaExchange is created on each read, so every access repeats the query.
            AdaExchange aex = new AdaExchange();
            try
            {
                using (AdaCallContext.Enter(false))
                {
                    isLocal = aex.IsLocalExchange;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: IsLocalExchange failed: " + ex.Message, _cat);
            }
            return isLocal;
        }
    }

    public void CreateTest(string dstype, string configxml)
    {
        // The created test object is stored in idst for a later Test call; errors are traced and
        // rethrown unchanged.
        using (AdaCallContext.Enter(false))
        {
            try
            {
                DSTests dstest = new DSTests();
                idst = dstest.CreateTest(dstype, configxml);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: DSHelper CreateTest: " + ex.Message, _cat);
                throw;
            }
        }

    }

    public void Test()
    {
        using (AdaCallContext.Enter(false))
        {
            try
            {
                // Throws if CreateTest has not stored a test object yet; failures are traced and
                // rethrown so the caller still sees them.
                idst.Test();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DSHelper test failed: " + ex.Message, _cat);
                throw;
            }
        }
    }
    /// <summary>
    /// Deserialization
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static DataSourcesHelper LoadXml(string source)
    {
        // Malformed XML or a different root element makes Deserialize throw, and nothing is
        // returned in that case.
        DataSourcesHelper ret;
        XmlSerializer serializer = new XmlSerializer(typeof(DataSourcesHelper));

        StringReader sr = null;
        try
        {
            sr = new StringReader(source);
            ret = (DataSourcesHelper)serializer.Deserialize(sr);
        }
        finally
        {
            if (sr != null)
                sr.Close();
        }
        return ret;
    }
}

/// <summary>
/// ExOleDbDatasource Settings container
/// </summary>
[Serializable]
[XmlRoot("ExOleDbLocation", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
public class ExOleDbLocation
{
    /// <summary>
    /// Plain settings bag; the public read/write properties become the XML elements under the
    /// ExOleDbLocation root.
    /// </summary>
    string mailbox;
    string servername;
    public ExOleDbLocation() 
    { 
    }
    public string Mailbox
    {
        get { return mailbox; }
        set { mailbox = value; }
    }
    public string ServerName
    {
        get { return servername; }
        set { servername = value; }
    }

    /// <summary>
    /// Same string round trip as DataSourcesHelper: a new serializer per call and a reader closed
    /// in finally. Invalid XML throws.
    /// </summary>
    public static ExOleDbLocation LoadXml(string xml)
    {
        ExOleDbLocation ret;

        XmlSerializer serializer = new XmlSerializer(typeof(ExOleDbLocation));

        StringReader sr = null;
        try
        {
            sr = new StringReader(xml);
            ret = (ExOleDbLocation)serializer.Deserialize(sr);
        }
        finally
        {
            if (sr != null)
                sr.Close();
        }
        return ret;

    }

    public static string SaveXml(ExOleDbLocation obj)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(ExOleDbLocation));

        StringWriter sw = null;
        try
        {
            sw = new StringWriter();
            serializer.Serialize(sw, obj);
            return sw.ToString();
        }
        finally
        {
            if (sw != null)
                sw.Close();
        }
    }
}


/// <summary>
/// ImapDatasource Settings container
/// </summary>
[Serializable]
[XmlRoot("ImapLocation", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
public class ImapLocation
{
    /// <summary>
    /// Every public read/write property below, including Password, is written by SaveXml and
    /// restored by LoadXml.
    /// </summary>
    string server;
    string user;
    string password;
    string mailbox;
    /// <summary>
    /// Zero until set, because value-type fields start at their defaults.
    /// </summary>
    int port;
    bool useSSL;

    public ImapLocation()
    {

    }
    public string Server
    {
        get { return server; }
        set { server = value; }
    }

    public string User
    {
        get { return user; }
        set { user = value; }
    }

    public string Password
    {
        get { return password; }
        set { password = value; }
    }

    public string Mailbox
    {
        get { return mailbox; }
        set { mailbox = value; }
    }

    public int Port
    {
        get { return port; }
        set { port = value; }
    }

    public bool UseSSL
    {
        get { return useSSL; }
        set { useSSL = value; }
    }

    public static ImapLocation LoadXml(string xml)
    {
        ImapLocation ret;

        XmlSerializer serializer = new XmlSerializer(typeof(ImapLocation));

        StringReader sr = null;
        try
        {
            sr = new StringReader(xml);
            ret = (ImapLocation)serializer.Deserialize(sr);
        }
        finally
        {
            if (sr != null)
                sr.Close();
        }
        return ret;
    }

    public static string SaveXml(ImapLocation obj)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(ImapLocation));

        StringWriter sw = null;
        try
        {
            sw = new StringWriter();
            serializer.Serialize(sw, obj);
            return sw.ToString();
        }
        finally
        {
            if (sw != null)
                sw.Close();
        }
    }

}

/// <summary>
/// Holds a location - serialization purposes
/// </summary>
[Serializable]
[XmlRoot("LocationHolder", Namespace = "http://www.landetro.com/bradatro")]
public class LocationHolder
{
    /// <summary>
    /// Wrapper that gives a lone Location its own XML root, so a single entry can be stored and
    /// restored as a string.
    /// </summary>
    Location location;

    public Location Location
    {
        get { return location; }
        set { location = value; }
    }

    private LocationHolder() { }
    private LocationHolder(Location source)
    {
        location = source;
    }

    /// <summary>
    /// Wraps the location in a holder before serializing; the holder never leaves this class.
    /// </summary>
    public static string SaveXml(Location location)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LocationHolder));

        StringWriter sw = null;
        try
        {
            sw = new StringWriter();
            serializer.Serialize(sw, new LocationHolder(location));
            return sw.ToString();
        }
        finally
        {
            if (sw != null)
                sw.Close();
        }
    }
    public static Location LoadXml(string source)
    {
        LocationHolder ret;
        XmlSerializer serializer = new XmlSerializer(typeof(LocationHolder));

        StringReader sr = null;
        try
        {
            sr = new StringReader(source);
            ret = (LocationHolder)serializer.Deserialize(sr);
        }
        finally
        {
            if (sr != null)
                sr.Close();
        }
        // Unwraps the holder, so callers receive only the Location and never the holder.
        return ret.Location;

    }
}
/// <summary>
/// Keys follow the pattern prefix_session_connection_user plus extra parts. For example, threads
/// for session "s1", connection "c1", user "bob" and page 2 use the key "THR_DB_s1_c1_bob_2".
/// Browse entries depend on a per-user browse reset key, which depends on a per-session database
/// reset key, which depends on the global reset key.
/// </summary>
public class CacheHelper
{
    #region Constants

    /// <summary>
    /// Key prefixes: the reset prefixes name dependency anchor entries, and the others name data
    /// entries.
    /// </summary>
    const string globalDbReset = "RESET_DB";
    const string browseReset = "RESET_BRS";
    const string threadsCache = "THR_DB";
    const string threadsCountCache = "THRCNT_DB";
    const string emailCountsCache = "EMLCNT_DB";
    const string messagesCache = "MSG_DB";
    /// <summary>
    /// Neither account prefix is read by any method here.
    /// </summary>
    const string accountsCacheAD = "ACCCNT_AD";
    const string accountsCacheDb = "ACCCNT_DB";
    const string configurationCache = "CONFIGURATION";
    #endregion

    #region Fields
    /// <summary>
    /// Http context
    /// </summary>
    HttpContext context;
    /// <summary>
    /// How much to keep messages in the cache, i.e. when user chooses next page and we need to refresh messages from db and subsequent messages are already loaded
    /// </summary>
    TimeSpan messagesExpiration = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Mailbox connection id
    /// </summary>
    string connectionId;
    #endregion

    #region Private Methods
    /// <summary>
    /// Anchors a dependency on the bare global reset key, shared by all sessions.
    /// </summary>
    CacheDependency GetFullResetDependency()
    {
        string resetKey = String.Format("{0}", globalDbReset);
        return new CacheDependency(null, new string[] { resetKey });
    }
    CacheDependency GetDbResetDependency()
    {
        // Creates the per-session anchor on first use. Removing it evicts every browse anchor
        // built on it, and through them all cached browse data of that session.
        string resetKey = String.Format("{0}_{1}", globalDbReset, context.Session.SessionID);

        if (context.Cache[resetKey] == null)
        {
            context.Cache.Insert(resetKey, DateTime.Now,            GetFullResetDependency(), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
        }
        return new CacheDependency(null, new string[] { resetKey });
    }
    CacheDependency GetBrowseResetDependency(string user)
    {
        // Per-user anchor with no connection id in its key, so a reset through it clears that
        // user's data for every connection in the session.
        string resetKey = String.Format("{0}_{1}_{2}", browseReset, context.Session.SessionID, user);
        if (context.Cache[resetKey] == null)
        {
            // NotRemovable priority with no expiration keeps the anchor from being evicted under
            // memory pressure; it only goes away when removed or when its parent dependency
            // changes.
            context.Cache.Insert(resetKey, DateTime.Now, GetDbResetDependency(), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
        }
        return new CacheDependency(null, new string[] { resetKey });
    }
    #endregion

    public CacheHelper(HttpContext context, string connectionId)
    {
        this.context = context;
        this.connectionId = connectionId;
    }

    /// <summary>
    /// Cache controlled reset, the one where database is changed
    /// </summary>
    public void DatabaseReset()
    {
        // Removing the session anchor cascades down to all browse data of the session, and the key
        // is then inserted again at once so later saves have a parent to depend on.
        string resetKey = String.Format("{0}_{1}", globalDbReset, context.Session.SessionID);
        context.Cache.Remove(resetKey);
        context.Cache.Insert(resetKey, DateTime
            .Now, GetFullResetDependency(), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
    }

    /// <summary>
    /// Save configuration into cache
    /// </summary>
    /// <param name="_settings"></param>
    public void SaveConfiguration(CSLocalCache _settings)
    {
        // The key has no session or connection part, so one configuration object is shared by
        // every session in the application.
        string cacheKey = String.Format("{0}", configurationCache);
        // Thirty-minute sliding expiration, plus the reset dependency supplied by SecurityTest; on
        // removal for any reason, RemoveConfigurationCB disposes the object.
        context.Cache.Insert(cacheKey, _settings, BradaTro.Web.SecurityTest.GetResetDependency(), Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(30), CacheItemPriority.NotRemovable, new CacheItemRemovedCallback(RemoveConfigurationCB));
    }

    public BradaTro.CS.CSLocalCache LoadConfiguration()
    {
        string cacheKey = String.Format("{0}", configurationCache);
        // Returns null once the entry has expired or been removed; a caller holding an earlier
        // reference may then hold an object the callback has already disposed.
        return context.Cache[cacheKey] as CSLocalCache;
    }

    private void RemoveConfigurationCB(string key, object value, CacheItemRemovedReason reason)
    {
        // The as-cast skips Dispose for a null value or a value that is not a CSLocalCache.
        CSLocalCache config = value as CSLocalCache;
        if (config != null)
        {
            config.Dispose();
        }
    }

    /// <summary>
    /// Save threads into cache
    /// </summary>
    /// <param name="threads"></param>
    /// <param name="user"></param>
    public void SaveThreads(MessageThread[] threads, string user, int page)
    {
        // Each page is cached separately under its own key and evicted when the user's browse
        // anchor is removed.
        string cacheKey = String.Format("{0}_{1}_{2}_{3}_{4}", threadsCache, context.Session.SessionID, connectionId, user, page);
        context.Cache.Insert(cacheKey, threads, GetBrowseResetDependency(user), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
    }

    /// <summary>
    /// Retrieve threads from cache
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public MessageThread[] LoadThreads(string user, int page)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}_{4}", threadsCache, context.Session.SessionID, connectionId, user, page);
        return context.Cache[cacheKey] as MessageThread[];
    }

    /// <summary>
    /// Resets threads
    /// </summary>
    /// <param name="user"></param>
    public void ResetThreads(string user)
    {
        // Removing the browse anchor evicts threads, thread counts, email counts and messages for
        // this user together, not only threads.
        string resetKey = String.Format("{0}_{1}_{2}", browseReset, context.Session.SessionID, user);
        if (context.Cache[resetKey] != null)
        {
            context.Cache.Remove(resetKey);
        }
    }

    /// <summary>
    /// Save threads count
    /// </summary>
    /// <param name="count"></param>
    /// <param name="user"></param>
    public void SaveThreadsCount(int count, string user)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}", threadsCountCache, context.Session.SessionID, connectionId, user);
        context.Cache.Insert(cacheKey, count, GetBrowseResetDependency(user), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
    }

    /// <summary>
    /// Retrieve threads count from cache
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public int LoadThreadsCount(string user)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}", threadsCountCache, context.Session.SessionID, connectionId, user);
        // A missing or evicted entry returns 0, which looks the same as a cached count of zero.
        if (context.Cache[cacheKey] != null)
            return int.Parse(context.Cache[cacheKey].ToString());

        return 0;
    }

    /// <summary>
    /// Saves email counts - total, at the current level, unread
    /// </summary>
    /// <param name="emailsCounts"></param>
    /// <param name="user"></param>
    public void SaveEmailCounts(Hashtable emailsCounts, string user)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}", emailCountsCache, context.Session.SessionID, connectionId, user);
        // This shorter overload uses default priority and expiration, unlike the other browse
        // entries, but the entry still depends on the browse anchor.
        context.Cache.Insert(cacheKey, emailsCounts, GetBrowseResetDependency(user));
    }

    /// <summary>
    /// Loads email counts - total, at the current level, unread
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public Hashtable LoadEmailCounts(string user)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}", emailCountsCache, context.Session.SessionID, connectionId, user);
        return context.Cache[cacheKey] as Hashtable;
    }

    /// <summary>
    /// Removes email counts (on user action that modifieds them)
    /// </summary>
    /// <param name="user"></param>
    public void ResetEmailCounts(string user)
    {
        // Clears only this user's counts for the current connection; other browse entries stay
        // cached.
        string cacheKey = String.Format("{0}_{1}_{2}_{3}", emailCountsCache, context.Session.SessionID, connectionId, user);
        context.Cache.Remove(cacheKey);
    }

    /// <summary>
    /// Save messages into cache
    /// </summary>
    /// <param name="messages"></param>
    /// <param name="user"></param>
    public void SaveMessages(ArrayList messages, string user, int threadId, string threadIndex)
    {
        // Messages are cached per thread id and thread index pair, so each sub-thread gets its own
        // entry.
        string cacheKey = String.Format("{0}_{1}_{2}_{3}_{4}_{5}", messagesCache, context.Session.SessionID, connectionId, user, threadId, threadIndex);
        context.Cache.Insert(cacheKey, messages, GetBrowseResetDependency(user), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
    }

    /// <summary>
    /// Retrieve messages from cache
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public ArrayList LoadMessages(string user, int threadId, string threadIndex)
    {
        string cacheKey = String.Format("{0}_{1}_{2}_{3}_{4}_{5}", messagesCache, context.Session.SessionID, connectionId, user, threadId, threadIndex);
        return context.Cache[cacheKey] as ArrayList;
    }

    /// <summary>
    /// Resets cached system messages
    /// </summary>
    /// <param name="user"></param>
    public void ResetBrowsing(string user)
    {
        string resetKey = String.Format("{0}_{1}_{2}", browseReset, context.Session.SessionID, user);
        // Same effect as ResetThreads; Cache.Remove on a missing key does nothing, so no null
        // check is needed.
        context.Cache.Remove(resetKey);
    }
}
/// <summary>
/// Flat row object for message lists; ThreadID, ThreadIndex and Indentlevel place each message
/// within its thread.
/// </summary>
public class UIMessage
{
    DateTime dt;
    string from;
    int id;
    string recipients;
    int size;
    string subject;
    int threadID;
	string threadIndex;
    int indentlevel;
    int attachmentCount;
    string flag;
    string connectionId;

    public int AttachmentCount
    {
        get { return attachmentCount; }
        set { attachmentCount = value; }
    }
    public DateTime DT
    {
        get { return dt; }
        set { dt = value; }
    }
    public string From
    {
        get { return from; }
        set { from = value; }
    }
    public string Flag
    {
        get { return flag; }
        set { flag = value; }
    }
    public int ID
    {
        get { return id; }
        set { id = value; }
    }
    public string Recipients
    {
        get { return recipients; }
        set { recipients = value; }
    }
    public int Size
    {
        get { return size; }
        set { size = value; }
    }
    public string Subject
    {
        get { return subject; }
        set { subject = value; }
    }
    public int ThreadID
    {
        get { return threadID; }
        set { threadID = value; }
    }
    public int Indentlevel
    {
        get { return indentlevel; }
        set { indentlevel = value; }
    }
    public string ConnectionId
    {
        get { return connectionId; }
        set { connectionId = value; }
    }

	public string ThreadIndex
    {
        get { return threadIndex; }
        set { threadIndex = value; }
    }

    public UIMessage()
    {
        // Explicit reset to zero; the field already starts at that default.
        Indentlevel = 0;
    }

}
