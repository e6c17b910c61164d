using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using BradaTro.UMPolling.ComputeHash;
using FirebirdSql.Data.FirebirdClient;
using HashGenerator.Properties;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Writes the duplicate-detection hash of every message of a Firebird archive store that has
    /// none yet. The hash is the one the store computes on upload (ComputeHash over sender,
    /// subject, sent and received dates and the Internet message id, with the settings of
    /// CHSettings.xml), stored through the store's ADDEMAILHASH procedure.
    /// </summary>
    public class CGenerateHashFb
    {
        private const string _cat = "HashGenerator.Fb";

        /// <summary>
        /// AddressType.From of Store.Dal.Elements, the address type stored for the sender.
        /// </summary>
        private const int ADDRESS_TYPE_FROM = 0;

        private const string SQL_COUNT =
            "SELECT COUNT(*) FROM ARC A WHERE NOT EXISTS (SELECT 1 FROM HASHES H WHERE H.MSGID = A.ID)";

        private const string SQL_MESSAGES =
            "SELECT A.ID, A.SUBJECT, A.DT, A.RECEIVEDDATE, A.INETMESSAGEID, " +
            "(SELECT FIRST 1 D.EMAIL FROM ADDRESSES D WHERE D.MSGID = A.ID AND D.TYPE = @FROMTYPE ORDER BY D.EMAIL) " +
            "FROM ARC A WHERE NOT EXISTS (SELECT 1 FROM HASHES H WHERE H.MSGID = A.ID) ORDER BY A.ID";

        private const string SQL_VERSION =
            "SELECT COUNT(*) FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME = @PROC";

        private volatile bool stop;
        private int count;

        /// <summary>
        /// Set from the UI thread to end a running generation after the current message.
        /// </summary>
        public bool Stop
        {
            get { return stop; }
            set { stop = value; }
        }

        /// <summary>
        /// The number of messages hashed by the last run.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// True when the store is recent enough to hold message hashes: it has the ADDEMAILHASH
        /// procedure. A store that can't be opened is reported as false.
        /// </summary>
        public bool CheckVersion(string connectionString)
        {
            CGlobals.Trace("CheckVersion() (FB)", ">>", _cat);
            try
            {
                using (FbConnection connection = new FbConnection(connectionString))
                {
                    connection.Open();
                    using (FbCommand cmd = new FbCommand(SQL_VERSION, connection))
                    {
                        cmd.Parameters.Add("@PROC", FbDbType.VarChar, 63).Value = "ADDEMAILHASH";
                        bool ok = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                        CGlobals.Trace("CheckVersion() (FB)", ok ? ">> store holds hashes" : ">> store too old", _cat);
                        return ok;
                    }
                }
            }
            catch (Exception ex)
            {
                CGlobals.TraceError("CheckVersion() (FB)", ex.Message, _cat);
                return false;
            }
        }

        /// <summary>
        /// Hashes every message without a hash. Progress goes to the worker as a percentage and a
        /// status text; Stop or a cancel request of the worker ends the run after the current
        /// batch, whose hashes are kept. Returns true when all messages were hashed, false when
        /// the run was stopped. Throws with CGlobals.NO_EMAILS when there is nothing to hash.
        /// </summary>
        public bool GenerateHashProcess(string connectionString, BackgroundWorker worker)
        {
            CGlobals.Trace("GenerateHashProcess() (FB)", ">>", _cat);
            stop = false;
            count = 0;

            ComputeHash hash = CreateComputeHash();

            using (FbConnection readConnection = new FbConnection(connectionString))
            using (FbConnection writeConnection = new FbConnection(connectionString))
            {
                readConnection.Open();
                writeConnection.Open();

                int total;
                using (FbCommand countCmd = new FbCommand(SQL_COUNT, readConnection))
                {
                    total = Convert.ToInt32(countCmd.ExecuteScalar());
                }
                CGlobals.Trace("GenerateHashProcess() (FB)", string.Format("{0} messages without hash", total), _cat);
                if (total == 0)
                {
                    throw new ApplicationException(CGlobals.NO_EMAILS);
                }

                FbTransaction transaction = writeConnection.BeginTransaction();
                try
                {
                    using (FbCommand add = new FbCommand("ADDEMAILHASH", writeConnection, transaction))
                    using (FbCommand select = new FbCommand(SQL_MESSAGES, readConnection))
                    {
                        add.CommandType = CommandType.StoredProcedure;
                        add.Parameters.Add("@MSGID", FbDbType.BigInt);
                        add.Parameters.Add("@MSGDATE", FbDbType.TimeStamp);
                        add.Parameters.Add("@MSGHASH", FbDbType.Char, 64);
                        select.Parameters.Add("@FROMTYPE", FbDbType.SmallInt).Value = ADDRESS_TYPE_FROM;

                        using (FbDataReader reader = select.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                string subject = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                DateTime sent = reader.IsDBNull(2) ? DateTime.MinValue : reader.GetDateTime(2);
                                DateTime received = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);
                                string messageId = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                                string sender = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);

                                string messageHash = hash.ComputeHashS(sender, subject, sent, received, messageId);

                                // Stored as the store's upload stores it: the hash text, the sent
                                // date as the message date.
                                add.Transaction = transaction;
                                add.Parameters["@MSGID"].Value = id;
                                add.Parameters["@MSGDATE"].Value = sent == DateTime.MinValue ? (object)DBNull.Value : sent;
                                add.Parameters["@MSGHASH"].Value = messageHash;
                                add.ExecuteNonQuery();
                                count++;

                                if (count % CGlobals.BATCH_SIZE == 0 || count == total)
                                {
                                    transaction.Commit();
                                    transaction = writeConnection.BeginTransaction();
                                    worker.ReportProgress(Math.Min(100, count * 100 / total),
                                        string.Format(Resources.GenerationProgress, count, total));
                                    if (stop || worker.CancellationPending)
                                    {
                                        CGlobals.Trace("GenerateHashProcess() (FB)", string.Format(">> stopped after {0}", count), _cat);
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    transaction.Commit();
                    transaction = null;
                }
                finally
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
            }

            CGlobals.Trace("GenerateHashProcess() (FB)", string.Format(">> {0} hashes written", count), _cat);
            return true;
        }

        /// <summary>
        /// The hash helper with the store's hash settings: CHSettings.xml in the folder of the
        /// SettingsDir setting (the store's Data folder), else beside the program.
        /// </summary>
        internal static ComputeHash CreateComputeHash()
        {
            string settingsDir = ConfigurationManager.AppSettings["SettingsDir"];
            if (string.IsNullOrEmpty(settingsDir) || !Directory.Exists(settingsDir))
            {
                settingsDir = AppDomain.CurrentDomain.BaseDirectory;
            }
            ComputeHash hash = new ComputeHash(_cat);
            hash.Init(settingsDir);
            return hash;
        }
    }
}
