/*
 * Puts the audit read and write operations behind one class that picks the implementation by
 * AuditType. Each public method asks its AuditFactory for the provider configured for the given
 * type, then forwards the remaining arguments to the provider method with the matching parameter
 * list. Return values and out or ref values are handed back as the provider sets them. Because the
 * factory re-reads the settings file on every lookup and rebuilds a provider once its cache entry
 * expires, each call pays for a settings parse, and the provider instance behind two calls may
 * differ. The AuditType argument is used only for the lookup and is never passed on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;

using BradaTro.Exceptions;
using BradaTro.CS;

namespace Store.Audit
{
    /// <summary>
    ///  Helper class for Audit classes.  
    ///  Discovers the Audit object to invoke as specified in AuditSettings.xml
    /// </summary>
    public class AuditHelper
    {
        #region Members
        private string appId;
        private string configDir;
        /// <summary>
        /// Created in the constructor and owned by this helper. It holds the provider cache and its
        /// own housekeeping timer, so separate helpers never share provider instances.
        /// </summary>
        private AuditFactory auditFactory;
        /// <summary>
        /// Initializes the class with the given configuration directory and application id.
        /// </summary>
        public AuditHelper(string configDir, string appId)
        {
            // Constructing the factory reads the cache settings from the application configuration
            // and starts the cleanup timer right away.
            this.auditFactory = new AuditFactory(configDir, appId);
            this.configDir = configDir;
            this.appId = appId;
        }
        #endregion

        #region Audit Calls
        /// <summary>
        /// This AddAuditTrail overload returns the provider's bool unchanged; the other
        /// AddAuditTrail overloads are void. sentDate and the message fields are plain strings and
        /// are forwarded without any parsing here.
        /// </summary>
        public bool AddAuditTrail(
            string userName,
            int messageID,
            string inetMsgID,
            string subject,
            string sender,
            string recipients,
            string sentDate,
            AuditAction auditAction,
            string status,
            string databaseID,
            AuditType auditType
            )
        {
            // The provider is resolved again on each call instead of being kept in a field, so a
            // provider rebuilt after cache expiry is picked up automatically.
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.AddAuditTrail(userName, messageID, inetMsgID, subject, sender, recipients, sentDate, auditAction, status, databaseID);
        }

        /// <summary>
        /// Differs from the next overload only by the extra searchQuery string before auditType.
        /// Both forward the connection string to the provider untouched.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            Int64 auditId,
            Guid callerSequenceNo,
            Guid parentSequenceNo,
            AuditAction auditAction,
            bool status,
            DateTime auditDate,
            string metaData,
            Guid dbGuid,
            string dbName,
            string inetMsgId,
            string emailAddress,
            string searchQuery,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, auditId, callerSequenceNo, parentSequenceNo, auditAction, status, auditDate, metaData, dbGuid, dbName, inetMsgId, emailAddress, searchQuery);
        }

        /// <summary>
        /// Same arguments as the overload above without searchQuery, routed to the provider's
        /// matching overload. With identical types in the leading positions, the compiler picks an
        /// overload only by argument count.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            Int64 auditId,
            Guid callerSequenceNo,
            Guid parentSequenceNo,
            AuditAction auditAction,
            bool status,
            DateTime auditDate,
            string metaData,
            Guid dbGuid,
            string dbName,
            string inetMsgId,
            string emailAddress,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, auditId, callerSequenceNo, parentSequenceNo, auditAction, status, auditDate, metaData, dbGuid, dbName, inetMsgId, emailAddress);
        }

        /// <summary>
        /// applicationId comes second here, and userName, userDisplayName and userGuid replace the
        /// database fields of the overloads above. Overload resolution relies on that changed
        /// position and type order.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            string applicationId,
            Int64 auditId,
            Guid callerSequenceNo,
            string userName,
            string userDisplayName,
            Guid userGuid,
            string methodName,
            bool status,
            DateTime auditDate,
            string inputData,
            string metaData,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, applicationId, auditId, callerSequenceNo, userName, userDisplayName, userGuid, methodName, status, auditDate, inputData, metaData);
        }

        /// <summary>
        /// This is the only AddAuditTrail overload with a parameter after auditType: auditSource is
        /// forwarded to the provider, while auditType is used only for the lookup.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            string applicationId,
            Guid dbGuid,
            string dbName,
            int totalMsgs,
            DateTime date,
            AuditType auditType,
            AuditSource auditSource)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, applicationId, dbGuid, dbName, totalMsgs, date, auditSource);
        }

        /// <summary>
        /// Forwards the database and rule identifiers, the rule text and totalMsgs in the same
        /// order they arrive here.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            string applicationId,
            Guid dbGuid,
            string dbName,
            Guid ruleGuid,
            string ruleName,
            string rule,
            int totalMsgs,
            DateTime date,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, applicationId, dbGuid, dbName, ruleGuid, ruleName, rule, totalMsgs, date);
        }

        /// <summary>
        /// newConfig comes before prevConfig here, which is the reverse of the out parameters of
        /// GetConfigChanges below; both are strings, so swapped arguments compile without
        /// complaint.
        /// </summary>
        public void AddAuditTrail(
            string connectionString,
            Int64 auditId,
            Guid callerSequenceNo,
            string newConfig,
            string prevConfig,
            CSType sectionChanged,
            DateTime date,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddAuditTrail(connectionString, auditId, callerSequenceNo, newConfig, prevConfig, sectionChanged, date);
        }

        /// <summary>
        /// spid is nullable, and a null value reaches the provider as null; nothing here
        /// substitutes a default.
        /// </summary>
        public void AddBradatroAction(
            string connectionString,
            Guid callerSequenceNo,
            string hostName,
            int? spid,
            TraceAction action,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddBradatroAction(connectionString, callerSequenceNo, hostName, spid, action);
        }

        /// <summary>
        /// Same as the overload above, but the caller's SqlConnection object is handed to the
        /// provider in place of a connection string. This method neither opens nor disposes it.
        /// </summary>
        public void AddBradatroAction(
            System.Data.SqlClient.SqlConnection sqlConnection, 
            Guid callerSequenceNo,
            string hostName,
            int? spid,
            TraceAction action,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.AddBradatroAction(sqlConnection, callerSequenceNo, hostName, spid, action);
        }

        #endregion

        /// <summary>
        /// currentAuditId is passed by ref, so whatever value the provider leaves in it replaces
        /// the caller's variable when this method returns.
        /// </summary>
        public void VerifyAuditId(
            string connectionString,
            ref Int64? currentAuditId,
            string applicationId,
            string ip,
            string userName,
            string userDisplayName,
            Guid userGuid,
            DateTime auditDate,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.VerifyAuditId(connectionString, ref currentAuditId, applicationId, ip, userName, userDisplayName, userGuid, auditDate);            
        }

        /// <summary>
        /// Both the returned nullable Guid and the out auditId come straight from the provider;
        /// this method adds nothing to either.
        /// </summary>
        public Guid? VerifyAuditSequence(
            string connectionString,
            Guid currentCallerSeq,
            string applicationId,
            string ip,
            string userName,
            string userDisplayName,
            Guid userGuid,
            DateTime auditDate,
            out Int64 auditId,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.VerifyAuditSequence(connectionString, currentCallerSeq, applicationId, ip, userName, userDisplayName, userGuid, auditDate, out auditId);
        }

        /// <summary>
        /// Paged query: startRowIndex and maxRows select the page, and the provider fills
        /// totalRows. Null dateFrom or dateTo values are forwarded as null.
        /// </summary>
        public ImportData[] GetImportData(
            string connectionString,
            Guid dbGuid,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetImportData(connectionString, dbGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Takes the same paging and date parameters as GetImportData and routes them to the
        /// provider's archive query.
        /// </summary>
        public ArchiveData[] GetArchiveData(
            string connectionString,
            Guid dbGuid,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetArchiveData(connectionString, dbGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// The connection string is the only argument the provider receives, and the dictionary it
        /// returns is passed back without copying.
        /// </summary>
        public Dictionary<string, string> GetImportFilters(string connectionString, AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetImportFilters(connectionString);
        }

        /// <summary>
        /// Mirrors GetImportFilters, but calls the provider's archive filter method.
        /// </summary>
        public Dictionary<string, string> GetArchiveFilters(string connectionString, AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetArchiveFilters(connectionString);
        }

        /// <summary>
        /// Adds ruleGuid between dbGuid and the dates; both are Guids, so the compiler cannot catch
        /// the two swapped at a call site.
        /// </summary>
        public RetentionData[] GetRetentionData(
            string connectionString,
            Guid dbGuid,
            Guid ruleGuid,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetRetentionData(connectionString, dbGuid, ruleGuid, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Both dictionaries are out parameters, so the provider must assign each one before this
        /// method can return normally.
        /// </summary>
        public void GetRetentionFilters(
            string connectionString,
            out Dictionary<string, string> dbDetails,
            out Dictionary<string, string> ruleDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetRetentionFilters(connectionString, out dbDetails, out ruleDetails);
        }

        /// <summary>
        /// Forwards the database name, rule name and date, and returns the provider's string as is.
        /// </summary>
        public string GetRetentionRule(
            string connectionString,
            string dbName,
            string ruleName,
            DateTime date,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetRetentionRule(connectionString, dbName, ruleName, date);
        }

        /// <summary>
        /// action is forwarded as an AuditAction filter alongside the usual date range and paging
        /// values.
        /// </summary>
        public DLPData[] GetDLPData(
            string connectionString,
            Guid userGuid,
            AuditAction action,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetDLPData(connectionString, userGuid, action, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Takes a single out dictionary, which the provider assigns.
        /// </summary>
        public void GetDLPFilters(
            string connectionString,
            out Dictionary<string, string> userDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetDLPFilters(connectionString, out userDetails);
        }

        /// <summary>
        /// configUserGuid and affectedUserGuid are both Guids in adjacent positions, and granted is
        /// a nullable bool forwarded as given, null included.
        /// </summary>
        public AccessControlData[] GetAccessControlData(
            string connectionString,
            Guid configUserGuid,
            Guid affectedUserGuid,
            bool? granted,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetAccessControlData(connectionString, configUserGuid, affectedUserGuid, granted, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// The two out dictionaries are assigned by the provider in the same order as
        /// configUserGuid and affectedUserGuid in GetAccessControlData.
        /// </summary>
        public void GetAccessControlFilters(
            string connectionString,
            out Dictionary<string, string> configUserDetails,
            out Dictionary<string, string> affectedUserDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetAccessControlFilters(connectionString, out configUserDetails, out affectedUserDetails); 
        }
    
        /// <summary>
        /// section is a free string filter forwarded unchanged, with the usual paging values after
        /// the dates.
        /// </summary>
        public ConfigurationData[] GetConfigData(
            string connectionString,
            Guid userGuid,
            string section,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetConfigData(connectionString, userGuid, section, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        public void GetConfigFilters(
            string connectionString,
            out Dictionary<string, string> userDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetConfigFilters(connectionString, out userDetails);
        }

        /// <summary>
        /// The out order here is prevConfig then newConfig, the reverse of the config-change
        /// overload of AddAuditTrail.
        /// </summary>
        public void GetConfigChanges(
            string connectionString, 
            Int64 configId,
            out string prevConfig,
            out string newConfig,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetConfigChanges(connectionString, configId, out prevConfig, out newConfig);
        }

        /// <summary>
        /// Returns a Guid-keyed dictionary built by the provider; totalRows is again filled by the
        /// provider rather than by counting the dictionary here.
        /// </summary>
        public Dictionary<Guid, string> GetUserData(
            string connectionString,
            Guid userGuid,
            AuditAction auditAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetUserData(connectionString, userGuid, auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        public UserActionsDataSet GetUserActions(
            string connectionString,
            Guid userGuid,
            AuditAction auditAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetUserActions(connectionString, userGuid, auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Takes the same parameter list as GetUserData and GetUserActions, but returns a list of
        /// DateTime values from the provider.
        /// </summary>
        public List<DateTime> GetUserDateData(
            string connectionString,
            Guid userGuid,
            AuditAction auditAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetUserDateData(connectionString, userGuid, auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        public UserActionsDataSet GetUserDateActions(
            string connectionString,
            Guid userGuid,
            AuditAction auditAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetUserDateActions(connectionString, userGuid, auditAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Looks up one record by its Int64 id; no paging or totalRows is involved.
        /// </summary>
        public UserActionData GetUserActionData(
            string connectionString,
            Int64 userActionId,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetUserActionData(connectionString, userActionId);
        }

        public void GetUserFilters(
            string connectionString,
            out Dictionary<string, string> userDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetUserFilters(connectionString, out userDetails);
        }

        /// <summary>
        /// Five filter values come before the date range, and the three string filters are
        /// adjacent, so their order must match the provider's signature exactly.
        /// </summary>
        public List<DateTime> GetDIDateData(
            string connectionString,
            string userName,
            string databaseName,
            string hostName,
            TraceEventType eventType,
            TraceAction traceAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetDIDateData(connectionString, userName, databaseName, hostName, eventType, traceAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        public TraceData[] GetDISeverityActions(
            string connectionString,
            string userName,
            string databaseName,
            string hostName,
            TraceEventType eventType,
            TraceAction traceAction,
            DateTime? dateFrom,
            DateTime? dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetDISeverityActions(connectionString, userName, databaseName, hostName, eventType, traceAction, dateFrom, dateTo, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// This GetDIData overload takes a string seqNo and returns TraceTextData[]; the one below
        /// takes an Int64 traceId and returns a string. The compiler chooses between them by the
        /// type of the second argument.
        /// </summary>
        public TraceTextData[] GetDIData(
            string connectionString,
            string seqNo,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetDIData(connectionString, seqNo);
        }

        /// <summary>
        /// The three lists are out parameters that the provider assigns in database, user, host
        /// order.
        /// </summary>
        public void GetDIFilters(
            string connectionString,
            out List<string> databaseDetails,
            out List<string> userDetails,
            out List<string> hostDetails,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            auditProvider.GetDIFilters(connectionString, out databaseDetails, out userDetails, out hostDetails);
        }

        public string GetDIData(
            string connectionString,
            Int64 traceId,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetDIData(connectionString, traceId);
        }

        /// <summary>
        /// Returns the provider's count unchanged.
        /// </summary>
        public int GetNumTraces(
            string connectionString,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetNumTraces(connectionString);
        }

        public bool SetTracePath(
            string connectionString,
            string tracePath,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.SetTracePath(connectionString, tracePath);
        }

        /// <summary>
        /// archiveStores is a reference to the caller's list, so any change the provider makes to
        /// it is visible to the caller afterwards.
        /// </summary>
        public bool SetBradaTroAuditData(
            string connectionString,
            Guid callerSequenceNo,
            bool traceEnabled,
            List<ArchiveStore> archiveStores,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.SetBradaTroAuditData(connectionString, callerSequenceNo, traceEnabled, archiveStores);
        }

        public bool CreateAuditTrace(
            string connectionString,
            Guid callerSequenceNo,
            bool traceEnabled,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.CreateAuditTrace(connectionString, callerSequenceNo, traceEnabled);
        }

        public bool EnableTrace(
            string connectionString,
            Guid callerSequenceNo,
            bool enable,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.EnableTrace(connectionString, callerSequenceNo, enable);
        }

        public bool StopTraces(
            string connectionString,
            Guid callerSequenceNo,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.StopTraces(connectionString, callerSequenceNo);
        }

        /// <summary>
        /// deleteOldRows and traceEnabled are adjacent bools forwarded in this order, so swapped
        /// arguments compile silently.
        /// </summary>
        public bool LoadTraceFile(
            string connectionString,
            Guid callerSequenceNo,
            bool deleteOldRows,
            bool traceEnabled,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.LoadTraceFile(connectionString, callerSequenceNo, deleteOldRows, traceEnabled);
        }

        /// <summary>
        /// The bool result is whatever the provider reports; nothing here inspects it.
        /// </summary>
        public bool UpdateTraceData(
            string connectionString,
            Guid callerSequenceNo,
            bool traceEnabled,
            AuditType auditType)
        {
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.UpdateTraceData(connectionString, callerSequenceNo, traceEnabled);
        }

        /// <summary>
        /// The public name here is GetAuditBradatroData, but it calls the provider's GetBradaTroAuditData.
        /// </summary>
        public bool GetAuditBradatroData(
            string connectionString,
            out List<ArchiveStore> archiveStores,
            AuditType auditType)
        {
            // archiveStores is an out parameter assigned by the provider, and the bool is returned
            // unchanged.
            IAuditProvider auditProvider = this.auditFactory.LoadAduitProvider(auditType);
            return auditProvider.GetBradaTroAuditData(connectionString, out archiveStores);
        }
    }
}
