/*
 * Writes audit entries as comma-separated lines to one text file per database, under the Audit
 * folder of the configured product path. AddAuditTrail resolves the database name from its id
 * through the local store cache and reads AuditSettings.xml from the config directory. It then
 * serializes writers through a named mutex per database name. While holding it, it renames a file
 * left under an older database name for the same id. It then appends through either a plain
 * FileStream or a FileStreamWithBackup that rolls the file by size and count, depending on the
 * BackUp setting.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using BradaTro.CS;
using System.Text;
using System.Threading;
using BradaTro.Exceptions;

namespace Store.Audit
{
    public class TextAuditProvider : IAuditProvider
    {
        /// <summary>
        /// Column header for a new file. Each record written below follows this order, with Date,
        /// Time and Milliseconds all coming from one formatted timestamp.
        /// </summary>
        private const string HEADER = "Date,Time,Milliseconds,User,Message ID,Inet Message ID,Subject,Sender,Recipients,Sent Date,Action,Status\r\n\r\n";
        private const string CATEGORY = "AuditProviders";
        /// <summary>
        /// Subfolder created under appSettings ProductPath to hold the audit files.
        /// </summary>
        private const string FOLDER = "Audit";
        /// <summary>
        /// Settings file name, looked up in configDir.
        /// </summary>
        private const string XMLFILE = "AuditSettings.xml";

        #region Private Field(s)

        /// <summary>
        /// Replaced on each ResolveDbName call by LoadStoreSettings; csDatabases then holds that
        /// cache's store or its safe store.
        /// </summary>
        private CSLocalCache csCoordinator;
        private CSDatabases csDatabases;
        /// <summary>
        /// Recreated on every AddAuditTrail call before the settings are parsed.
        /// </summary>
        private AuditBase auditBase;
        private string configDir;

        #endregion

        #region Constructor

        /// <summary>
        /// configDir is the directory holding AuditSettings.xml.
        /// </summary>
        public TextAuditProvider(string configDir)
        {
            this.configDir = configDir;
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Returns true once the entry is written; false when resolving the database, reading the
        /// settings, building the folder path or mutex, or writing the file fails (traced).
        /// </summary>
        public bool AddAuditTrail(string userName, int messageID, string inetMsgID, string subject, string sender, string recipients, string sentDate, AuditAction auditAction, string status, string databaseID)
        {
            bool result = false;
            FileStream stream = null;
            string strFolder = string.Empty;
            string strPath = string.Empty;
            TextWriter writer = null;
            // True means the header must not be written, either because a file for this id already
            // exists or because FileStreamWithBackup writes the header itself.
            bool backUp = false;
            Mutex mutex = null;
            FileStreamWithBackup backUpStream = null;
            bool holdLock = false;

            try
            {
                // An id not found in the store gives an empty name, so the mutex is named "Mutex_"
                // and the file for id "abc" becomes "_abc.txt".
                string dbName = ResolveDbName(databaseID);

                auditBase = new AuditBase(CATEGORY);
                AuditSettings settings = auditBase.ParseAuditSettings(Path.Combine(configDir, XMLFILE));
                // If ProductPath is missing from appSettings, Path.Combine receives null and
                // throws, which the outer catch turns into a false result.
                strFolder = Path.Combine(ConfigurationManager.AppSettings["ProductPath"], FOLDER);
                // Named mutex shared by every process that opens the same name, so writers for the
                // same database take turns on its file.
                mutex = new Mutex(false, "Mutex_" + dbName);

                try
                {
                    try
                    {
                        if (mutex != null)
                        {
                            // Blocks with no timeout. An AbandonedMutexException from a holder
                            // that died still grants ownership, so the mutex is released here.
                            try { holdLock = mutex.WaitOne(); }
                            catch (AbandonedMutexException) { holdLock = true; }

                            // The rename check, the header decision and the append all run inside
                            // the lock, so another writer for the same name cannot interleave with
                            // them.
                            try
                            {
                                DirectoryInfo dir = new DirectoryInfo(strFolder);

                                //Create audit folder if it does not exist
                                if (!Directory.Exists(strFolder))
                                {
                                    dir.Create();
                                }

                                // Existing .txt files are listed first so that a file for this id
                                // under an older database name can be found.
                                FileInfo[] files = dir.GetFiles("*.txt");

                                // The target name joins the resolved name and the raw id, e.g.
                                // "Sales" and "abc" give "Sales_abc.txt".
                                strPath = Path.Combine(strFolder, string.Format("{0}_{1}.txt", dbName, databaseID));

                                // Any listed file whose name contains the id counts as an existing
                                // file, so no header is written. The first one that contains the
                                // id but not the current name is moved to the target name, its
                                // .bak first, and the loop stops. For example, "Old_abc.txt"
                                // becomes "Sales_abc.txt". If the target already exists, the move
                                // throws and the call returns false.
                                foreach (FileInfo file in files)
                                {
                                    if (file.Name.Contains(databaseID)) { backUp = true; }

                                    if (file.Name.Contains(databaseID) && !file.Name.Contains(dbName))
                                    {
                                        //check if backup exists, before raname audit file
                                        if (File.Exists(Path.Combine(strFolder, Path.ChangeExtension(file.Name, ".bak"))))
                                        {
                                            //rename backup file
                                            File.Move(Path.Combine(strFolder, Path.ChangeExtension(file.Name, ".bak")), Path.ChangeExtension(strPath, ".bak"));
                                            System.Diagnostics.Trace.WriteLine(string.Format("(Text) Backup file [{0}] renamed to [{1}]", Path.ChangeExtension(file.Name, ".bak"), Path.ChangeExtension(Path.GetFileName(strPath), ".bak")), CATEGORY);
                                        }

                                        System.Diagnostics.Trace.WriteLine(string.Format("(Text) Audit file [{0}] renamed to [{1}]", file.Name, Path.GetFileName(strPath)), CATEGORY);
                                        file.MoveTo(strPath);
                                        break;
                                    }
                                }

                                bool backUpEnabled = false;

                                // A missing or non-boolean BackUp value counts as false and
                                // selects a plain append stream with no size limit;
                                // FileShare.ReadWrite lets other readers and writers open the file
                                // meanwhile.
                                if (!bool.TryParse(settings.BackUp, out backUpEnabled) || !backUpEnabled)
                                {
                                    stream = new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                                }
                                else
                                {
                                    // FileStreamWithBackup is handed HEADER, so backUp is forced
                                    // true to keep the header from being written a second time
                                    // here.
                                    backUp = true;

                                    long lSize = 0;
                                    // A MaxLength that is missing, non-numeric or zero falls back
                                    // to 5242880, and MaxCount falls back to 1 under the same
                                    // rule; negative values pass through. For example, MaxLength
                                    // "" gives 5242880 and MaxCount "3" gives 3.
                                    if (string.IsNullOrEmpty(settings.MaxLength) || !long.TryParse(settings.MaxLength.ToString(), out lSize) || lSize == 0) { lSize = 5242880; }
                                    int iBackup = 0;
                                    if (string.IsNullOrEmpty(settings.MaxCount) || !int.TryParse(settings.MaxCount.ToString(), out iBackup) || iBackup == 0) { iBackup = 1; }

                                    backUpStream = new FileStreamWithBackup(strPath, lSize, iBackup, FileMode.Append, FileShare.ReadWrite, HEADER);
                                }

                                // backUpEnabled is true only on the rolling branch, which is the
                                // only one that sets backUpStream; otherwise the plain stream is
                                // wrapped.
                                writer = new StreamWriter(backUpEnabled == true ? backUpStream : (Stream)stream, Encoding.UTF8);

                                // The header goes only into a file that none of the listed .txt
                                // files matched by id.
                                if (!backUp) { writer.WriteLine(HEADER); }

                                System.Diagnostics.Trace.WriteLine(string.Format("(Text) Adding audit entry >> ", Path.GetFileName(strPath)), CATEGORY);

                                // The timestamp fills the Date, Time and Milliseconds columns in
                                // local time as one comma-separated piece. The nine other values
                                // follow in header order, each wrapped in double quotes as given,
                                // with auditAction written as its enum name.
                                writer.WriteLine(string.Format("{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\"", DateTime.Now.ToString("yyyy-MM-dd,HH:mm:ss,fff"), userName, messageID, inetMsgID, subject, sender, recipients, sentDate, auditAction, status));

                                System.Diagnostics.Trace.WriteLine(string.Format("(Text) Adding audit entry [{0}] >> Successful", Path.GetFileName(strPath)), CATEGORY);
                            }
                            catch (Exception opeEx)
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("Error: (Text) AddAuditTrail: {0}", opeEx.Message), CATEGORY);
                                return false;
                            }
                            finally
                            {
                                // Closing the writer also closes the stream under it, so the later
                                // Close calls on the streams have no further effect.
                                if (writer != null) { writer.Close(); }
                                if (stream != null) { stream.Close(); }
                                if (backUpStream != null) { backUpStream.Close(); }
                            }
                        }
                    }
                    catch (Exception opeEx)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Error: (Text) AddAuditTrail: {0}", opeEx.Message), CATEGORY);
                        return false;
                    }
                }
                finally
                {
                    // Released only when ownership was granted, including the abandoned case,
                    // since releasing a mutex not owned by this thread throws.
                    if (holdLock) { mutex.ReleaseMutex(); }
                }

                // Reached only when neither inner catch returned early.
                result = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: (Text) AddAuditTrail: {0}", ex.Message), CATEGORY);
            }

            return result;
        }

        #region NOT USED METHODS

        public void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo, Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo, Guid parentSequenceNo, AuditAction auditAction, bool status, DateTime auditDate, string metaData, Guid dbGuid, string dbName, string inetMsgId, string emailAddress)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddAuditTrail(string connectionString, string applicationId, long auditId, Guid callerSequenceNo, string userName, string userDisplayName, Guid userGuid, string methodName, bool status, DateTime auditDate, string inputData, string metaData)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddAuditTrail(string connectionString, string applicationId, Guid dbGuid, string dbName, int totalMsgs, DateTime date, AuditSource auditSource)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddAuditTrail(string connectionString, string applicationId, Guid dbGuid, string dbName, Guid ruleGuid, string ruleName, string rule, int totalMsgs, DateTime date)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddAuditTrail(string connectionString, long auditId, Guid callerSequenceNo, string newConfig, string prevConfig, CSType sectionChanged, DateTime date)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddBradatroAction(string connectionString, Guid callerSequenceNo, string hostName, int? spid, TraceAction action)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AddBradatroAction(SqlConnection sqlConnection, Guid callerSequenceNo, string hostName, int? spid, TraceAction action)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Store.Common.Library Methods

        public void VerifyAuditId(string connectionString, ref long? currentAuditId, string applicationId, string ip, string userName, string userDisplayName, Guid userGuid, DateTime auditDate)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Nullable<System.Guid> VerifyAuditSequence(string connectionString, Guid currentPSeq, string applicationId, string ip, string userName, string userDisplayName, Guid userGuid, DateTime auditDate, out long auditId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ImportData[] GetImportData(string connectionString, Guid dbGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ArchiveData[] GetArchiveData(string connectionString, Guid dbGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Dictionary<string, string> GetImportFilters(string connectionString)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Dictionary<string, string> GetArchiveFilters(string connectionString)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetRetentionFilters(string connectionString, out Dictionary<string, string> dbDetails, out Dictionary<string, string> ruleDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetRetentionRule(string connectionString, string dbName, string ruleName, DateTime date)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public RetentionData[] GetRetentionData(string connectionString, Guid dbGuid, Guid ruleGuid, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DLPData[] GetDLPData(string connectionString, Guid userGuid, AuditAction action, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetDLPFilters(string connectionString, out Dictionary<string, string> userDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public AccessControlData[] GetAccessControlData(string connectionString, Guid configUserGuid, Guid affectedUserGuid, bool? granted, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetAccessControlFilters(string connectionString, out Dictionary<string, string> configUserDetails, out Dictionary<string, string> affectedUserDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ConfigurationData[] GetConfigData(string connectionString, Guid userGuid, string section, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetConfigFilters(string connectionString, out Dictionary<string, string> userDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetConfigChanges(string connectionString, long configId, out string prevConfig, out string newConfig)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Dictionary<Guid, string> GetUserData(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public UserActionsDataSet GetUserActions(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public List<DateTime> GetUserDateData(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public UserActionsDataSet GetUserDateActions(string connectionString, Guid userGuid, AuditAction auditAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetUserFilters(string connectionString, out Dictionary<string, string> userDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public UserActionData GetUserActionData(string connectionString, Int64 userActionId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public TraceData[] GetDISeverityActions(string connectionString, string userName, string databaseName, string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public List<DateTime> GetDIDateData(string connectionString, string userName, string databaseName, string hostName, TraceEventType eventType, TraceAction traceAction, DateTime? dateFrom, DateTime? dateTo, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetDIFilters(string connectionString, out List<string> databaseDetails, out List<string> userDetails, out List<string> hostDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDIData(string connectionString, long traceId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public TraceTextData[] GetDIData(string connectionString, string seqNo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool SetTracePath(string connectionString, string tracePath)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool SetBradaTroAuditData(string connectionString, Guid callerSequenceNo, bool traceEnabled, List<ArchiveStore> archiveStores)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CreateAuditTrace(string connectionString, Guid callerSequenceNo, bool traceEnabled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool EnableTrace(string connectionString, Guid callerSequenceNo, bool enable)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool StopTraces(string connectionString, Guid callerSequenceNo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool LoadTraceFile(string connectionString, Guid callerSequenceNo, bool deleteOldRows, bool traceEnabled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool UpdateTraceData(string connectionString, Guid callerSequenceNo, bool traceEnabled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int GetNumTraces(string connectionString)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool GetBradaTroAuditData(string connectionString, out List<ArchiveStore> archiveStores)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Returns the DatabaseName of the first database whose Guid equals dbGuid, ignoring case,
        /// or an empty string when none matches. The store is reloaded on every call.
        /// </summary>
        private string ResolveDbName(string dbGuid)
        {
            LoadStoreSettings();

            // Exceptions raised while loading or reading the store propagate to AddAuditTrail's
            // outer catch, which returns false.
            for (int i = 0; i < csDatabases.Databases.Length; i++)
            {
                if (csDatabases.Databases[i].Guid.Equals(dbGuid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return csDatabases.Databases[i].DatabaseName;
                }
            }
            return string.Empty;
        }

        private void LoadStoreSettings()
        {
            try
            {
                // Applies remoting settings from the application's configuration file on every
                // call; any error is ignored and loading goes on.
                System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
            }
            catch (Exception)
            { }

            System.Diagnostics.Trace.WriteLine("(Text) Loading CS Settings from local cache >> ", CATEGORY);
            // Load from local cache
            csCoordinator = new CSLocalCache();

            try
            {
                // Reading Store can throw ConfigurationException, in which case GetSafeStore
                // supplies a fallback and a warning is traced; other exception types propagate to
                // the caller.
                csDatabases = csCoordinator.Store;

                System.Diagnostics.Trace.WriteLine("(Text) CS Store Settings loaded successfully ", CATEGORY);
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                // if settings are corrupt, load safe store
                csDatabases = csCoordinator.GetSafeStore();

                System.Diagnostics.Trace.WriteLine("Warning: (Text) CS Store Settings loaded in safe mode: " + ex.Message, CATEGORY);
            }


        }

        #endregion
    }
}
