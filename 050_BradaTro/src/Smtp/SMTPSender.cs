using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Data.SqlTypes;
using System.Configuration;
using System.Runtime.Remoting;
using nsoftware.IPWorksSSL;

using ML.Svc;

using BradaTro;
using BradaTro.CS;
using BradaTro.Exceptions;

namespace BradaTro.Smtp 
{
	/// <summary>
	/// Smtp sending plugin
	/// </summary>
	public class SMTPSender : MarshalByRefObject,
		IServicePlugin
	{
		#region Consts
		private const string _cat = "SMTPSend";
		#endregion

		#region Fields

		#region Processing
		private Thread _hMainThread;
		private Thread _hFailedThread;
		private ManualResetEvent _evStop = new ManualResetEvent(false);
		#endregion

		#region Folders
		private string _sPickupFolder;
		private string _sRetryFolder;
		private string _sQueueFolder;
		#endregion

		#region Settings
		private int _iPollInterval;
		private int _iRetryInterval;
		private int _iRetryAttempts;
		#endregion

		private IServiceHost _host;

		private Smtps _smtp;
		#endregion

		#region IServicePlugin Members

		/// <summary>
		/// Get rid of lease for remoting
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// Returning null gives the remoting lease no expiry, so the object stays reachable by
			// remote callers for the life of the AppDomain.
			return null;
		}

		/// <summary>
		/// Start the plugin
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			Trace.WriteLine("Start: >>", _cat);

			// start main processing thread
			try
			{
				// Two worker threads run side by side: Process sends queued mail, and
				// ProcessFailed moves retry files back into the queue.
				_hMainThread = new Thread(new ThreadStart(this.Process));
				_hMainThread.Start();
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Start: failed to start main processing thread[{0}]",
					e.Message), _cat);
				return false;
			}
			Trace.WriteLine("Start: started main thread", _cat);

			// start retries processing thread
			try
			{
				_hFailedThread = new Thread(new ThreadStart(this.ProcessFailed));
				_hFailedThread.Start();
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Start: failed to start retries processing thread[{0}]",
					e.Message), _cat);
				return false;
			}
			Trace.WriteLine("Start: started retries thread", _cat);

			Trace.WriteLine("Start: <<", _cat);
			return true;
		}

		/// <summary>
		/// initialize this instance's configuration
		/// </summary>
		/// <param name="host">Bridge back to service to obtain external
		/// information such as running path, configuration path, etc. 
		/// Can be a null value.</param>
		/// <returns></returns>
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init: >>", _cat);

			// get remoting settings
			try
			{
				Trace.WriteLine("Init: initializing remoting...", _cat);

				// Remoting channels and types come from this AppDomain's own configuration file.
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
				_host = host;

				// default host case
				if(null != host)
				{
					string sConfig = Path.Combine(host.GetConfigDir(), "SMTPSettings.xml");
					SMTPSettings settings = new SMTPSettings();
					settings.ReadXml(sConfig);
					SMTPSettings.SettingsRow row = (SMTPSettings.SettingsRow) settings.Settings.Rows[0];
					_iPollInterval = row.PollInterval;

					// _iRetryInterval is in seconds, while RetryInterval is in minutes
					_iRetryInterval = (int) (row.RetryInterval*60);
					_iRetryAttempts = row.RetryAttempts;

					// trace out settings
					Trace.WriteLine(string.Format(
						"Init: current settings: poll(sec)[{0}], retry(sec)[{1}], attempts[{2}]",
						_iPollInterval, _iRetryInterval, _iRetryAttempts), _cat);
				}

				// get folders
				Trace.WriteLine("Init: retrieving folders...", _cat);
				string sProduct = ConfigurationManager.AppSettings["ProductPath"];
				// A missing app setting makes GetFullPath throw, which the catch below turns into
				// Init returning false.
				_sPickupFolder = Path.GetFullPath(ConfigurationManager.AppSettings["SMTPPickupFolder"]);
				_sRetryFolder = Path.GetFullPath(ConfigurationManager.AppSettings["SMTPRetryFolder"]);
				_sQueueFolder = Path.GetFullPath(ConfigurationManager.AppSettings["SMTPQueueFolder"]);

				// trace moments
				Trace.WriteLine("Init: SMTP folders:", _cat);
				Trace.WriteLine(string.Format("Init: pickup[{0}]",
					_sPickupFolder), _cat);
				Trace.WriteLine(string.Format("Init: retry [{0}]",
					_sRetryFolder), _cat);
				Trace.WriteLine(string.Format("Init: queue [{0}]",
					_sQueueFolder), _cat);

				// create SMTP component
				Trace.WriteLine("Initializing SMTP component...", _cat);
				_smtp = new nsoftware.IPWorksSSL.Smtps();
				// The handler only logs, so the component's own accept or reject decision on the
				// certificate stays in force.
				_smtp.OnSSLServerAuthentication += new Smtps.OnSSLServerAuthenticationHandler(_smtp_OnSSLServerAuthentication);
				Trace.WriteLine("Initializing SMTP component...ok", _cat);
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Init: failed to read settings[{0}]",
					e.Message), _cat);
				return false;
			}
		
			Trace.WriteLine("Init: <<", _cat);
			return true;
		}

		private void _smtp_OnSSLServerAuthentication(object sender, SmtpsSSLServerAuthenticationEventArgs e) 
		{
			// keep the component's own certificate validation result
			if(!e.Accept)
			{
				Trace.WriteLine(string.Format("WARNING: SMTP: server certificate rejected[{0}]", e.Status), _cat);
			}
		}

		/// <summary>
		/// Stop the plugin
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine("Stop: >>", _cat);
			// The stop event is set before the join so both loops see it at their next wait or
			// per-file check and leave.
			try
			{
				// signal shutdown
				_evStop.Set();

				// interrupt SMTP component
				try
				{
					// may happen while SMTP server is shutting down,
					// we can ignore this exception
					if(null != _smtp && _smtp.Connected)
					{
						// Interrupt cuts short a send in progress so the main thread can reach its
						// stop check within the join timeout.
						_smtp.Interrupt();
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine(string.Format("WARNING: Stop: failed to stop SMTP component[{0}]",
						e.Message), _cat);
				}

				// wait for thread to finish
				bool bSuccess = _hMainThread.Join(TimeSpan.FromSeconds(5));
				if(false == bSuccess)
				{
					Trace.WriteLine("WARNING: Stop: main processing thread did not finish in " +
						"timely fashion, aborting...", _cat);
					_hMainThread.Abort();
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Stop: failed to stop main processing thread[{0}]",
					e.Message), _cat);
			}
			Trace.WriteLine("Stop: main thread stopped", _cat);
            
			try
			{
				// wait for thread to finish
				bool bSuccess = _hFailedThread.Join(TimeSpan.FromSeconds(5));
				if(false == bSuccess)
				{
					Trace.WriteLine("WARNING: Stop: retries processing thread did not finish in " +
						"timely fashion, aborting...", _cat);
					_hFailedThread.Abort();
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Stop: failed to stop retries processing thread[{0}]",
					e.Message), _cat);
			}
			Trace.WriteLine("Stop: retries thread stopped", _cat);

			Trace.WriteLine("Stop: <<", _cat);
		}

		/// <summary>
		/// Obtain plugin name.
		/// This method is used when system is logging exceptions on behalf of the plugin.
		/// </summary>
		/// <returns></returns>
		public string GetPluginName()
		{
			return _cat;
		}

        #endregion
    
		#region Private Implementation

		#region Preprocessing
		/// <summary>
		/// Pre-process new files.
		/// Essentialy involves only moving files to the queue, 
		/// then preparing for processing by other method
		/// </summary>
		private void PreprocessNewFiles()
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(_sPickupFolder);
				FileInfo[] files = di.GetFiles();
				if(files.Length > 0)
				{
					Trace.WriteLine("Preprocess: new files found, moving to queue...", _cat);
					foreach(FileInfo file in files)
					{
						// The file keeps its name but takes the .queued extension, e.g.
						// pickup\a.eml becomes queue\a.queued; if that name is already in the
						// queue the move throws.
						string sNewFile = Path.ChangeExtension(Path.Combine(_sQueueFolder, file.Name), 
							".queued");
						bool bExisted = File.Exists(sNewFile);
						try
						{
							File.Move(file.FullName, sNewFile);
						}
						catch(Exception e)
						{
							Trace.WriteLine(string.Format(
								"ERROR: Preprocess: failed to preprocess file[{0}], err[{1}]",
								file.FullName, e.Message), _cat);
							// Removes a target left by the failed move, never one already queued;
							// File.Delete does not throw when the file does not exist.
							if(!bExisted)
								File.Delete(sNewFile);
						}
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Preprocess: failed to preprocess new files[{0}]",
					e.Message), _cat);
			}
		}
		#endregion

		#region Primary Processing
		/// <summary>
		/// Main loop: once per poll interval, move pickup files to the queue, send the queue, then
		/// move whatever is left to the retry folder.
		/// </summary>
		private void Process()
		{
			Trace.WriteLine("Process: >>", _cat);
			try
			{
				CSLocalCache cs = new CSLocalCache();

				// WaitOne returns true only once stop is signalled, so the first send happens one
				// full interval after start.
				while(false == _evStop.WaitOne(TimeSpan.FromSeconds(_iPollInterval), false))
				{
					string sServer;
					int iPort;
					bool bUseSSL = false;
					string sUser = String.Empty;
					string sPassword = String.Empty;

					// local cache may not be initialized yet, skip this run
					try
					{
						// Server and credentials are read again on every cycle, so changes in the
						// cache apply from the next cycle on.
						sServer = cs.Other.SmtpServer;
						iPort = cs.Other.SmtpPort;
						bUseSSL = cs.Other.UseSSL;
						sUser = cs.Other.SmtpUser;
						sPassword = cs.Other.SmtpPassword;
					}
					catch(Exception e)
					{
						Trace.WriteLine(string.Format("WARNING: Process: cs local cache is not available[{0}]", e.Message), _cat);
						continue;
					}

					// move new files to the queue
					PreprocessNewFiles();

					// enumerate all files in the queue
					bool bContinue = false;
					// Connecting only happens when the queue holds at least one file.
					try
					{
						// directory is gauranteed to be present
						DirectoryInfo di = new DirectoryInfo(_sQueueFolder);
						FileInfo[] files = di.GetFiles();
						if(files.Length > 0)
						{
							Trace.WriteLine(string.Format("Process: there are [{0}] files to process", 
								files.Length), _cat);
							bContinue = true;
						}
					}
					catch(Exception e)
					{
						Trace.WriteLine(string.Format("ERROR: Process: failed to enumerate files in queue[{0}]",
							e.Message), _cat);
						continue;
					}

					// if we have something to process
					if(bContinue)
					{
						// connect
						Trace.WriteLine(string.Format("Process: SMTP server[{0}], port[{1}]", sServer, iPort), _cat);

						try
						{
							_smtp.MailServer = sServer;
							_smtp.MailPort = iPort;
							_smtp.User = sUser;
							_smtp.Password = sPassword;
							_smtp.SSLStartMode = bUseSSL ? SmtpsSSLStartModes.sslAutomatic : SmtpsSSLStartModes.sslNone;
							_smtp.Connect();

							// hook events
							_smtp.OnError += new Smtps.OnErrorHandler(_smtp_OnError);
						}
						catch(Exception e)
						{
							string sMessage = string.Format("Failed to connect to server[{0}:{1}] with error[{2}]", 
								sServer, iPort, e.Message);
							Trace.WriteLine("ERROR: Process: " + sMessage, _cat);

							// log exception on data service
							if(null != _host)
								_host.LogException(this, new SMTPException(SMTPError.ConnectFailed, new ApplicationException(e.Message)));

							// skip this run
							bContinue = false;
						}

						if(bContinue)
						{
							try
							{
								Trace.WriteLine("Processing queue...", _cat);
								// Files still in the queue after this call are treated as unsent
								// by the code below.
								_smtp.ProcessQueue(_sQueueFolder);
								Trace.WriteLine("Processing queue...ok", _cat);
							}
							catch(Exception e)
							{
								Trace.WriteLine(string.Format("ERROR: Failed to process queue[{0}]", e.Message), _cat);
							}
							finally
							{
								try
								{
									if(_smtp.Connected)
									{
										_smtp.Disconnect();
									}
								}
								catch(Exception e)
								{
									Trace.WriteLine(string.Format("ERROR: Failed to disconnect from server[{0}]", e.Message), _cat);
								}
							}
						}
						
						// unhook events
						_smtp.OnError -= new Smtps.OnErrorHandler(_smtp_OnError);

						Trace.WriteLine("Process: finished processing emails", _cat);

						// get failed messages
						FileInfo[] failedFiles;
						try
						{
							// directory is gauranteed to be present
							DirectoryInfo di = new DirectoryInfo(_sQueueFolder);
							failedFiles = di.GetFiles();
						}
						catch(Exception e)
						{
							Trace.WriteLine(string.Format("ERROR: Process: failed to enumerate files in queue folder[{0}]",
								e.Message), _cat);
							continue;
						}

						// if there are any failed messages, move them to the retry folder
						if(0 != failedFiles.Length)
						{
							Trace.WriteLine("Process: copying failed mails to retry...", _cat);
							foreach(FileInfo file in failedFiles)
							{
								// Stop is checked between files so shutdown does not wait for the
								// whole batch.
								if(_evStop.WaitOne(0, false))
								{
									break;
								}
								try
								{
									MoveToRetry(file);
								}
								catch(Exception e)
								{
									Trace.WriteLine(string.Format("ERROR: Process: failed to move file[{0}]", e.Message), _cat);
								}
							}
							Trace.WriteLine("Process: finished processing failed emails", _cat);
						}
					}
				}

				Trace.WriteLine("Process: stopping thread...", _cat);
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Process: thread has thrown an exception[{0}]",
					e.Message), _cat);
			}
			Trace.WriteLine("Process: <<", _cat);
		}
		#endregion
		
		#region Failed processing
		/// <summary>
		/// A mail left unsent goes to the retry folder with its count of failed sends in its name
		/// (a.queued becomes a.retry1.queued, then a.retry2.queued, ...). A mail that has failed
		/// RetryAttempts + 1 times (the first send and every retry) is dropped as failed.
		/// </summary>
		private void MoveToRetry(FileInfo file)
		{
			// The SMTP component renames a mail it could not send to .failed, one it was sending
			// to .sending; the name before that extension is the mail's own.
			string sBase = Path.GetFileNameWithoutExtension(file.Name);
			int iFailed = 1;
			int iMark = sBase.LastIndexOf(".retry", StringComparison.Ordinal);
			int iPrevious;
			if(iMark >= 0 && int.TryParse(sBase.Substring(iMark + ".retry".Length), out iPrevious))
			{
				sBase = sBase.Substring(0, iMark);
				iFailed = iPrevious + 1;
			}

			if(iFailed > _iRetryAttempts)
			{
				string sMessage = string.Format("mail[{0}] could not be sent in {1} attempts, dropped as failed",
					sBase, iFailed);
				Trace.WriteLine("ERROR: Process: " + sMessage, _cat);
				file.Delete();
				_host.LogException(this, new SMTPException(SMTPError.Unknown, new ApplicationException(sMessage)));
				return;
			}

			string sRetryFile = Path.Combine(_sRetryFolder, string.Format("{0}.retry{1}.queued", sBase, iFailed));
			file.MoveTo(sRetryFile);
		}

		/// <summary>
		/// Retry loop: once per retry interval, every file in the retry folder goes back to the
		/// queue for the main thread to send again.
		/// </summary>
		private void ProcessFailed()
		{
			Trace.WriteLine("ProcessFailed: >>", _cat);
			try
			{
				while(false == _evStop.WaitOne(TimeSpan.FromSeconds(_iRetryInterval), false))
				{
					// enumerate all files in the retries folder
					FileInfo[] files;
					try
					{
						// directory is gauranteed to be present
						DirectoryInfo di = new DirectoryInfo(_sRetryFolder);
						files = di.GetFiles();
					}
					catch(Exception e)
					{
						Trace.WriteLine(string.Format("ERROR: ProcessFailed: failed to enumerate files in retries folder[{0}]",
							e.Message), _cat);
						continue;
					}

					// if we have something to process
					if(0 != files.Length)
					{
						Trace.WriteLine("ProcessFailed: starting processing files...", _cat);
						try
						{
							foreach(FileInfo file in files)
							{
								// Stop is checked between files so shutdown does not wait for the
								// whole batch.
								if(_evStop.WaitOne(0, false))
								{
									break;
								}
								Trace.WriteLine("ProcessFailed: processing file: " + file.Name, _cat);

								// move file back to queue
								ProcessFailedFile(file);
							}
							Trace.WriteLine("ProcessFailed: finished processing files", _cat);
						}
						catch(Exception e)
						{
							Trace.WriteLine(string.Format("ERROR: ProcessFailed: failed to process file[{0}]",
								e.Message), _cat);
						}
					}
				}

				Trace.WriteLine("ProcessFailed: stopping thread...", _cat);
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: ProcessFailed: thread has thrown an exception[{0}]",
					e.Message), _cat);
			}
			Trace.WriteLine("ProcessFailed: <<", _cat);
		}

		/// <summary>
		/// Errors are caught per file, so one file that cannot be moved does not stop the rest of
		/// the batch.
		/// </summary>
		private void ProcessFailedFile(FileInfo file)
		{
			try
			{
				// Files from the retry folder already end in .queued, so the name in the queue is
				// the same, e.g. retry\a.queued becomes queue\a.queued.
				string sNewFile = Path.ChangeExtension(Path.Combine(_sQueueFolder, file.Name), ".queued");
				file.MoveTo(sNewFile);
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: ProcessFailedFile: failed to move file[{0}]", e.Message), _cat);
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Runs for each SMTP error raised while connected; every error is reported to the host as
		/// Unknown along with its description.
		/// </summary>
		private void _smtp_OnError(object sender, SmtpsErrorEventArgs e)
		{
			Trace.WriteLine(string.Format("ERROR: SMTP: err [{1}], desc [{0}]", e.Description, e.ErrorCode), _cat);

			// log exception on data service
			_host.LogException(this, new SMTPException(SMTPError.Unknown, new ApplicationException("SMTP: " + e.Description)));
		}
		#endregion

		#endregion
	}
}
