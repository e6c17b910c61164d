using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Configuration;
using BradaTro.UMPolling.ComputeHash;
using HashGenerator.Properties;

namespace HashGenerator.Classes
{
    /// <summary>
    /// The run both store types share: hashes every message of an archive store that has none
    /// yet and stores it through the store's add-hash procedure, committing every
    /// CGlobals.BATCH_SIZE messages. The hash is the one the store computes on upload
    /// (ComputeHash over sender, subject, sent and received dates and the Internet message id,
    /// with the settings of CHSettings.xml). The store type gives the connection, the SQL and
    /// the procedure's parameters.
    /// </summary>
    public abstract class CGenerateHashBase
    {
        /// <summary>
        /// AddressType.From of Store.Dal.Elements, the address type stored for the sender.
        /// </summary>
        protected const int ADDRESS_TYPE_FROM = 0;

        private readonly string _cat;
        private readonly string traceName;
        private readonly CultureInfo culture;
        private volatile bool stop;
        private int count;

        protected CGenerateHashBase(string category, string storeType, CultureInfo culture)
        {
            _cat = category;
            traceName = "GenerateHashProcess() (" + storeType + ")";
            this.culture = culture;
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
        /// A new, closed connection to the store.
        /// </summary>
        protected abstract DbConnection CreateConnection(string connectionString);

        /// <summary>
        /// Counts the messages without a hash.
        /// </summary>
        protected abstract string CountSql { get; }

        /// <summary>
        /// Reads id, subject, sent, received, message id and sender of the messages without a
        /// hash, with a parameter for the sender's address type.
        /// </summary>
        protected abstract DbCommand CreateSelectCommand(DbConnection connection);

        /// <summary>
        /// The store's add-hash procedure with its message id, message date and hash parameters.
        /// </summary>
        protected abstract DbCommand CreateAddCommand(DbConnection connection);

        /// <summary>
        /// Sets the add-hash procedure's parameters: the hash text, and the sent date as the
        /// message date, as the store's upload stores them.
        /// </summary>
        protected abstract void SetAddParameters(DbCommand add, int id, object messageDate, string messageHash);

        /// <summary>
        /// Hashes every message without a hash. Progress goes to the worker as a percentage and a
        /// status text; Stop or a cancel request of the worker ends the run after the current
        /// batch, whose hashes are kept. Returns true when all messages were hashed, false when
        /// the run was stopped. Throws with CGlobals.NO_EMAILS when there is nothing to hash.
        /// </summary>
        public bool GenerateHashProcess(string connectionString, BackgroundWorker worker)
        {
            CGlobals.Trace(traceName, ">>", _cat);
            stop = false;
            count = 0;

            ComputeHash hash = CreateComputeHash();

            using (DbConnection readConnection = CreateConnection(connectionString))
            using (DbConnection writeConnection = CreateConnection(connectionString))
            {
                readConnection.Open();
                writeConnection.Open();

                int total;
                using (DbCommand countCmd = readConnection.CreateCommand())
                {
                    countCmd.CommandText = CountSql;
                    total = Convert.ToInt32(countCmd.ExecuteScalar());
                }
                CGlobals.Trace(traceName, string.Format("{0} messages without hash", total), _cat);
                if (total == 0)
                {
                    throw new ApplicationException(CGlobals.NO_EMAILS);
                }

                DbTransaction transaction = writeConnection.BeginTransaction();
                try
                {
                    using (DbCommand add = CreateAddCommand(writeConnection))
                    using (DbCommand select = CreateSelectCommand(readConnection))
                    using (DbDataReader reader = select.ExecuteReader())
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
                            SetAddParameters(add, id, sent == DateTime.MinValue ? (object)DBNull.Value : sent, messageHash);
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
                                    CGlobals.Trace(traceName, string.Format(">> stopped after {0}", count), _cat);
                                    return false;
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

            CGlobals.Trace(traceName, string.Format(">> {0} hashes written", count), _cat);
            return true;
        }

        /// <summary>
        /// The hash helper with the store's hash settings: CHSettings.xml in the folder of the
        /// SettingsDir setting (the store's Data folder), else beside the program.
        /// </summary>
        private ComputeHash CreateComputeHash()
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
