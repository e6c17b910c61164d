using System;
using System.Security.Permissions;
using System.Diagnostics;
using ML.Remoting;
using System.Security.Principal;
using Store.Audit;
using System.Collections.Generic;
using TraceEventType = Store.Audit.TraceEventType;

namespace BradaTro.Store
{
    #region AuditDataRetrieval Class
    /// <summary>
    /// AuditDataRetrieval class implementing a set of methods that retrieve the data from the audit database/s defined within configuration file
    /// </summary>
    public class AuditDataRetrieval : MarshalByRefObject, IRemotingComponent
    {
        #region Constants
        ///<summary>CATEGORY constant to identify the source of the trace</summary>
        private const string CATEGORY = "AuditDataRetrieval";

        ///<summary>APPID constant to identify the application key name within the configuration file</summary>
        private const string APPID = "LANDETRO.MAR";

        ///<summary>XMLFile constant specifying the name of the file that contains the audit settings</summary>
        private const string XMLFILE = "AuditSettings.xml";
        #endregion

        #region Private Variables
        /// <summary>INSTANCE variable used to enforce singleton behavior</summary> 
        static AuditDataRetrieval INSTANCE = null;

        /// <summary>Config</summary>
        private string configDir;

        /// <summary>AuditHelper</summary>
        private AuditHelper auditHelper;

        private AuditBase auditBase;
        #endregion

        #region IRemotingComponent Implementation
        /// <summary>
        /// This method is used to manage the lifetime of the remoting component. It exists here to prevent lease maintanance.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
        public override System.Object InitializeLifetimeService()
        {
            // Returning null gives this remoting object an infinite lease, so it is never
            // disconnected for idle time and stays alive until the host process ends.
            return null;
        }

        /// <summary>
        /// Initialize function gets called once after the first call to Active. 
        /// It usually contains code for initializing and configuring the object.
        /// </summary>
        /// <param name="configDir">Config Directory</param>
        public bool Init(string configDir)
        {
            Trace.WriteLine("Initializing from " + configDir, CATEGORY);

            // Init must run before any query method is called: every Get method dereferences
            // auditHelper or auditBase, and both stay null until this line runs, so a call made
            // before Init fails with a NullReferenceException.
            auditHelper = new AuditHelper(configDir, APPID);
            // The AuditBase is keyed by CATEGORY. Every query asks it for the audit settings
            // afresh, so changes to the settings are picked up on the next call without
            // reinitializing.
            auditBase = new AuditBase(CATEGORY); 
                                   
            // configDir is stored here but no method in this class reads it again. The helper
            // above already received the directory directly.
            this.configDir = configDir;

            return true;
        }

        /// <summary>
        /// Uninitialize method to be called before server shutdown.
        /// </summary>
        public void UnInit()
        {
            Trace.WriteLine("UnInit", CATEGORY);
        }
        #endregion

        #region Constructor
        /// <summary>Constructor</summary>
        public AuditDataRetrieval()
        {
            // Only the first constructed object is recorded. Later constructions, including those
            // the remoting host makes, still produce separate objects, but INSTANCE keeps pointing
            // at the first one. The check is not synchronized, so two threads constructing at once
            // may both see null, and the last write wins.
            if (INSTANCE == null)
            {
                INSTANCE = this;
            }
        }
        #endregion

        #region CreateInstance
        /// <summary>
        /// Creates an instance of the AuditDataRetrieval. If there is already an existing instance, it returns that instance instead
        /// of creating a new instance
        /// </summary>
        public static AuditDataRetrieval CreateInstance()
        {
            // This returns whichever object was constructed first, even when that object was
            // created by the remoting host and not through this method. Init is not called on it
            // here, so the caller must know whether initialization already happened.
            if (INSTANCE != null)
            {
                return INSTANCE;
            }

            // The constructor registers this new object as INSTANCE, so later calls return this
            // same object.
            return new AuditDataRetrieval();
        }
        #endregion

        #region GetAuditBradatroData
        /// <summary>
        /// This method gets the bradatro data from the database
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="archiveStores">Output Archive Stores</param>
        /// <returns>True if the bradatro data was retrieved</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool GetAuditBradatroData(string connectionString, out List<ArchiveStore> archiveStores)
        {
            // Unlike the other queries, this one does not load the audit settings. It queries with
            // AuditType.Both against the connection string that the caller supplies.
            AuditType auditType = AuditType.MsSql;
            return auditHelper.GetAuditBradatroData(connectionString, out archiveStores, auditType);
        }
        #endregion

        #region GetImportData
        /// <summary>
        /// This method gets the import data from the database
        /// </summary>
        /// <param name="dbGuid">Database Guid</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The import data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public ImportData[] GetImportData(Guid dbGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn,
            int startRowIndex, int maxRows, out int totalRows)
        {
            // The None value and the empty string are only placeholders. Both are overwritten by
            // LoadAuditSettings before they are used.
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            ImportData[] importData = null;
            // totalRows is set to 0 before the settings are loaded. If the settings give no
            // connection string, the caller gets a null array and a count of 0, not an exception.
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            // A null or empty connection string means auditing is not configured or could not be
            // read. In that case the database is never contacted and the method returns null.
            // Callers must treat null as "no data" and must not treat it as an error.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Paging is passed through unchanged. For example, startRowIndex 40 with maxRows
                // 20 asks for the third page of 20 rows, and totalRows reports the full filtered
                // count so the caller can compute how many pages there are.
                importData = auditHelper.GetImportData(connectionString, dbGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return importData;
        }
        #endregion

        #region GetArchiveData
        /// <summary>
        /// This method gets the archive data from the database
        /// </summary>
        /// <param name="dbGuid">Database Guid</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The archive data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public ArchiveData[] GetArchiveData(Guid dbGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, 
            int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            ArchiveData[] archiveData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            // When no connection string is available, this returns null with totalRows 0, the same
            // as the import query.
            if (!string.IsNullOrEmpty(connectionString))
            {
                archiveData = auditHelper.GetArchiveData(connectionString, dbGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }
            return archiveData;
        }
        #endregion

        #region GetImportFilters
        /// <summary>
        /// This method returns a list of filters for the import filter page
        /// </summary>
        /// <returns>a list of filters for the import filter page</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public Dictionary<string, string> GetImportFilters()
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The result stays null rather than an empty dictionary when the audit settings yield
            // no connection string.
            Dictionary<string, string> dic = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                dic = auditHelper.GetImportFilters(connectionString, auditType);
            }

            return dic;
        }
        #endregion

        #region GetArchiveFilters
        /// <summary>
        /// This method returns a list of filters for the archive filter page
        /// </summary>
        /// <returns>a list of filters for the archive filter page</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public Dictionary<string, string> GetArchiveFilters()
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The result stays null rather than an empty dictionary when the audit settings yield
            // no connection string.
            Dictionary<string, string> dic = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                dic = auditHelper.GetArchiveFilters(connectionString, auditType);
            }

            return dic;
        }
        #endregion

        #region GetRetentionData
        /// <summary>
        /// This method gets the retention data from the database
        /// </summary>
        /// <param name="dbGuid">Database Guid</param>
        /// <param name="ruleGuid">Rule Guid</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The retention data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public RetentionData[] GetRetentionData(Guid dbGuid, Guid ruleGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn,
            int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The ruleGuid filter is passed on alongside dbGuid. The handling of an empty Guid is
            // left to the helper.
            RetentionData[] retentionData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                retentionData = auditHelper.GetRetentionData(connectionString, dbGuid, ruleGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return retentionData;
        }
        #endregion

        #region GetRetentionFilters
        /// <summary>
        /// This method returns a list of filters for the retention filter page
        /// </summary>
        /// <param name="dbDetails">Output Database Table Details</param>
        /// <param name="ruleDetails">Output Retention Rule Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetRetentionFilters(out Dictionary<string, string> dbDetails, out Dictionary<string, string> ruleDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // Both out parameters must be assigned on every path. Setting them to null first keeps
            // that rule when the settings yield no connection string and the helper is skipped.
            dbDetails = null;
            ruleDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetRetentionFilters(connectionString, out dbDetails, out ruleDetails, auditType);
            }
        }
        #endregion

        #region GetRetentionRule
        /// <summary>
        /// This method gets the specified retention rule in xml format
        /// </summary>
        /// <param name="dbName">Database Name</param>
        /// <param name="ruleName">Retention Rule Name</param>
        /// <param name="date">Date</param>
        /// <returns>The retention rule in xml form</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string GetRetentionRule(string dbName, string ruleName, DateTime date)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // Starts as an empty string rather than null, so a caller that gets no rule receives
            // "" and not null, unlike the array-returning queries.
            string retentionRuleXml = string.Empty;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                // The rule is looked up by database name, rule name and date, not by Guid. The
                // date presumably selects the version of the rule in force at that time.
                retentionRuleXml = auditHelper.GetRetentionRule(connectionString, dbName, ruleName, date, auditType);
            }

            return retentionRuleXml;
        }
        #endregion

        #region GetDLPData
        /// <summary>
        /// This method gets the DLP data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="action">Audit Action</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The DLP data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public DLPData[] GetDLPData(Guid userGuid, AuditAction action, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn,
            int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The array stays null when there is no connection string, and totalRows stays 0.
            DLPData[] dlpData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                dlpData = auditHelper.GetDLPData(connectionString, userGuid, action, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return dlpData;
        }
        #endregion

        #region GetDLPFilters
        /// <summary>
        /// This method returns a list of filters for the DLP filter page
        /// </summary>
        /// <param name="userDetails">Output User Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetDLPFilters(out Dictionary<string, string> userDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // userDetails stays null if the settings cannot be loaded.
            userDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetDLPFilters(connectionString, out userDetails, auditType);
            }
        }
        #endregion

        #region GetAccessControlData
        /// <summary>
        /// This method gets the access control data from the database
        /// </summary>
        /// <param name="configUserGuid">Configuration User Guid</param>
        /// <param name="affectedUserGuid">Affected User Guid (Removed If Revoked, NULL if Default Role)</param>
        /// <param name="granted">Granted (NULL, if Individual User Or Default Role)</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The access control data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public AccessControlData[] GetAccessControlData(Guid configUserGuid, Guid affectedUserGuid, bool? granted, 
            DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            AccessControlData[] accessControlData = null;
            // The nullable granted flag is passed through as is. A null value is handed to the
            // helper rather than being turned into true or false here.
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                accessControlData = auditHelper.GetAccessControlData(connectionString, configUserGuid, 
                    affectedUserGuid, granted, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, 
                    auditType);
            }

            return accessControlData;
        }
        #endregion

        #region GetAccessControlFilters
        /// <summary>
        /// This method returns a list of filters for the access control filter page
        /// </summary>
        /// <param name="configUserDetails">Output Configuration User Table Details</param>
        /// <param name="affectedUserDetails">Output Affected User Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetAccessControlFilters(out Dictionary<string, string> configUserDetails, out Dictionary<string, string> affectedUserDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // Both out dictionaries start as null and stay null when there is no connection
            // string.
            configUserDetails = null;
            affectedUserDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetAccessControlFilters(connectionString, out configUserDetails, out affectedUserDetails, auditType);
            }
        }
        #endregion

        #region GetConfigData
        /// <summary>
        /// This method gets the configuration data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="section">Section</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The configuration data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public ConfigurationData[] GetConfigData(Guid userGuid, string section, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn,
            int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The section string is passed to the helper unvalidated.
            ConfigurationData[] configData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                configData = auditHelper.GetConfigData(connectionString, userGuid, section, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return configData;
        }
        #endregion

        #region GetConfigFilters
        /// <summary>
        /// This method returns a list of filters for the configuration filter page
        /// </summary>
        /// <param name="userDetails">Output User Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetConfigFilters(out Dictionary<string, string> userDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // userDetails stays null if the settings cannot be loaded.
            userDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetConfigFilters(connectionString, out userDetails, auditType);
            }
        }
        #endregion

        #region GetConfigChanges
        /// <summary>
        /// This method returns the previous and new configuration content for a specified section and user action id
        /// </summary>
        /// <param name="configId">Config Id</param>
        /// <param name="prevConfig">Output Previous Config</param>
        /// <param name="newConfig">Output New Config</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetConfigChanges(long configId, out string prevConfig, out string newConfig)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The out strings start as empty strings, so a caller comparing the previous and new
            // configuration never receives null from this method itself.
            prevConfig = string.Empty;
            newConfig = string.Empty;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                // configId identifies a single audited change. The helper fills in both the
                // previous and the new content of that change.
                auditHelper.GetConfigChanges(connectionString, configId, out prevConfig, out newConfig, auditType);
            }
        }
        #endregion

        #region GetUserData
        /// <summary>
        /// This method gets user actions data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="auditAction">Audit Action</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The user actions data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public Dictionary<Guid, string> GetUserData(Guid userGuid, AuditAction auditAction, DateTime? dateFrom, 
            DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The result is keyed by Guid. If the settings give no connection string, null is
            // returned together with totalRows 0.
            Dictionary<Guid, string> userData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                userData = auditHelper.GetUserData(connectionString, userGuid, auditAction, 
                    dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return userData;
        }
        #endregion

        #region GetUserActions
        /// <summary>
        /// This method gets user actions data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="auditAction">Audit Action</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The user actions data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public UserActionsDataSet GetUserActions(Guid userGuid, AuditAction auditAction, DateTime? dateFrom, 
            DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // This returns a data set rather than an array. It is null when the settings give no
            // connection string.
            UserActionsDataSet userActionData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                userActionData = auditHelper.GetUserActions(connectionString, userGuid, 
                    auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return userActionData;
        }
        #endregion

        #region GetUserDateData
        /// <summary>
        /// This method gets user actions data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="auditAction">Audit Action</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The user actions data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public List<DateTime> GetUserDateData(Guid userGuid, AuditAction auditAction, DateTime? dateFrom,
            DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The list of dates is null, not empty, when there is no connection string.
            List<DateTime> userDatesData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                userDatesData = auditHelper.GetUserDateData(connectionString, userGuid, auditAction,
                    dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return userDatesData;
        }
        #endregion

        #region GetUserDateActions
        /// <summary>
        /// This method gets user actions data from the database
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="auditAction">Audit Action</param>
        /// <param name="dateFrom">Date From</param>
        /// <param name="dateTo">Date To</param>
        /// <param name="sortColumn">Sort Column</param>
        /// <param name="startRowIndex">Start Row Index</param>
        /// <param name="maxRows">Maximum Rows</param>
        /// <param name="totalRows">Output Total Rows</param>
        /// <returns>The user actions data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public UserActionsDataSet GetUserDateActions(Guid userGuid, AuditAction auditAction, DateTime? dateFrom,
            DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The data set is null when the settings give no connection string.
            UserActionsDataSet userDateActionData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                userDateActionData = auditHelper.GetUserDateActions(connectionString, userGuid,
                    auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return userDateActionData;
        }
        #endregion

        #region GetUserActionData
        /// <summary>
        /// This method gets detailed user action data for a specified user action id
        /// </summary>
        /// <param name="userActionId">User Action Id</param>
        /// <returns>The detailed user action data</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public UserActionData GetUserActionData(long userActionId)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // The result is null when the settings cannot be loaded. Callers cannot tell this
            // apart from a missing record unless the helper signals that differently.
            UserActionData userActionData = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                userActionData = auditHelper.GetUserActionData(connectionString, userActionId, auditType);
            }

            return userActionData;
        }
        #endregion

        #region GetUserFilters
        /// <summary>
        /// This method returns a list of filters for the User filter page
        /// </summary>
        /// <param name="userDetails">Output User Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetUserFilters(out Dictionary<string, string> userDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // userDetails stays null if the settings cannot be loaded.
            userDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, true);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetUserFilters(connectionString, out userDetails, auditType);
            }
        }
        #endregion

        #region GetDIDateData
        /// <summary>
        /// This method gets di trace dates from the database
        /// </summary>
        /// <param name="server">The localhost name to be used within AuditSettings.xml</param>
        /// <param name="userName">The user name</param>
        /// <param name="databaseName">The database Name</param>
        /// <param name="hostName">The host machine name</param>
        /// <param name="eventType">The severity type: Information, Warning or Critical</param>
        /// <param name="traceAction">The action that generated the trace</param>
        /// <param name="dateFrom">The start date for the traces</param>
        /// <param name="dateTo">The end date untill the traces should be collected</param>
        /// <param name="sortColumn">The table coulmn that the results should be sorted against</param>
        /// <param name="startRowIndex">For viewing traces in pages, this indicates at what row in the dataset the viewing should begin from</param>
        /// <param name="maxRows">For viewing traces in pages, this indicates the maximum number of traces that should be viewed per page</param>
        /// <param name="totalRows">Output param, the total number of traces in the dataset for the given criteria</param>
        /// <returns>List of trace dates in the selected dataset</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public List<DateTime> GetDIDateData(string server, string userName, string databaseName, string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            List<DateTime> actionDates = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, server);
            // The method returns null with totalRows 0 when no connection string is configured for
            // that server.
            if (!string.IsNullOrEmpty(connectionString))
            {
                actionDates = auditHelper.GetDIDateData(connectionString, userName, databaseName, hostName, eventType, traceAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return actionDates;
        }
        #endregion

        #region GetDISeverityActions
        /// <summary>
        /// This method gets di all traces from the database
        /// </summary>
        /// <param name="server">The localhost name to be used within AuditSettings.xml</param>
        /// <param name="userName">The user name</param>
        /// <param name="databaseName">The database Name</param>
        /// <param name="hostName">The host machine name</param>
        /// <param name="eventType">The severity type: Information, Warning or Critical</param>
        /// <param name="traceAction">The action that generated the trace</param>
        /// <param name="dateFrom">The start date for the traces</param>
        /// <param name="dateTo">The end date untill the traces should be collected</param>
        /// <param name="sortColumn">The table coulmn that the results should be sorted against</param>
        /// <param name="startRowIndex">For viewing traces in pages, this indicates at what row in the dataset the viewing should begin from</param>
        /// <param name="maxRows">For viewing traces in pages, this indicates the maximum number of traces that should be viewed per page</param>
        /// <param name="totalRows">Output param, the total number of traces in the dataset for the given criteria</param>
        /// <returns>List of traces in the selected dataset</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public TraceData[] GetDISeverityActions(string server, string userName, string databaseName, string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            TraceData[] auditData = null;
            totalRows = 0;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, server);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditData = auditHelper.GetDISeverityActions(connectionString, userName, databaseName, hostName, eventType, traceAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows, auditType);
            }

            return auditData;
        }
        #endregion

        #region GetDIData
        /// <summary>
        /// This method gets di trace error data from the database
        /// </summary>
        /// <param name="server">The localhost name to be used within AuditSettings.xml</param>
        /// <returns>di trace error data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string GetDIData(string server, long traceId)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            string error = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, server);
            if (!string.IsNullOrEmpty(connectionString))
            {
                // error stays null when no connection string is available for the server.
                error = auditHelper.GetDIData(connectionString, traceId, auditType);
            }

            return error;
        }
        #endregion

        #region GetDIData
        /// <summary>
        /// This method gets di trace text data from the database
        /// </summary>
        /// <param name="server">The localhost name to be used within AuditSettings.xml</param>
        /// <returns>di trace text data from the database</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public TraceTextData[] GetDIData(string server, string seqNo)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            TraceTextData[] traceData = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, server);
            if (!string.IsNullOrEmpty(connectionString))
            {
                traceData = auditHelper.GetDIData(connectionString, seqNo, auditType);
            }

            return traceData;
        }
        #endregion

        #region GetDIFilters
        /// <summary>
        /// This method returns a list of filters for the trace filter page
        /// </summary>
        /// <param name="server">The localhost name to be used within AuditSettings.xml</param>
        /// <param name="userDetails">Output User Table Details</param>
        /// <param name="databaseDetails">Output Database Table Details</param>
        /// <param name="hostDetails">Output Host Table Details</param>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void GetDIFilters(string server, out List<string> databaseDetails, out List<string> userDetails, out List<string> hostDetails)
        {
            AuditType auditType = AuditType.None;
            string connectionString = string.Empty;
            // All three out lists are assigned null first, so they are definitely assigned even
            // when the helper is not called.
            databaseDetails = null;
            userDetails = null;
            hostDetails = null;

            //Load the audit settings and get the connection string
            connectionString = auditBase.LoadAuditSettings(out auditType, server);
            if (!string.IsNullOrEmpty(connectionString))
            {
                auditHelper.GetDIFilters(connectionString, out databaseDetails, out userDetails, out hostDetails, auditType);
            }
        }
        #endregion

        #region GetNumTraces
        /// <summary>
        /// This method gets the number of traces for a specified connection string.
        /// </summary>
        /// <remarks>
        /// This method is used after the database has been cleared to get the updated total number of traces.
        /// </remarks>
        /// <param name="connectionString">The connection string</param>
        /// <param name="auditType">The audit type</param>
        /// <returns>Returns the number of traces</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public int GetNumTraces(string connectionString, AuditType auditType)
        {
            // The connection string and audit type come from the caller, and the settings file is
            // not consulted. The caller therefore needs values it obtained earlier, for example
            // from a previous query.
            return auditHelper.GetNumTraces(connectionString, auditType);
        }
        #endregion
    }
    #endregion
}
