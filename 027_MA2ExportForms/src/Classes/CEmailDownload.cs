using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MimeKit;

namespace MA2Export.Classes
{
    /// <summary>
    /// Exports the e-mails of an MA2 archive database (table arc, one row per recipient, with
    /// arc_bodies and arc_att) as MIME files (.raw) into the shared pickup folder, in batches.
    /// Each exported id is claimed in CompletedIndexList (state '') and then marked D (done) or F
    /// (failed), so an interrupted export resumes where it stopped. A stop.lck file in the folder
    /// pauses the export until it is deleted.
    /// </summary>
    public class CEmailDownload
    {
        private const string _CAT = "EmailDownload";
        private const string LOCK = "stop.lck";
        private const int BUFFER_SIZE = 1048576 / 8;

        private int m_batchSize = 200;
        private string m_szMachineName;
        private CGlobals.StateEnumeration m_state = CGlobals.StateEnumeration.None;
        private string m_connectionString;
        private string m_pDirectory;
        private Thread m_thread;
        private long m_count;
        private long m_failed;
        private long m_total;
        private ManualResetEvent m_MREStop;
        private ManualResetEvent m_MREWait;
        private FileSystemWatcher m_watcher;

        /// <summary>E-mails handled so far (exported or failed).</summary>
        public long DownloadCount
        {
            get { return Interlocked.Read(ref m_count); }
        }

        public long FailedCount
        {
            get { return Interlocked.Read(ref m_failed); }
        }

        /// <summary>E-mails to export when the export started.</summary>
        public long Total
        {
            get { return m_total; }
        }

        public CGlobals.StateEnumeration State
        {
            get { return m_state; }
        }

        /// <summary>The shared pickup folder the files are written to.</summary>
        public string SPF
        {
            get { return m_pDirectory; }
            set { m_pDirectory = value; }
        }

        public string ConnectionString
        {
            set { m_connectionString = value; }
        }

        public CEmailDownload()
        {
            m_szMachineName = Dns.GetHostName();
            string batchSize = System.Configuration.ConfigurationManager.AppSettings["BatchSize"];
            if (!string.IsNullOrEmpty(batchSize))
                m_batchSize = Convert.ToInt32(batchSize);
            m_MREStop = new ManualResetEvent(false);
            m_MREWait = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs the export and returns when it has finished or was stopped.
        /// </summary>
        public void Start()
        {
            if (string.IsNullOrEmpty(m_pDirectory) || string.IsNullOrEmpty(m_connectionString))
            {
                CGlobals.Trace("warning: Start()", string.Format("spf = {0}; connection string {1}present", m_pDirectory,
                    string.IsNullOrEmpty(m_connectionString) ? "not " : ""), _CAT);
                m_state = CGlobals.StateEnumeration.Finish;
                return;
            }

            if (m_watcher == null)
            {
                m_watcher = new FileSystemWatcher(m_pDirectory, LOCK);
                m_watcher.NotifyFilter = NotifyFilters.FileName;
                m_watcher.Created += new FileSystemEventHandler(Event_OnStopConditionChanged);
                m_watcher.Deleted += new FileSystemEventHandler(Event_OnStopConditionChanged);
                m_watcher.EnableRaisingEvents = true;
            }
            // The watcher only reports changes: a lock that is already there is checked here.
            if (File.Exists(Path.Combine(m_pDirectory, LOCK)))
            {
                m_MREWait.Set();
                m_state = CGlobals.StateEnumeration.Lock;
            }
            else
            {
                m_MREWait.Reset();
                m_state = CGlobals.StateEnumeration.None;
            }

            UpdateEmailCount();
            m_count = 0;
            m_MREStop.Reset();

            m_thread = new Thread(new ThreadStart(DownloadProcess));
            m_thread.Name = "MA2 download thread";
            m_thread.Start();
            m_thread.Join();
            m_state = CGlobals.StateEnumeration.Finish;
        }

        public void Stop()
        {
            m_MREWait.Reset();
            m_MREStop.Set();
            try
            {
                if (m_thread != null)
                    m_thread.Join();
            }
            catch (Exception) { }
        }

        public void Pause()
        {
            m_MREWait.Set();
        }

        public void Resume()
        {
            m_MREWait.Reset();
        }

        private void Event_OnStopConditionChanged(object source, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                m_MREWait.Set();
                m_state = CGlobals.StateEnumeration.Lock;
            }
            else if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                m_MREWait.Reset();
                m_state = CGlobals.StateEnumeration.None;
            }
        }

        /// <summary>
        /// Drops claims that were never completed (state ''), then counts the ids not yet
        /// exported (arc has one row per recipient, hence the group by).
        /// </summary>
        private void UpdateEmailCount()
        {
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            using (SqlCommand command = connection.CreateCommand())
            {
                try
                {
                    connection.Open();
                    command.CommandText = "delete from CompletedIndexList where state = ''";
                    command.ExecuteNonQuery();
                    command.CommandText = "select convert(float, count([id])) from (select [id] from arc where [id] not in (select [id] from CompletedIndexList) group by [id]) t";
                    m_total = Convert.ToInt64((double)command.ExecuteScalar());
                }
                catch (SqlException e)
                {
                    CGlobals.TraceError("UpdateEmailCount()", e.Message, _CAT);
                }
            }
            CGlobals.Trace("UpdateEmailCount()", string.Format("<< [{0}]", m_total), _CAT);
        }

        private bool Stopping
        {
            get { return m_MREStop.WaitOne(0, false); }
        }

        private void DownloadProcess()
        {
            string currentTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            try
            {
                using (SqlConnection connection = new SqlConnection(m_connectionString))
                {
                    connection.Open();
                    while (!Stopping && DownloadCount < m_total)
                    {
                        while (m_MREWait.WaitOne(0, false) && !Stopping)
                            Thread.Sleep(500);
                        if (Stopping)
                            break;

                        List<double> ids = ClaimBatch(connection);
                        if (ids.Count == 0)
                            break;
                        m_state = CGlobals.StateEnumeration.Download;

                        foreach (double id in ids)
                        {
                            bool exported = false;
                            try
                            {
                                MimeMessage message = BuildMessage(connection, id);
                                message.WriteTo(Path.Combine(m_pDirectory,
                                    string.Format("{0}_{1}_[{2}].raw", m_szMachineName, id, currentTime)));
                                exported = true;
                            }
                            catch (Exception ex)
                            {
                                CGlobals.TraceError(string.Format("Download()[{0}]", id), ex.Message, _CAT);
                                Interlocked.Increment(ref m_failed);
                                if (connection.State != ConnectionState.Open)
                                    throw;
                            }
                            finally
                            {
                                Interlocked.Increment(ref m_count);
                            }
                            MarkDownload(connection, id, exported ? "D" : "F");

                            while (m_MREWait.WaitOne(0, false) && !Stopping)
                                Thread.Sleep(500);
                            if (Stopping)
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CGlobals.TraceError("DownloadProcess()", ex.Message, _CAT);
            }
        }

        /// <summary>
        /// Takes the next batch of ids not yet in CompletedIndexList and claims them with state ''.
        /// </summary>
        private List<double> ClaimBatch(SqlConnection connection)
        {
            List<double> ids = new List<double>();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "select top (@batch) [id] from arc where [id] not in (select [id] from CompletedIndexList) group by [id] order by [id]";
                command.Parameters.Add("@batch", SqlDbType.Int).Value = m_batchSize;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        ids.Add(Convert.ToDouble(reader.GetValue(0)));
                }
            }
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "insert into CompletedIndexList (id, state) values (@id, '')";
                SqlParameter p = command.Parameters.Add("@id", SqlDbType.Float);
                foreach (double id in ids)
                {
                    p.Value = id;
                    command.ExecuteNonQuery();
                }
            }
            return ids;
        }

        private void MarkDownload(SqlConnection connection, double id, string state)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "update CompletedIndexList set state = @state where id = @id";
                command.Parameters.Add("@id", SqlDbType.Float).Value = id;
                command.Parameters.Add("@state", SqlDbType.Char, 1).Value = state;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rebuilds one archived e-mail: headers from its first arc row, every recipient row as
        /// To, the bodies of arc_bodies (type 1 text, any other HTML) and the files of arc_att.
        /// </summary>
        private MimeMessage BuildMessage(SqlConnection connection, double id)
        {
            MimeMessage message = new MimeMessage();
            BodyBuilder body = new BodyBuilder();

            using (SqlCommand command = connection.CreateCommand())
            {
                command.Parameters.Add("@id", SqlDbType.Float).Value = id;

                command.CommandText = "select top 1 mFrom, full_subject, [date], clean_subject, [priority] from arc where [id] = @id";
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        message.Headers[HeaderId.From] = reader.GetString(0);
                        message.Subject = reader.GetString(1);
                        message.Date = reader.GetDateTime(2);
                        message.Headers["Thread-Topic"] = reader.GetString(3);
                        message.Headers["X-Priority"] = Convert.ToString(reader.GetValue(4));
                    }
                }

                command.CommandText = "select mTo from arc where [id] = @id";
                StringBuilder to = new StringBuilder();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (to.Length > 0)
                            to.Append(", ");
                        to.Append(reader.GetString(0));
                    }
                }
                if (to.Length > 0)
                    message.Headers[HeaderId.To] = to.ToString();

                command.CommandText = "select [filename], attdata from arc_att where [id] = @id order by attid";
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (reader.Read())
                    {
                        string fileName = reader.GetString(0);
                        byte[] data = reader.IsDBNull(1) ? new byte[0] : ReadBlob(reader, 1);
                        body.Attachments.Add(fileName, data, new ContentType("application", "octet-stream"));
                    }
                }

                command.CommandText = "select [type], body from arc_bodies where [id] = @id";
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (reader.Read())
                    {
                        int type = reader.GetInt32(0);
                        string text = reader.IsDBNull(1) ? "" : Encoding.UTF8.GetString(ReadBlob(reader, 1));
                        if (type == 1)
                            body.TextBody = text;
                        else
                            body.HtmlBody = text;
                    }
                }
            }

            message.Body = body.ToMessageBody();
            return message;
        }

        private static byte[] ReadBlob(SqlDataReader reader, int ordinal)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = new byte[BUFFER_SIZE];
                long offset = 0;
                long read;
                while ((read = reader.GetBytes(ordinal, offset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)read);
                    offset += read;
                }
                return stream.ToArray();
            }
        }
    }
}
