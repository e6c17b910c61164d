/*
 * Polls a pickup folder for raw (.raw) and imported (.txt) mail files and parses each one with a
 * MIME library. For each file it writes a body file, a raw .eml copy and an .envelope description
 * into a target folder. A processing thread renames pickup files to .queue or .queuei and hands
 * them to pool workers, and a shared semaphore caps how many run at once. Failed files are renamed
 * to .retry or .retryi, and a second thread renames them back to queued names every five minutes.
 * Each worker runs ProcessStream, which unwraps journal-report messages, saves the body, lists
 * attachments, builds header addresses and resolves owners and mail direction through a user
 * lookup. Init must run before Start, and Stop signals both threads, drains the workers and then
 * releases the MIME context they all share.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Data.SqlTypes;
using System.Web;
using LANDETRO.MimeCOM;
using ML.Svc;
using BradaTro.Exceptions;
using BradaTro.Utilities;
using BradaTro.Ada.Services;
using BradaTro.Ada.Security;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Serves as a host plugin and also exposes ProcessStream for direct calls; as a
	/// MarshalByRefObject it can be reached across application domains through remoting.
	/// </summary>
	public class Enveloper : MarshalByRefObject, IServicePlugin
	{
        /// <summary>
        /// Size of the char and byte buffers used when copying text and HTML bodies: 50 × 1024 =
        /// 51,200 elements per read.
        /// </summary>
        private const int BufferSize = 50 * 1024;

        /// <summary>
        /// Concurrency limit used when the settings cannot be read, and also the value substituted
        /// when the configured MaxRequests is above 25.
        /// </summary>
        private const int MaxRequestsDefault = 20;
        /// <summary>
        /// Trace category for every log line here; Init replaces this initial value, so only output
        /// produced without Init, for example when InitInternal is called directly, keeps it.
        /// </summary>
        private new string _cat = "EnveloperDS";

        private const string _sPluginName = "Enveloping plugin";		
		
        /// <summary>
        /// Pause of the processing thread between passes, in seconds; InitInternal sets it to the
        /// configured minutes times 60.
        /// </summary>
        private int _iInterval = 60;
		private IServiceHost _host;

		/// <summary>
		/// Both threads are created in Start and, in Stop, joined for up to 10 seconds each and
		/// aborted if still running.
		/// </summary>
		private Thread _thProcess;
		private Thread _thRetry;

		// event to signal that we need to stop monitoring
		private ManualResetEvent _evStop;
        /// <summary>
        /// MIME library context from MimeLibrary.InitW; the messages created in ProcessStream,
        /// ExtractMessage and EnumerateAttachments all use it, so it is zero until InitInternal
        /// succeeds and is released last in Stop.
        /// </summary>
        private IntPtr _mimeCtx = IntPtr.Zero;

        /// <summary>
        /// When true, input files are read and body files written through ENStream in its encoded
        /// mode, and the envelope records this in Source.Encoded and Body.Encoded.
        /// </summary>
        private bool _bEncodeStream;
        /// <summary>
        /// Caps the number of files in flight: QueueItemForProcessing takes a slot before queueing,
        /// and ProcessFileCallback gives it back after each file whatever the outcome.
        /// </summary>
        private Semaphore _semMaxProcess;

        /// <summary>
        /// Finds a charset parameter in the start of an HTML page; for content="text/html;
        /// charset=utf-8" group 1 is utf-8, and quotes around the value are optional.
        /// </summary>
        private Regex _rxMetaCharset = new Regex(@";\s*charset=""?([\w-_]*)""?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private Regex _rxEmailAddress = new Regex(@"(?:['""](.+?)['""])?\s*[<]?\s*([\w\.\-_']+@[\w\-_]+(?:\.[\w\-_]+)*)\s*[>]?", RegexOptions.Compiled|RegexOptions.IgnoreCase);

        private Regex _rxEnvelope = new Regex(@"(?:^Sender:\s*""(.*?)""\s*<smtp:\s*(?<1>\S+)>|(?<=Recipients:[\s\S]*)\s*""(.*?)""\s*<smtp:\s*(?<2>\S+)>)", RegexOptions.IgnoreCase|RegexOptions.Multiline|RegexOptions.Compiled);
        /// <summary>
        /// Set once IsMSExchangeRecipient has tried its recipient lookup, whether or not it
        /// succeeded, so later calls reuse _msExchangeServerRecipient instead of asking the service
        /// again.
        /// </summary>
        private bool _bMSExchangeWasResolved;
        private string _msExchangeServerRecipient;

        /// <summary>
        /// Seed counter for the random thread-index padding; FillHeaderData increments it
        /// atomically, so concurrent workers seed their Random instances with different values.
        /// </summary>
        private int _seed = (int)DateTime.Now.Ticks;
        
        public Enveloper()
		{			
		}

        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so it is not disconnected
        /// while the host holds a reference to it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
		
		/// <summary>
		/// Called from the processing and retry threads for each file that has already been renamed
		/// to its queued name; the worker, not this method, handles processing failures and the
		/// retry rename.
		/// </summary>
		private void QueueItemForProcessing( FileInformation fi )
		{
			try
			{
				// The slot taken here is given back at the end of ProcessFileCallback.
				_semMaxProcess.EnterSemaphore();
				ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessFileCallback), fi);
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "ERROR: failed to queue file for processing[{0}][{1}]", fi.sFilename, ex.Message ), _cat);
			}
		}

		// worker callback that processes a queued file and moves it to retry on failure
		private void ProcessFileCallback( object obj )
		{
			FileInformation fi;
			try
			{
				// A failed cast means the work item was not a FileInformation; the slot is still
				// released so the concurrency limit does not shrink.
				fi = (FileInformation)obj;
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "ERROR: invalid data submitted to callback[{0}][{1}]", obj.ToString(), ex.Message ), _cat );
				_semMaxProcess.LeaveSemaphore();
				return;
			}

			bool bRet = false;
			try
			{
				// ProcessFile returns false on failures it handles and throws on others; both
				// outcomes lead to the retry rename below.
				bRet = ProcessFile( fi );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "ERROR: ProcessFile[{1}] failed[{0}]", ex.Message, fi.sFilename ), _cat );
				bRet = false;
			}

			if ( !bRet )
			{
				Trace.WriteLine( string.Format( "ERROR: ProcessFile[{0}] unsuccessfull, queueing for retry", fi.sFilename ), _cat );
				try
				{
					// The imported flag survives through the extension: a.queuei becomes a.retryi
					// and a.queue becomes a.retry, and Retry maps them back the same way.
					string sRetryName = Path.ChangeExtension( fi.sFilename, fi.bImported ? ".retryi" : ".retry" );
					File.Move( fi.sFilename, sRetryName );
				}
				catch( Exception ex )
				{
					Trace.WriteLine( string.Format( "ERROR: failed to queue file[{1}] for retry[{0}]", ex.Message, fi.sFilename ), _cat );
				}
			}

			// Reached on every path once the cast has succeeded, including when the retry rename
			// fails.
			_semMaxProcess.LeaveSemaphore();
		}

		/// <summary>
		/// Creates the stop event and starts the processing and retry threads, returning false and
		/// logging to the host if thread creation fails. Init has to run first, because the workers
		/// use the semaphore and MIME context it sets up.
		/// </summary>
		public bool Start()
		{
			Trace.WriteLine( "Start: >>", _cat );
			
			try
			{
				// The stop event must exist before either thread starts, since both loops wait on
				// it from their first iteration.
				_evStop = new ManualResetEvent(false);
				
				_thProcess = new Thread( new ThreadStart( Process ) );
				_thProcess.Start();

				_thRetry = new Thread( new ThreadStart( Retry ) );
				_thRetry.Start();			
			}
			catch( Exception exc )
			{
				Trace.WriteLine( string.Format( "ERROR: Failed to create processing threads[{0}]", exc.Message ), _cat );
				if ( _host != null )
					_host.LogException( GetPluginName(), new ApplicationException( "Failed to start processing threads", exc ) );
				return false;
			}
            
			
			Trace.WriteLine( "Start: <<", _cat);
			return true;			
		}

        /// <summary>
        /// Reads the settings and initializes the MIME context for the given host; with a null host
        /// nothing is read or set up and true is returned. Init calls it after configuring
        /// remoting.
        /// </summary>
        public bool InitInternal(IServiceHost host)
		{
			bool bRet = true;
			_host = host;
			if ( _host != null )
			{
				// lets read some settings
				string sSettingsFile = Path.Combine( _host.GetConfigDir(), "ESettings.xml" );
								
				Trace.WriteLine( string.Format( "Init: reading settings[{0}]...", sSettingsFile ), _cat );
				try
				{
					EnveloperSettings set = new EnveloperSettings();
					set.ReadXml( sSettingsFile );
					// Only the first row of the Settings table is used; a file without rows throws
					// here and drops into the defaults.
					EnveloperSettings.SettingsRow row = (EnveloperSettings.SettingsRow)set.Settings.Rows[0];

					float fInterval = row.Interval;
					// Interval is in minutes and may be fractional: 0.5 gives 30 seconds and 2
					// gives 120, with the cast truncating toward zero.
					_iInterval = (int)(60.0f*fInterval);

					int iMaxReq = row.MaxRequests;

					Trace.WriteLine( string.Format( "Init: polling interval [{0} seconds], max requests[{1}]", _iInterval, iMaxReq ), _cat );

					// Values above 25 are replaced by MaxRequestsDefault, so 30 becomes 20 while
					// 25 stays 25; no lower bound is checked.
					if ( iMaxReq > 25 )
					{
						Trace.WriteLine( string.Format( "WARNING: max requests exceeds upper limit, setting to {0}", MaxRequestsDefault ), _cat );
						iMaxReq = MaxRequestsDefault;
					}

					_semMaxProcess = new Semaphore( iMaxReq );

                    
					// A missing EncodeStreams key means plain streams (false); only a malformed
					// value throws and drops into the defaults below.
					string sEncodeStreams = ConfigurationManager.AppSettings["EncodeStreams"];
					_bEncodeStream = sEncodeStreams != null && bool.Parse(sEncodeStreams);
				}
				catch( Exception exc )
				{
					Trace.WriteLine( string.Format( "ERROR: Init: failed to read settings[{0}], using default interval ( 1 min )...", exc.Message ), _cat  );				

					// The defaults are applied together: an error anywhere in the block above
					// restores the 60 second interval and the limit of 20, and leaves
					// _bEncodeStream as it was before the throw.
					_iInterval = 60;
					_semMaxProcess = new Semaphore(MaxRequestsDefault);
				}

                try
                {
                    // A missing TempPath setting makes GetFullPath throw, so initialization
                    // reports failure rather than continuing without a MIME context.
                    string tempPath = Path.GetFullPath(ConfigurationManager.AppSettings["TempPath"]);
                    Trace.WriteLine("Init: using temp: " + tempPath, _cat);
                    MimeLibrary.InitW(tempPath, out _mimeCtx);
                }
                catch( Exception ex )
                {
                    Trace.WriteLine( string.Format( "ERROR: Init: failed to initialize MIME[{0}]", ex.Message ), _cat );
                    bRet = false;
                }
			}

			return bRet;
		}
		/// <summary>
		/// Entry point the host calls; it configures remoting for this domain, then returns
		/// whatever InitInternal reports.
		/// </summary>
		public bool Init( ML.Svc.IServiceHost host )
		{
			// From here on every trace line uses this category instead of the field's initial
			// value.
			_cat = "Enveloper";
			Trace.WriteLine("Init: >>", _cat );

            bool bRet = true;

			// init remoting for this domain(use config to apply)
			Trace.WriteLine("Init: initializing remoting...", _cat );
			// Applies the remoting section of this domain's configuration file before any settings
			// are read.
			RemotingConfiguration.Configure( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile );
			
			bRet = InitInternal( host );

			Trace.WriteLine("Init: <<", _cat );
			return bRet;
		}
		
		/// <summary>
		/// Signals both threads, waits up to 10 s for each, and aborts any that remain. Then it
		/// waits for the worker-pool items already queued to finish their files. The MIME context
		/// is released only after that.
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine("Stop: >>", _cat );
			
			try
			{
				// Setting the event first lets both loops notice it at their next wait or at their
				// per-file check.
				_evStop.Set();

				if ( _thProcess != null )
				{
					// Each thread gets up to 10 seconds, so Stop can spend about 20 seconds here
					// before it starts draining the pool workers.
					if ( !_thProcess.Join( TimeSpan.FromSeconds(10) ) )
					{
						Trace.WriteLine("ERROR: The processing thread did not stop in timely fashion, aborting...", _cat );
						_thProcess.Abort();
					}
				}
				if ( _thRetry != null )
				{
					if ( !_thRetry.Join( TimeSpan.FromSeconds(10) ) )
					{
						Trace.WriteLine("ERROR: The retry thread did not stop in timely fashion, aborting...", _cat );
						_thRetry.Abort();
					}
				}

				// Queued pool workers each hold a slot until their file is done, so taking every
				// slot waits for them before the semaphore is closed and the MIME context released.
				_semMaxProcess.EnterAll();
				_evStop.Close();
				_semMaxProcess.Close();
			}
			catch( Exception exc )
			{
				Trace.WriteLine( string.Format( "ERROR: failed to stop processing threads[{0}]", exc.Message ), _cat );			
				if ( _host != null )
					_host.LogException( GetPluginName(), new ApplicationException( "Failed to stop processing threads", exc ) );								
			}

            // Kept in its own try so the MIME context is released even when stopping the threads
            // failed; it is skipped when InitInternal never created one.
            try
            {
                if (_mimeCtx != IntPtr.Zero)
                    MimeLibrary.Uninit(_mimeCtx);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: Stop: failed to uninitialize MIME[{0}]", ex.Message), _cat);
            }

			Trace.WriteLine("Stop: <<", _cat );
		}		

		public string GetPluginName()
		{
			return _sPluginName;
		}

		// retry thread that moves all retry* files back to queue for processing
		private void Retry()
		{
			Trace.WriteLine("Retry: >>", _cat );
					
			string sDir = null;
			DirectoryInfo dir = null;

			try
			{
				// The first retry pass runs five minutes after start, not immediately; a stop
				// signal ends the wait at once and leaves the loop.
				while ( !_evStop.WaitOne( TimeSpan.FromMinutes(5), false))
				{
					dir = null;
					try
					{
						// The pickup folder is looked up on every pass; if it cannot be opened,
						// the pass is skipped and the thread waits for the next one.
						sDir = ConfigurationManager.AppSettings["DSTargetDir"];
						dir = new DirectoryInfo( sDir );
					}
					catch( Exception ex )
					{
						Trace.WriteLine( string.Format( "ERROR: Retry: failed to create file enumerator[{0}]", ex.Message ), _cat );
					}

					if ( dir != null )
					{
						ArrayList arrList = new ArrayList();

						try
						{
							// .retry files are listed before .retryi files; a listing error keeps
							// whatever was gathered before it.
							FileInfo[] fi = dir.GetFiles("*.retry");
							arrList.AddRange(fi);
							fi = dir.GetFiles("*.retryi");
							arrList.AddRange(fi);
						}
						catch( Exception ex )
						{
							Trace.WriteLine( string.Format( "ERROR: Retry: failed to enumerate files in the pickup folder[{0}]", ex.Message ), _cat );
						}
				
						foreach( FileInfo file in arrList)
						{
							// Checked before each file so that Stop does not have to wait for a
							// long list to be requeued.
							if ( _evStop.WaitOne(0, false))
							{
								Trace.WriteLine("Retry: stop signal detected while in the loop, exiting...", _cat );
								break;
							}													

							Trace.WriteLine( string.Format( "Retry: queueing for processing[{0}]", file.Name ), _cat );						        					
							
							FileInformation fi;
							// The extension is compared lowercased, so a.RETRYI also counts as
							// imported.
							fi.bImported = (file.Extension.ToLower() == ".retryi");
							fi.sFilename = Path.ChangeExtension(file.FullName, fi.bImported ? ".queuei" : ".queue" );						

							try
							{
								// Renaming back to the queued name before queueing keeps the next
								// retry pass from listing the file again while it is being
								// processed.
								file.MoveTo(fi.sFilename);
							}
							catch( Exception ex ) // most likely file is still being written to 
							{
								Trace.WriteLine( string.Format( "WARNING: Retry: failed to queue file[{0}], probably it is still being written to, excep[{1}]", file.Name, ex.Message ), _cat );
								continue;
							}

							// handle this item
							QueueItemForProcessing( fi );
						}

						if ( arrList.Count > 0 )
							Trace.WriteLine( "Retry: entering sleep state...", _cat );
					}
				}
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "ERROR: exception in retry thread[{0}]", ex.Message ), _cat );				
			}

			Trace.WriteLine("Retry: <<", _cat );
		}

		// main processing thread function that enumerates queuen folder and submits files for processing
		private void Process()
		{
			Trace.WriteLine("Process: >>", _cat );
			
			// if there are any stale files from previous run in queue - add them to the processing queue
			try
			{
				// These files already carry a queued extension, so they are handed to workers
				// under their current names without any rename.
				DirectoryInfo dir = null;

				string sDir = null;
				try
				{
					sDir = ConfigurationManager.AppSettings["DSTargetDir"];
					dir = new DirectoryInfo( sDir );
				}
				catch( Exception ex )
				{
					Trace.WriteLine( string.Format( "ERROR: Process: failed to create file enumerator[{0}] for queue", ex.Message ), _cat );
				}

				if ( dir != null )
				{					
					ArrayList arrList = new ArrayList();
					
					try
					{
						FileInfo[] fi = dir.GetFiles("*.queue");							
						arrList.AddRange( fi );
						fi = dir.GetFiles("*.queuei");							
						arrList.AddRange( fi );
					}
					catch( Exception ex )
					{
						Trace.WriteLine( string.Format( "ERROR: Process: failed to enumerate files in the pickup folder[{0}] for queue", ex.Message ), _cat );
					}
				
					foreach( FileInfo file in arrList)
					{
						if ( _evStop.WaitOne(0, false))
						{
							Trace.WriteLine("Stop signal detected while in the loop, exiting...", _cat );
							break;
						}													

						Trace.WriteLine( string.Format( "Process: queueing existing file[{0}]", file.Name ), _cat );						        					
						
						FileInformation fi;
						// The .queuei extension is the only thing that marks a queued file as
						// imported.
						fi.bImported = (file.Extension.ToLower() == ".queuei");
						fi.sFilename = file.FullName;

						// handle this item
						QueueItemForProcessing( fi );
					}									
				}
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "ERROR: Process: failed to submit existing items for processing[{0}]", ex.Message ), _cat );
			}
						
			// base processing loop
			Trace.WriteLine("Process: starting base processing", _cat );
			
			// The do-while makes one pass immediately and then waits _iInterval seconds between
			// passes; the stop event cuts the wait short.
			do
			{
				try
				{
                    // When the envelope folder is full, continue jumps to the loop condition, so
                    // the pass is skipped but the usual interval wait still applies.
                    if (IsDestinationQueueFull())
                    {
                        Trace.WriteLine("Process: max queue size exceeded, skipping processing", _cat);
                        continue;
                    }
                    						
					DirectoryInfo dir = null;

					string sDir = null;
					try
					{
						sDir = ConfigurationManager.AppSettings["DSTargetDir"];
						dir = new DirectoryInfo( sDir );
					}
					catch( Exception ex )
					{
						Trace.WriteLine( string.Format( "ERROR: Process: failed to create file enumerator[{0}]", ex.Message ), _cat );
					}

					if ( dir != null )
					{
						ArrayList arrList = new ArrayList();

						try
						{
							// .raw files are regular input and .txt files imported input; within a
							// pass the .raw files are queued first.
							FileInfo[] files = dir.GetFiles("*.raw");							
							arrList.AddRange(files);
							files = dir.GetFiles("*.txt");							
							arrList.AddRange(files);
						}
						catch( Exception ex )
						{
							Trace.WriteLine( string.Format( "ERROR: Process: failed to enumerate files in the pickup folder[{0}]", ex.Message ), _cat );
						}
				
						FileInformation fi;

						foreach( FileInfo file in arrList)
						{
							if ( _evStop.WaitOne(0, false))
							{
								Trace.WriteLine("Stop signal detected while in the loop, exiting...", _cat );
								break;
							}													
							
							// a.raw becomes a.queue and a.txt becomes a.queuei; the rename also
							// stops the next pass from picking the same file up again.
							fi.bImported = (file.Extension.ToLower() == ".txt");
							fi.sFilename = Path.ChangeExtension(file.FullName, fi.bImported ? ".queuei" : ".queue" );						

							try
							{
								file.MoveTo(fi.sFilename);
							}
							catch( Exception ex ) // most likely file is still being written to 
							{
								// A failed rename leaves the file under its pickup name, so a
								// later pass tries it again.
								Trace.WriteLine( string.Format( "WARNING: failed to queue file[{0}], probably it is still being written to, excep[{1}]", file.Name, ex.Message ), _cat );
								continue;
							}

							// handle this item
							QueueItemForProcessing( fi );
						}

						if ( arrList.Count > 0 )
							Trace.WriteLine( "Process: entering sleep state...", _cat );
					}								
				}
				catch( Exception ex )
				{
					Trace.WriteLine( string.Format( "ERROR: Exception in processing thread[{0}]", ex.Message ), _cat  );
				}
			} while ( !_evStop.WaitOne(TimeSpan.FromSeconds(_iInterval), false));
						
			Trace.WriteLine("Process: stop event was signaled, exiting...", _cat );
			Trace.WriteLine("Process: <<", _cat );
		}

		/// <summary>
		/// Opens the queued file read-only, passes it to ProcessStream under its file name, and
		/// deletes it only after a successful run. Exceptions reach ProcessFileCallback; a failed
		/// delete is only logged, so the file stays queued and is picked up again at the next
		/// startup.
		/// </summary>
		private bool ProcessFile( FileInformation fi )
		{
			bool bRet = false;
			Trace.WriteLine("-----------------------------------------------------------------------", _cat );
			Trace.WriteLine( string.Format("Process: processing file[{0}]...", fi.sFilename), _cat );

			// let's open input stream and call ProcessStream
			try
			{				
				using(ENStream inStream = new ENStream( new FileStream( fi.sFilename, FileMode.Open, FileAccess.Read ), _bEncodeStream))
				{
					// The queued name, for example a.queue, becomes the base name of every output,
					// which ProcessStream turns into a.body, a.eml and a.envelope.
					bRet = ProcessStream( inStream, fi.bImported, Path.GetFileName( fi.sFilename ));
				}

				if ( bRet )
				{
					try
					{
						File.Delete( fi.sFilename );
					}
					catch( Exception ex )
					{
						Trace.WriteLine( string.Format( "ERROR: Process: failed to remove raw item[{0}] with exception[{1}]", fi.sFilename, ex.Message ), _cat );
					}
				}
			}			
			finally
			{
				Trace.WriteLine( string.Format("Process: processing file[{0}]...finished", fi.sFilename), _cat );
			}

			return bRet;
		}

        /// <summary>
        /// Turns one message stream into three files in EnvelopeTargetDir and returns true on
        /// success. The steps run in a fixed order: load, unwrap a journal report, save the body,
        /// list attachments, fill the header, resolve owners, copy the raw bytes, save the
        /// envelope. When a step reports failure, the messages are released and partial outputs
        /// deleted before returning false; load and file-write errors are rethrown. It needs the
        /// MIME context from InitInternal.
        /// </summary>
        public bool ProcessStream(Stream inStream, bool bImported, string name)
        {
            try
            {
                Envelope env = new Envelope();
                env.Header = new EmailHeader();

                IMimeMessage msg = null;
                try
                {
                    msg = MimeLibrary.CreateMimeMessage(_mimeCtx);
                    using (ManagedIStream stream = new ManagedIStream(inStream))
                    {
                        msg.Load(stream);
                    }

                    // Input that is not MIME formatted is switched to MIME mode, and processing
                    // continues instead of failing.
                    if (!msg.MimeFormatted)
                    {
                        Trace.WriteLine("WARNING: Process: message is not MIME formatted, forcing MIME...", _cat);
                        msg.MimeFormatted = true;
                    }
                }
                catch( Exception ex )
                {
                    Trace.WriteLine( string.Format( "ERROR: Process: failed to load message[{0}]", ex.Message ), _cat );
                    if (msg != null)
                    {
                        // The message is released here because the later cleanup paths have not
                        // been reached yet; the exception still travels to the outer catch and to
                        // the caller.
                        MimeLibrary.Release(msg);
                    }
                    throw;
                }

                Trace.WriteLine("Process: loaded message...", _cat);

                // prepare dest path
                string sPath = Path.Combine( ConfigurationManager.AppSettings["EnvelopeTargetDir"], name );

                // Source.Compressed is always false here; Source.File is filled in once the .eml
                // name is known.
                env.Source = new EmailSource();
                env.Source.Encoded = _bEncodeStream;
                env.Source.Compressed = false;

                // first of all - we have to check if this is embeded message or not, for the moment we'll do that
                // by examining content-type
                bool bEnvelopedMessage = false;
                Stream embedStream = null;

                // For a journal report workMsg is the embedded message and embedStream its raw
                // data; otherwise workMsg is msg itself and embedStream stays null.
                IMimeMessage workMsg = ExtractMessage(msg, ref bEnvelopedMessage, ref embedStream);
                if (workMsg == null)
                {
                    Trace.WriteLine("ERROR: Process: failed to extract message", _cat);
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    return false;
                }

                // For a plain message the .eml copy is taken from the input stream itself, which
                // the copy step rewinds to position 0.
                if (embedStream == null)
                {
                    embedStream = inStream;
                }

                // Combining EnvelopeTargetDir with a.queue and changing the extension gives a.body
                // in that folder; later steps only swap the extension of this path.
                sPath = Path.ChangeExtension(sPath, ".body");
                if (!SaveBody(workMsg, sPath, _bEncodeStream, ref env))
                {
                    Trace.WriteLine("ERROR: Process: failed to save body", _cat);
                    if (workMsg != null && workMsg != msg)
                    {
                        // When the message is not enveloped, workMsg and msg are the same object,
                        // which is released once, below.
                        MimeLibrary.Release(workMsg);
                    }
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    // CleanupOnError tries to delete all three output names, whichever of them
                    // exist at this point.
                    CleanupOnError(sPath);
                    return false;
                }

                Trace.WriteLine("Process: saved body...", _cat);

                // enumerate attachments
                if (!EnumerateAttachments(workMsg, ref env))
                {
                    Trace.WriteLine("ERROR: Process: failed to enumerate attachments", _cat);
                    if (workMsg != null && workMsg != msg)
                    {
                        MimeLibrary.Release(workMsg);
                    }
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    CleanupOnError(sPath);
                    return false;
                }

                Trace.WriteLine("Process: attachments enumerated...", _cat);

                // envAddrs stays null for ordinary messages; for journal reports it receives the
                // addresses parsed from the report text, and ResolveOwnersAndDirection then uses
                // those instead of the header addresses.
                EmailAddresses envAddrs = null;

                // fill in header data
                if (!FillHeaderData(msg, workMsg, bEnvelopedMessage, ref env, out envAddrs, bImported))
                {
                    Trace.WriteLine("ERROR: Process: failed to fill header data", _cat);
                    if (workMsg != null && workMsg != msg)
                    {
                        MimeLibrary.Release(workMsg);
                    }
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    CleanupOnError(sPath);
                    return false;
                }

                Trace.WriteLine("Process: header data filled in...", _cat);

                // resolve owners and direction
                if (!ResolveOwnersAndDirection(ref env, envAddrs))
                {
                    Trace.WriteLine("ERROR: Process: failed to resolve owners", _cat);
                    if (workMsg != null && workMsg != msg)
                    {
                        MimeLibrary.Release(workMsg);
                    }
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    CleanupOnError(sPath);
                    return false;
                }

                Trace.WriteLine("Process: owners resolved...", _cat);


                // now we'll copy the original file / use one if embedded
                sPath = Path.ChangeExtension(sPath, ".eml");
                Trace.WriteLine(string.Format("Process: copying raw content to[{0}]...", sPath), _cat);
                // The envelope records only the file name of the raw copy, not its folder.
                env.Source.File = Path.GetFileName(sPath);
                // copy raw data
                try
                {
                    using (FileStream dest = new FileStream(sPath, FileMode.Create, FileAccess.Write))
                    {
                        // The MIME loader has already read this stream, so it is rewound before
                        // copying.
                        embedStream.Position = 0;
                        byte[] buffer = new byte[65535];
                        int len;
                        do
                        {
                            len = embedStream.Read(buffer, 0, 65535);
                            dest.Write(buffer, 0, len);
                        } while (len != 0);

                        dest.Flush();
                        // Header.Size is the byte length of the written .eml file, cast to int.
                        env.Header.Size = (int)dest.Length;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ERROR: Process: failed to save raw content, err[{0}]", ex.Message), _cat);
                    if (workMsg != null && workMsg != msg)
                    {
                        MimeLibrary.Release(workMsg);
                    }
                    if (msg != null)
                    {
                        MimeLibrary.Release(msg);
                    }
                    CleanupOnError(sPath);
                    throw;
                }

                Trace.WriteLine("Process: raw content copied", _cat);

                // Both messages are released before the envelope is written; on this path each is
                // released once, and workMsg only when it is a separate embedded message.
                if (workMsg != null && workMsg != msg)
                {
                    MimeLibrary.Release(workMsg);
                }
                if (msg != null)
                {
                    MimeLibrary.Release(msg);
                }

                // save the envelope
                sPath = Path.ChangeExtension(sPath, ".envelope");
                try
                {
                    // IsDestinationQueueFull counts the *.envelope files in this folder, so each
                    // successful file adds one to that count.
                    Envelope.Save(sPath, env);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ERROR: Process: failed to save envelope[{0}] to [{1}]", ex.Message, sPath), _cat);
                    CleanupOnError(sPath);
                    throw;
                }

                Trace.WriteLine("Process: envelope saved", _cat);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: failed to process: " + ex.Message, _cat);
                throw;
            }
            return true;
        }
        /// <summary>
        /// Reports whether EnvelopeTargetDir already holds MaxQueueSize .envelope files, with 1000
        /// used when the setting is missing or empty. A non-numeric setting or any lookup error is
        /// logged and treated as not full, so processing carries on.
        /// </summary>
        public bool IsDestinationQueueFull()
        {
            try
            {
                string maxQueueSizeText = ConfigurationManager.AppSettings["MaxQueueSize"];
                
                int maxSize = 1000;
                if (maxQueueSizeText != null && maxQueueSizeText.Length > 0)
                {
                    maxSize = Convert.ToInt32(maxQueueSizeText, 10);
                }
                if (BradaTro.Utilities.FileEnumerator.CheckMaximumCountReached(Path.GetFullPath(ConfigurationManager.AppSettings["EnvelopeTargetDir"]), "*.envelope", maxSize))
                {
                    return true;
                }
            }
            catch( Exception exc )
            {
                Trace.WriteLine( string.Format( "ERROR: IsDestQueueFull: failed to determine the size of the target folder[{0}]", exc.Message ), _cat );
            }

            return false;
        }
        // in this function we save message body in independent stream since
        // GFIMIME library is totally unable of this
        private bool SaveBody( IMimeMessage msg, string sPath, bool bEncodeStream, ref Envelope env )
        {
            // first we try html
            env.Body = new EmailBody();
            // The body file name is recorded before the body type is known; the empty-body branch
            // clears it again.
            env.Body.File = Path.GetFileName(sPath);
            env.Body.Encoded = bEncodeStream;

            // HTML is preferred; plain text is used only when there is no text/html part, and with
            // neither the body is marked empty and no file is written.
            BodyExtractor extractor = new BodyExtractor(msg);
            IMimeEntity htmlBody = extractor.FindPart("text/html");
            IMimeEntity textBody = extractor.FindPart("text/plain");
            if (htmlBody != null)
            {
                env.Body.Type = BodyType.Html;
                return SaveHtmlBody(htmlBody, sPath, bEncodeStream, ref env);
            }
            else if (textBody != null)
            {
                env.Body.Type = BodyType.Txt;
                // Text bodies are re-encoded: the source charset is decoded and the file is
                // written through a UTF-16 StreamWriter, which also puts a byte order mark first.
                // That is why the recorded charset is fixed.
                env.Body.Charset = "utf-16";
            }
            else
            {
                Trace.WriteLine("SaveBody: no bodies present...", _cat);
                env.Body.Type = BodyType.Empty;
                env.Body.File = string.Empty;
                env.Body.Charset = string.Empty;
                return true;
            }

            ENStream enStream = null;
            StreamWriter writer = null;

            try
            {
                FileStream fileStream = new FileStream(sPath, FileMode.Create, FileAccess.Write);
                enStream = new ENStream(fileStream, bEncodeStream);
                // Closing the writer also closes enStream, so the cleanup paths close enStream
                // directly only when the writer was never created.
                writer = new StreamWriter(enStream, Encoding.Unicode);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: SaveBody: failed to open destination stream[{0}], err[{1}]", sPath, ex.Message), _cat);
                if (writer != null)
                {
                    writer.Close();
                }
                else if (enStream != null)
                {
                    enStream.Close();
                }
                return false;
            }

            IStream srcStream = null;
            Encoding enc = null;
            try
            {
                // An empty or missing charset, or one that Encoding.GetEncoding does not know,
                // falls back to Encoding.Default.
                if (textBody.Charset != null && textBody.Charset.Length > 0)
                {
                    enc = Encoding.GetEncoding(textBody.Charset);
                }
                else
                {
                    enc = Encoding.Default;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("WARNING: SaveBody: failed to determine encoding[{0}], err[{1}]", textBody.Charset, ex.Message), _cat);
                enc = Encoding.Default;
            }

            try
            {
                srcStream = (IStream)textBody.GetData();
                using (StreamOnIStream iStream = new StreamOnIStream(srcStream))
                using (StreamReader reader = new StreamReader(iStream, enc))
                {
                    // Copies in blocks of up to BufferSize characters until ReadBlock returns 0 at
                    // the end of the stream.
                    char[] buffer = new char[BufferSize];
                    while (true)
                    {
                        int nRead = reader.ReadBlock(buffer, 0, BufferSize);
                        if (nRead == 0)
                        {
                            break;
                        }
                        writer.Write(buffer, 0, nRead);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: SaveBody: failed to copy source stream to the destination[{0}]", ex.Message), _cat);
                // After a copy error the finally block still flushes and closes the partial file,
                // and ProcessStream later deletes it through CleanupOnError.
                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                else if (enStream != null)
                {
                    enStream.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the HTML part byte for byte without re-encoding and records the charset the page
        /// is in. That charset comes from a meta tag in the first 1024 characters, else from the
        /// MIME part, else from Encoding.Default. When no meta tag was found, a META line naming
        /// the chosen charset is written first so the saved page carries it. The source stream is
        /// released in the outer finally on every path.
        /// </summary>
        private bool SaveHtmlBody( IMimeEntity htmlBody, string sPath, bool bEncodeStream, ref Envelope env )
        {
            // open html source stream
            IStream srcStream = null;
            try
            {
                // Default charset name used if neither the page nor the MIME part names one;
                // bCharsetHack stays true unless a meta charset is found.
                string sHtmlCharset = Encoding.Default.BodyName;
                bool bCharsetHack = true;
                srcStream = (IStream)htmlBody.GetData();
                using(StreamOnIStream srcOnStream = new StreamOnIStream(srcStream, true))
                {
                    Encoding enc = null;
                    try
                    {
                        if (htmlBody.Charset != null && htmlBody.Charset.Length > 0)
                        {
                            enc = Encoding.GetEncoding(htmlBody.Charset);
                        }
                        else
                        {
                            enc = Encoding.Default;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("WARNING: SaveHtmlBody: failed to determine encoding[{0}], err[{1}]", htmlBody.Charset, ex.Message), _cat);
                        enc = Encoding.Default;
                    }

                    using (StreamReader reader = new StreamReader(srcOnStream, enc))
                    {
                        // take page header
                        char[] buffer = new char[1024];
                        // Only the first 1024 characters are scanned for a charset declaration, so
                        // a declaration placed later in the page is not seen.
                        int nHeaderRead = reader.ReadBlock(buffer, 0, 1024);
                        string sHeader = new string(buffer, 0, nHeaderRead);

                        // try to get html charset
                        Match charsetMatch = _rxMetaCharset.Match(sHeader);
                        if (charsetMatch.Success)
                        {
                            // The page's own declaration wins over the MIME part: a part labelled
                            // iso-8859-1 whose page declares utf-8 is recorded as utf-8.
                            sHtmlCharset = charsetMatch.Groups[1].Value;
                            Trace.WriteLine(string.Format("SaveHtmlBody: found charset in the html[{0}]", sHtmlCharset), _cat);
                            bCharsetHack = false;
                        }
                        else if (htmlBody.Charset != null && htmlBody.Charset.Length > 0)
                        {
                            sHtmlCharset = htmlBody.Charset;
                        }
                    }
                }

                Encoding htmlEncoding = null;
                try
                {
                    // A name GetEncoding rejects is replaced by the default encoding and its name,
                    // so the recorded Body.Charset names an encoding that could be resolved.
                    htmlEncoding = Encoding.GetEncoding(sHtmlCharset);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("WARNING: SaveHtmlBody: Invalid charset[{0}], err[{1}]", sHtmlCharset, ex.Message), _cat);
                    htmlEncoding = Encoding.Default;
                    sHtmlCharset = Encoding.Default.BodyName;
                }

                env.Body.Charset = sHtmlCharset;

                ENStream enStream = null;
                try
                {
                    FileStream fileStream = new FileStream(sPath, FileMode.Create, FileAccess.Write);
                    enStream = new ENStream(fileStream, bEncodeStream);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ERROR: SaveHtmlBody: failed to open destination stream[{0}], err[{1}]", sPath, ex.Message), _cat);
                    if (enStream != null)
                    {
                        enStream.Close();
                    }
                    return false;
                }

                // Unmanaged int that IStream.Read fills with the number of bytes read; it is freed
                // in the finally below.
                IntPtr nRead = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));

                try
                {
                    if (bCharsetHack)
                    {
                        // The META line is encoded with the page encoding so that it matches the
                        // bytes copied after it.
                        string sLine = string.Format("<META http-equiv=Content-Type content=\"text/html; charset={0}\">\r\n", env.Body.Charset);
                        byte[] line = htmlEncoding.GetBytes(sLine);
                        enStream.Write(line, 0, line.Length);
                    }
                    byte[] buffer = new byte[BufferSize];
                    // The reader above advanced the source stream, so it is rewound to the start
                    // before the raw copy.
                    srcStream.Seek(0, 0, IntPtr.Zero);
                    do
                    {
                        // The copy loop ends when a read reports 0 bytes.
                        srcStream.Read(buffer, BufferSize, nRead);
                        int read = Marshal.ReadInt32(nRead);
                        if (read == 0)
                        {
                            break;
                        }
                        enStream.Write(buffer, 0, read);
                    } while (true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ERROR: SaveHtmlBody: failed to copy source stream to the destination[{0}]", ex.Message), _cat);
                    return false;
                }
                finally
                {
                    if (enStream != null)
                    {
                        enStream.Close();
                    }
                    Marshal.FreeHGlobal(nRead);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: SaveHtmlBody: failed to determine charset of HTML[{0}]", ex.Message), _cat);
                return false;
            }
            finally
            {
                if (srcStream != null)
                {
                    MimeLibrary.Release(srcStream);
                }
            }

            return true;
        }
        /// <summary>
        /// Compares an address with a recipient fetched from AdaExchange. The lookup runs only
        /// while no attempt has been recorded, and a failed or empty result makes every later call
        /// return false. The address is parsed with MailAddress, so for Name &lt;box@host&gt; only
        /// box@host is compared, ignoring case; input that cannot be parsed returns false.
        /// </summary>
        private bool IsMSExchangeRecipient( string mailAddress )
        {
            if (_bMSExchangeWasResolved == false)
            {
                try
                {
                    try
                    {
                        AdaExchange service = new AdaExchange();
                        _msExchangeServerRecipient = service.ResolveMSExchangeRecipient();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("WARNING: Cannot resolve MSExchangeServerRecipient, probably not applicable, exc[{0}]", ex.Message), _cat);
                    }
                }
                finally { _bMSExchangeWasResolved = true; }
            }

            if (string.IsNullOrEmpty(_msExchangeServerRecipient) == false)
            {
                try
                {
                    MailAddress mailAddr = new MailAddress(mailAddress);
                    return _msExchangeServerRecipient.Equals(mailAddr.Address, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("WARNING: IsMSExchangeRecipient: could not parse email[{0}], err[{1}]", mailAddress, ex.Message), _cat);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
       
        // in this function we examine if the message is an embedded one
        private IMimeMessage ExtractMessage( IMimeMessage msg, ref bool bEnvelopedMessage, ref Stream embedStream )
        {
            // The message counts as a journal report when any of these markers is found: a
            // Content-Identifer or Content-Identifier header equal to ExJournalReport, an
            // X-MS-Journal-Report header, or a Message-ID containing @journal.report.generator
            // together with x-ms-exchange-organization-authas equal to internal.
            bEnvelopedMessage = false;

            try
            {
                IMimeEntity ent = (IMimeEntity)msg;
                IHeaderCollection headerColl = ent.GetHeader("Content-Identifer");
                if (headerColl == null || headerColl.Length == 0)
                {
                    headerColl = ent.GetHeader("Content-Identifier");
                }
                if (headerColl != null && headerColl.Length > 0)
                {
                    IHeaderField header = headerColl[0];
                    if (header.Value == "ExJournalReport")
                    {
                        bEnvelopedMessage = true;
                    }
                }
                if (!bEnvelopedMessage)
                {
                    Trace.WriteLine("Checking for E12 envelope...", _cat);
                    headerColl = ent.GetHeader("X-MS-Journal-Report");
                    if (headerColl != null && headerColl.Length > 0)
                    {
                        bEnvelopedMessage = true;
                    }
                    else
                    {
                        headerColl = ent.GetHeader("Message-ID");
                        if (headerColl != null && headerColl.Length > 0 && headerColl[0].Value.Contains("@journal.report.generator"))
                        {
                            headerColl = ent.GetHeader("x-ms-exchange-organization-authas");
                            if (headerColl != null && headerColl.Length > 0 && headerColl[0].Value.Equals("internal", StringComparison.InvariantCultureIgnoreCase))
                            {
                                bEnvelopedMessage = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error while reading the headers is treated as not enveloped, so the message
                // is processed as it is.
                Trace.WriteLine("WARNING: ExtractMessage: cannot discover if message is enveloped or not. Probably not: " + ex.Message, _cat);
            }

            if (!bEnvelopedMessage)
            {
                Trace.WriteLine("ExtractMessage: message is not enveloped, returning as is...", _cat);
                return msg; 
            }

            Trace.WriteLine("ExtractMessage: message is enveloped, extracting actual message...", _cat);

            IMimeMessage inMsg = null;
            object oStream = null;

            try
            {
                IMimeEntityCollection attachColl = AttachmentCollection.GetAttachments(msg);
                // A report must carry exactly one message/rfc822 attachment; otherwise the outer
                // message is used as is, while bEnvelopedMessage stays true.
                if (attachColl.Length != 1 || attachColl[0].ContentType.ToLower() != "message/rfc822")
                {
                    Trace.WriteLine("WARNING: ExtractMessage: enveloped message is inconsistent", _cat);
                    return msg;
                }

                inMsg = MimeLibrary.CreateMimeMessage(_mimeCtx);

                oStream = attachColl[0].GetData();
                // embedStream wraps the same COM stream the inner message is loaded from;
                // ProcessStream later rewinds it and copies it, so the .eml holds the embedded
                // message rather than the report.
                embedStream = new StreamOnIStream((IStream)oStream);
                inMsg.Load(oStream);
                if (!inMsg.MimeFormatted)
                {
                    Trace.WriteLine("WARNING: ExtractMessage: embedded message is not MIME formatted, forcing MIME...", _cat);
                    inMsg.MimeFormatted = true;
                }
                return inMsg;
            }
            catch( Exception ex) 
            {
                // Returning null makes ProcessStream fail the file, which then goes to retry.
                Trace.WriteLine( "ERROR: ExtractMessage: failed to extract enveloped message: " + ex.Message, _cat );
            }

            return null;
        }
        /// <summary>
        /// Adds one EmailAttachment per part returned by AttachmentCollection.GetAttachments, each
        /// with a name, byte size, Content-Location and Content-ID. Any exception stops the listing
        /// and returns false, which fails the file; entries added before the error stay in env, but
        /// that envelope is not saved.
        /// </summary>
        private bool EnumerateAttachments( IMimeMessage msg, ref Envelope env )
        {
            try
            {
                IMimeEntityCollection coll = AttachmentCollection.GetAttachments(msg);
                for( int i = 0; i < coll.Length; i++)
                {
                    IMimeEntity att = coll[i];
                    string sName = string.Empty;
                    // Attached messages are named after their subject, so a subject of Report Q1
                    // gives Report Q1.eml after sanitizing; an attached message that cannot be
                    // read is named message.eml.
                    if (att.ContentType.ToLower() == "message/rfc822")
                    {
                        IMimeMessage attMsg = MimeLibrary.CreateMimeMessage(_mimeCtx);
                        object stream = null;
                        try
                        {
                            stream = att.GetData();
                            attMsg.Load((IStream)stream);
                            IMimeEntity attEnt = (IMimeEntity)attMsg;
                            IHeaderField hdr = attEnt.GetHeader("subject")[0];
                            if (hdr != null)
                            {
                                sName = Unicode.SanitizeString(hdr.Value) + ".eml";
                            }
                            else
                            {
                                sName = "message.eml";
                            }
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("WARNING: Cannot process attached email. " + exc.Message, _cat);
                            sName = "message.eml";
                        }
                        finally
                        {
                            // The temporary message and its data stream are released whether or
                            // not the subject could be read.
                            MimeLibrary.Release(attMsg);
                            if (stream != null)
                            {
                                MimeLibrary.Release(stream);
                            }
                        }
                    }
                    else
                    {
                        sName = att.FileName;
                        if (sName != null && sName.Length > 0)
                        {
                            // A file name containing the escape sequence \x1B$B is reread: its
                            // characters are taken as ASCII bytes and decoded as iso-2022-jp, and
                            // the result is kept only when its length differs from the original.
                            if (sName.IndexOf("\x1B$B") >= 0)
                            {
                                byte[] buf = Encoding.ASCII.GetBytes(sName);
                                string sDecodedName = Encoding.GetEncoding("iso-2022-jp").GetString(buf);
                                if (sDecodedName.Length != sName.Length)
                                {
                                    sName = sDecodedName;
                                }
                            }
                            sName = Unicode.SanitizeString(sName);
                        }
                    }
                    EmailAttachment eatt = new EmailAttachment();

                    if (sName == null || sName.Length == 0)
                    {
                        // Parts without a name get a zero-padded index, so the attachment at index
                        // 3 becomes ATT00003.DAT.
                        sName = string.Format("ATT{0:D5}.DAT", i);
                    }

                    eatt.Name = sName;

                    IStream iStream = (IStream)att.GetData();
                    System.Runtime.InteropServices.ComTypes.STATSTG stat;
                    // The size comes from the stream's Stat result, cast to int, and the data
                    // stream is released right after.
                    iStream.Stat(out stat, 1);
                    eatt.Size = (int)stat.cbSize;
                    MimeLibrary.Release(iStream);

                    // get content location
                    IHeaderField contentHeader = att.GetHeader("content-location")[0];
                    if (contentHeader != null)
                    {
                        eatt.ContentLocation = Unicode.SanitizeString(contentHeader.Value);
                    }

                    // get content id
                    contentHeader = att.GetHeader("content-id")[0];
                    if (contentHeader != null)
                    {
                        eatt.ContentId = Unicode.SanitizeString(contentHeader.Value);
                    }

                    env.Attachments.Add(eatt);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: EnumerateAttachment: failed to enumerate attachments[{0}]", ex.Message), _cat);
                return false;
            }
            return true;
        }
		
		// in this function we fill in the header data( not owners )
        private bool FillHeaderData(IMimeMessage rootMsg, IMimeMessage msg, bool bEnvelopedMessage, ref Envelope env, out EmailAddresses envelopeAddrs, bool bImported)
        {
            // Headers are read from msg, which is the embedded message for journal reports, while
            // the report text comes from rootMsg. envelopeAddrs is set to null first because an
            // out parameter must be assigned even when the method fails.
            envelopeAddrs = null;
            try
            {
                IMimeEntity ent = (IMimeEntity)msg;
                IMimeEntity entRootMsg = (IMimeEntity)rootMsg;

                try
                {
                    IHeaderField header = ent.GetHeader("Date")[0];
                    if (header != null)
                    {
                        // Constructing a SqlDateTime rejects dates outside the SQL datetime range,
                        // years 1753 to 9999. That error, or any parse error, sends both dates to
                        // the current time in the catch below.
                        env.Header.MessageDate = new SqlDateTime(Rfc2822DateTimeParser.Parse(header.Value)).Value;
                    }
                    else
                    {
                        env.Header.MessageDate = DateTime.Now;
                    }

                    header = ent.GetHeader("Received")[0];
                    if (header != null)
                    {
                        // Only entry 0 of the Received headers is used, and its date is the text
                        // after the last semicolon, where a Received line carries its timestamp.
                        string[] split = header.Value.Split(';');
                        if (split.Length > 0)
                        {
                            string sDate = split[split.Length - 1];
                            env.Header.ReceivedDate = new SqlDateTime(Rfc2822DateTimeParser.Parse(sDate)).Value;
                        }
                        else
                        {
                            env.Header.ReceivedDate = DateTime.Now;
                        }
                    }
                    else
                    {
                        env.Header.ReceivedDate = DateTime.Now;
                    }
                }
                catch
                {
                    env.Header.MessageDate = DateTime.Now;
                    env.Header.ReceivedDate = DateTime.Now;
                }

                // Each optional header below follows the same rule: entry 0 of the header
                // collection is read, and a null entry is treated as the header being absent.
                IHeaderField hdr = ent.GetHeader("x-bradatro-ticket")[0];
                if ( hdr != null )
                    env.Header.Ticket = Unicode.SanitizeString(hdr.Value);
                else
                    env.Header.Ticket = string.Empty;

                // Spam is flagged by the header's presence alone; its value is not read.
                hdr = ent.GetHeader("X-GFIME-MASPAM")[0];
                if ( hdr != null )
                    env.Header.Spam = true;
                else
                    env.Header.Spam = false;

                // Folder is assigned only when the header exists; otherwise it keeps the value
                // EmailHeader starts with.
                hdr = ent.GetHeader("X-LANDETRO-Folder")[0];
                if ( hdr != null )
                    env.Header.Folder = hdr.Value;

                // get priority from importance
                hdr = ent.GetHeader("importance")[0];
                if ( hdr!= null )
                {
                    // Importance is compared lowercased; anything other than high or low,
                    // including an empty value, maps to Normal.
                    string sPriority = hdr.Value.ToLower();
                    if ( sPriority == "high" )
                        env.Header.Priority = (int)EmailMessagePriority.High;
                    else if ( sPriority == "low" )
                        env.Header.Priority = (int)EmailMessagePriority.Low;
                    else 
                        env.Header.Priority = (int)EmailMessagePriority.Normal;
                }
                else
                    env.Header.Priority = (int)EmailMessagePriority.Normal;

                hdr = ent.GetHeader("message-id")[0];
                if ( hdr != null )
                    env.Header.MessageId = Unicode.SanitizeString(hdr.Value);
                else
                    env.Header.MessageId = string.Empty;
            
                hdr = ent.GetHeader("subject")[0];
                if (hdr != null)
                    env.Header.Subject = Unicode.SanitizeString(hdr.Value);
                else
                    env.Header.Subject = string.Empty;

                hdr = ent.GetHeader("thread-topic")[0];
                // A missing or blank thread-topic falls back to the subject, which has already
                // been sanitized.
                if (hdr != null && string.IsNullOrEmpty(hdr.Value) == false && hdr.Value.Trim().Length > 0)
                    env.Header.ThreadSubject = Unicode.SanitizeString(hdr.Value);
                else
                    env.Header.ThreadSubject = env.Header.Subject;

                string sThreadIndex = string.Empty;

                try
                {
                    // x-thread-index is taken verbatim; otherwise the base64 thread-index is
                    // turned into uppercase hex, two digits per byte, so bytes 01 and AB give
                    // 01AB. Malformed base64 leaves the index empty.
                    hdr = ent.GetHeader("x-thread-index")[0];
                    if (hdr != null && hdr.Value.Trim().Length > 0)
                    {
                        sThreadIndex = hdr.Value;
                    }
                    else
                    {
                        hdr = ent.GetHeader("thread-index")[0];
                        if (hdr != null && hdr.Value.Trim().Length > 0)
                        {
                            // we must convert from binary to hex
                            byte[] data = System.Convert.FromBase64String(hdr.Value);
                            StringBuilder sb = new StringBuilder(data.Length);
                            for (int i = 0; i < data.Length; i++)
                            {
                                sb.AppendFormat("{0:X2}", data[i]);
                            }
                            sThreadIndex = sb.ToString();
                        }
                    }
                }
                catch
                {
                    sThreadIndex = string.Empty;
                }

                // Indexes shorter than 44 characters are extended by one random value from 0 to
                // 254, written as two hex digits, for each position from the current length up to
                // 43. An empty index therefore ends up 88 characters long and a 40-character one
                // 48.
                if (sThreadIndex.Length < 44)
                {
                    StringBuilder sb = new StringBuilder(sThreadIndex, 44);
                    int seed = Interlocked.Increment(ref _seed);
                    Random random = new Random(seed);
                    for (int i = sThreadIndex.Length; i < 44; i++)
                    {
                        sb.AppendFormat("{0:X2}", random.Next(255));
                    }
                    sThreadIndex = sb.ToString();
                }

                env.Header.ThreadIndex = sThreadIndex;
                // Encryption and signing are judged only from the top-level content type of msg.
                env.Header.Encrypted = IsEncrypted(msg);
                env.Header.Signed = IsSigned(msg);

                // All To headers, and below all Cc headers, are joined with semicolons: To headers
                // a@x and b@y give a@x;b@y;, which SplitQuotedString then splits back into a@x and
                // b@y.
                IHeaderCollection hdrColl = ent.GetHeader("to");
                StringBuilder sbTo = new StringBuilder();
                for( int i = 0; i < hdrColl.Length; i++ )
                    sbTo.AppendFormat( "{0};", hdrColl[i].Value );

                string sTo = sbTo.ToString();
			
                hdrColl = ent.GetHeader("cc");
                StringBuilder sbCc = new StringBuilder();
                for( int i = 0; i < hdrColl.Length; i++ )
                    sbCc.AppendFormat( "{0};", hdrColl[i].Value );
			
                string sCc = sbCc.ToString();

                string sFrom = string.Empty;
                // From and Sender use only entry 0 of their headers.
                hdr = ent.GetHeader("from")[0];
                if ( hdr != null )
                    sFrom = hdr.Value;

                string sSender = string.Empty;
                hdr = ent.GetHeader("sender")[0];
                if ( hdr != null )
                    sSender = hdr.Value;

                // resolve all references

                // Recipients addresses
                if ( sTo.Length > 0 )
                {
                    // Each part is trimmed, stripped of surrounding double quotes and parsed with
                    // MailAddress, with the regex tried if that fails. As a last resort the whole
                    // part, minus angle brackets and quotes, becomes both name and address. Parts
                    // whose address ends up empty are dropped, and an empty display name is
                    // replaced by the address.
                    string[] sAddrRefs = SplitQuotedString( sTo );
                    foreach( string sAddr in sAddrRefs )
                    {
                        string sTrimmed = sAddr.Trim();

                        if ( sTrimmed.StartsWith( "\"" ) && sTrimmed.EndsWith( "\"" ))
                            sTrimmed = sTrimmed.Trim( '"' );

                        sTrimmed = sTrimmed.Trim();

                        EmailAddress ea = new EmailAddress();

                        string sDisplayName = string.Empty;
                        string sEmail = string.Empty;
                        try
                        {
                            MailAddress mail = new MailAddress( sTrimmed );
                            sDisplayName = Unicode.SanitizeString(mail.DisplayName);
                            sEmail = Unicode.SanitizeString(mail.Address);
                        }
                        catch( Exception ex )
                        {
                            Trace.WriteLine(string.Format("WARNING: FillHeaderData: failed to parse address(to) using MailAddress[{0}], excep[{1}]", sTrimmed, ex.Message), _cat);

                            Match mailMatch = _rxEmailAddress.Match(sTrimmed);
                            if (mailMatch.Success)
                            {
                                sDisplayName = Unicode.SanitizeString(mailMatch.Groups[1].Value);
                                sEmail = Unicode.SanitizeString(mailMatch.Groups[2].Value);
                            }
                            else
                            {
                                sDisplayName = sEmail = Unicode.SanitizeString(sAddr.Trim(new char[] { '<', '>', '"' }));
                            }
                        }

                        sEmail = sEmail.Trim();

                        if (!string.IsNullOrEmpty(sEmail))
                        {
                            ea.Email = sEmail;
                            ea.DisplayName = sDisplayName;
                            if (ea.DisplayName.Length == 0)
                            {
                                ea.DisplayName = ea.Email;
                            }
                            ea.Type = AddressType.To;
                            env.Header.Addresses.Add( ea );
                        }
                    }
                }

                // CC addresses
                if ( sCc.Length > 0 )
                {
                    // Same parsing as for To, with the entries typed CC.
                    string[] sAddrRefs = SplitQuotedString( sCc );
                    foreach( string sAddr in sAddrRefs )
                    {
                        string sTrimmed = sAddr.Trim();
                        if ( sTrimmed.StartsWith("\"") && sTrimmed.EndsWith("\""))
                            sTrimmed = sTrimmed.Trim('"');

                        sTrimmed = sTrimmed.Trim();

                        EmailAddress ea = new EmailAddress();
										
                        string sDisplayName = string.Empty;
                        string sEmail = string.Empty;
                        try
                        {
                            MailAddress mail = new MailAddress( sTrimmed );
                            sDisplayName = Unicode.SanitizeString(mail.DisplayName);
                            sEmail = Unicode.SanitizeString(mail.Address);
                        }
                        catch( Exception ex )
                        {
                            Trace.WriteLine(string.Format("WARNING: FillHeaderData: failed to parse address(cc) using MailAddress[{0}], excep[{1}]", sTrimmed, ex.Message), _cat);

                            Match mailMatch = _rxEmailAddress.Match( sTrimmed );
                            if ( mailMatch.Success )
                            {
                                sDisplayName = Unicode.SanitizeString(mailMatch.Groups[1].Value);
                                sEmail = Unicode.SanitizeString(mailMatch.Groups[2].Value);
                            }
                            else
                            {
                                sDisplayName = sEmail = Unicode.SanitizeString(sAddr.Trim( new char[] {'<', '>' , '"'}));
                            }
                        }

                        sEmail = sEmail.Trim();

                        if (!string.IsNullOrEmpty(sEmail))
                        {
                            ea.Email = sEmail;
                            ea.DisplayName = sDisplayName;
                            if (ea.DisplayName.Length == 0)
                            {
                                ea.DisplayName = ea.Email;
                            }
                            ea.Type = AddressType.CC;
                            env.Header.Addresses.Add(ea);
                        }
                    }
                }

                bool bCorrectSender = false;
                EmailAddress oSender = null;
                // Sender is parsed the same way; a non-empty result is added as a Sender entry and
                // also kept as a fallback for From.
                if ( sSender != null && sSender.Length > 0 )
                {
                    // sSender must have strict format
                    sSender = sSender.Trim();
                    if ( sSender.StartsWith( "\"") && sSender.EndsWith("\""))
                        sSender = sSender.Trim('"');

                    string sSenderDisplayName = string.Empty;
                    string sSenderEmail = string.Empty;
                    try
                    {
                        MailAddress mail = new MailAddress( sSender );
                        sSenderEmail = Unicode.SanitizeString(mail.Address);
                        sSenderDisplayName = Unicode.SanitizeString(mail.DisplayName);
                    }
                    catch( Exception ex )
                    {
                        Trace.WriteLine(string.Format("WARNING: FillHeaderData: failed to parse address(sender) using MailAddress[{0}], excep[{1}]", sSender, ex.Message), _cat);

                        Match mailMatch = _rxEmailAddress.Match( sSender );
                        if ( mailMatch.Success )
                        {
                            sSenderDisplayName = Unicode.SanitizeString(mailMatch.Groups[1].Value);
                            sSenderEmail = Unicode.SanitizeString(mailMatch.Groups[2].Value);
                        }
                        else
                        {
                            sSenderDisplayName = sSenderEmail = Unicode.SanitizeString(sSender.Trim( new char[] {'<', '>' , '"'}));
                        }
                    }

                    sSenderEmail = sSenderEmail.Trim();

                    if (sSenderEmail.Length > 0)
                    {
                        EmailAddress ea = new EmailAddress();
                        ea.Email = sSenderEmail;
                        ea.DisplayName = sSenderDisplayName;
                        if (ea.DisplayName.Length == 0)
                        {
                            ea.DisplayName = ea.Email;
                        }
                        ea.Type = AddressType.Sender;
                        env.Header.Addresses.Add(ea);
                        oSender = ea;
                        bCorrectSender = true;
                    }
                }

                bool bCorrectFrom = false;
                // The Sender copy below is used only when the From header is missing or empty, not
                // when it is present but yields no address.
                if ( sFrom != null && sFrom.Length > 0 )
                {
                    sFrom = sFrom.Trim();
                    if ( sFrom.StartsWith( "\"") && sFrom.EndsWith("\""))
                        sFrom = sFrom.Trim('"');

                    string sFromDisplayName = string.Empty;
                    string sFromEmail = string.Empty;
                    try
                    {
                        MailAddress mail = new MailAddress( sFrom );
                        sFromEmail = Unicode.SanitizeString(mail.Address);
                        sFromDisplayName = Unicode.SanitizeString(mail.DisplayName);
                    }
                    catch( Exception ex )
                    {
                        Trace.WriteLine(string.Format("WARNING: FillHeaderData: failed to parse address(from) using MailAddress[{0}], excep[{1}]", sFrom, ex.Message), _cat);

                        Match mailMatch = _rxEmailAddress.Match( sFrom );
                        if ( mailMatch.Success )
                        {
                            sFromDisplayName = Unicode.SanitizeString(mailMatch.Groups[1].Value);
                            sFromEmail = Unicode.SanitizeString(mailMatch.Groups[2].Value);
                        }
                        else
                        {
                            sFromDisplayName = sFromEmail = Unicode.SanitizeString(sFrom.Trim( new char[] {'<', '>' , '"'}));
                        }
                    }

                    sFromEmail = sFromEmail.Trim();

                    if (sFromEmail.Length > 0)
                    {
                        EmailAddress ea = new EmailAddress();
                        ea.Email = sFromEmail;
                        ea.DisplayName = sFromDisplayName;
                        if (ea.DisplayName.Length == 0)
                        {
                            ea.DisplayName = ea.Email;
                        }
                        ea.Type = AddressType.From;
                        env.Header.Addresses.Add(ea);
                        bCorrectFrom = true;
                    }
                }
                else if (oSender != null)
                {
                    EmailAddress ea = new EmailAddress();
                    ea.DisplayName = oSender.DisplayName;
                    ea.Email = oSender.Email;
                    ea.Type = AddressType.From;
                    env.Header.Addresses.Add(ea);
                    bCorrectFrom = true;
                }

                // With neither a usable Sender nor a usable From, a placeholder From whose address
                // and name are both _ is added, so the envelope is not left without any sender
                // address.
                if (bCorrectSender == false && bCorrectFrom == false)
                {
                    EmailAddress address = new EmailAddress();
                    address.Email = "_";
                    address.DisplayName = "_";
                    address.Type = AddressType.From;
                    env.Header.Addresses.Add(address);
                }
			
                hdr = ent.GetHeader("x-owner")[0];
                // x-owner is honored only for imported (.txt) input. ResolveOwnersAndDirection
                // marks any message carrying it as Imported.
                if ( bImported &&  hdr != null && hdr.Value.Trim().Length > 0 )
                {
                    // The owner address is sanitized but not parsed, so it keeps the header text
                    // as written.
                    EmailAddress ea = new EmailAddress();
                    ea.Email = Unicode.SanitizeString(hdr.Value);
                    ea.DisplayName = string.Empty;
                    ea.Type = AddressType.EExportOwner;
                    env.Header.Addresses.Add( ea );
                }

                // Journal reports list the actual sender and recipients in their body; those lines
                // are parsed into envelopeAddrs here.
                if (bEnvelopedMessage)
                {
                    envelopeAddrs = new EmailAddresses();

                    BodyExtractor extractor = new BodyExtractor(rootMsg);
                    // The text body is preferred; with only HTML, each tag is put on its own line
                    // and entities are decoded so the label lines can be matched. If neither body
                    // exists, StringReader receives null and throws, and the method returns false.
                    string text = extractor.GetTextBody();
                    if (text == null)
                    {
                        text = extractor.GetHtmlBody();
                        if (text != null && text.Length > 0)
                        {
                            text = text.Replace("<", "\r\n<").Replace(">", ">\r\n");
                            text = HttpUtility.HtmlDecode(text);
                        }
                    }
                    StringReader reader = new StringReader(text);

                    bool bFirstOwner = false;
                    while (true)
                    {
                        EmailAddress owner = new EmailAddress();
                        string ownerInfo = null;

                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        // Line labels decide the type: Sender: gives EFrom, while Recipient:, To:,
                        // Cc: and Bcc: give ETo, each using the text after the colon. A
                        // Recipients: line starts a block in which the next line and every later
                        // unlabelled line are read whole as ETo addresses.
                        if (line.StartsWith("Sender:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            owner.Type = AddressType.EFrom;
                            int nStart = line.IndexOf(':');
                            if (nStart >= 0)
                            {
                                ownerInfo = line.Substring(nStart + 1).Trim();
                            }
                        }
                        else if (line.StartsWith("Recipient:", StringComparison.InvariantCultureIgnoreCase)
                            || line.StartsWith("To:", StringComparison.InvariantCultureIgnoreCase)
                            || line.StartsWith("Cc:", StringComparison.InvariantCultureIgnoreCase)
                            || line.StartsWith("Bcc:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            owner.Type = AddressType.ETo;
                            int nStart = line.IndexOf(':');
                            if (nStart >= 0)
                            {
                                ownerInfo = line.Substring(nStart + 1).Trim();
                            }
                        }
                        else if (bFirstOwner || line.StartsWith("Recipients:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            owner.Type = AddressType.ETo;
                            if (!bFirstOwner)
                            {
                                line = reader.ReadLine();
                                if (line != null)
                                {
                                    ownerInfo = line.Trim();
                                }
                                bFirstOwner = true;
                            }
                            else
                            {
                                ownerInfo = line.Trim();
                            }
                        }

                        if (!string.IsNullOrEmpty(ownerInfo))
                        {
                            ownerInfo = Unicode.SanitizeString(ownerInfo.Replace("<smtp:", "<"));
                            try
                            {
                                MailAddress mail = new MailAddress(ownerInfo);
                                owner.Email = Unicode.SanitizeString(mail.Address);
                                owner.DisplayName = Unicode.SanitizeString(mail.DisplayName);
                            }
                            catch (Exception exc)
                            {
                                Trace.WriteLine(string.Format("WARNING: FillHeaderData: failed to parse envelope email[{0}], err[{1}]", ownerInfo, exc.Message), _cat);

                                Match mailMatch = _rxEmailAddress.Match(ownerInfo);
                                if (mailMatch.Success)
                                {
                                    Trace.WriteLine("FillHeaderData: successfully recovered envelope email", _cat);
                                    owner.DisplayName = Unicode.SanitizeString(mailMatch.Groups[1].Value);
                                    owner.Email = Unicode.SanitizeString(mailMatch.Groups[2].Value);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            if (owner.DisplayName.Length == 0)
                            {
                                owner.DisplayName = owner.Email;
                            }

                            // Every parsed address goes into envelopeAddrs, but it joins the
                            // header list only when no entry of the matching kind with the same
                            // email is already there, so From, To and CC entries are not
                            // duplicated.
                            EmailAddress found = null;
                            if (owner.Type == AddressType.EFrom)
                            {
                                found = FindSenderEmail(env.Header.Addresses, owner.Email);
                            }
                            else
                            {
                                found = FindRecipientEmail(env.Header.Addresses, owner.Email);
                            }

                            envelopeAddrs.Add(owner);
                            if (found == null)
                            {
                                env.Header.Addresses.Add(owner);
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Trace.WriteLine( string.Format( "ERROR: FillHeaderData: failed to fill header data[{0}]", ex.Message ), _cat );
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for the two PKCS#7 MIME content types, compared lowercased.
        /// </summary>
        protected bool IsEncrypted( IMimeMessage msg )
        {
            IMimeEntity ent = (IMimeEntity)msg;
            string sContentType = ent.ContentType.ToLower();

            if (sContentType == "application/pkcs7-mime" ||
                sContentType == "application/x-pkcs7-mime")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the lowercased content type is multipart/signed.
        /// </summary>
        protected bool IsSigned(IMimeMessage msg)
        {
            IMimeEntity ent = (IMimeEntity)msg;
            string sContentType = ent.ContentType.ToLower();


            if (sContentType == "multipart/signed")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive match limited to From and EFrom (journal sender) entries. Sender entries are not
        /// matched.
        /// </summary>
        private static EmailAddress FindSenderEmail(EmailAddresses emails, string sEmail)
        {
            sEmail = sEmail.ToLower();
            foreach(EmailAddress email in emails)
            {
                if ( email.Email.ToLower() == sEmail )
                {
                    if ( email.Type == AddressType.From || email.Type == AddressType.EFrom )
                        return email;
                }
            }

            return null;
        }
        /// <summary>
        /// Case-insensitive match limited to To, CC and ETo (journal recipient) entries.
        /// </summary>
        private static EmailAddress FindRecipientEmail(EmailAddresses emails, string sEmail)
        {
            sEmail = sEmail.ToLower();
            foreach(EmailAddress email in emails)
            {
                if ( email.Email.ToLower() == sEmail )
                {
                    if ( email.Type == AddressType.To || email.Type == AddressType.ETo || email.Type == AddressType.CC )
                        return email;
                }
            }

            return null;
        }

		// in this function we need to take all addresses and to 
		// find email<->resource refs
		// and to determine the direction of the message
		private bool ResolveOwnersAndDirection( ref Envelope env, EmailAddresses envelopeAddrs )
		{
			// Direction counters: ls and rs count senders that did or did not resolve to a known
			// user, and lr and rr count recipients the same way.
			int rs = 0;
			int rr = 0;
			int ls = 0;
			int lr = 0;

			// Direction starts as Unknown and stays that way when none of the rules below applies.
			env.Header.Direction = EmailDirection.Unknown;

			try
			{
				AdaInformation info = new AdaInformation();
				Dictionary<string,AddressType> oUsers = new Dictionary<string,AddressType>();
				// For journal reports only the report's own addresses decide owners and direction;
				// otherwise every header address is used.
				EmailAddresses addrs = envelopeAddrs != null ? envelopeAddrs : env.Header.Addresses;
				ArrayList arrEmails = new ArrayList();
				foreach( EmailAddress addr in addrs )
				{
					// Any EExportOwner entry marks the message Imported, which skips the direction
					// rules later; the entry is still looked up like the others.
					if ( addr.Type == AddressType.EExportOwner )
					{
						Trace.WriteLine( string.Format( "ResolveOwners: found export owner[{0}]", addr.Email ), _cat );
						env.Header.Direction = EmailDirection.Imported;
					}

					arrEmails.Add( addr.Email );
				}

				Trace.WriteLine("Resolving addresses...", _cat );

				// A single lookup covers all addresses, and rslt[i] is read for the i-th address
				// in addrs, so the results are taken to be in input order, with null meaning no
				// match.
				ArrayList[] rslt = info.GetUsersByEmails((string[])arrEmails.ToArray(typeof(string)));
				int i = 0;
				foreach( EmailAddress addr in addrs )
				{
					ArrayList users = rslt[i];
					if ( users != null )
					{
						bool bIsPrimary = false;
					
						// Every type that is not a recipient, including From, EFrom, Sender
						// and EExportOwner, counts as a sender, and its owners are flagged primary.
						if ( addr.Type == AddressType.To || addr.Type == AddressType.CC || addr.Type == AddressType.ETo )
						{
							lr++;
						}
						else
						{
							ls++;
							bIsPrimary = true;
						}

						foreach( AdaIdentity user in users )
						{
                            // A user is skipped only when it was last recorded with the same type.
                            // A user on To and then CC gets two owner entries, while one listed
                            // twice on To gets a single entry.
                            if (oUsers.ContainsKey(user.Guid) == false || oUsers[user.Guid] != addr.Type)
                            {
                                EmailUser eu = new EmailUser();
                                eu.Guid = user.Guid;
                                eu.IsPrimary = bIsPrimary;
                                eu.UserName = user.Name;
                                eu.Type = addr.Type;
                                eu.EmailAddress = user.PrimaryEmail;

                                env.Owners.Add(eu);
                                oUsers[user.Guid] = eu.Type;
                            }
						}
					}
					else
					{
						if ( addr.Type == AddressType.To || addr.Type == AddressType.CC || addr.Type == AddressType.ETo )
						{
							rr++;
						}
						else
						{
							rs++;
						}
					}

					i++;
				}
		
				Trace.WriteLine("Resolving addresses...ok", _cat );
			}
			catch( AdaException exc )
			{
				Trace.WriteLine( string.Format( "ERROR: ResolveOwners: AdaException[{0}]", exc.ToString() ), _cat );
				// The in-process enveloper of the data sources may run without a host.
				if ( _host != null )
					_host.LogException( GetPluginName(), exc );
				return false;
			}
			catch( Exception exc )
			{
				Trace.WriteLine( string.Format( "ERROR: ResolveOwners: failed to resolve owners[{0}]", exc.ToString() ), _cat );
				return false;
			}
			
			// With local meaning resolved to a user: only local senders gives Mixed when
			// recipients are both local and remote, Internal with only local ones, and Outbound
			// with only remote ones. Only remote senders gives Inbound when any recipient is
			// local. For ls=1, rs=0, lr=2, rr=1 the result is Mixed; for ls=0, rs=1, lr=0 it stays
			// Unknown.
			if ( env.Header.Direction != EmailDirection.Imported )
			{
				Trace.WriteLine( string.Format( "ResolveOwners: rs[{0}], ls[{1}], rr[{2}], lr[{3}]", rs, ls, rr, lr ), _cat );		
				// resolve direction

				if ( ls > 0 && rs == 0 ) // sent
				{
					if ( lr > 0 && rr > 0 )
						env.Header.Direction = EmailDirection.Mixed;
					else if ( lr > 0 )
						env.Header.Direction = EmailDirection.Internal;
					else if ( rr > 0 )
						env.Header.Direction = EmailDirection.Outbound;
					else
						Trace.WriteLine("WARNING: ResolveOwners: no local or remote recipients found", _cat );
				}
				else if ( rs > 0 && ls == 0 ) // received
				{	
					if ( lr > 0 )
						env.Header.Direction = EmailDirection.Inbound;
				}
				else 
				{
					Trace.WriteLine("WARNING: ResolveOwners: both remote and local senders are present", _cat );
				}
			}

			Trace.WriteLine( string.Format( "ResolveOwners: mail direction[{0}]", env.Header.Direction.ToString()), _cat );

			return true;
		}

		/// <summary>
		/// Deletes the .body, .eml and .envelope files that share the base name of sPath, whatever
		/// extension sPath has. Each delete is tried even if an earlier one fails, and File.Delete
		/// does not treat a missing file as an error.
		/// </summary>
		private void CleanupOnError( string sPath )
		{
			string sNewPath = Path.ChangeExtension( sPath, ".body" );
			try
			{
				File.Delete( sNewPath );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "CleanupOnError: failed to delete[{0}] with err[{1}]", sNewPath, ex.Message), _cat );
			}
			sNewPath = Path.ChangeExtension( sPath, ".eml" );
			try
			{
				File.Delete( sNewPath );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "CleanupOnError: failed to delete[{0}] with err[{1}]", sNewPath, ex.Message), _cat );
			}
			sNewPath = Path.ChangeExtension( sPath, ".envelope" );
			try
			{
				File.Delete( sNewPath );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( string.Format( "CleanupOnError: failed to delete[{0}] with err[{1}]", sNewPath, ex.Message), _cat );
			}
		}

		/// <summary>
		/// Splits an address list on semicolons and commas outside double quotes. For "Doe, J"
		/// &lt;j@x&gt;;k@y the comma sits inside the quotes, so the result is "Doe, J" &lt;j@x&gt;
		/// and k@y.
		/// </summary>
		static private string[] SplitQuotedString( string s )
		{
			List<string> adresses = new List<string>();

			int iStart = 0, i = 0;
			bool bQuoted = false;
			while( i < s.Length )
			{
				if ( s[i] == '\"' )
					bQuoted = !bQuoted;

				if ( s[i] == ';' || s[i] == ',' )
					if ( !bQuoted )
					{
						// Segments shorter than two characters are dropped, which also discards
						// empty parts left by separators at either end.
						if ( iStart < i-1 )
						{
							if (s[iStart] == ';' || s[iStart] == ',')
							{
								iStart++;
							}
							adresses.Add( s.Substring( iStart, i-iStart ) );
						}
						iStart = i+1;
						// i moves to the character after the separator and is then advanced again
						// below, so that character is checked only for a quote. When two
						// separators follow each other, the second stays at the start of the next
						// segment and the iStart++ step removes it: in a@b;,c@d the second part
						// starts at the comma and becomes c@d.
						i = iStart;
						if ( i < s.Length && s[i] == '\"' )
							bQuoted = !bQuoted;
					}

				++i;
			}

			// Adds the text after the last separator, such as k@y in the example above.
			if ( iStart < i-1 )
			{
				if (s[iStart] == ';' || s[iStart] == ',')
				{
					iStart++;
				}
				adresses.Add( s.Substring( iStart, i-iStart ) );
			}

			return adresses.ToArray();
		}
	}
}
