using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using LANDETRO.VSS;

using BradaTro.UMPolling.Remote;

namespace BradaTro.UMPolling.Core
{
    public abstract class Queue
    {
        const string _cat = "UMPoll";
        const Int32 Version = 3;

        protected static Hashtable retryListKeep = new Hashtable(500);
        protected short QueueNumber;
        protected string connectionStr;
        protected VssWriterListener vssWriterListener;

        public int QNumber
        {
            get
            {
                return this.QueueNumber;
            }
        }

        public void Init(string databasefile)
        {
            this.connectionStr = GetConnectionString(databasefile);
            this.vssWriterListener = new VssWriterListener(_cat);
        }

        public void UnInit()
        {
            this.vssWriterListener.Dispose();
            FbConnection.ClearAllPools();
        }

        /// <summary>
        /// Removes an item from the Queue database
        /// </summary>
        /// <param name="key"></param>
        public void Remove(long key)
        {
            using (VssWriterListener.VssParticipation vssParticipation = this.vssWriterListener.CheckVssParticipation())
            {
                if (vssParticipation.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                {
                    throw new Exception("VSS Shutdown");
                }

                try
                {
                    using (FbConnection connection = new FbConnection(this.connectionStr))
                    {
                        connection.Open();
                        FbTransaction trans = connection.BeginTransaction();
                        FbCommand command = new FbCommand();
                        command.Connection = connection;
                        command.Transaction = trans;
                        command.CommandText = "DELETEITEM";
                        command.CommandType = System.Data.CommandType.StoredProcedure;

                        FbParameter parm1 = new FbParameter();
                        parm1.FbDbType = FbDbType.BigInt;
                        parm1.Value = key;
                        parm1.ParameterName = "@PMKEY";
                        command.Parameters.Add(parm1);
                        command.ExecuteNonQuery();
                        trans.Commit();
                        connection.Close();
                    }
                }
                catch (FbException fbex)
                {
                    throw new Exception("Queue: Failed to Remove", fbex);
                }
                finally
                {
                    lock (retryListKeep.SyncRoot)
                    {
                        retryListKeep.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Increment the retrylist queued items keeper
        /// </summary>
        /// <param name="key"></param>
        public void Age(long key)
        {
            try
            {
                int curStatus;
                lock (retryListKeep.SyncRoot)
                {
                    curStatus = (int)retryListKeep[key]; //if non int in there crash
                    retryListKeep[key] = ++curStatus;
                }
            }
            catch (Exception)
            {// reset - either not there:"BadKey" or value invalid:""
                lock (retryListKeep.SyncRoot)
                {
                    retryListKeep[key] = 1;
                }
            }
        }

        public void getItems(out List<QueueItem> foldersUpdate, out List<QueueItem> emailsUpdate)
        {
            this.getItems(-1, -1, out foldersUpdate, out emailsUpdate);
        }

        public void getItems(int retryx, int retryy, out List<QueueItem> foldersUpdate, out List<QueueItem> emailsUpdate)
        {
            try
            {
                foldersUpdate = new List<QueueItem>();
                emailsUpdate = new List<QueueItem>();

                using (FbConnection connection = new FbConnection(this.connectionStr))
                {
                    connection.Open();
                    string sqlScript = null;

                    if (retryx == -1)
                        sqlScript = @"SELECT FIRST 1000 PMKEY, FOLDERURL, SOURCEKEY, PARENTSOURCEKEY, HASH, QUEUENUM, OPERATION, MSG_ID, RECEIVED_DT, USERGUID, FOLDERTYP, LASTCHECKED
                           FROM QUEUETB
                           WHERE (QUEUENUM = @WHATQUEUE) ORDER BY LASTCHECKED ASC;";
                    else
                        sqlScript = @"SELECT FIRST 1000 PMKEY, FOLDERURL, SOURCEKEY, PARENTSOURCEKEY, HASH, QUEUENUM, OPERATION, MSG_ID, RECEIVED_DT, USERGUID, FOLDERTYP, LASTCHECKED
                           FROM QUEUETB
                           WHERE (QUEUENUM = @WHATQUEUE) AND ((RETRY <= " + retryy.ToString() + ") AND (RETRY >= " + retryx.ToString() + @")) ORDER BY LASTCHECKED ASC;";

                    FbCommand command = new FbCommand();
                    command.Connection = connection;
                    command.CommandText = sqlScript;
                    command.CommandType = System.Data.CommandType.Text;

                    FbParameter parm1 = new FbParameter();
                    parm1.FbDbType = FbDbType.SmallInt;
                    parm1.Value = this.QueueNumber;
                    parm1.ParameterName = "@WHATQUEUE";
                    command.Parameters.Add(parm1);

                    using (FbDataReader dr = command.ExecuteReader())
                    {
                        int PMKEY_INDEX = dr.GetOrdinal("PMKEY");
                        int SOURCEKEY_INDEX = dr.GetOrdinal("SOURCEKEY");
                        int PARENTSOURCEKEY_INDEX = dr.GetOrdinal("PARENTSOURCEKEY");
                        int FOLDERURL_INDEX = dr.GetOrdinal("FOLDERURL");
                        int HASH_INDEX = dr.GetOrdinal("HASH");

                        int OPERATION_INDEX = dr.GetOrdinal("OPERATION");
                        int MSG_ID_INDEX = dr.GetOrdinal("MSG_ID");
                        int RECEIVED_DT_INDEX = dr.GetOrdinal("RECEIVED_DT");
                        int USERGUID_INDEX = dr.GetOrdinal("USERGUID");
                        int FOLDERTYPE_INDEX = dr.GetOrdinal("FOLDERTYP");

                        int LASTCHECKED_INDEX = dr.GetOrdinal("LASTCHECKED");

                        while (dr.Read())
                        {
                            long pmkey = dr.GetInt64(PMKEY_INDEX);
                            string sourcekey = dr.GetString(SOURCEKEY_INDEX);
                            string parentsourcekey = dr.GetString(PARENTSOURCEKEY_INDEX);
                            string folderurl = dr.GetString(FOLDERURL_INDEX);
                            string hash = dr.GetString(HASH_INDEX);

                            short oper = dr.GetInt16(OPERATION_INDEX);
                            string msg_id = dr.GetString(MSG_ID_INDEX);
                            DateTime received_dt = dr.GetDateTime(RECEIVED_DT_INDEX);
                            string userguid = dr.GetString(USERGUID_INDEX);
                            short folderType = dr.GetInt16(FOLDERTYPE_INDEX);

                            DateTime lastchecked = dr.GetDateTime(LASTCHECKED_INDEX);

                            Operation operation = (BradaTro.UMPolling.Remote.Operation)Enum.ToObject(typeof(BradaTro.UMPolling.Remote.Operation), oper);
                            FolderType fType = (BradaTro.UMPolling.Remote.FolderType)Enum.ToObject(typeof(BradaTro.UMPolling.Remote.FolderType), folderType);

                            int retries;
                            object obj;
                            lock (retryListKeep.SyncRoot)
                            {// Check to see if we've retried it before...
                                obj = retryListKeep[pmkey];
                                if (obj == null)
                                {
                                    retries = 0;
                                    retryListKeep[pmkey] = 0;
                                }
                                else
                                    retries = (int)obj;
                            }
                            QueueItem item = new QueueItem(pmkey, sourcekey, parentsourcekey, hash, folderurl, lastchecked, retries, operation, msg_id, received_dt, userguid, fType);
                            // folder operations are kept apart from email operations
                            if (oper >= 6)
                                foldersUpdate.Add(item);
                            else
                                emailsUpdate.Add(item);
                        }
                        dr.Close();
                    }
                    connection.Close();
                }
            }
            catch (FbException fbex)
            {
                throw new Exception("Queue: Failed to GetItems", fbex);
            }
        }
        // Database methods

        public static bool CreateDatabase(string dbfilename)
        {
            if (File.Exists(dbfilename))
            {//database exists
                int dbVersion;
                if (!CheckDBVersion(dbfilename, out dbVersion))
                {
                    if (dbVersion == 1) throw new NotImplementedException("Delete Database file");
                    else UpgradeExistingDB(dbfilename, dbVersion);
                    return true;
                }
                else //latest db
                    return false;
            }
            else
            {// create database
                CreateNewDB(dbfilename);
                return true;
            }
        }

        private static void UpgradeExistingDB(string dbfilename, int existingVersion)
        {
            string connectionString = GetConnectionString(dbfilename);

            string resourceName = string.Format("BradaTro.UMPolling.Core.queue{0}_{1}.sql", existingVersion, Version);
            Stream s = Assembly.GetAssembly(typeof(Queue)).GetManifestResourceStream(resourceName);
            if (s == null) throw new Exception("SQL in Resource MISSING " + resourceName);
            StreamReader reader = new StreamReader(s);

            FbScript script = new FbScript(reader.ReadToEnd());
            script.Parse();

            FbConnection connection = new FbConnection(connectionString);
            connection.Open();
            FbTransaction t = connection.BeginTransaction();
            foreach (FbStatement sql in script.Results)
            {
                try
                {
                    FbCommand command = new FbCommand();
                    command.CommandText = sql.Text;
                    command.Connection = connection;
                    command.Transaction = t;
                    command.ExecuteNonQuery();
                }
                catch (FbException) { }
            }
            t.Commit();
            { // Version table updated
                FbCommand command = new FbCommand();
                command.CommandText = "UPDATE VERSION SET VERNUM = " + Version.ToString() + " WHERE VERNUM = " + existingVersion.ToString();
                command.Connection = connection;
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        private static void CreateNewDB(string dbfilename)
        {
            string connectionString = GetConnectionString(dbfilename);
            FbConnection.CreateDatabase(connectionString);

            Stream s = Assembly.GetAssembly(typeof(Queue)).GetManifestResourceStream("BradaTro.UMPolling.Core.queue.sql");
            if (s == null) throw new Exception("SQL in Resource MISSING");
            StreamReader reader = new StreamReader(s);

            FbScript script = new FbScript(reader.ReadToEnd());
            script.Parse();

            FbConnection connection = new FbConnection(connectionString);
            connection.Open();
            FbTransaction t = connection.BeginTransaction();
            foreach (FbStatement sql in script.Results)
            {
                try
                {
                    FbCommand command = new FbCommand();
                    command.CommandText = sql.Text;
                    command.Connection = connection;
                    command.Transaction = t;
                    command.ExecuteNonQuery();
                }
                catch (FbException) { }
            }
            t.Commit();
            { // Version table insert
                FbCommand command = new FbCommand();
                command.CommandText = "INSERT INTO VERSION(VERNUM) VALUES (" + Version.ToString() + ");";
                command.Connection = connection;
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        private static bool CheckDBVersion(string dbfilename, out int version)
        {
            string connectionString = GetConnectionString(dbfilename);
            FbConnection connection = new FbConnection(connectionString);
            connection.Open();
            FbCommand command = new FbCommand();
            command.Connection = connection;
            command.CommandText = "SELECT VERNUM FROM VERSION";
            int v = Convert.ToInt32(command.ExecuteScalar());
            connection.Close();
            if (v == Version)
            {
                version = v;
                return true;
            }
            else
            {
                version = v;
                return false;
            }
        }

        private static string GetConnectionString(string dbfilename)
        {
            FbConnectionStringBuilder csb = new FbConnectionStringBuilder();
            csb.Database = dbfilename;
            csb.UserID = "SYSDBA";
            csb.Password = "masterkey";
            csb.Dialect = 3;
            csb.ServerType = FbServerType.Embedded;
            csb.Pooling = false;
            return csb.ToString();
        }
    }

    public class QueueItem
    {
        public string SourceKey;
        public string ParentSourceKey;
        public string Hash;
        public string FolderURL;
        public string Msg_ID;
        public DateTime Received_DT;
        public DateTime LastChecked;
        public int Retries;
        public byte QueueNum;
        public string UserGuid;
        public long Key;
        public Operation Operation;
        public FolderType FFolderType;

        public QueueItem(long pmkey, string sourcekey, string parentsourcekey, string hash, string folderurl, DateTime lastchecked, int retries, Operation oper, string msg_id, DateTime received_dt, string userguid, FolderType ftype)
        {
            this.Key = pmkey;
            this.SourceKey = sourcekey;
            this.ParentSourceKey = parentsourcekey;
            this.Hash = hash;
            this.LastChecked = lastchecked;
            this.Retries = retries;
            this.FolderURL = folderurl;
            this.Operation = oper;
            this.Msg_ID = msg_id;
            this.Received_DT = received_dt;
            this.UserGuid = userguid;
            this.FFolderType = ftype;
        }
    }
}
