/*
 * Records audit entries and manages server-side audit tracing for a remoted store service by
 * handing each request to an AuditHelper, with settings checks done through an AuditBase. One
 * shared instance is kept in a static field. The static entry points fetch it and call the
 * underscore-prefixed instance methods, stamping DateTime.Now where a date is needed. Init must
 * run on that instance before any audit call, because the helper and base objects are created only
 * there. Caller identity and sequence numbers travel in the remoting call context under
 * "__remoteAuditData", and the methods that read it trace a warning when it is absent. Role
 * demands on the instance methods require User, System or Administrator, depending on the
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BradaTro.Exceptions;
using BradaTro.Store.Properties;
using System.Runtime.Remoting.Lifetime;
using ML.Remoting;
using System.Diagnostics;

using BradaTro.Store;
using Store.Audit;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using Store.Dal.Elements.Email;
using BradaTro.CS;
using System.Data.SqlClient;
using System.IO;

namespace BradaTro.Store
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remote callers hold a proxy and every call runs on this
    /// object inside its own application domain.
    /// </summary>
    public class AuditDataUpload : MarshalByRefObject, IRemotingComponent
    {
        /// <summary>
        /// Trace category for every message written here, and also the name handed to AuditBase in
        /// Init.
        /// </summary>
        private const string CATEGORY = "AuditDataUpload";
        /// <summary>
        /// Application id handed to AuditHelper in Init.
        /// </summary>
        private const string APPID = "LANDETRO.MAR";
        /// <summary>
        /// Settings file name, combined with configDir by the message-based AddAuditTrail on every
        /// call.
        /// </summary>
        private const string XMLFILE = "AuditSettings.xml";

        /// <summary>
        /// Shared instance used by all static entry points; it is assigned by the first constructor
        /// call and never cleared.
        /// </summary>
        static AuditDataUpload INSTANCE = null;

        /// <summary>
        /// When no instance exists yet, the getter builds one and the constructor stores it in
        /// INSTANCE, so later calls return that same object. The getter never calls Init, so an
        /// object first created here still has null auditBase and auditHelper until Init runs on
        /// it.
        /// </summary>
        static AuditDataUpload Instance
        {
            get
            {
                if (INSTANCE == null)
                {
                    return new AuditDataUpload();
                }
                else
                {
                    return INSTANCE;
                }
            }
        }

        /// <summary>
        /// Directory given to Init; the message-based AddAuditTrail reads the settings file from
        /// it.
        /// </summary>
        private string configDir;

        /// <summary>
        /// Created in Init; it receives every audit write, verification and trace-management
        /// request from this class.
        /// </summary>
        private AuditHelper auditHelper;
        /// <summary>
        /// Created in Init; it supplies the audit settings string and audit type, parses the XML
        /// settings file and resolves database names from GUIDs.
        /// </summary>
        private AuditBase auditBase;

        private static bool loading;

        /// <summary>
        /// Static flag whose every read and write is echoed to the trace under CATEGORY, so its
        /// changes can be followed in the log.
        /// </summary>
        public static bool Loading
        {
            get
            {
                Trace.WriteLine("Loading " + loading, CATEGORY);
                return loading;
            }

            set
            {
                loading = value;
                Trace.WriteLine("Loading " + loading, CATEGORY);
            }
        }

        #region Remoting

        /// <summary>
        /// Returning null from InitializeLifetimeService gives this remoted object an infinite
        /// lease, so remoting never disconnects it for lease expiry. The LinkDemand requires the
        /// immediate caller to hold infrastructure permission.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        #region String operations

        /// <summary>
        /// Builds the helper objects from the given directory and must precede any audit call. It
        /// always returns true; an exception from either constructor propagates to the caller
        /// instead.
        /// </summary>
        public bool Init(string configDir)
        {
            Trace.WriteLine("Initializing from " + configDir, CATEGORY);
            //Load audit settings xml file
            this.auditHelper = new AuditHelper(configDir, APPID);
            this.auditBase = new AuditBase(CATEGORY);
            this.configDir = configDir;
            return true;
        }

        /// <summary>
        /// Only writes a trace line; nothing created in Init is released or reset.
        /// </summary>
        public void UnInit()
        {
            Trace.WriteLine("UnInit", CATEGORY);
        }
        #endregion

        #region Public Methods

        private string connectionString = string.Empty;

        /// <summary>
        /// The first object constructed, whether by remoting activation or by the Instance getter,
        /// becomes the shared one. Later objects work through their own references but are never
        /// shared.
        /// </summary>
        public AuditDataUpload()
        {
            if(INSTANCE == null)
            {
                INSTANCE = this;
            }
        }

        /// <summary>
        /// The PrincipalPermission demand throws SecurityException unless the current principal is
        /// in role User. The method returns -1 when the settings file says auditing is disabled, 1
        /// when the helper reports success and 0 when it reports failure. ParseAuditSettings runs
        /// on every call, so changes to the file take effect without a restart.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        public int AddAuditTrail(string userName,
            int messageId, DetailedMessage msg, 
            AuditAction auditAction, string status, string databaseID)
        {
            int returnvalue = -1;

            //load the configuration file, just to check whether auditing is enbled or not
            AuditSettings auditSettings = auditBase.ParseAuditSettings(Path.Combine(configDir, XMLFILE));

            if (auditSettings.Enabled)
            {
                string from = string.Empty;
                string to = string.Empty;
                // Dash placeholders go to the helper for every message field when no message is
                // supplied. When a message is present, all three are overwritten from it.
                string subject = "-";
                string inetMsgId = "-";
                string sentDate = "-";

                if (msg != null)
                {
                    StringBuilder fromAddrs = new StringBuilder();
                    StringBuilder toAddrs = new StringBuilder();

                    if (from != null && from.Length > 0)
                    {
                        fromAddrs.AppendFormat("{0};", from);
                    }

                    if (to != null && to.Length > 0)
                    {
                        toAddrs.AppendFormat("{0};", to);
                    }

                    // Both From and Sender entries go into the sender list, each followed by a
                    // semicolon. No length cap applies here, unlike the recipient list below.
                    for (int i = 0; i < msg.AddressCollection.Length; i++)
                    {
                        if (msg.AddressCollection[i].Type == AddressType.From ||
                            msg.AddressCollection[i].Type == AddressType.Sender)
                        {
                            fromAddrs.AppendFormat("{0};", msg.AddressCollection[i].Email);
                        }
                    }

                    // Collects To and CC entries into the recipient list, keeping its total length
                    // near 100 characters.
                    for (int i = 0; i < msg.AddressCollection.Length; i++)
                    {
                        if (msg.AddressCollection[i].Type == AddressType.To ||
                            msg.AddressCollection[i].Type == AddressType.CC)
                        {
                            if (toAddrs.ToString().Length + msg.AddressCollection[i].Email.Length <= 100)
                            {
                                toAddrs.AppendFormat("{0};", msg.AddressCollection[i].Email);
                            }
                            else
                            {
                                // truncate addresses if too long; not a critical field
                                break;
                            }
                        }
                    }

                    // TrimEnd removes only the trailing separators. A message with no matching
                    // addresses yields an empty string here, not a dash.
                    from = fromAddrs.ToString().TrimEnd(';');
                    to = toAddrs.ToString().TrimEnd(';');
                    subject = msg.Subject;
                    // Custom format of year-month-day, a comma, then 24-hour time. The ':'
                    // characters take the current culture's time separator.
                    sentDate = msg.SentDate.ToString("yyyy-MM-dd,HH:mm:ss");
                    inetMsgId = msg.InetMessageId;
                }
                else
                {
                    to = "-";
                    from = "-";
                }


                // Only the helper's boolean result is mapped to 1 or 0. AuditType.Text is passed
                // on every call, whatever type the settings would give.
                if (auditHelper.AddAuditTrail(userName, messageId,
                    inetMsgId, subject, from, to, sentDate, auditAction,
                    status,
                                      databaseID, AuditType.Text))
                {
                    returnvalue = 1;
                }
                else
                {
                    returnvalue = 0;
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Every static entry point follows one pattern: take the shared instance and forward to
        /// the matching underscore method, stamping local time from DateTime.Now where a date is
        /// needed. The role demand is then enforced on the instance method.
        /// </summary>
        public static void VerifyAuditId(ref long? currentAuditId, string applicationId, string userName, string userDisplayName, Guid userGuid, string ip)
        {
            AuditDataUpload instance = Instance;

            instance._VerifyAuditId(ref currentAuditId, applicationId, userName, userDisplayName, userGuid, ip, DateTime.Now);
        }


        /// <summary>
        /// The out auditId comes back 0 and the result null when the audit settings are empty.
        /// </summary>
        public static Guid? VerifyAuditSequence(Guid currentCallerSeq, string applicationId, string ip, string userName, string userDisplayName, Guid userGuid, out long auditId)
        {
            AuditDataUpload instance = Instance;

            return instance._VerifyAuditSequence(currentCallerSeq, applicationId, ip, userName, userDisplayName, userGuid, DateTime.Now, out auditId);
        }

        /// <summary>
        /// A Search action produces two entries in the instance method, one without and one with
        /// the query.
        /// </summary>
        public static void AddUserActionAuditTrail(Guid parentSequenceNo, AuditAction auditAction, bool status, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(parentSequenceNo, auditAction, status, DateTime.Now, metaData, dbGuid, dbName, inetMsgId, emailAddress, searchQuery);
        }

        /// <summary>
        /// Same path as the user-action call but without a search query, so a Search action gives a
        /// single entry here.
        /// </summary>
        public static void AddDLPAuditTrail(Guid parentSequenceNo, AuditAction auditAction, bool status, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(parentSequenceNo, auditAction, status, DateTime.Now, metaData, dbGuid, dbName, inetMsgId, emailAddress);
        }

        /// <summary>
        /// The instance method requires role System and only traces its failures, so this call
        /// never throws an audit error.
        /// </summary>
        public static void AddAuditTrail(string applicationId, string userName, string userDisplayName, Guid userGuid, string methodName, bool status, string inputData, string metaData)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(applicationId, userName, userDisplayName, userGuid, methodName, status, DateTime.Now, inputData, metaData);
        }

        /// <summary>
        /// The database name is resolved from databaseGuid inside the instance method, and failures
        /// are traced only.
        /// </summary>
        public static void AddAuditTrail(string applicationId, Guid databaseGuid, int totalMsgs, AuditSource auditSource)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(applicationId, databaseGuid, totalMsgs, DateTime.Now, auditSource);
        }

        /// <summary>
        /// Rule details and the message count are forwarded together with the database name
        /// resolved from databaseGuid.
        /// </summary>
        public static void AddAuditTrail(string applicationId, Guid databaseGuid, Guid ruleGuid, string ruleName, string rule, int totalMsgs)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(applicationId, databaseGuid, ruleGuid, ruleName, rule, totalMsgs, DateTime.Now);
        }

        /// <summary>
        /// A configuration entry is recorded only when the two texts differ, ignoring case.
        /// </summary>
        public static void AddConfigAuditTrail(string newConfig, string prevConfig, CSType sectionChanged)
        {
            AuditDataUpload instance = Instance;

            instance._AddAuditTrail(newConfig, prevConfig, sectionChanged, DateTime.Now);
        }

        /// <summary>
        /// Overload keyed by server name: the instance method loads settings for that server before
        /// recording.
        /// </summary>
        public static void AddBradatroAction(string server, string hostName, Int32? spid, TraceAction action)
        {
            AuditDataUpload instance = Instance;

            instance._AddBradatroAction(server, hostName, spid, action);
        }

        /// <summary>
        /// Overload keyed by an open connection: the instance method skips the settings lookup and
        /// takes the audit type from the call context.
        /// </summary>
        public static void AddBradatroAction(SqlConnection sqlConnection, string hostName, Int32? spid, TraceAction action)
        {
            AuditDataUpload instance = Instance;

            instance._AddBradatroAction(sqlConnection, hostName, spid, action);

        }

        /// <summary>
        /// The trace-management wrappers from here on return the helper's boolean. Unlike the audit
        /// writers, exceptions from these propagate unchanged to the caller.
        /// </summary>
        public static bool SetTracePath(string connectionString, string tracePath, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._SetTracePath(connectionString, tracePath, auditType);
        }

        public static bool SetBradaTroAuditData(string connectionString, List<ArchiveStore> archiveStores, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._SetBradaTroAuditData(connectionString, archiveStores, auditType);
        }

        public static bool CreateAuditTrace(string connectionString, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._CreateAuditTrace(connectionString, auditType);
        }

        public static bool EnableTrace(string connectionString, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._EnableTrace(connectionString, auditType);
        }

        public static bool StopTraces(string connectionString, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._StopTraces(connectionString, auditType);
        }

        public static bool LoadTraceFile(string connectionString, bool deleteOldRows, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._LoadTraceFile(connectionString, deleteOldRows, auditType);
        }

        public static bool UpdateTraceData(string connectionString, AuditType auditType)
        {
            AuditDataUpload instance = Instance;

            return instance._UpdateTraceData(connectionString, auditType);
        }

        /// <summary>
        /// Role User. LoadAuditSettings with false yields the settings text and the audit type.
        /// When the text is empty nothing is verified and currentAuditId stays as passed. Errors
        /// are traced and rethrown with a bare throw, which keeps the original stack trace.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        public void _VerifyAuditId(ref long? currentAuditId, string applicationId, string userName, string userDisplayName, Guid userGuid, string ip, DateTime date)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    auditHelper.VerifyAuditId(auditSettings, ref currentAuditId, applicationId, ip, userName, userDisplayName, userGuid, date, auditType);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error. Verify Audit Id: " + ex.Message, CATEGORY);
                throw;
            }
        }

        /// <summary>
        /// Role User. Returns the caller sequence from the helper, or null when the settings are
        /// empty or nothing is verified.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        public Guid? _VerifyAuditSequence(Guid currentCallerSeq, string applicationId, string ip, string userName, string userDisplayName, Guid userGuid, DateTime date, out long auditId)
        {
            AuditType auditType;
            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;
            Guid? callerSeqNo = null;
            
            // Assigned before the try so the out parameter has a value on every path, including
            // the empty-settings one.
            auditId = 0;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    callerSeqNo = auditHelper.VerifyAuditSequence(auditSettings, currentCallerSeq, applicationId, ip, userName, userDisplayName, userGuid, date, out auditId, auditType);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error. Verify Audit Sequence: " + ex.Message, CATEGORY);
                throw;
            }

            return callerSeqNo;
        }

        /// <summary>
        /// Role User. The call context under "__remoteAuditData" supplies the audit id and caller
        /// sequence; without it only a warning is traced. An AuditException is rethrown and any
        /// other exception is traced and swallowed, so callers see only audit-specific failures.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        public void _AddAuditTrail(Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    // CallContext.GetData returns the value attached to the current call. The
                    // as-cast yields null when the entry is missing or of another type.
                    AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                    if (context != null)
                    {
                        //audit trail for search would be added twice, once as a normal action, and 
                        //again as a specific action for search
                        if (auditAction == AuditAction.Search)
                        {
                            auditHelper.AddAuditTrail(auditSettings, context.AuditID, context.CallerSequenceNo, parentSequenceNo, auditAction, status, auditDate, metaData, dbGuid, dbName, inetMsgId, emailAddress, auditType);
                        }


                        auditHelper.AddAuditTrail(auditSettings, context.AuditID, context.CallerSequenceNo, parentSequenceNo, auditAction, status, auditDate, metaData, dbGuid, dbName, inetMsgId, emailAddress, searchQuery, auditType);
                    }
                    else
                    {
                        Trace.WriteLine("Warning: Add audit trail failed (User Actions): Audit Call Context is not set", CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                AuditException auditExc = ex as BradaTro.Exceptions.AuditException;

                if (auditExc == null)
                {
                    Trace.WriteLine("Error. Add audit trail failed (User Actions): " + ex.Message, CATEGORY);
                }
                else
                {
                    throw auditExc;
                }
            }
        }

        /// <summary>
        /// Role User. Same flow as the user-action overload but without a search query, so every
        /// action, Search included, writes exactly one entry.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        public void _AddAuditTrail(Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                    if (context != null)
                    {
                        auditHelper.AddAuditTrail(auditSettings, context.AuditID, context.CallerSequenceNo, parentSequenceNo, auditAction, status, auditDate, metaData, dbGuid, dbName, inetMsgId, emailAddress, auditType);
                    }
                    else
                    {
                        Trace.WriteLine("Warning: Add audit trail failed (DLP): Audit Call Context is not set", CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                // Same split as the user-action path: an AuditException reaches the caller, and
                // anything else is only traced.
                AuditException auditExc = ex as BradaTro.Exceptions.AuditException;

                if (auditExc == null)
                {
                    Trace.WriteLine("Error. Add audit trail failed (DLP): " + ex.Message, CATEGORY);
                }
                else
                {
                    throw auditExc;
                }
            }
        }

        /// <summary>
        /// Role System. Unlike the User and Administrator methods, every exception, AuditException
        /// included, is traced and swallowed here. The trace lines carry applicationId so failures
        /// can be told apart per caller.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void _AddAuditTrail(string applicationId, string userName, string userDisplayName, Guid userGuid, string methodName, bool status, DateTime auditDate, string inputData, string metaData)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    Trace.WriteLine("Get context data", CATEGORY);
                    AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                    if (context != null)
                    {
                        auditHelper.AddAuditTrail(auditSettings, applicationId, context.AuditID, context.CallerSequenceNo, userName, userDisplayName, userGuid, methodName, status, auditDate, inputData, metaData, auditType);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Warning: Add audit trail failed (BE {0}): Audit Call Context is not set", applicationId), CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error. Add audit trail failed (BE {0}): {1}", applicationId, ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Role System. No call context is read, so this entry is written even without one. The
        /// database name comes from AuditBase.GetDbName, and any failure is traced and swallowed.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void _AddAuditTrail(string applicationId, Guid databaseGuid, int totalMsgs, DateTime date, AuditSource auditSource)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    auditHelper.AddAuditTrail(auditSettings, applicationId, databaseGuid, auditBase.GetDbName(databaseGuid), totalMsgs, date, auditType, auditSource);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error. Add audit trail failed (Bulk Import): " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Role System. Same shape as the bulk overload, adding the rule GUID, name and text. Any
        /// failure is traced and swallowed.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        public void _AddAuditTrail(string applicationId, Guid databaseGuid, Guid ruleGuid, string ruleName, string rule, int totalMsgs, DateTime date)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    auditHelper.AddAuditTrail(auditSettings, applicationId, databaseGuid, auditBase.GetDbName(databaseGuid), ruleGuid, ruleName, rule, totalMsgs, date, auditType);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error. Add audit trail failed (Retention): " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Role Administrator. Records the previous and new configuration text for the changed
        /// section, but only when a call context exists and the texts differ.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void _AddAuditTrail(string newConfig, string prevConfig, CSType sectionChanged, DateTime date)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, false);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                    if (context != null)
                    {
                        // The comparison ignores case under invariant rules, so a change of letter
                        // case alone is not recorded. A null newConfig throws
                        // NullReferenceException here, which lands in the catch as a traced error.
                        if (!newConfig.Equals(prevConfig, StringComparison.InvariantCultureIgnoreCase))
                        {
                            auditHelper.AddAuditTrail(auditSettings, context.AuditID, context.CallerSequenceNo, newConfig, prevConfig, sectionChanged, date, auditType);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Add Audit trail failed (Configuration) : No change detected in secion {0}", sectionChanged.ToString()), CATEGORY);
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Warning: Add audit trail failed (Configuration): Audit Call Context is not set", CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                AuditException auditExc = ex as BradaTro.Exceptions.AuditException;

                if (auditExc == null)
                {
                    Trace.WriteLine("Error. Add audit trail failed (Configuration): " + ex.Message, CATEGORY);
                }
                else
                {
                    throw auditExc;
                }
            }
        }

        /// <summary>
        /// Role Administrator. Uses the LoadAuditSettings overload that takes the server name
        /// instead of false. An empty result or a missing call context means nothing is recorded.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void _AddBradatroAction(string server, string hostName, Int32? spid, TraceAction action)
        {
            AuditType auditType;

            //load the configuration file, just to check whether auditing is enbled or not
            string auditSettings = string.Empty;

            try
            {
                auditSettings = auditBase.LoadAuditSettings(out auditType, server);

                if (!string.IsNullOrEmpty(auditSettings))
                {
                    AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                    if (context != null)
                    {
                        auditHelper.AddBradatroAction(auditSettings, context.CallerSequenceNo, hostName, spid, action, auditType);
                    }
                    else
                    {
                        Trace.WriteLine("Warning: Add audit trail failed (BradaTro Actions): Audit Call Context is not set", CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                AuditException auditExc = ex as BradaTro.Exceptions.AuditException;

                if (auditExc == null)
                {
                    Trace.WriteLine("Error. Add audit trail failed (BradaTro Actions): " + ex.Message, CATEGORY);
                }
                else
                {
                    throw auditExc;
                }
            }
        }

        /// <summary>
        /// Role Administrator. Skips the settings lookup: the audit type and caller sequence both
        /// come from the call context, so nothing is recorded without one.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public void _AddBradatroAction(SqlConnection sqlConnection, string hostName, Int32? spid, TraceAction action)
        {
            try
            {
                AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

                if (context != null)
                {
                    auditHelper.AddBradatroAction(sqlConnection, context.CallerSequenceNo, hostName, spid, action, context.AuditType);
                }
                else
                {
                    Trace.WriteLine("Warning: Add audit trail failed (BradaTro Actions): Audit Call Context is not set", CATEGORY);
                }
            }
            catch (Exception ex)
            {
                AuditException auditExc = ex as BradaTro.Exceptions.AuditException;

                if (auditExc == null)
                {
                    Trace.WriteLine("Error. Add audit trail failed (BradaTro Actions): " + ex.Message, CATEGORY);
                }
                else
                {
                    throw auditExc;
                }
            }
        }

        /// <summary>
        /// Role Administrator. A straight pass-through: no call context, no settings check and no
        /// exception handling.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _SetTracePath(string connectionString, string tracePath, AuditType auditType)
        {
            return auditHelper.SetTracePath(connectionString, tracePath, auditType);
        }

        /// <summary>
        /// Role Administrator. Without a call context, a new random GUID is used as the caller
        /// sequence and tracing is treated as off. With a context, both values come from it.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _SetBradaTroAuditData(string connectionString, List<ArchiveStore> archiveStores, AuditType auditType)
        {
            Guid certSeq = Guid.NewGuid();
            bool traceEnabled = false;
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                certSeq = context.CallerSequenceNo;
                traceEnabled = context.TraceEnabled;
            }
            else
            {
                Trace.WriteLine("Warning: Set BradaTro Audit Data: Audit Call Context is not set", CATEGORY);
            }

            return auditHelper.SetBradaTroAuditData(connectionString, certSeq, traceEnabled, archiveStores, auditType);
        }

        /// <summary>
        /// Role Administrator. Unlike the neighbouring methods, the fallback caller sequence here
        /// is Guid.Empty rather than a new GUID.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _CreateAuditTrace(string connectionString, AuditType auditType)
        {
            Guid certSeq = Guid.Empty;
            bool traceEnabled = false;
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                certSeq = context.CallerSequenceNo;
                traceEnabled = context.TraceEnabled;
            }
            else
            {
                Trace.WriteLine("Warning: Create Audit Trace: Audit Call Context is not set", CATEGORY);
            }
            return auditHelper.CreateAuditTrace(connectionString, certSeq, traceEnabled, auditType);
        }

        /// <summary>
        /// Role Administrator. Uses the same fallbacks as SetBradaTroAuditData: a new GUID and
        /// tracing off when no context is set.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _EnableTrace(string connectionString, AuditType auditType)
        {
            Guid certSeq = Guid.NewGuid();
            bool traceEnabled = false;
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                certSeq = context.CallerSequenceNo;
                traceEnabled = context.TraceEnabled;
            }
            else
            {
                Trace.WriteLine("Warning: Enable Trace: Audit Call Context is not set", CATEGORY);
            }

            return auditHelper.EnableTrace(connectionString, certSeq, traceEnabled, auditType);
        }

        /// <summary>
        /// Role Administrator. Only the caller sequence is taken from the context; no trace flag is
        /// passed to the helper.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _StopTraces(string connectionString, AuditType auditType)
        {
            Guid certSeq = Guid.NewGuid();
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                certSeq = context.CallerSequenceNo;
            }
            else
            {
                Trace.WriteLine("Warning: Stop Traces: Audit Call Context is not set", CATEGORY);
            }

            return auditHelper.StopTraces(connectionString, certSeq, auditType);
        }

        /// <summary>
        /// Role Administrator. deleteOldRows passes through unchanged, and the caller sequence and
        /// trace flag fall back as in EnableTrace.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _LoadTraceFile(string connectionString, bool deleteOldRows, AuditType auditType)
        {
            Guid certSeq = Guid.NewGuid();
            bool traceEnabled = false;
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                traceEnabled = context.TraceEnabled;
                certSeq = context.CallerSequenceNo;
            }
            else
            {
                Trace.WriteLine("Warning: Load Trace File: Audit Call Context is not set", CATEGORY);
            }

            return auditHelper.LoadTraceFile(connectionString, certSeq, deleteOldRows, traceEnabled, auditType);
        }

        /// <summary>
        /// Role Administrator. Uses the same context fallbacks as LoadTraceFile, and any helper
        /// exception propagates to the caller.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool _UpdateTraceData(string connectionString, AuditType auditType)
        {
            Guid certSeq = Guid.NewGuid();
            bool traceEnabled = false;
            AuditLogicalCallContextData context = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

            if (context != null)
            {
                traceEnabled = context.TraceEnabled;
                certSeq = context.CallerSequenceNo;
            }
            else
            {
                Trace.WriteLine("Warning: UpdateTraceData: Audit Call Context is not set", CATEGORY);
            }

            return auditHelper.UpdateTraceData(connectionString, certSeq, traceEnabled, auditType);
        }
        #endregion

 

    }
}
