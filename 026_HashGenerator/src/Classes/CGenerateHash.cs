using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using BradaTro.UMPolling.ComputeHash;
using HashGenerator.Properties;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Writes the duplicate-detection hash of every message of a Microsoft SQL Server archive
    /// store that has none yet, through the store's dbo.AddEmailHash procedure. The hash is the
    /// one the store computes on upload; it is stored as the UTF-8 bytes of the hash text, as
    /// the store's own upload does.
    /// </summary>
    public class CGenerateHash
    {
        private const string _cat = "HashGenerator.MsSql";

        /// <summary>
        /// AddressType.From of Store.Dal.Elements, the address type stored for the sender.
        /// </summary>
        private const int ADDRESS_TYPE_FROM = 0;

        private const string SQL_COUNT =
            "SELECT COUNT(*) FROM dbo.arc a WHERE NOT EXISTS (SELECT 1 FROM dbo.hashes h WHERE h.msgid = a.id)";

        private const string SQL_MESSAGES =
            "SELECT a.id, a.subject, a.dt, a.receiveddate, a.inetmessageid, " +
            "(SELECT TOP 1 d.email FROM dbo.addresses d WHERE d.msgid = a.id AND d.type = @fromType ORDER BY d.email) " +
            "FROM dbo.arc a WHERE NOT EXISTS (SELECT 1 FROM dbo.hashes h WHERE h.msgid = a.id) ORDER BY a.id";

        private readonly CultureInfo culture;
        private volatile bool stop;
        private int count;

        /// <summary>
        /// The culture formats the progress texts.
        /// </summary>
        public CGenerateHash(CultureInfo culture)
        {
            this.culture = culture ?? CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Set from the UI thread to end a running generation after the current batch.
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
        /// True when a connection can be opened with the connection string.
        /// </summary>
        public bool CheckConnection(string connectionString)
        {
            CGlobals.Trace("CheckConnection() (MSSql)", ">>", _cat);
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
                CGlobals.Trace("CheckConnection() (MSSql)", ">> Successful", _cat);
                return true;
            }
            catch (Exception ex)
            {
                CGlobals.TraceError("CheckConnection() (MSSql)", ex.Message, _cat);
                return false;
            }
        }

        /// <summary>
        /// Hashes every message without a hash, committing every CGlobals.BATCH_SIZE messages.
        /// Stop or a cancel request of the worker ends the run after the current batch, whose
        /// hashes are kept. Returns true when all messages were hashed, false when stopped.
        /// Throws with CGlobals.NO_EMAILS when there is nothing to hash.
        /// </summary>
        public bool GenerateHashProcess(string connectionString, BackgroundWorker worker)
        {
            CGlobals.Trace("GenerateHashProcess() (MSSql)", ">>", _cat);
            stop = false;
            count = 0;

            ComputeHash hash = CGenerateHashFb.CreateComputeHash();

            using (SqlConnection readConnection = new SqlConnection(connectionString))
            using (SqlConnection writeConnection = new SqlConnection(connectionString))
            {
                readConnection.Open();
                writeConnection.Open();

                int total;
                using (SqlCommand countCmd = new SqlCommand(SQL_COUNT, readConnection))
                {
                    total = Convert.ToInt32(countCmd.ExecuteScalar());
                }
                CGlobals.Trace("GenerateHashProcess() (MSSql)", string.Format("{0} messages without hash", total), _cat);
                if (total == 0)
                {
                    throw new ApplicationException(CGlobals.NO_EMAILS);
                }

                SqlTransaction transaction = writeConnection.BeginTransaction();
                try
                {
                    using (SqlCommand add = new SqlCommand("dbo.AddEmailHash", writeConnection, transaction))
                    using (SqlCommand select = new SqlCommand(SQL_MESSAGES, readConnection))
                    {
                        add.CommandType = CommandType.StoredProcedure;
                        add.Parameters.Add("@msgId", SqlDbType.Int);
                        add.Parameters.Add("@msgDate", SqlDbType.DateTime);
                        add.Parameters.Add("@messageHash", SqlDbType.VarBinary, 100);
                        select.Parameters.Add("@fromType", SqlDbType.Int).Value = ADDRESS_TYPE_FROM;

                        using (SqlDataReader reader = select.ExecuteReader())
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

                                add.Transaction = transaction;
                                add.Parameters["@msgId"].Value = id;
                                add.Parameters["@msgDate"].Value = sent == DateTime.MinValue ? (object)DBNull.Value : sent;
                                add.Parameters["@messageHash"].Value = Encoding.UTF8.GetBytes(messageHash);
                                add.ExecuteNonQuery();
                                count++;

                                if (count % CGlobals.BATCH_SIZE == 0 || count == total)
                                {
                                    transaction.Commit();
                                    transaction = writeConnection.BeginTransaction();
                                    worker.ReportProgress(Math.Min(100, count * 100 / total),
                                        string.Format(culture, Resources.GenerationProgress, count, total));
                                    if (stop || worker.CancellationPending)
                                    {
                                        CGlobals.Trace("GenerateHashProcess() (MSSql)", string.Format(">> stopped after {0}", count), _cat);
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

            CGlobals.Trace("GenerateHashProcess() (MSSql)", string.Format(">> {0} hashes written", count), _cat);
            return true;
        }
    }
}
