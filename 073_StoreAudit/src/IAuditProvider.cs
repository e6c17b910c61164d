using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Store.Audit
{
    public interface IAuditProvider
    {
        /// <summary>
        /// Adds an entry to the audit trail.
        /// </summary>
        /// <param name="userName">The user performing the action.</param>
        /// <param name="messageID">The Message ID</param>
        /// <param name="inetMsgID">The internet Message ID</param>
        /// <param name="subject">The message Subject</param>
        /// <param name="sender">The messagae sender</param>
        /// <param name="recipients">The message recipients</param>
        /// <param name="sentDate">The message Sent Date</param>
        /// <param name="auditAction">The Audit Action type</param>
        /// <param name="status">The Audit status</param>
        /// <param name="databaseID">The database ID</param>
        /// <returns>True on succesful logging.</returns>
        bool AddAuditTrail(string userName,
                            int messageID,
                            string inetMsgID,
                            string subject,
                            string sender,
                            string recipients,
                            string sentDate,
                            AuditAction auditAction,
                            string status,
                            string databaseID);

        /// <summary>
        /// Inserts data in the audit trail table.
        /// </summary>
        /// <param name="connectionString">DB Connection String</param>
        /// <param name="auditId">The AuditId</param>
        /// <param name="callerSequenceNo">The audit sequence number</param>
        /// <param name="parentSequenceNo">The parent sequence number</param>
        /// <param name="auditAction">The audit action</param>
        /// <param name="status">The status of the audit action</param>
        /// <param name="auditDate">The date the action was performed</param>
        /// <param name="metaData">The meta data of the audit action</param>
        /// <param name="dbGuid">The database GUID</param>
        /// <param name="dbName">The database Name</param>
        /// <param name="inetMsgId">The Internet Message Id</param>
        /// <param name="emailAddress">The email address of the employee</param>
        void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo, 
            Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate,
            string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery);
        
        /// <summary>
        /// Inserts data in the audit trail table.
        /// </summary>
        /// <param name="connectionString">DB Connection String</param>
        /// <param name="auditId">The AuditId</param>
        /// <param name="callerSequenceNo">The audit sequence number</param>
        /// <param name="parentSequenceNo">The parent sequence number</param>
        /// <param name="auditAction">The audit action</param>
        /// <param name="status">The status of the audit action</param>
        /// <param name="auditDate">The date the action was performed</param>
        /// <param name="metaData">The meta data of the audit action</param>
        /// <param name="dbGuid">The database GUID</param>
        /// <param name="dbName">The database Name</param>
        /// <param name="inetMsgId">The Internet Message Id</param>
        /// <param name="emailAddress">The email address of the employee</param>
        void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo,
            Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate,
            string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress);


        /// <summary>
        /// Overload keyed by application and user identity rather than by message; it records the
        /// method name and its input data with the outcome.
        /// </summary>
        void AddAuditTrail(string connectionString, string applicationId,long auditId, Guid callerSequenceNo, string userName,
            string userDisplayName, Guid userGuid, string methodName, bool status, DateTime auditDate,
            string inputData, string metaData);


        /// <summary>
        /// Adds the Audit Details
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="applicationId">The application calling this method</param>
        /// <param name="dbGuid">The database GUID</param>
        /// <param name="dbName">The database Name</param>
        /// <param name="totalMsgs">The message count</param>
        /// <param name="date">The audit date</param>
        /// <param name="auditSource">The Audit Source</param>
        void AddAuditTrail(string connectionString, string applicationId, Guid dbGuid,
            string dbName, int totalMsgs, DateTime date, AuditSource auditSource);

        /// <summary>
        /// Adds the Audit Details
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="applicationId">The application calling this method</param>
        /// <param name="dbGuid">The database GUID</param>
        /// <param name="dbName">The database Name</param>
        /// <param name="ruleGuid">The rule GUID</param>
        /// <param name="ruleName">The rule Name</param>
        /// <param name="rule">The rule</param>
        /// <param name="totalMsgs">The message count</param>
        /// <param name="date">The audit date</param>
        void AddAuditTrail(string connectionString, string applicationId, Guid dbGuid,
            string dbName, Guid ruleGuid, string ruleName, string rule, int totalMsgs, DateTime date);

        /// <summary>
        /// Adds Audit trail for Configuration Changes
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="auditId">The AuditId</param>
        /// <param name="callerSequenceNo">Caller Sequence Number</param>
        /// <param name="newConfig">New Configuration</param>
        /// <param name="prevConfig">Prev Configuration</param>
        /// <param name="sectionChanged">The Section Changed</param>
        void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo,
            string newConfig, string prevConfig, BradaTro.CS.CSType sectionChanged, DateTime date);

        /// <summary>
        /// Takes the current audit id by reference, so an implementation may replace a null or
        /// existing id with the id that belongs to this application, address and user.
        /// </summary>
        void VerifyAuditId(string connectionString, ref long? currentAuditId, string applicationId,
            string ip, string userName, string userDisplayName, Guid userGuid, DateTime auditDate);

        /// <summary>
        /// Records a trace action for a caller sequence and host; the session id is nullable, so
        /// callers without one pass null.
        /// </summary>
        void AddBradatroAction(string connectionString, Guid callerSequenceNo, string hostName, 
            int? spid, TraceAction action);

        /// <summary>
        /// Same as the connection-string overload but runs on a connection the caller already
        /// holds, which leaves opening and closing it to the caller.
        /// </summary>
        void AddBradatroAction(SqlConnection sqlConnection, Guid callerSequenceNo, 
            string hostName, int? spid, TraceAction action);

        /// <summary>
        /// Returns a nullable sequence and also hands back the audit id through the out parameter,
        /// so callers get both values from one call.
        /// </summary>
        Guid? VerifyAuditSequence(string connectionString,Guid currentCallerSeq, string applicationId,
            string ip, string userName, string userDisplayName, Guid userGuid, DateTime auditDate, 
            out long auditId);

        /// <summary>
        /// The paged queries share one shape: startRowIndex and maxRows pick the page, and
        /// totalRows returns the full count so a screen can size its pager.
        /// </summary>
        ImportData[] GetImportData(string connectionString,Guid dbGuid, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        ArchiveData[] GetArchiveData(string connectionString,Guid dbGuid, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        /// <summary>
        /// Filter lookups return key and value string pairs for filling the filter lists on the
        /// reporting screens.
        /// </summary>
        Dictionary<string, string> GetImportFilters(string connectionString);

        Dictionary<string, string> GetArchiveFilters(string connectionString);

        RetentionData[] GetRetentionData(string connectionString,Guid dbGuid,
            Guid ruleGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn,
            int startRowIndex, int maxRows, out int totalRows);

        /// <summary>
        /// Fills two separate lookups, one for databases and one for rules, so both retention
        /// filters come from a single call.
        /// </summary>
        void GetRetentionFilters(string connectionString,out Dictionary<string, string> dbDetails,
            out Dictionary<string, string> ruleDetails);

        /// <summary>
        /// Looks up a retention rule by database name, rule name and date, so the rule returned is
        /// the one that matched that date.
        /// </summary>
        string GetRetentionRule(string connectionString, string dbName, string ruleName, DateTime date);

        DLPData[] GetDLPData(string connectionString,Guid userGuid, AuditAction action, 
            DateTime? dateFrom, DateTime? dateTo, 
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        void GetDLPFilters(string connectionString,out Dictionary<string, string> userDetails);

        /// <summary>
        /// A null granted value applies no grant filter; true or false limits the rows to granted
        /// or to revoked entries.
        /// </summary>
        AccessControlData[] GetAccessControlData(string connectionString,Guid configUserGuid, Guid affectedUserGuid, bool? granted, 
            DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        void GetAccessControlFilters(string connectionString,out Dictionary<string, string> configUserDetails, 
            out Dictionary<string, string> affectedUserDetails);

        ConfigurationData[] GetConfigData(string connectionString,Guid userGuid, string section, DateTime? dateFrom, DateTime? dateTo, 
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        void GetConfigFilters(string connectionString,out Dictionary<string, string> userDetails);

        /// <summary>
        /// Returns both versions of one configuration change, keyed by its id, so a screen can
        /// compare the previous and new settings.
        /// </summary>
        void GetConfigChanges(string connectionString,long configId, out string prevConfig, out string newConfig);

        Dictionary<Guid, string> GetUserData(string connectionString,Guid userGuid, AuditAction auditAction, 
            DateTime? dateFrom, DateTime? dateTo, 
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        UserActionsDataSet GetUserActions(string connectionString,Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo, 
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        /// <summary>
        /// Returns only the dates for the matching user actions, with the same paging and total
        /// count as the full query.
        /// </summary>
        System.Collections.Generic.List<DateTime> GetUserDateData(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);
            
        UserActionsDataSet GetUserDateActions(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        UserActionData GetUserActionData(string connectionString, long userActionId);

        void GetUserFilters(string connectionString, out Dictionary<string, string> userDetails);

        /// <summary>
        /// Trace queries filter by user, database, host, event type and trace action, with an
        /// optional date range.
        /// </summary>
        TraceData[] GetDISeverityActions(string connectionString, string userName, string databaseName,
            string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);
        
        System.Collections.Generic.List<DateTime> GetDIDateData(string connectionString, string userName, string databaseName,
            string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo,
            SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows);

        void GetDIFilters(string connectionString, out List<string> databaseDetails, out List<string> userDetails, 
            out List<string> hostDetails);

        /// <summary>
        /// One overload takes a sequence number as a string and returns trace text rows; the other
        /// takes a numeric trace id and returns one string.
        /// </summary>
        TraceTextData[] GetDIData(string connectionString, string seqNo);

        string GetDIData(string connectionString, long traceId);

        int GetNumTraces(string connectionString);

        bool UpdateTraceData(string connectionString, Guid callerSequenceNo, bool traceEnabled);

        bool SetTracePath(string connectionString, string tracePath);

        /// <summary>
        /// Saves the trace setting together with the list of archive stores against the caller's
        /// sequence.
        /// </summary>
        bool SetBradaTroAuditData(string connectionString, Guid callerSequenceNo, 
            bool traceEnabled, List<ArchiveStore> archiveStores);

        /// <summary>
        /// Fills the archive store list through the out parameter; the boolean result reports
        /// whether the read worked.
        /// </summary>
        bool GetBradaTroAuditData(string connectionString, out List<ArchiveStore> archiveStores);

        bool CreateAuditTrace(string connectionString, Guid callerSequenceNo, bool traceEnabled);

        bool EnableTrace(string connectionString, Guid callerSequenceNo, bool enable);

        bool StopTraces(string connectionString, Guid callerSequenceNo);

        /// <summary>
        /// deleteOldRows decides whether rows already loaded are removed before the trace file is
        /// loaded again.
        /// </summary>
        bool LoadTraceFile(string connectionString, Guid callerSequenceNo, bool deleteOldRows, bool traceEnabled);
    }
}
