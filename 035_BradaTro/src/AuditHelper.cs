using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using LANDETRO.Common.Web.Localization;
using BradaTro.CS;
using BradaTro.Ada;
using BradaTro.Ada.Security;
using System.Diagnostics;
using System.Web;
using BradaTro.Web;
using System.IO;
using System.Xml.Serialization;
using Store.Dal;
using BradaTro.Store;
using SearchOption = Search.Query.SearchOptions;

/// <summary>
/// AuditHelper is the main helper class for the Auditing functionality in the UI. This class
/// provides helper functions for retrieving settings to pass onto the AuditHelper.aspx page,
/// as well as storing the Javascript responses back from the page.
/// </summary>

[XmlRoot("AuditSettings", Namespace = "http://www.vendor.example/bradatro", IsNullable = false)]
[Serializable]
public class AuditHelper
{
    private const string CATEGORY = "AuditHelper";
    public CSAuditing Audit
    {
        get { return csAuditing; }
        set { csAuditing = value; }
    }
    private CSAuditing csAuditing;
    private BradaTro.CS.AuditDatabase[] AuditDatabases
    {
        // Yields null for a missing, null or empty list, so callers can test for null alone; the
        // setter writes only when both the auditing object and its list already exist.
        get { return (csAuditing == null || csAuditing.Databases == null || csAuditing.Databases.Length == 0) ? null : csAuditing.Databases; }
        set { if (csAuditing != null && csAuditing.Databases != null) csAuditing.Databases = value; }
    }

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public AuditHelper()
    {
    }

    /// <summary>
    /// Setup parameters
    /// </summary>
    public AuditHelper(CSAuditing auditing)
    {
        csAuditing = auditing;
    }

    #endregion Constructors


    #region Auditing Configuration Functions

    /// <summary>
    /// Gets the audit databases that have been configured in the Store Management pages.
    /// </summary>
    /// <returns>A list of audit databases, or an empty list if none are present.</returns>
    public List<BradaTro.CS.AuditDatabase> GetAuditDatabases()
    {
        // Never returns null: with no configured databases the result is an empty list.
        List<BradaTro.CS.AuditDatabase> retVal = new List<BradaTro.CS.AuditDatabase>();
        if (AuditDatabases != null)
        {
            // Copies into a new list, so adding to or removing from the result changes nothing
            // until it is written back through AuditDatabases.
            retVal = new List<BradaTro.CS.AuditDatabase>(csAuditing.Databases);
        }
        return retVal;
    }

    /// <summary>
    /// Gets a list of the servers containing AuditArchive databases
    /// </summary>
    /// <param name="csDatabases">Store.Databases list containing all databases</param>
    /// <returns>List of database servers.</returns>
    public List<ServerDetails> GetServers(BradaTro.CS.CSDatabases csDatabases)
    {
        List<ServerDetails> retVal = new List<ServerDetails>();
        SqlConfiguration config = null;
        ServerDetails server = null;
        // Keys are the raw Server values from the configs (a missing one, as in a Firebird audit
        // database's file config, as empty), before "(localhost)" is put in for empty ones, so two
        // configs with an empty Server clash.
        Dictionary<string, string> dupCheck = new Dictionary<string, string>();

        try
        {
            if (AuditDatabases != null)
            {
                for (int i = 0; i < AuditDatabases.Length; ++i)
                {
                    server = new ServerDetails();
                    config = Config.LoadXml(AuditDatabases[i].ConfigArchive.OuterXml).SqlConfiguration;
                    server.Server = string.IsNullOrEmpty(config.Server) ? "(localhost)" : config.Server;
                    server.ServerName = String.IsNullOrEmpty(config.ServerName) ? "(localhost)" : config.ServerName;
                    server.Database = config.Database;
                    server.Enabled = AuditDatabases[i].Enabled;
                    server.TracePath = AuditDatabases[i].TracePath;
                    server.Guid = AuditDatabases[i].Guid;
                    retVal.Add(server);
                    // A repeated Server keeps a single key, holding the latest ServerName.
                    dupCheck[config.Server ?? string.Empty] = config.ServerName;
                }
            }

            foreach (BradaTro.CS.Database database in csDatabases.Databases)
            {
                if (database.DatabaseType == DatabaseType.MsSql || database.DatabaseType == DatabaseType.BradaTro3)
                {
                    config = Config.LoadXml(database.ConfigBrowse.OuterXml).SqlConfiguration;
                    // Skips an archive store whose Server is already a key or whose ServerName is
                    // already a value, so each server is listed once, with the audit entry
                    // winning.
                    if (!dupCheck.ContainsKey(config.Server ?? string.Empty) && !dupCheck.ContainsValue(config.ServerName))
                    {
                        // Servers found only through store settings carry no database, trace path,
                        // GUID or enabled flag.
                        server = new ServerDetails();
                        server.Server = String.IsNullOrEmpty(config.Server) ? "(localhost)" : config.Server;
                        server.ServerName = String.IsNullOrEmpty(config.ServerName) ? "(localhost)" : config.ServerName;
                        retVal.Add(server);
                        dupCheck.Add(config.Server ?? string.Empty, config.ServerName);
                    }
                }
            }
            // Sorted by ServerName, ordinal where equal and culture-sensitive otherwise; an entry
            // with a null ServerName would make the comparer throw.
            retVal.Sort(new ServerNameComparer());
        }
        catch (Exception ex)
        {
            // Failures are only traced; the caller gets whatever list had been built, possibly
            // empty.
            Trace.WriteLine("Error: Getting list of servers: " + ex.Message, CATEGORY);
        }
        return retVal;
    }

    /// <summary>
    /// Gets a list of stores where AuditArchive is in use
    /// </summary>
    /// <param name="connectionString">Connection string to bradatro targetted database</param>
    /// <param name="csDatabases">Store.Databases list containing all databases</param>
    /// <param name="server">Selected server</param>
    /// <returns>List off databases in use</returns>
    public List<Store.Audit.ArchiveStore> GetArchiveStores(string connectionString, string server, BradaTro.CS.CSDatabases csDatabases, CSDbPool csPoolDatabases, bool auditEnabled)
    {
        List<Store.Audit.ArchiveStore> retVal = new List<Store.Audit.ArchiveStore>();
        SqlConfiguration configArchive = null, configBrowse = null;
        Store.Audit.ArchiveStore newStore = null;

        try
        {
            BradaTro.Store.AuditDataRetrieval dataRetriever = BradaTro.Store.AuditDataRetrieval.CreateInstance();
            // The audit data is fetched only when auditing is on; otherwise the list starts empty
            // and is built only from store and pool settings.
            if (auditEnabled)
            {
                using (AdaCallContext.Enter(false))
                {
                    // A failed fetch leaves retVal as it was before the call and the method goes
                    // on with the local settings alone.
                    try
                    {
                        // Get bradatro dbs
                        dataRetriever.GetAuditBradatroData(connectionString, out retVal);
                    }
                    catch (Exception)
                    {
                        // Ignore any errors - can't connect to the bradatro store
                    }
                }
            }

            // Keyed by database name with the default case-sensitive comparer; a database name
            // seen twice across stores and pool throws on Add and ends the method through the
            // outer catch.
            Dictionary<string, Store.Audit.ArchiveStore> storeCheck = new Dictionary<string, Store.Audit.ArchiveStore>();

            // Load audit db credentials from store settings
            for (int i = 0; i < csDatabases.Databases.Length; ++i)
            {
                if (csDatabases.Databases[i].DatabaseType == DatabaseType.MsSql || csDatabases.Databases[i].DatabaseType == DatabaseType.BradaTro3)
                {
                    configArchive = Config.LoadXml(csDatabases.Databases[i].ConfigArchive.OuterXml).SqlConfiguration;
                    configBrowse = Config.LoadXml(csDatabases.Databases[i].ConfigBrowse.OuterXml).SqlConfiguration;
                    // Configs keep local servers as an empty ServerName, so the "(localhost)"
                    // label shown in the UI is mapped back to empty before comparing,
                    // case-insensitively.
                    if (configBrowse.ServerName.Equals(server.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : server, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Archive-only stores are matched on the browse config and get only browse
                        // credentials; the archive user and password stay null.
                        if (csDatabases.Databases[i].DatabaseType == DatabaseType.BradaTro3)
                            storeCheck.Add(configBrowse.Database, new Store.Audit.ArchiveStore(csDatabases.Databases[i].DatabaseName, String.Empty, String.Empty,
                                                            null, null, string.IsNullOrEmpty(configBrowse.Login) ? null : configBrowse.Login, string.IsNullOrEmpty(configBrowse.Password) ? null : configBrowse.Password, false));
                        else storeCheck.Add(configArchive.Database, new Store.Audit.ArchiveStore(csDatabases.Databases[i].DatabaseName, String.Empty, String.Empty,
                                string.IsNullOrEmpty(configArchive.Login) ? null : configArchive.Login, string.IsNullOrEmpty(configArchive.Password) ? null : configArchive.Password,
                                string.Equals(configBrowse.Login, configArchive.Login) ? null : configBrowse.Login, string.Equals(configBrowse.Login, configArchive.Login) ? null : configBrowse.Password, false));
                    }
                }
            }

            // Load audit db credentials from pool settings
            for (int i = 0; i < csPoolDatabases.Databases.Length; ++i)
            {
                if (csPoolDatabases.Databases[i].DatabaseType == DatabaseType.MsSql || csPoolDatabases.Databases[i].DatabaseType == DatabaseType.BradaTro3)
                {
                    configArchive = Config.LoadXml(csPoolDatabases.Databases[i].ConfigArchive.OuterXml).SqlConfiguration;
                    configBrowse = Config.LoadXml(csPoolDatabases.Databases[i].ConfigBrowse.OuterXml).SqlConfiguration;
                    // Pool entries are matched on the archive config's server, whereas store
                    // entries are matched on the browse config's server.
                    if (configArchive.ServerName.Equals(server.Equals("(localhost)", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : server, StringComparison.InvariantCultureIgnoreCase))
                    {
                        storeCheck.Add(configArchive.Database, new Store.Audit.ArchiveStore(csPoolDatabases.Databases[i].DatabaseName, String.Empty, String.Empty,
                                string.IsNullOrEmpty(configArchive.Login) ? null : configArchive.Login, string.IsNullOrEmpty(configArchive.Password) ? null : configArchive.Password,
                                string.Equals(configBrowse.Login, configArchive.Login) ? null : configBrowse.Login, string.Equals(configBrowse.Login, configArchive.Login) ? null : configBrowse.Password, false));
                    }
                }
            }

            // BeginInit and EndInit are called by hand because this provider is created in code
            // rather than by the page designer.
            LANDETRO.Common.Web.Localization.StringsProvider strings = new StringsProvider();
            ((System.ComponentModel.ISupportInitialize)(strings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(strings)).EndInit();
            // Match audit dbs and store settings, check if they are still available
            if (retVal != null)
            {
                // Every database reported by the audit store gets a status: running or not running
                // when its store still exists, and shown as deleted when no store setting matches
                // its name.
                foreach (Store.Audit.ArchiveStore bradatroStore in retVal)
                {
                    // The match here is case-sensitive, yet the check for new databases below
                    // ignores case; a name that differs only in case is marked deleted and is not
                    // added again.
                    if (storeCheck.ContainsKey(bradatroStore.DbName))
                    {
                        bradatroStore.StoreName = storeCheck[bradatroStore.DbName].StoreName;
                        bradatroStore.Status = auditEnabled ? strings.GetString("/auditing_aspx.Status_Running") : strings.GetString("/auditing_aspx.Status_NotRunning");
                        bradatroStore.ArcUser = storeCheck[bradatroStore.DbName].ArcUser;
                        bradatroStore.ArcPassword = storeCheck[bradatroStore.DbName].ArcPassword;
                        bradatroStore.BrowseUser = storeCheck[bradatroStore.DbName].BrowseUser;
                        bradatroStore.BrowsePassword = storeCheck[bradatroStore.DbName].BrowsePassword;
                    }
                    else
                    {
                        bradatroStore.StoreName = string.Format("[{0}]", strings.GetString("/auditing_aspx.DBName_NotAvail"));
                        bradatroStore.Status = strings.GetString("/auditing_aspx.Status_NotRunning_Deleted");
                    }
                }
            }

            // Add new databases if any
            foreach (KeyValuePair<string, Store.Audit.ArchiveStore> store in storeCheck)
            {
                bool dbCheck = false;
                foreach (Store.Audit.ArchiveStore audDb in retVal)
                {
                    // A store database not yet reported by the audit store is added below as new,
                    // "not running, new" when auditing is on.
                    if (store.Key.Equals(audDb.DbName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        dbCheck = true;
                        break;
                    }
                }
                if (!dbCheck)
                {
                    newStore = new Store.Audit.ArchiveStore();
                    newStore.DbName = store.Key;
                    newStore.StoreName = store.Value.StoreName;
                    newStore.Status = auditEnabled ? strings.GetString("/auditing_aspx.Status_NotRunning_New") : strings.GetString("/auditing_aspx.Status_NotRunning");
                    newStore.ArcUser = store.Value.ArcUser;
                    newStore.ArcPassword = store.Value.ArcPassword;
                    newStore.BrowseUser = store.Value.BrowseUser;
                    newStore.BrowsePassword = store.Value.BrowsePassword;
                    retVal.Add(newStore);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("Error: Get bradatro dbs: " + ex.Message, CATEGORY);
        }
        return retVal;
    }

    /// <summary>
    /// Updates the audit database that has been received back from the Javascript function.
    /// </summary>
    /// <param name="newDatabase">The new audit database to add to the helper class</param>
    /// <param name="oldDatabaseGuid">The GUID of the database that should be replaced, set to null to add a new database
    /// with a new GUID</param>
    public void UpdateAuditDatabase(BradaTro.CS.AuditDatabase newDatabase, string oldDatabaseGuid)
    {
        List<BradaTro.CS.AuditDatabase> retVal = GetAuditDatabases();
        // FindByGuid reads the same current list, so the index it returns is valid for retVal. A
        // null oldDatabaseGuid never matches and appends the database.
        int index = FindByGuid(oldDatabaseGuid);
        if (index != -1)
        {
            retVal[index] = newDatabase;
        }
        else
        {
            retVal.Add(newDatabase);
        }
        // When Databases is null this write is dropped by the property setter, so the first
        // database cannot be added through this method.
        AuditDatabases = retVal.ToArray();

        // Set the primary audit database if none has been specified yet
        if (Audit.PrimaryAuditDatabase == null || Audit.PrimaryAuditDatabase.DbGuid == null)
            Audit.PrimaryAuditDatabase = new PrimaryAuditDatabase(newDatabase.Guid);
        else
        {
            // Update with new primary audit DB guid if database has been reconfigured
            if (Audit.PrimaryAuditDatabase.DbGuid.Equals(oldDatabaseGuid, StringComparison.InvariantCultureIgnoreCase))
                Audit.PrimaryAuditDatabase.DbGuid = newDatabase.Guid;
        }
    }

    /// <summary>
    /// Finds the specific database by its GUID and returns its index in the list
    /// </summary>
    /// <param name="guid">The GUID to search for</param>
    /// <returns>-1 if it does not exist, or the index number in the list</returns>
    public int FindByGuid(string guid)
    {
        List<BradaTro.CS.AuditDatabase> retVal = GetAuditDatabases();
        for (int i = 0; i < retVal.Count; ++i)
        {
            // The GUID match ignores case. A stored database with a null Guid throws here.
            if (retVal[i].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Deletes an audit database from the list.
    /// </summary>
    /// <param name="guid">GUID of database to be deleted</param>
    public void DeleteDatabase(string guid)
    {
        List<BradaTro.CS.AuditDatabase> retVal = GetAuditDatabases();
        int index = FindByGuid(guid);
        if (index != -1)
        {
            // The index from FindByGuid matches this list because both copies are taken from the
            // same array.
            retVal.RemoveAt(index);
            AuditDatabases = retVal.ToArray();
        }
    }

    #endregion Auditing Configuration Functions

    
    #region Static Functions

    /// <summary>
    /// Returns the SQL query for the specified search settings; currently always empty.
    /// </summary>
    /// <param name="sfHolder">The search settings to convert to SQL-speak.</param>
    /// <returns>An empty string.</returns>
    public static string ParseSearchQuery(SFHolder sfHolder)
    {
        // Always returns an empty string; sfHolder is not read.
        string sql = string.Empty;
        return sql;
    }

    /// <summary>
    /// Gets an SFHolder object from the specified source. This function reduces the amount
    /// of boilerplater serialization code that is needed in the Document.aspx & Search.aspx pages.
    /// </summary>
    /// <param name="source">An XML serialization of an SFHolder.</param>
    /// <returns>A new instance of SFHolder.</returns>
    public static SFHolder LoadSFHolderXml(string source)
    {
        SFHolder retVal;
        XmlSerializer ser = new XmlSerializer(typeof(SFHolder));
        StringReader reader = null;

        try
        {
            // Malformed XML makes Deserialize throw, and the exception reaches the caller; the
            // finally only closes the reader.
            reader = new StringReader(source);

            retVal = (SFHolder)ser.Deserialize(reader);
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }

        return retVal;
    }

    /// <summary>
    /// Serializes an AuditHelper object and saves it to a string.
    /// </summary>
    /// <param name="source">The AuditHelper object to serialize.</param>
    /// <returns>The serialized AuditHelper as a string.</returns>
    public static string SaveXml(AuditHelper source)
    {
        // Only the public Audit property goes into the XML, under the AuditSettings root named in
        // the attribute.
        XmlSerializer ser = new XmlSerializer(typeof(AuditHelper));
        StringWriter writer = null;
        try
        {
            writer = new StringWriter();
            ser.Serialize(writer, source);
            return writer.ToString();
        }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }

    /// <summary>
    /// Returns an AuditHelper object
    /// </summary>
    /// <param name="source">The serialized AuditHelper</param>
    /// <returns>A new AuditHelper object.</returns>
    public static AuditHelper LoadXml(string source)
    {
        AuditHelper retVal;
        XmlSerializer ser = new XmlSerializer(typeof(AuditHelper));
        StringReader reader = null;

        try
        {
            reader = new StringReader(source);
            retVal = (AuditHelper)ser.Deserialize(reader);
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }

        return retVal;
    }

    #endregion Static Functions
}

public class ServerNameComparer : IComparer<ServerDetails>
{
    public int Compare(ServerDetails x, ServerDetails y)
    {
        string sensorX = string.Empty;
        string sensorY = string.Empty;

        sensorX = x.ServerName;
        sensorY = y.ServerName;

        // Two null names compare equal here. A null x with a non-null y throws on CompareTo.
        if (sensorX == sensorY)
        {
            return 0;
        }
        else
        {
            // CompareTo here is culture-sensitive; the <= never sees 0 from identical strings,
            // because they already returned 0 above.
            if (sensorX.CompareTo(sensorY) <= 0)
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

/// <summary>
/// Stores information about a database server, used by the UI.
/// </summary>
[Serializable]
public class ServerDetails
{
    private string server;
    private string database;
    private string tracePath;
    private bool enabled;
    private string guid;
    private string serverName;

    /// <summary>
    /// Default constructor
    /// </summary>
    public ServerDetails()
    {
    }

    /// <summary>
    /// Constructor with parameters
    /// </summary>
    /// <param name="server">Server instance name</param>
    /// <param name="database">Audit database name</param>
    /// <param name="tracePath">Path to trace files</param>
    /// <param name="enabled">Database enabled or disabled</param>
    /// <param name="guid">GUID of the audit database</param>
    public ServerDetails(string server, string database, string tracePath, bool enabled, string guid)
    {
        this.server = server;
        this.database = database;
        this.tracePath = tracePath;
        this.enabled = enabled;
        this.guid = guid;
    }

    public string Server
    {
        get { return this.server; }
        set { this.server = value; }
    }

    public string ServerName
    {
        get { return this.serverName; }
        set { this.serverName = value; }
    }
    
    public string Database
    {
        get { return this.database; }
        set { this.database = value; }
    }

    public string TracePath
    {
        get { return this.tracePath; }
        set { this.tracePath = value; }
    }

    public bool Enabled
    {
        get { return this.enabled; }
        set { this.enabled = value; }
    }

    public string Guid
    {
        get { return this.guid; }
        set { this.guid = value; }
    }
}
