/*
 * Exports archived mail rows from SQL Server into raw MIME files in the SPF folder, using one
 * thread for the arc_in tables and one for arc_out. Start counts the ids not yet listed in
 * CompletedIndexListIn/Out, then blocks while both threads run DownloadProcess. Each thread claims
 * a batch of ids and builds every message with MimeKit from its header, recipient, attachment and
 * body rows. It then writes the message to disk and marks the id D or F. The threads share m_count
 * and m_total and end when the combined count reaches the total or their stop event is set. A
 * stop.lck file in the SPF folder, or Pause, holds the threads between messages; Stop has to be
 * called from another thread, since Start returns only after both threads end.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
using System.IO;
using System.Collections;
using System.Net;
using MimeKit;

namespace MEExport.Classes
{
	public class CEmailDownload
	{
		/// <summary>
		/// Trace categories: _CAT for control flow, _CATIN and _CATOUT for each thread's
		/// per-message steps.
		/// </summary>
		private const string _CAT = "EmailDownload";
		private const string _CATIN = "EmailDownloadIn";
		private const string _CATOUT = "EmailDownloadOut";

		/// <summary>
		/// 1048576 / 8 = 131072 bytes, the chunk size for reading attachment and body blobs.
		/// </summary>
		private const int BUFFER_SIZE = 1048576 / 8;

		/// <summary>
		/// Spliced into the TOP clause of the GetBatch and AddIds queries.
		/// </summary>
		private int m_batchSize = 200;

		/// <summary>
		/// Host name that starts every exported file name.
		/// </summary>
		private string m_szMachineName = "";

		/// <summary>
		/// Written by Start, the watcher handler, StartDownload and both worker threads without a
		/// lock; callers read it through State.
		/// </summary>
		private CGlobals.StateEnumeration m_state = CGlobals.StateEnumeration.None;

		private string m_connectionString;
			
		private Thread m_thread_in;
		private Thread m_thread_out;

		/// <summary>
		/// Folder that receives the .raw files and is watched for stop.lck.
		/// </summary>
		private string m_pDirectory;
		/// <summary>
		/// Messages handled in this run, written or failed, summed over both threads with
		/// Interlocked.Increment; Start resets it to 0.
		/// </summary>
		private int m_count;
		private long m_failed;
		/// <summary>
		/// Distinct ids left to export across both groups, set by UpdateEmailCount; each thread's
		/// outer loop runs while m_count is below it.
		/// </summary>
		private long m_total;

		/// <summary>
		/// Stop events for the in and out threads: Stop sets them and Start resets them.
		/// </summary>
		private ManualResetEvent m_MRE_in;
		private ManualResetEvent m_MRE_out;
		/// <summary>
		/// Pause flag with inverted sense: while it is set, the threads sleep in 500 ms steps, and
		/// resetting it lets them go on.
		/// </summary>
		private ManualResetEvent m_MREWait;
		private System.IO.FileSystemWatcher m_watcher;

		/// <summary>
		/// Each value indexes the eight-slot array built by InitSqlCommands, so the order here and
		/// that array size must stay in step.
		/// </summary>
		private enum SelectStatements
		{
			GetBatch = 0,
			AddIds,
			EmailHeaders,
			EmailRecpients,
			AttachmentsInfo,
			Attachments,
			Body,
			MarkDownload
		}

		/// <summary>
		/// In selects arc_in, arc_in_att, arc_in_bodies and CompletedIndexListin; Out selects the
		/// matching out tables.
		/// </summary>
		private enum TableGroup
		{
			In = 0,
			Out
		}

		public long DownloadCount
		{
			get{return m_count;}
		}
		public long FailedCount
		{
			get{return m_failed;}
		}
		public long Total
		{
			get{return m_total;}
		}
		public CGlobals.StateEnumeration State
		{
			get {return m_state;}
		}
		
		public string SPF
		{
			get{return m_pDirectory;}
			set{m_pDirectory = value;}
		}
		public string ConnectionString
		{
			set{m_connectionString = value;}
		}

		public CEmailDownload()
		{
            CGlobals.Trace("CEmailDownload", "initialising...", _CAT);

			m_szMachineName = Dns.GetHostName();
            // Replaces the default of 200 with the BatchSize app setting; a missing key keeps the
            // default (converting it gave 0, and the batch queries then used "top 0").
            string batchSize = System.Configuration.ConfigurationSettings.AppSettings.Get("BatchSize");
            // A non-numeric value makes Convert.ToInt32 throw, so construction fails.
            if (!string.IsNullOrEmpty(batchSize))
                m_batchSize = Convert.ToInt32(batchSize);

			// All three events start unset, meaning neither stopped nor paused.
			m_MRE_in = new ManualResetEvent(false);
			m_MRE_out = new ManualResetEvent(false);
			m_MREWait = new ManualResetEvent(false);
		}

		/// <summary>
		/// Runs one export pass on the caller's thread. The watcher is created once, the stop.lck
		/// state is read, the counts are rebuilt, and the stop events are cleared before
		/// StartDownload blocks. With an empty SPF or connection string it only traces a warning.
		/// </summary>
		public void Start()
		{
			if((m_pDirectory != string.Empty) && (m_connectionString != string.Empty))
			{
				if(m_watcher == null)
				{
					m_watcher = new FileSystemWatcher();
					m_watcher.Path = m_pDirectory;

					// Watch for file names being created or deleted.
					m_watcher.NotifyFilter = NotifyFilters.FileName;

					// Only watch the stop lock file.
					m_watcher.Filter = "stop.lck";

					// Add event handlers.
					m_watcher.Created += new FileSystemEventHandler(Event_OnStopConditionChanged);
					m_watcher.Deleted += new FileSystemEventHandler(Event_OnStopConditionChanged);
					// Begin watching.
					m_watcher.EnableRaisingEvents = true;
				}

				// The watcher reports only changes, so a lock file that already exists is checked
				// here to start in the paused state.
				if(File.Exists(Path.Combine(m_pDirectory, "stop.lck")))
				{
					m_MREWait.Set();
					m_state = CGlobals.StateEnumeration.Lock;
				}
				else
				{
					m_MREWait.Reset();
					m_state = CGlobals.StateEnumeration.None;
				}

				// A failure to open the connection in UpdateEmailCount propagates out of Start.
				UpdateEmailCount();
				m_count = 0;

				m_MRE_in.Reset();
				m_MRE_out.Reset();
				StartDownload();
			}
			else
				CGlobals.Trace("warning: Start()", string.Format("spf = {0}; connstring is {1} present", m_pDirectory, 
					m_connectionString==string.Empty ? "not" : ""), _CAT);
		}
		/// <summary>
		/// Clears the pause flag first, so threads idling on stop.lck or Pause leave their sleep
		/// loop and see the stop events. It then waits for both threads. The events stay set until
		/// the next Start.
		/// </summary>
		public void Stop()
		{
			m_MREWait.Reset();

			m_MRE_in.Set();
			m_MRE_out.Set();	

			try
			{
				if(m_thread_in != null)
					m_thread_in.Join();
				if(m_thread_out != null)
					m_thread_out.Join();
			}
			catch(Exception){}
		}
		/// <summary>
		/// Pause and Resume only flip m_MREWait, so a thread finishes and marks its current message
		/// before it idles.
		/// </summary>
		public void Pause()
		{
			if(m_MREWait!=null)
				m_MREWait.Set();
		}
		public void Resume()
		{
			if(m_MREWait!=null)
				m_MREWait.Reset();
		}

		/// <summary>
		/// Runs on a watcher thread: creating stop.lck pauses the export and deleting it resumes
		/// it.
		/// </summary>
		private void Event_OnStopConditionChanged(Object source, FileSystemEventArgs e)
		{
			if(e.ChangeType == WatcherChangeTypes.Created)
			{
				m_MREWait.Set();
				m_state = CGlobals.StateEnumeration.Lock;
			}
			else
				if(e.ChangeType == WatcherChangeTypes.Deleted)
				{
					m_MREWait.Reset();
					m_state = CGlobals.StateEnumeration.None;
				}
		}

		/// <summary>
		/// Rebuilds m_total. Rows with state '' are ids claimed by AddIds but never marked D or F,
		/// e.g. after Stop mid-batch; deleting them returns those ids to the pool. For example, 120
		/// pending in ids and 80 out ids give m_total = 200.
		/// </summary>
		private void UpdateEmailCount()
		{
			CGlobals.Trace("UpdateEmailCount()", ">> emails to export count...", _CAT);
			SqlConnection sqlConnection = new SqlConnection(m_connectionString);
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.CommandType = CommandType.Text;
			sqlCommand.Connection = sqlConnection;
			sqlConnection.Open();
			try
			{
				sqlCommand.CommandText = "delete from CompletedIndexListIn where state = ''; delete from CompletedIndexListOut where state = ''";
				sqlCommand.ExecuteNonQuery();
				// Each count has its own try, so a SqlException in one count leaves that group out
				// without skipping the other.
				try
				{
					// group by [id] counts each id once, since one id can have several rows; the
					// recipient query reads mTo from every row with that id.
					sqlCommand.CommandText = "select convert(float, count([id])) from (select [id] from arc_in where [id] not in (select [id] from CompletedIndexListIn) group by [id]) t";
					m_total = Convert.ToInt64((double)sqlCommand.ExecuteScalar());
					}
					catch(SqlException){}
					try
					{
						sqlCommand.CommandText = "select convert(float, count([id])) from (select [id] from arc_out where [id] not in (select [id] from CompletedIndexListOut) group by [id]) t";
						m_total += Convert.ToInt64((double)sqlCommand.ExecuteScalar());
					}
					catch(SqlException){}
				}
			catch(SqlException e)
			{
				CGlobals.TraceError("UpdateEmailCount()", e.Message, _CAT);
			}
			finally
			{
				sqlConnection.Close();
				CGlobals.Trace("UpdateEmailCount()", string.Format("<< [{0}]", m_total), _CAT);
			}
		}

		/// <summary>
		/// Builds eight commands on the given connection for one table group. The group name and
		/// m_batchSize are spliced into the SQL text, and only ids and states are parameters, with
		/// ids typed as float. The caller opens the connection before running them.
		/// </summary>
		private void InitSqlCommands(ref SqlCommand[] sqlCommands, 
									ref SqlConnection sqlConnection,
									TableGroup tableGroup)
		{
			string tableGroupName = tableGroup == TableGroup.In ? "in" : "out";

			sqlCommands = new SqlCommand[8];

			sqlCommands[(int)SelectStatements.GetBatch] = sqlConnection.CreateCommand();
			// Returns up to m_batchSize pending ids in ascending order. When the arc table does
			// not exist it returns no rows, so the thread sees an empty batch.
			sqlCommands[(int)SelectStatements.GetBatch].CommandText = 
				string.Format(
				"if exists(select name " +
				" from " +
				"\t sysobjects " +
				" where " +
				" name = N'arc_{0}' " +
				" and " +
				"\t type = 'U') " +
				"select top " + m_batchSize + " [id] from arc_{0} where [id] not in (select [id] from CompletedIndexList{0}) group by [id] order by [id]", tableGroupName);
			sqlCommands[(int)SelectStatements.GetBatch].CommandType = CommandType.Text;

			sqlCommands[(int)SelectStatements.AddIds] = sqlConnection.CreateCommand();
			// Uses the same filter and order as GetBatch, so running it right after GetBatch
			// claims the ids just read, each with an empty state.
			sqlCommands[(int)SelectStatements.AddIds].CommandText =
				string.Format(
				"insert into CompletedIndexList{0} " +
				"select top " + m_batchSize + " [id], '' from arc_{0} where [id] not in (select [id] from CompletedIndexList{0}) group by [id] order by [id]", tableGroupName);
			sqlCommands[(int)SelectStatements.AddIds].CommandType = CommandType.Text;

			sqlCommands[(int)SelectStatements.EmailHeaders] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.EmailHeaders].CommandText =
				string.Format("select top 1 mFrom, full_subject, [date], clean_subject, [priority] from arc_{0} where [id] = @id", tableGroupName);
			sqlCommands[(int)SelectStatements.EmailHeaders].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.EmailHeaders].Parameters.Add(
				"@id", SqlDbType.Float);

			sqlCommands[(int)SelectStatements.EmailRecpients] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.EmailRecpients].CommandText =
				string.Format("select mTo from arc_{0} where [id] = @id", tableGroupName);
			sqlCommands[(int)SelectStatements.EmailRecpients].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.EmailRecpients].Parameters.Add(
				"@id", SqlDbType.Float);

			// The state is one char: D after a written message, F after a failure.
			sqlCommands[(int)SelectStatements.MarkDownload] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.MarkDownload].CommandText =
				string.Format("update CompletedIndexList{0} set state = @state where id = @id", tableGroupName);
			sqlCommands[(int)SelectStatements.MarkDownload].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.MarkDownload].Parameters.Add(
				"@id", SqlDbType.Float);
			sqlCommands[(int)SelectStatements.MarkDownload].Parameters.Add(
				"@state", SqlDbType.Char, 1);

			// Names and attids are read first, and each attachment's data is then fetched by id
			// and attid.
			sqlCommands[(int)SelectStatements.AttachmentsInfo] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.AttachmentsInfo].CommandText =
				string.Format("select [filename], attid from arc_{0}_att where [id] = @id", tableGroupName);
			sqlCommands[(int)SelectStatements.AttachmentsInfo].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.AttachmentsInfo].Parameters.Add(
				"@id", SqlDbType.Float);

			sqlCommands[(int)SelectStatements.Attachments] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.Attachments].CommandText =
				string.Format("select attdata from arc_{0}_att where [id] = @id and attid = @attid", tableGroupName);
			sqlCommands[(int)SelectStatements.Attachments].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.Attachments].Parameters.Add(
				"@id", SqlDbType.Float);
			sqlCommands[(int)SelectStatements.Attachments].Parameters.Add(
				"@attid", SqlDbType.Int);

			sqlCommands[(int)SelectStatements.Body] = sqlConnection.CreateCommand();
			sqlCommands[(int)SelectStatements.Body].CommandText =
				string.Format("select [type], body from arc_{0}_bodies where [id] = @id", tableGroupName);
			sqlCommands[(int)SelectStatements.Body].CommandType = CommandType.Text;
			sqlCommands[(int)SelectStatements.Body].Parameters.Add("@id", SqlDbType.Float);
		}

		/// <summary>
		/// Waits out an existing lock, then starts and joins both threads unless a stop event is
		/// already set. State ends as Finish either way, and exceptions are traced rather than
		/// thrown.
		/// </summary>
		private void StartDownload()
		{
			CGlobals.Trace("StartDownload()", ">>", _CAT);
			try
			{
				while(m_MREWait.WaitOne(0, false))
				{//waiting for 0 ms and continue wait as much as the lock file exists
					Thread.Sleep(500);
				}
				if(!m_MRE_in.WaitOne(0, false) && (!m_MRE_out.WaitOne(0, false)))
				{
					m_thread_in = new Thread(new ThreadStart(DownloadProcessIn));
					m_thread_in.Name = "Download thread for in tables";
					m_thread_in.Start();

					m_thread_out = new Thread(new ThreadStart(DownloadProcessOut));
					m_thread_out.Name = "Download thread for out tables";
					m_thread_out.Start();
					m_state = CGlobals.StateEnumeration.Download;

					m_thread_in.Join();
					m_thread_out.Join();
				}
				m_state = CGlobals.StateEnumeration.Finish;
			}
			catch(Exception e)
			{
				CGlobals.TraceError("StartDownload()", e.Message, _CAT);
			}
		}

		/// <summary>
		/// Worker loop for one table group. Each pass opens the connection, reads a batch into
		/// qIDs, claims it with AddIds, exports the ids one by one and closes the connection. After
		/// an empty batch the stop check waits 100 ms before the next pass; otherwise it does not
		/// wait.
		/// </summary>
		private void DownloadProcess(TableGroup tableGroup)
		{
			CGlobals.Trace("DownloadProcess()", tableGroup == TableGroup.In ? "In" : "Out", _CAT);
			// Taken once per call, so every file this thread writes carries the same stamp.
			string currentTime = DateTime.Now.ToString("yyyyMMddHHmmss");
			string tableGroupName = tableGroup == TableGroup.In ? "IN" : "OUT";

			string categoryName = tableGroup == TableGroup.In ? _CATIN : _CATOUT;

			CGlobals.Trace("DownloadProcess", tableGroupName, _CAT);
			SqlConnection sqlConnection = new SqlConnection(m_connectionString);
			SqlCommand[] sqlCommands = null;
			InitSqlCommands(ref sqlCommands, ref sqlConnection, tableGroup);
			// CDOEX and ADODB (Exchange COM) cannot be had here: MimeKit builds the message.
			MimeMessage mesgMessage;
			BodyBuilder mesgBody;
			MemoryStream bufferStream = null;

			bool bCommitDl = true;
			Queue qIDs = Queue.Synchronized(new Queue());

			int processingDelay = 100;//ms 

			double id = 0;
			string szAddresses = String.Empty;

			byte[] bBytes;
			byte[] bBuffer;
			Int64 iReadBytes = 0;
			Queue qAttachments = new Queue();

			qIDs.Clear();
			SqlDataReader sqlReader;
			do
			{
				processingDelay = 0;
				sqlReader = null;

				try
				{
					sqlConnection.Open();
					// Ids are stored as float and read as double.
					sqlReader = sqlCommands[(int)SelectStatements.GetBatch].ExecuteReader();
					while(sqlReader.Read())
						lock(qIDs.SyncRoot)
							qIDs.Enqueue(sqlReader.GetDouble(0));
					sqlReader.Close();

					if(qIDs.Count > 0)
					{
						m_state = CGlobals.StateEnumeration.Download;

						// Runs before any message of the batch is exported, so these ids stay out
						// of later batches even if the thread stops halfway.
						sqlCommands[(int)SelectStatements.AddIds].ExecuteNonQuery();

						do
						{
							//get id no. ...
							lock(qIDs.SyncRoot)
								id = (double)qIDs.Dequeue();

							CGlobals.Trace("Download", string.Format("[{0}]", id), categoryName);
							try
							{
								mesgMessage = new MimeMessage();
								mesgBody = new BodyBuilder();

								CGlobals.Trace("Download()", "Building email header...", categoryName);

								//Get e-mail headers...
								sqlCommands[(int)SelectStatements.EmailHeaders].Parameters["@id"].Value = id;
								// Only one header row is read (top 1); if none exists these
								// headers stay unset.
								sqlReader = sqlCommands[(int)SelectStatements.EmailHeaders].ExecuteReader();
								if(sqlReader.HasRows)
								{
									sqlReader.Read();
									mesgMessage.Headers[HeaderId.From] = sqlReader.GetString(0);
									mesgMessage.Subject = sqlReader.GetString(1);
									System.Data.SqlTypes.SqlDateTime dt = sqlReader.GetSqlDateTime(2);
									mesgMessage.Date = dt.Value;
									mesgMessage.Headers["Thread-Topic"] = sqlReader.GetString(3);
									mesgMessage.Headers["X-Priority"] = sqlReader.GetInt32(4).ToString();
								}
								sqlReader.Close();

								CGlobals.Trace("Download()", "Adding recipients...", categoryName);
								//e-mail recipients...
								sqlCommands[(int)SelectStatements.EmailRecpients].Parameters["@id"].Value = id;
								// Every row for the id adds its mTo value, joined with ", ", so
								// rows a and b give "a, b". With no rows, To stays unset.
								sqlReader = sqlCommands[(int)SelectStatements.EmailRecpients].ExecuteReader();
								szAddresses = String.Empty;
								while(sqlReader.Read())
								{
									if(szAddresses.CompareTo(String.Empty)!=0)
										szAddresses+=", "; //more than one !
									szAddresses += sqlReader.GetString(0);
								}
								sqlReader.Close();
								if(szAddresses.Length > 0)
									mesgMessage.Headers[HeaderId.To] = szAddresses;

								//Get attachment details...
								CGlobals.Trace("Download()", "Getting attachments...", categoryName);
								sqlCommands[(int)SelectStatements.AttachmentsInfo].Parameters["@id"].Value = id;
								// Infos are queued and the reader closed before any data is
								// fetched, because the connection cannot run another command while
								// this reader is open.
								sqlReader = sqlCommands[(int)SelectStatements.AttachmentsInfo].ExecuteReader();
								if(sqlReader.HasRows)
								{
									qAttachments.Clear();//safety measure only
									while(sqlReader.Read())
										qAttachments.Enqueue(new AttachmentsInfo(sqlReader.GetString(0), sqlReader.GetInt32(1)));
									sqlReader.Close();
						
									while(qAttachments.Count>0)
									{
										AttachmentsInfo attInfo = (AttachmentsInfo)qAttachments.Dequeue();

										CGlobals.Trace("Download()", string.Format("Reading attachment [{0}]", attInfo.Filename), categoryName);
										sqlCommands[(int)SelectStatements.Attachments].Parameters["@id"].Value = id;
										sqlCommands[(int)SelectStatements.Attachments].Parameters["@attid"].Value = attInfo.AttachmentId;
										sqlReader = sqlCommands[(int)SelectStatements.Attachments]
											.ExecuteReader(CommandBehavior.SequentialAccess);
										sqlReader.Read();//only one record

										//create attachment
										iReadBytes = 0; //reset to 0 for every attachment
										bufferStream = new MemoryStream();

										// NULL data still adds an attachment with that name and no
										// bytes.
										if(!sqlReader.IsDBNull(0))
										{
											bBytes = new byte[BUFFER_SIZE];
											long startIndex = 0;
											// Reads until GetBytes returns 0; e.g. 300000 bytes
											// come as 131072, 131072, 37856, then 0. A short chunk
											// is copied to an exact-size array before writing.
											do
											{
												iReadBytes = sqlReader.GetBytes(0, startIndex, bBytes, 0, bBytes.Length);
												if(iReadBytes == bBytes.Length)
												{
													bufferStream.Write(bBytes, 0, bBytes.Length);
													startIndex += iReadBytes;
												}
												else
												{
													//half buffer...
													bBuffer = new byte[iReadBytes];
													Array.Copy(bBytes, 0, bBuffer, 0, iReadBytes);
													bufferStream.Write(bBuffer, 0, bBuffer.Length);
													bBuffer = null;
													startIndex += iReadBytes;
												}
											}while(iReadBytes > 0);
											bBytes = null;
										}
										else
											CGlobals.Trace("warning: Download()", "Attachment is not present", categoryName); 
										//important to flush it after finishing.. 
										//so we can close the reader for the next attachment
										bufferStream.Flush();
										// Each attachment is typed application/octet-stream,
										// whatever its file name.
										mesgBody.Attachments.Add(attInfo.Filename, bufferStream.ToArray(), new ContentType("application", "octet-stream"));
										bufferStream.Close();
										bufferStream = null;
										sqlReader.Close();
									}
								}
								else
								{
									sqlReader.Close();
								}

								CGlobals.Trace("Download()", "Reading e-mail body...", categoryName);
								//get e-mail body...
								sqlCommands[(int)SelectStatements.Body].Parameters["@id"].Value = id;
								sqlReader = sqlCommands[(int)SelectStatements.Body]
									.ExecuteReader(CommandBehavior.SequentialAccess);
								while(sqlReader.Read())
								{
									// Type 1 is written as the text body. Every other value is
									// written as the HTML body. A NULL body gives an empty body;
									// any other read failure fails the message (F).
									switch(sqlReader.GetInt32(0))
									{
										case 1:{//TEXT body type
											   MemoryStream textBody = null;
											   try
											   {
											   iReadBytes = 0;// reset read bytes (for safety)
											   textBody = new MemoryStream();
											   textBody.Position = 0;			

											   bBytes = new byte[BUFFER_SIZE];
											   long sIdx=0;
											   do
											   {
												   // Same chunked read as for attachments.
												   iReadBytes = sqlReader.GetBytes(1, sIdx, bBytes, 0, bBytes.Length);											   
												   CGlobals.Trace("Download()", iReadBytes + "/" + BUFFER_SIZE, categoryName);
												   if(iReadBytes == bBytes.Length)
												   {
													   textBody.Write(bBytes, 0, bBytes.Length);
													   sIdx += iReadBytes;
												   }
												   else
												   {
													   //half buffer...
													   bBuffer = new byte[iReadBytes];
													   Array.Copy(bBytes, 0, bBuffer, 0, iReadBytes);
													   textBody.Write(bBuffer, 0, bBuffer.Length);
													   bBuffer = null;
													   sIdx += iReadBytes;
												   }
											   }while(iReadBytes > 0);
											   textBody.Flush();
											   // A later type-1 row for the same id replaces this
											   // text.
											   mesgBody.TextBody = Encoding.UTF8.GetString(textBody.ToArray());
											   }//try
											   catch(System.Data.SqlTypes.SqlNullValueException ex){CGlobals.TraceError("Download() TEXT", ex.Message, categoryName);}
											   finally
											   {
												   if(textBody!=null)
												   {
													   textBody.Close();
												   }
												   bBytes=null;
											   }
											   break;
						}
										default:{//HTML body type
											   MemoryStream htmlBody = null;
											   try
											   {
											   //this order is important. first set HTMLBody=""
											   htmlBody = new MemoryStream();
											   htmlBody.Position = 0;

											   CGlobals.Trace("Download()", "Body is in HTML format.", categoryName);
											   iReadBytes = 0;// reset read bytes (for safety)
											   long sIdx=0;
											   bBytes = new byte[BUFFER_SIZE];
											   do
											   {
												   iReadBytes = sqlReader.GetBytes(1, sIdx, bBytes, 0, bBytes.Length);											   
												   CGlobals.Trace("Download()", iReadBytes + "/" + BUFFER_SIZE, categoryName);
												   if(iReadBytes == bBytes.Length)
												   {
													   htmlBody.Write(bBytes, 0, bBytes.Length);
													   sIdx += iReadBytes;
												   }
												   else
												   {
													   //half buffer...
													   bBuffer = new byte[iReadBytes];
													   Array.Copy(bBytes, 0, bBuffer, 0, iReadBytes);
													   htmlBody.Write(bBuffer, 0, bBuffer.Length);
													   bBuffer = null;
													   sIdx += iReadBytes;
												   }
											   }while(iReadBytes > 0);
											   htmlBody.Flush();
											   // A later non-type-1 row for the same id replaces
											   // this HTML.
											   mesgBody.HtmlBody = Encoding.UTF8.GetString(htmlBody.ToArray());
											   }//try
											   catch(System.Data.SqlTypes.SqlNullValueException ex){CGlobals.TraceError("Download() HTML", ex.Message, categoryName);}
											   finally
											   {
												   if(htmlBody!=null)
												   {
													   htmlBody.Close();
												   }
												   bBytes=null;
											   }
											   break;
						}
					}//switch (type)
				}//while (sqlReader.Read())
				sqlReader.Close();

								CGlobals.Trace("Download()", "Saving e-mail.", categoryName);
								// The builder turns the collected text, HTML and attachments into
								// the MIME body. The file is named host_id_[stampIN].raw or
								// host_id_[stampOUT].raw.
								mesgMessage.Body = mesgBody.ToMessageBody();
								mesgMessage.WriteTo(Path.Combine(m_pDirectory, 
									string.Format("{0}_{1}_[{2}{3}].raw", m_szMachineName, id, currentTime , tableGroupName)));
								bCommitDl = true;

							}
							catch(Exception ex)
							{
								// A failure is traced and counted in m_failed, and the id is
								// marked F. If the connection has closed, the exception is
								// rethrown to the batch-level catch, which abandons the rest of
								// this batch.
								CGlobals.TraceError("Download()::main", ex.Message, categoryName);
								CGlobals.TraceError(string.Format("Download()::main[{0},{1}]", m_count, id), ex.Message, "errors");

								bCommitDl = false;
								Interlocked.Increment(ref m_failed);
								if(sqlConnection.State == ConnectionState.Closed)
									throw ex;
							}
							finally
							{
								if(bufferStream != null)
								{
									bufferStream.Close();
									bufferStream = null;
								}
								mesgMessage = null;
								// Failures count too, so the outer loop can reach m_total even
								// when some messages fail.
								Interlocked.Increment(ref m_count);

								//get the sqlReader free
								if((sqlReader != null) && (!sqlReader.IsClosed))
									sqlReader.Close();


								// Each id taken from the queue is marked, with D only when its
								// file was written.
								sqlCommands[(int)SelectStatements.MarkDownload].Parameters["@id"].Value = id;
								sqlCommands[(int)SelectStatements.MarkDownload].Parameters["@state"].Value = bCommitDl ? "D" : "F";
								sqlCommands[(int)SelectStatements.MarkDownload].ExecuteNonQuery();
							}
							// Pause point between messages: the thread idles while m_MREWait is
							// set.
							while(m_MREWait.WaitOne(0, false))
							{//waiting for 0 ms and continue wait as much as the lock file exists
								//idle
								Thread.Sleep(500);
							}
						}while((qIDs.Count>0) && ((tableGroup==TableGroup.In) ? !m_MRE_in.WaitOne(0,false): (m_MRE_out.WaitOne(0,false)==false)));
					}
					else
						processingDelay = 100;
				}
				catch(Exception ex)
				{
					CGlobals.TraceError("GetBatch()", ex.Message, categoryName);
					CGlobals.TraceError("GetBatch()", ex.Message, "errors");
				}
				finally
				{
					if((sqlReader != null) && (!sqlReader.IsClosed))
						sqlReader.Close();
					sqlConnection.Close();
				}
				// Ends the thread when its stop event is set; otherwise the next pass starts.
				if(((tableGroup == TableGroup.In) && m_MRE_in.WaitOne(processingDelay, false)) ||
					((tableGroup == TableGroup.Out) && m_MRE_out.WaitOne(processingDelay, false)))
					break;
			}while(m_count < m_total);
			// The commands and connection belong to this thread alone and are released once its
			// loop ends.
			for(int i=0;i<sqlCommands.Length;i++)
				sqlCommands[i].Dispose();
			sqlConnection.Dispose();
		}

		/// <summary>
		/// Thread entry points, since ThreadStart takes no argument.
		/// </summary>
		private void DownloadProcessIn()
		{	DownloadProcess(TableGroup.In); }
		private void DownloadProcessOut()
		{	DownloadProcess(TableGroup.Out); }
	}

	/// <summary>
	/// Holds one attachment's file name and attid from the AttachmentsInfo query until its data is
	/// read.
	/// </summary>
	internal class AttachmentsInfo
	{
		public AttachmentsInfo(string szFilename, int iAttachmentId)
		{
			Filename = szFilename;
			AttachmentId = iAttachmentId;
		}
		public string Filename = "";
		public int AttachmentId;
	}
}
