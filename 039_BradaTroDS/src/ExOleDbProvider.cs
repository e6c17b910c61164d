/*
 * Drains a mailbox through the Exchange OLE DB provider: each visible non-folder item is copied
 * byte for byte into a stream from the caller's IStreamProvider, committed, and then deleted from
 * the mailbox. Process tries the file URL first and falls back to the HTTP URL. Both paths share
 * ProcessMailbox, which owns the ADO connection, the recordset and the per-item COM objects and
 * releases them in finally blocks. A ManualResetEvent shared with Terminate lets another thread
 * end the loop between items. Per-item copy failures are reported through the InternalException
 * event instead of being thrown.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Diagnostics;
using System.Configuration;

using ADODB;

using BradaTro;
using BradaTro.Utilities;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	/// <summary>
	/// ExOleDbProvider is an implementation of the IProvider interface, specific to
	/// ExchangeOLEDB filesystem
	/// </summary>
	public class ExOleDbProvider : IProvider, IDisposable
	{
        private const string _cat = "ExOleDbProvider";

		private string 			mailboxFile;
		private string 			mailboxHttp;
		/// <summary>
		/// Upper bound on messages deleted per ProcessMailbox call; only messages that were copied
		/// successfully count toward it.
		/// </summary>
		private int				maxBatchSize;
		/// <summary>
		/// Chunk size for ProcessMessage copies; a 25,000-byte message is read as 10240 + 10240 +
		/// 4520 bytes, and then a zero-length read ends the loop.
		/// </summary>
		private int 			bufferSize = 10240;		// 10KB buffer size

		/// <summary>
		/// Starts true and is cleared only as the constructor's last step; after Dispose it makes
		/// Process throw ObjectDisposedException.
		/// </summary>
		private bool 			disposed = true;
		/// <summary>
		/// Controls whether the message record, recordset and connection are released with repeated
		/// ReleaseComObject calls; the per-message ADODB.Stream is released either way.
		/// </summary>
		private bool			explicitComRelease = true;

		/// <summary>
		/// Signalled by Terminate and reset at the start of each Process; ProcessMailbox polls it
		/// before each message, so a stop takes effect between messages, not during a copy.
		/// </summary>
		private System.Threading.ManualResetEvent stopEvent;

        public ExOleDbProvider(string mailboxFile, string mailboxHttp, int maxBatchSize)
        {
			this.mailboxFile	= mailboxFile;
			this.mailboxHttp	= mailboxHttp;
			this.maxBatchSize 	= maxBatchSize;

			stopEvent = new System.Threading.ManualResetEvent(false);

			Trace.WriteLine("Mailbox file url: " + mailboxFile, _cat);
			Trace.WriteLine("Mailbox http url: " + mailboxHttp, _cat);
			
			// Only the exact string "false" disables explicit release; a missing key or any other
			// value, including "False", leaves it enabled.
			string releaseConfig = ConfigurationManager.AppSettings["EODExplicitComRelease"];
			if (releaseConfig == "false")
			{
				Trace.WriteLine("Explicit COM release is disabled", _cat);
				this.explicitComRelease = false;
			}

			disposed = false;
        }

		/// <summary>
		/// Raised by ProcessMessage for per-message read or write failures, which are logged and
		/// skipped rather than thrown.
		/// </summary>
		public event InternalExceptionEventHandler InternalException;

        #region Implementation of IProvider
        
		public void Process(IStreamProvider streamProvider)
		{
			Trace.WriteLine("Processing...", _cat);

			if (disposed)
			{
				throw new ObjectDisposedException("stopEvent");
			}

			// Clears a stop left over from an earlier Terminate so this run is not ended before
			// its first message.
			stopEvent.Reset();

            bool mailboxProcessed = false;

			// try to connect with file schema ("file://./table_name")
            
            if (mailboxFile != null && mailboxFile.Length > 0)
            {
                try
                {
                    ProcessFileMailbox(streamProvider);
			        mailboxProcessed = true;
                }
                catch (Exception fileException)
                {
                    // A CriticalFailureRequireReload, raised when closing or releasing the
                    // connection fails, is rethrown at once; any other failure on the file URL
                    // falls through to the HTTP attempt.
                    DSException fileDSException = fileException as DSException;
				    if ((fileDSException != null) && 
                        (fileDSException.GetMessageEventLogID() == (int)DSError.CriticalFailureRequireReload))
                    {
					    // just re-throw the exception to caller
                        Trace.WriteLine("Warning: critical failure, no retries", _cat);
					    throw;
				    }
                    Trace.WriteLine("Warning: File schema failed, trying http schema. Message:" + fileException.Message, _cat);
                }
            }
            else
            {
                Trace.WriteLine("Warning: file URL is empty, ignoring", _cat);
            }

            // try to connect with http schema ("http://127.0.0.1/exchange/table_name")
			if (!mailboxProcessed)
			{
                // Reached when the file URL is empty or failed non-critically; an HTTP failure is
                // rethrown unchanged, and an empty HTTP URL ends in SourceOpenFailed even when the
                // file URL was merely empty.
                if (mailboxHttp != null && mailboxHttp.Length > 0)
                {
                    try
                    {
                        ProcessHttpMailbox(streamProvider);
                        mailboxProcessed = true;
                    }
                    catch (Exception httpException)
                    {
                        Trace.WriteLine("Error: Http schema failed. Message:" + httpException.Message, _cat);
                        throw;
                    }
                }
                else
                {
                    throw new DSException(DSError.SourceOpenFailed, new ApplicationException("FILE access failed and HTTP url was not resolved."));
                }
			}

			Trace.WriteLine("Processing finished", _cat);
		}

		/// <summary>
		/// Only signals the event and does not wait; a copy already underway finishes before the
		/// loop sees the stop.
		/// </summary>
		public void Terminate()
		{
			Trace.WriteLine("Stop requested", _cat);
			stopEvent.Set();
		}

		#endregion // Implementation of IProvider

		#region Implementation of IDisposable
		/// <summary>
		/// Clean up
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing, so the event handle is closed only once.
			if (!disposed)
			{
				stopEvent.Close();

				disposed = true;
				GC.SuppressFinalize(this);
			}
		}
		#endregion // Implementation of IDisposable

		/// <summary>
		/// Processes mailbox accessed using file schema
		/// </summary>
		/// <param name="streamProvider">
		/// The stream provider - a provider that supplies streams where objects are to be transfered
		/// </param>
		private void ProcessFileMailbox(IStreamProvider streamProvider)
		{
			ProcessMailbox(this.mailboxFile, streamProvider);
		}

		/// <summary>
		/// Processes mailbox accessed using http schema
		/// </summary>
		/// <param name="streamProvider">
		/// The stream provider - a provider that supplies streams where objects are to be transfered
		/// </param>
		private void ProcessHttpMailbox(IStreamProvider streamProvider)
		{
			ProcessMailbox(this.mailboxHttp, streamProvider);
		}

		/// <summary>
		/// Processes source mailbox
		/// </summary>
		/// <param name="mailboxUrl">
		/// Url of the mailbox to be processed. Mailbox can be accessed using either http or file schema
		/// </param>
		/// <param name="streamProvider">
		/// The stream provider - a provider that supplies streams where objects are to be transfered
		/// </param>
		private void ProcessMailbox(string mailboxUrl, IStreamProvider streamProvider)
		{
			// Both COM objects are declared outside the try so the finally block can close and
			// release whatever was created, even if opening failed.
			ConnectionClass		cn = null;
			RecordsetClass 		rs = null;

			try
			{
				//------------------------------------------------
				cn = new ConnectionClass();
				cn.ConnectionString = "Provider=Exoledb.DataSource;Pooling=false;";
				Trace.WriteLine("Created connection: " + cn.ToString(), _cat);

				cn.Open(mailboxUrl, "", "", -1);
				Trace.WriteLine("Opened connection " + mailboxUrl, _cat);

				//------------------------------------------------
				rs = new RecordsetClass();
				Trace.WriteLine("Using recordset: " + rs.ToString(), _cat);

				//------------------------------------------------
				string sql = 
                    "SELECT \"DAV:href\" from \"" + mailboxUrl + "\" " + 
                    "WHERE \"DAV:ishidden\" = FALSE AND \"DAV:isfolder\" = FALSE";
				// A server-side forward-only cursor fetching ten rows at a time; the loop only
				// moves forward and deletes the current row.
				rs.CacheSize = 10;
				rs.CursorLocation = ADODB.CursorLocationEnum.adUseServer;
				Trace.WriteLine("Executing: " + sql, _cat);
				rs.Open(sql, cn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.ExecuteOptionEnum.adAsyncFetch);
				Trace.WriteLine("executed command", _cat);

				//------------------------------------------------
				int totalMessages = 0;

				// Each iteration handles one item, and MoveNext advances whether or not it
				// succeeded, so a failed item stays in the mailbox and is selected again by the
				// next run's query.
				while (!rs.EOF)
				{
					System.IO.Stream targetStream = null;
					bool processOk = false;

					// check if batch size is not too big
					if (totalMessages >= this.maxBatchSize)
					{
						// The limit is checked before the stop event, so with maxBatchSize 3 the
						// loop ends after the third deletion without opening a fourth item.
						Trace.WriteLine("Batch size limit reached. Ending loop", _cat);
						break;
					}

					// check stop event
					if (stopEvent.WaitOne(0, true) == true)
					{
						Trace.WriteLine("Stop requested!", _cat);
						// Returning from inside the try still runs the outer finally, so the
						// recordset and connection are released and Process reports the mailbox as
						// processed.
						return;
					}									

					// open source stream
					RecordClass	msg = null;
					ADODB.Stream stream = null;
					BradaTro.Utilities.ADOStream sourceStream = null;

                    //------------------------------------------------
                    try
                    {
                        msg = new RecordClass();
                        Trace.WriteLine("Openning record", _cat);
                        unchecked
                        {
                            // The record is opened from the recordset's current row in read mode.
                            msg.Open(rs, cn, ConnectModeEnum.adModeRead, (RecordCreateOptionsEnum)(-1), (RecordOpenOptionsEnum)(-1), "", "");
                        }

                        // The record's field value is taken as an ADODB.Stream and switched to
                        // binary so bytes are copied unchanged; ADOStream wraps it as a
                        // System.IO.Stream for ProcessMessage, and its Size is passed to
                        // GetNewStream.
                        stream = (ADODB.Stream)msg.Fields[-1].Value;
                        stream.Type = ADODB.StreamTypeEnum.adTypeBinary;

                        sourceStream = new ADOStream(stream, true);

                        // create target stream
                        targetStream = streamProvider.GetNewStream(stream.Size);

                        // get bytes from source and write to target stream
                        processOk = ProcessMessage(sourceStream, targetStream);
                    }
					catch (System.Runtime.InteropServices.COMException comExc)
                    {
                        // A COM failure while opening or reading the item is logged and the item
                        // skipped: processOk stays false, so the target is rolled back and nothing
                        // is deleted. Other exceptions, such as a DSException from GetNewStream,
                        // pass through this finally to the outer catches.
                        Trace.WriteLine("Error: Failed to process message (ADODB): " + comExc.ToString(), _cat);
                    }
					finally
                    {
                        // Source objects are released before the target is committed or rolled
                        // back; the stream's COM reference is released until its count reaches
                        // zero.
                        Trace.WriteLine("Releasing stream", _cat);
                        if (sourceStream != null)
                        {
                            sourceStream.Close();
                            sourceStream = null;
                        }

                        if (stream != null)
                        {
                            if (stream.State == ADODB.ObjectStateEnum.adStateOpen)
                            {
                                stream.Close();
                            }
                            while (System.Runtime.InteropServices.Marshal.IsComObject(stream) && System.Runtime.InteropServices.Marshal.ReleaseComObject(stream) > 0);
                            stream = null;
                        }

                        // release record
                        Trace.WriteLine("Releasing message", _cat);
                        if (msg != null)
                        {
                            if (msg.State == ADODB.ObjectStateEnum.adStateOpen)
                            {
                                msg.Close();
                            }
                            if (explicitComRelease)
                            {
                                while (System.Runtime.InteropServices.Marshal.IsComObject(msg) && System.Runtime.InteropServices.Marshal.ReleaseComObject(msg) > 0);
                            }
                            msg = null;
                        }

                        Trace.WriteLine("Releasing target stream", _cat);
                        if (targetStream != null)
                        {
                            // The target is committed only after a complete copy; a DSException
                            // from CommitStream goes to the outer catch, where TargetSaveFailed
                            // ends the run without an error.
                            if (processOk)
                            {
                                streamProvider.CommitStream(targetStream);
                            }
                            else
                            {
                                streamProvider.RollbackStream(targetStream);
                            }
                        }
                    } // try
                    //------------------------------------------------


					// delete processed record
					if (processOk)
					{
						Trace.WriteLine("Processing finished - deleting email", _cat);
						// Deletion happens after commit, so an item leaves the mailbox only once
						// its copy has been handed to the stream provider; totalMessages counts
						// deletions only.
						rs.Delete(AffectEnum.adAffectCurrent);
						totalMessages ++;
					}

					// get next record
					rs.MoveNext();
				}

				Trace.WriteLine("Data read completed", _cat);
			}
			catch (DSException dsExc)
			{
				// QueueFull is logged here and then, not being TargetSaveFailed, rethrown by the
				// else branch below; only TargetSaveFailed is swallowed, so Process treats that
				// run as processed and does not try HTTP.
				if (dsExc.GetMessageEventLogID() == (int)DSError.QueueFull)
				{
					// stop processing & reraise (next time, will retry)
					Trace.WriteLine("Warning: Queue is full, stop processing", _cat);
				}

				if (dsExc.GetMessageEventLogID() == (int)DSError.TargetSaveFailed)
				{
					Trace.WriteLine("Warning: Email commit failed, stop processing", _cat);
				}
				else
				{
					Trace.WriteLine("Error: DS: " + dsExc.ToString(), _cat);
					throw;
				}
			}
			catch (System.Runtime.InteropServices.COMException comExc)
			{
				Trace.WriteLine("Error: ADODB: " + comExc.ToString(), _cat);
				// A COM failure outside the per-item block, such as opening the connection or the
				// query, becomes SourceOpenFailed, which Process treats as non-critical and may
				// retry over HTTP.
				throw new DSException(DSError.SourceOpenFailed, comExc);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error: Failed to process message (.NET): " + exc, _cat);
				// Any other exception is wrapped as SourceOpenFailed in the same way.
				throw new DSException(DSError.SourceOpenFailed, exc);
			}
			finally
			{
				// release query			
				try
				{
					// Errors closing or releasing the recordset are only logged, so the connection
					// is still closed afterward.
					Trace.WriteLine("Closing recordset", _cat);
					if ((rs != null) && (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen))
					{
						rs.Close();
					}
				}
				catch (Exception excRsClose)
				{
					Trace.WriteLine("Error in finally 1: " + excRsClose.ToString(), _cat);
				}

				if (explicitComRelease)
				{
					// release query			
					try
					{
						Trace.WriteLine("Releasing recordset", _cat);
						while (rs != null && System.Runtime.InteropServices.Marshal.IsComObject(rs) && System.Runtime.InteropServices.Marshal.ReleaseComObject(rs) > 0)
						{
							Trace.WriteLine("Releasing recordset 2", _cat);
						}
					}
					catch (Exception excRsRelease)
					{
						Trace.WriteLine("Error in finally 2: " + excRsRelease.ToString(), _cat);
					}
				}
				rs = null;

				// close connection
				try
				{
					// Failures closing or releasing the connection become
					// CriticalFailureRequireReload; thrown from finally, this replaces any
					// exception already propagating and makes Process skip the HTTP fallback.
					if ((cn != null) && (cn.State == (int)ADODB.ObjectStateEnum.adStateOpen))
					{
						Trace.WriteLine("Closing connection", _cat);
						cn.Close();
					}
				}
				catch (Exception excCnClose)
				{
					Trace.WriteLine("Error in finally 3: " + excCnClose.ToString(), _cat);
					throw new DSException(DSError.CriticalFailureRequireReload, excCnClose);
				}

				// release connection
				if (explicitComRelease)
				{
					try
					{
						Trace.WriteLine("Releasing connection", _cat);
						while (cn != null && System.Runtime.InteropServices.Marshal.IsComObject(cn) && System.Runtime.InteropServices.Marshal.ReleaseComObject(cn) > 0)
						{
							Trace.WriteLine("Releasing connection 2", _cat);
						}
					}
					catch (Exception excCnRelease)
					{
						Trace.WriteLine("Error in finally 4: " + excCnRelease.ToString(), _cat);
						throw new DSException(DSError.CriticalFailureRequireReload, excCnRelease);
					}
				}
				cn = null;
			}
		}
		
		/// <summary>
		/// Returns true only when every byte was read and written and the target was flushed. Read
		/// or write failures raise InternalException with a DSException and return false, while
		/// other exception types propagate to the caller.
		/// </summary>
		private bool ProcessMessage(System.IO.Stream sourceStream, System.IO.Stream targetStream)
		{
			Trace.WriteLine("Processing message", _cat);

			int total = 0;

			try
			{
				// Rewinds the source so the copy starts at its first byte.
				sourceStream.Position = 0;
				byte[] buffer = new byte[this.bufferSize];
				int read;

				// read bytes, assumes bytes are available only when read is called
				// otherwise has to check for available bytes (not availaible in our case)
				while ((read = sourceStream.Read(buffer, 0, this.bufferSize)) > 0)
				{
					// write bytes
					try
					{
						targetStream.Write(buffer, 0, read);
					}
					catch (System.IO.IOException ioExc)
					{
						Trace.WriteLine("Warning: cannot save message, IO: " + ioExc.ToString(), _cat);
						OnInternalException( new InternalExceptionEventArgs( 
							new DSException(DSError.TargetSaveFailed, ioExc) ) );

						return false;
					}

					total += read;
				} // read while

				// An IOException from the flush is caught below and reported as MessageOpenFailed,
				// the same as a read failure.
				targetStream.Flush();
			}
			catch (System.Runtime.InteropServices.COMException comExc)
			{
				Trace.WriteLine("Warning: cannot read message, ADODB: " + comExc.ToString(), _cat);
				OnInternalException( new InternalExceptionEventArgs( 
					new DSException(DSError.MessageOpenFailed, comExc) ) );

				return false;
			}
			catch (System.IO.IOException ioExc)
			{
				Trace.WriteLine("Warning: cannot read message, IO: " + ioExc.ToString(), _cat);
				OnInternalException( new InternalExceptionEventArgs( 
					new DSException(DSError.MessageOpenFailed, ioExc) ) );

				return false;
			}

			Trace.WriteLine("Total bytes: " + total, _cat);
			return true;
		}


		#region Event Handlers
		/// <summary>
		/// Invokes subscribers synchronously on the processing thread; with no subscribers the
		/// error is only traced.
		/// </summary>
		protected virtual void OnInternalException(InternalExceptionEventArgs e)
		{
			if (InternalException != null)
			{
				InternalException(this, e);
			}
		}
		#endregion //Event Handlers
    }
}
