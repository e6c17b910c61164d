/*
 * Keeps archive-store and search-index settings in one XML-serializable object, edits them by
 * GUID, and turns the connection XML of each store into an audit setup for one server. Database
 * edits copy the stored array into a list, change the copy and assign it back. Index edits refill
 * the existing DBData list in place. EnableServerTrace parses each store's browse and archive XML
 * through Config, collects the stores hosted on the given server, then runs a three-step audit
 * sequence against the first enabled audit database on that server. The remaining classes are XML
 * shapes and wrappers that give lists or single objects their own root element.
 */
using System;
using System.Collections.Generic;
using BradaTro.CS;
using System.Xml.Serialization;
using BradaTro.Ada.Security;
using System.IO;
using BradaTro.Store;
using Store.Audit;
using System.Web.UI;
using System.Web;
using BradaTro.Ada.Services;


/// <summary>
/// XmlSerializer writes only public read/write members, so the saved StoreSettings root holds
/// ArchiveStores and Indexes, and the private Databases property is left out.
/// </summary>
[Serializable]
[XmlRoot("StoreSettings",Namespace="http://www.landetro.com/bradatro",IsNullable=false)]
public class ArchiveStoresHelper
{
    private CSDatabases csDatabases;
    private CSSearch csSearch;

    #region Properties

    public CSDatabases ArchiveStores
    {
        get { return csDatabases; }
        set { csDatabases = value; }
    }

    public CSSearch Indexes
    {
        get { return csSearch; }
        set { csSearch = value; }
    }

    /// <summary>
    /// Folds three cases into one null: no container, no array, or an empty array. Callers
    /// therefore need a single test. The setter quietly drops the value when csDatabases is null,
    /// so UpdateDatabase and DeleteDatabase change nothing on a helper built without stores.
    /// </summary>
    private Database[] Databases
    {
        get
        {
            return null == csDatabases || null == csDatabases.Databases ||
                0 == csDatabases.Databases.Length ?
                null : csDatabases.Databases;
        }
        set
        {
            if (null == csDatabases)
            {
                return;
            }
            csDatabases.Databases = value;
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// XmlSerializer needs a parameterless constructor to build the object in LoadXml.
    /// </summary>
    public ArchiveStoresHelper() { }
    public ArchiveStoresHelper(CSDatabases db, CSSearch search)
    {
        csDatabases = db;
        csSearch = search;
    }

    #endregion

    #region ManageDatabases

    /// <summary>
    /// Returns a new list, so changes to it reach the stored array only when it is assigned back
    /// through Databases. The result is an empty list, not null, when nothing is stored.
    /// </summary>
    public List<Database> GetDatabases()
    {
        List<Database> databases = new List<Database>();
        if (null != Databases)
        {
            databases = new List<Database>(csDatabases.Databases);
        }
        return databases;
    }

    /// <summary>
    /// Replaces the database whose Guid matches oldDatabaseGuid, or appends newDatabase when none
    /// matches, then writes the array back. FindByGuid builds its own copy, but its position still
    /// fits this list because both copies come from the same array in the same order. The first
    /// ActiveDatabases entry that points at the old guid is then repointed. Example: stored [A1,
    /// C3], new Guid B2 replacing A1 gives [B2, C3], and an active entry for A1 now holds B2.
    /// </summary>
    public void UpdateDatabase(Database newDatabase, string oldDatabaseGuid)
    {
        // get all databases
        List<Database> databases = GetDatabases();

        // find index by guid
        int index = FindByGuid(oldDatabaseGuid);
        // -1 is FindByGuid's not-found result, which turns the call into an insert.
        if (-1 != index)
        {
            // update
            databases[index] = newDatabase;
        }
        else
        {
            // insert
            databases.Add(newDatabase);
        }

        // set data base list
        Databases = databases.ToArray();

        // find archive store by guid
        for (int i = 0; i < ArchiveStores.ActiveDatabases.Length; ++i)
        {
            // Same case-insensitive match as FindByGuid; only the first matching active entry is
            // changed because of the break.
            if (ArchiveStores.ActiveDatabases[i].DatabaseGuid.Equals(
                oldDatabaseGuid, StringComparison.InvariantCultureIgnoreCase))
            {
                ArchiveStores.ActiveDatabases[i].DatabaseGuid = newDatabase.Guid;
                break;
            }
        }
    }

    /// <summary>
    /// Removes the first database with a matching guid. An unknown guid leaves the stored array
    /// untouched. ActiveDatabases is not changed here.
    /// </summary>
    public void DeleteDatabase(string guid)
    {
        // get all databases
        List<Database> databases = GetDatabases();

        // find index by guid
        int index = FindByGuid(guid);
        if (-1 != index)
        {
            // remove database
            databases.RemoveAt(index);
            // set databases
            Databases = databases.ToArray();
        }
    }

    /// <summary>
    /// Linear, case-insensitive search that returns the position of the first match in
    /// csDatabases.Databases. It returns -1 when there is no match or nothing is stored.
    /// </summary>
    public int FindByGuid(string guid)
    {
        List<Database> databases = GetDatabases();

        for (int i = 0; i < databases.Count; ++i)
        {
            if (databases[i].Guid.Equals(guid,StringComparison.InvariantCultureIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    #endregion

    #region ManageIndexes

    /// <summary>
    /// Copies csSearch.DBData into a new list, or returns an empty list when Indexes is null.
    /// </summary>
    public List<IndexData> GetIndexes()
    {
        List<IndexData> indexes = new List<IndexData>();
        if (null != Indexes)
        {
            indexes = new List<IndexData>(csSearch.DBData);
        }
        return indexes;
    }

    /// <summary>
    /// Does the same update-or-append as UpdateDatabase, but writes back by clearing and refilling
    /// DBData, so callers holding that list object see the change. The copy must be taken before
    /// the Clear; otherwise the entries would be gone before they could be re-added.
    /// </summary>
    public void UpdateIndex(IndexData newIndexData, string oldIndexGuid)
    {
        // get all indexes
        List<IndexData> indexes = GetIndexes();

        // find index by guid
        int index = FindIndexByGuid(oldIndexGuid);
        if (-1 != index)
        {
            // update
            indexes[index] = newIndexData;
        }
        else
        {
            // insert
            indexes.Add(newIndexData);
        }

        // set index list
        csSearch.DBData.Clear();
        // Refills DBData from the copy taken before the Clear above, now with the change applied.
        csSearch.DBData.AddRange(indexes);
    }

    public void DeleteIndex(string guid)
    {
        // get all indexes
        List<IndexData> indexes = GetIndexes();

        // find index by guid
        int index = FindIndexByGuid(guid);
        // An unknown guid skips the Clear, so DBData keeps its entries.
        if (-1 != index)
        {
            // remove index
            indexes.RemoveAt(index);
            // set indexes
            csSearch.DBData.Clear();
            csSearch.DBData.AddRange(indexes);
        }
    }

    /// <summary>
    /// Matches on IndexData.DatabaseId, so the guid passed to UpdateIndex and DeleteIndex is
    /// compared with that field. It is case-insensitive, returns the first match, and returns -1
    /// when nothing matches.
    /// </summary>
    public int FindIndexByGuid(string guid)
    {
        List<IndexData> indexes = GetIndexes();

        for (int i = 0; i < indexes.Count; ++i)
        {
            if (indexes[i].DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    #endregion

    #region Auditing
    /// <summary>
    /// The csDatabases parameter hides the field of the same name, so the stores come from the
    /// arguments and not from this instance. Audit entries are reached through
    /// csAuditing.Audit.Databases, and the matching entry's Enabled flag is set in place.
    /// </summary>
    public void EnableServerTrace(
        HttpContext context,
        StateBag viewState,
        string server,
        string connectionString,
        CSDatabases csDatabases,
        CSDbPool csPoolDatabases,
        ref AuditHelper csAuditing)
    {
        bool auditEnabled = false;
        List<ArchiveStore> storesAudit = new List<ArchiveStore>();


        // Everything below runs inside this scope, which is disposed on exit even if a config load
        // or audit call throws.
        using (AdaCallContext accx = AdaCallContext.Enter(false))
        {
            SqlConfiguration updateConfig;
            SqlConfiguration archiveConfig;
            SqlConfiguration browseConfig;

            #region Stores

            updateConfig = null;
            archiveConfig = null;
            browseConfig = null;

            // A null csDatabases simply adds no stores from this source.
            if (null != csDatabases)
            {
                foreach (Database db in csDatabases.Databases)
                {
                    // For regular databases the host comes from the browse config. ServerName
                    // falls back to Server when unset, and null or empty is mapped to
                    // string.Empty, so a database with no server matches only when server is
                    // itself empty.
                    browseConfig = Config.LoadXml(db.ConfigBrowse.OuterXml).SqlConfiguration;

                    if (server.Equals(string.IsNullOrEmpty(browseConfig.ServerName)
                                        ? string.Empty
                                        : browseConfig.ServerName,
                                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only MsSql and BradaTro3 databases on the server are added to the audit
                        // list.
                        if ((DatabaseType.MsSql == db.DatabaseType) ||
                           (DatabaseType.BradaTro3 == db.DatabaseType))
                        {
                            updateConfig = Config.LoadXml(db.ConfigArchive.OuterXml).SqlConfiguration;

                            // An empty update login is passed as null. The browse login is passed
                            // as null when it is empty or equals the update login ignoring case.
                            // Example: update "sa" and browse "SA" give "sa" and null, so the same
                            // account is not listed twice.
                            storesAudit.Add(
                                new ArchiveStore(
                                    string.Empty,
                                    updateConfig.Database,
                                    string.Empty,
                                    string.IsNullOrEmpty(updateConfig.Login)
                                                ? null
                                                : updateConfig.Login,
                                    null,
                                    string.IsNullOrEmpty(browseConfig.Login) || string.Equals(updateConfig.Login, browseConfig.Login, StringComparison.InvariantCultureIgnoreCase)
                                                ? null
                                                : browseConfig.Login,
                                    null,
                                    false
                                )
                            );
                        }
                    }
                }
            }

            // Pool databases take their host from the archive config rather than the browse
            // config, and only MsSql qualifies.
            if (null != csPoolDatabases)
            {
                foreach (PoolDatabase db in csPoolDatabases.Databases)
                {
                    updateConfig = Config.LoadXml(db.ConfigArchive.OuterXml).SqlConfiguration;

                    // The browse config is parsed only after the server and type checks pass.
                    if (server.Equals(string.IsNullOrEmpty(updateConfig.ServerName)
                                        ? string.Empty
                                        : updateConfig.ServerName,
                                        StringComparison.InvariantCultureIgnoreCase) &&
                        DatabaseType.MsSql == db.DatabaseType)
                    {
                        browseConfig = Config.LoadXml(db.ConfigBrowse.OuterXml).SqlConfiguration;

                        storesAudit.Add(
                                new ArchiveStore(
                                    string.Empty,
                                    updateConfig.Database,
                                    string.Empty,
                                    string.IsNullOrEmpty(updateConfig.Login)
                                                ? null
                                                : updateConfig.Login,
                                    null,
                                    string.IsNullOrEmpty(browseConfig.Login) || string.Equals(updateConfig.Login, browseConfig.Login, StringComparison.InvariantCultureIgnoreCase)
                                                ? null
                                                : browseConfig.Login,
                                    null,
                                    false));
                    }
                }
            }

            // True when at least one store was found on the server. This value becomes the audit
            // database's final Enabled state.
            auditEnabled = !(storesAudit.Count == 0);

            #endregion

            #region AuditServers

            // Only audit databases that are enabled and whose archive ServerName equals server,
            // ignoring case, are acted on.
            foreach (AuditDatabase audit in csAuditing.Audit.Databases)
            {
                updateConfig = Config.LoadXml(audit.ConfigArchive.OuterXml).SqlConfiguration;

                if (true == audit.Enabled &&
                    updateConfig.ServerName.Equals(server, StringComparison.InvariantCultureIgnoreCase))
                {
                    AuditType type;
                    // MsSql and FireBird both map to AuditType.MsSql; every other type maps to
                    // AuditType.None.
                    switch (audit.DatabaseType)
                    {
                        case DatabaseType.MsSql:
                        case DatabaseType.FireBird:
                            type = AuditType.MsSql;
                            break;
                        case DatabaseType.None:
                            type = AuditType.None;
                            break;
                        default:
                            type = AuditType.None;
                            break;
                    }

                    // Server, login, password and authentication come from the connectionString
                    // argument, and the database name comes from the audit database's archive
                    // config. SecurityElement.Escape keeps characters such as < and & from
                    // breaking the XML. The rebuilt string reuses the Config/SqlDatabase shape
                    // that Config.LoadXml reads.
                    SqlConfiguration dbConfig = Config.LoadXml(connectionString).SqlConfiguration;
                    connectionString = string.Format(
                    @"<Config xmlns=""http://www.landetro.com/bradatro""><SqlDatabase><Server>{0}</Server><DB>{1}</DB><Login>{2}</Login><Password>{3}</Password><AuthenticationType>{4}</AuthenticationType></SqlDatabase></Config>",
                        System.Security.SecurityElement.Escape(dbConfig.Server),
                        System.Security.SecurityElement.Escape(updateConfig.Database),
                        System.Security.SecurityElement.Escape(dbConfig.Login),
                        System.Security.SecurityElement.Escape(dbConfig.Password),
                        dbConfig.AuthenticationType.ToString());

                    // Each step gets its own call context with a fresh Guid, and each step runs
                    // only if the previous one returned true: upload the store list, stop traces,
                    // then enable the trace. The last context is given auditEnabled, and success
                    // stores it in audit.Enabled. So a server with no stores ends with its audit
                    // database disabled.
                    using (AuditCallContext.SetAuditData(Guid.NewGuid(), null, null, audit.Enabled, type))
                    {
                        if (AuditDataUpload.SetBradaTroAuditData(connectionString, storesAudit, type))
                        {
                            if (audit.Enabled)
                            {
                                using (AuditCallContext.SetAuditData(Guid.NewGuid(), null, null, audit.Enabled, type))
                                {
                                    if (AuditDataUpload.StopTraces(connectionString, type))
                                    {
                                        using (AuditCallContext.SetAuditData(Guid.NewGuid(), null, null, auditEnabled, type))
                                        {
                                            if (AuditDataUpload.EnableTrace(connectionString, type))
                                            {
                                                audit.Enabled = auditEnabled;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Leaves the loop after the first matching enabled audit database, whether
                        // or not its steps succeeded.
                        break;
                    }
                }
            }
            #endregion
        }
    }
    #endregion

    /// <summary>
    /// Serializes the whole helper to an XML string. The writer is closed in the finally block even
    /// if Serialize throws.
    /// </summary>
    public static string SaveXml(ArchiveStoresHelper source)
    {
        XmlSerializer xml = new XmlSerializer(typeof(ArchiveStoresHelper));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, source);
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }

    /// <summary>
    /// Inverse of SaveXml. Malformed XML makes Deserialize throw InvalidOperationException, which
    /// is not caught here.
    /// </summary>
    public static ArchiveStoresHelper LoadXml(string source)
    {
        ArchiveStoresHelper dbconfig;
        XmlSerializer xml = new XmlSerializer(typeof(ArchiveStoresHelper));

        StringReader rdr = null;
        try
        {
            rdr = new StringReader(source);
            dbconfig = (ArchiveStoresHelper)xml.Deserialize(rdr);
        }
        finally
        {
            if (null != rdr)
            {
                rdr.Close();
            }
        }

        return dbconfig;
    }
}


/// <summary>
/// Gives a single IndexData its own IndexData root element for XML storage. Its constructors are
/// private, so instances are created only inside SaveXml.
/// </summary>
[Serializable]
[XmlRoot("IndexData", Namespace = "http://www.landetro.com/bradatro")]
public class SearchIndexHolder
{
    private IndexData indData;

    public IndexData IndData
    {
        get { return indData; }
        set { indData = value; }
    }

    private SearchIndexHolder() { }

    private SearchIndexHolder(IndexData source)
    {
        indData = source;
    }

    public static string SaveXml(IndexData indData)
    {
        XmlSerializer xml = new XmlSerializer(typeof(SearchIndexHolder));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, new SearchIndexHolder(indData));
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }

    /// <summary>
    /// Unwraps the deserialized holder and returns just its IndexData.
    /// </summary>
    public static IndexData LoadXml(string source)
    {
        SearchIndexHolder searchSettings;
        XmlSerializer xml = new XmlSerializer(typeof(SearchIndexHolder));

        StringReader rdr = null;
        try
        {
            rdr = new StringReader(source);
            searchSettings = (SearchIndexHolder)xml.Deserialize(rdr);
        }
        finally
        {
            if (null != rdr)
            {
                rdr.Close();
            }
        }

        return searchSettings.IndData;
    }
}

/// <summary>
/// Root shape of every ConfigBrowse and ConfigArchive block: an SqlDatabase element mapped to
/// SqlConfiguration and an optional FileSystem element. EnableServerTrace reads only the
/// SqlConfiguration part.
/// </summary>
[Serializable]
[XmlRoot("Config", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
public class Config
{
    private SqlConfiguration sqlConfiguration;
    private FSConfiguration fsConfiguration;


    [XmlElement("SqlDatabase", IsNullable = false)]
    public SqlConfiguration SqlConfiguration
    {
        get { return sqlConfiguration; }
        set { sqlConfiguration = value; }
    }

    [XmlElement("FileSystem")]
    public FSConfiguration FileSystem
    {
        get { return fsConfiguration; }
        set { fsConfiguration = value; }
    }

    public static Config LoadXml(string xml)
    {
        Config normalConfig;
        XmlSerializer xs = new XmlSerializer(typeof(Config));

        StringReader sr = null;
        try
        {
            sr = new StringReader(xml);
            normalConfig = (Config)xs.Deserialize(sr);
        }
        finally
        {
            if (null != sr)
            {
                sr.Close();
            }
        }
        return normalConfig;
    }

    public static string SaveXml(Config obj)
    {
        XmlSerializer xml = new XmlSerializer(typeof(Config));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, obj);
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }
}

/// <summary>
/// Elements are DB, File, Login, Password, Server and ServerName. AuthenticationType has no
/// XmlElement attribute, so it keeps its property name, which matches the element written in
/// EnableServerTrace.
/// </summary>
public class SqlConfiguration
{
    private SqlAuthentication authentication;
    private string database;
    private string path;
    private string login;
    private string password;
    private string server;
    private string serverName;


    public SqlAuthentication AuthenticationType
    {
        get { return authentication; }
        set { authentication = value; }
    }

    [XmlElement("DB")]
    public string Database
    {
        get { return database; }
        set { database = value; }
    }

    [XmlElement("File")]
    public string File
    {
        get { return path; }
        set { path = value; }
    }

    [XmlElement("Login")]
    public string Login
    {
        get { return login; }
        set { login = value; }
    }

    [XmlElement("Password")]
    public string Password
    {
        get { return password; }
        set { password = value; }
    }

    [XmlElement("Server")]
    public string Server
    {
        get { return server; }
        set { server = value; }
    }

    /// <summary>
    /// Falls back to Server when no ServerName is set. Example: Server "db01" with no ServerName
    /// reads as "db01". Because XmlSerializer reads through the getter, SaveXml also writes "db01"
    /// as ServerName.
    /// </summary>
    [XmlElement("ServerName")]
    public string ServerName
    {
        get
        {
            if (!string.IsNullOrEmpty(serverName))
            {
                return serverName;
            }
            return server;
        }
        set { serverName = value; }
    }

    public static SqlConfiguration LoadXml(string xml)
    {
        SqlConfiguration normalConfig;
        XmlSerializer xs = new XmlSerializer(typeof(SqlConfiguration));

        StringReader sr = null;
        try
        {
            sr = new StringReader(xml);
            normalConfig = (SqlConfiguration)xs.Deserialize(sr);
        }
        finally
        {
            if (null != sr)
            {
                sr.Close();
            }
        }
        return normalConfig;
    }

    public static string SaveXml(SqlConfiguration obj)
    {
        XmlSerializer xml = new XmlSerializer(typeof(SqlConfiguration));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, obj);
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }
}

/// <summary>
/// The constructor defaults AuthenticationType to FSAuthentication.WindowsProcess. XmlSerializer
/// runs it before reading, so XML without that element keeps the default.
/// </summary>
public class FSConfiguration
{
    private string binaryPath;
    private string login;
    private string password;
    private FSAuthentication authentication;

    [XmlElement("BinPath")]
    public string BinaryPath
    {
        get { return binaryPath; }
        set { binaryPath = value; }
    }

    [XmlElement("Login")]
    public string Login
    {
        get { return login; }
        set { login = value; }
    }

    [XmlElement("Password")]
    public string Password
    {
        get { return password; }
        set { password = value; }
    }

    [XmlElement("AuthenticationType")]
    public FSAuthentication AuthenticationType
    {
        get { return authentication; }
        set { authentication = value; }
    }

    public static FSConfiguration LoadXml(string xml)
    {
        FSConfiguration fsConfig;
        XmlSerializer xs = new XmlSerializer(typeof(FSConfiguration));

        StringReader sr = null;
        try
        {
            sr = new StringReader(xml);
            fsConfig = (FSConfiguration)xs.Deserialize(sr);
        }
        finally
        {
            if (null != sr)
            {
                sr.Close();
            }
        }
        return fsConfig;
    }

    public static string SaveXml(FSConfiguration obj)
    {
        XmlSerializer xml = new XmlSerializer(typeof(FSConfiguration));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, obj);
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }

    public FSConfiguration()
    {
        authentication = FSAuthentication.WindowsProcess;
    }
}

/// <summary>
/// Wraps a list of AuditData under an AuditData root element. The setter ignores null, so
/// deserialization cannot replace the list with null.
/// </summary>
[Serializable]
[XmlRoot("AuditData", Namespace = "http://www.landetro.com/bradatro")]
public class AuditDataHolder
{
    private List<AuditData> listAuditData = new List<AuditData>();

    private AuditDataHolder() { }

    public AuditDataHolder(List<AuditData> auditData)
    {
        listAuditData = auditData;
    }

    public List<AuditData> AuditServers
    {
        get { return listAuditData; }
        set 
        {             
            if (value == null)
            {
                return;
            }

            listAuditData = value;
        }
    }

    public static string SaveXml(List<AuditData> auditData)
    {
        XmlSerializer xml = new XmlSerializer(typeof(AuditDataHolder));

        StringWriter wr = null;
        try
        {
            wr = new StringWriter();
            xml.Serialize(wr, new AuditDataHolder(auditData));
            return wr.ToString();
        }
        finally
        {
            if (null != wr)
            {
                wr.Close();
            }
        }
    }

    /// <summary>
    /// Returns the wrapped list, which may be empty but is not replaced with null through the
    /// setter.
    /// </summary>
    public static List<AuditData> LoadXml(string source)
    {
        AuditDataHolder searchSettings;
        XmlSerializer xml = new XmlSerializer(typeof(AuditDataHolder));

        StringReader rdr = null;
        try
        {
            rdr = new StringReader(source);
            searchSettings = (AuditDataHolder)xml.Deserialize(rdr);
        }
        finally
        {
            if (null != rdr)
            {
                rdr.Close();
            }
        }

        return searchSettings.AuditServers;
    }
}

/// <summary>
/// Pairs a server name with a config string; the public parameterless constructor lets
/// XmlSerializer create it.
/// </summary>
[Serializable]
public class AuditData
{
    private string server;
    private string config;

    public AuditData()            
    {
    }

    public AuditData(string server, string config)
    {
        this.server = server;
        this.config = config;
    }
    public string Server
    {
        get { return server; }
        set { server = value; }
    }

    public string Config
    {
        get { return config; }
        set { config = value; }
    }
}

/// <summary>
/// Plain holder of an enabled flag, a database name and an AuditType.
/// </summary>
public class AuditDetails
{
    private bool enabled;
    private string database;
    private AuditType auditType;

    public AuditDetails() { }

    public AuditDetails(bool enabled, string database , AuditType auditType)
    {
        this.enabled = enabled;
        this.database = database;
        this.auditType = auditType;
    }

    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }
    public string Database
    {
        get { return database; }
        set { database = value; }
    }

    public AuditType AuditType
    {
        get { return auditType; }
        set { auditType = value; }
    }
}

/// <summary>
/// Orders AuditData by Server. Names equal ignoring case compare as 0. Any other pair is ordered by
/// string.CompareTo, which is culture-sensitive. Example: "abc" and "ABC" give 0, while "a" against
/// "b" gives -1.
/// </summary>
class ServerComparer : IComparer<AuditData>
{
    public int Compare(AuditData objX, AuditData objY)
    {
        if (objX.Server.Equals(objY.Server, StringComparison.InvariantCultureIgnoreCase))
        {
            return 0;
        }
        else
        {
            if (objX.Server.CompareTo(objY.Server) <= 0)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
