/*
 * Picks up queued .envelope files from a folder on a worker thread and passes them in batches
 * through a chain of filters loaded from plugin assemblies. Init resolves the config directory,
 * configures remoting, reads interval and batch limits from LogSettings.xml and loads the filters,
 * so it must run before Start. Start creates the configuration cache and licensing info and
 * launches ProcessingThread, which wakes on the schedule, on watcher notifications or on stop,
 * checks the license mode, then calls ProcessQueueFolder. That method groups files into batches
 * and queues each to the thread pool under a semaphore; ProcessBatch loads the envelopes,
 * ProcessEnvelopes runs the filters, and files are deleted only when the filters succeed. Submit
 * failures update counters shared under a reader-writer lock, and the first failure in a run mails
 * the admin. Stop sets stopEvent, which every loop and batch polls, then joins or aborts the
 * worker and disposes the filters.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ML.Svc;
using System.Runtime.Remoting;
using System.Threading;
using BradaTro.CS;
using BradaTro.Exceptions;
using BradaTro.Ada.Security;
using BradaTro.Utilities;
using System.Security.Permissions;
using System.Data;
using BradaTro.Enveloping;
using ML.NS;
using System.Collections.Generic;
using BradaTro.Licensing;
using BradaTro.Logging;
using Store.Core;
using ConfigurationException = BradaTro.Exceptions.ConfigurationException;
using LANDETRO.Common.Win.Localization;

namespace BradaTro.Logging
{
	/// <summary>
	/// Service plugin that picks up queued envelopes and passes them through the log filters.
	/// </summary>
	public class LogScheduler : MarshalByRefObject, IServicePlugin, IDisposable
	{
		/// <summary>
		/// Trace category passed to every Trace.WriteLine in this class; pluginName is what
		/// GetPluginName reports to the host with each logged exception.
		/// </summary>
		const string _cat = "LogScheduler";
		private const string pluginName = "LogScheduler";
		private const string configFile = "LogSettings.xml";
		/// <summary>
		/// Extension of queued envelope files; the watcher filter, the folder enumerator and the
		/// deletion step in ProcessBatch all compare against it.
		/// </summary>
		private const string envelopeExt = ".envelope";
		/// <summary>
		/// Defaults kept when the matching LogSettings column is null; Init overwrites them. A
		/// batch closes when it reaches batchSize files, when the summed .eml sizes exceed
		/// maxBatchBinSize bytes, or when the folder has no more files.
		/// </summary>
		private int batchSize = 100;
		private int maxBatchBinSize = 10 * 1024 * 1024; //default 10 MB
		/// <summary>
		/// Number of semaphore slots, so at most this many ProcessBatch calls run at once.
		/// </summary>
		private int threadNum = 3; //default 3, change it in config
		/// <summary>
		/// Starts true so Dispose and the finalizer do nothing until Start has run; Start clears
		/// it.
		/// </summary>
		private bool disposed = true;
        /// <summary>
        /// failCounter is wrapped back to zero when it reaches failCounterMax in FailedSubmit;
        /// successCounterMax is compared against successCounter in SuccessfullSubmit.
        /// </summary>
        private const int failCounterMax = 500;
        private const int successCounterMax = 2;
		#region initialization

		/// <summary>
		/// Null when run from Main; every error report checks for null and otherwise only writes a
		/// trace line.
		/// </summary>
		private IServiceHost hsParent;
		private string configDir;
		private LogSettings settings;
		private ArrayList filters;
		private string sourceDir;
		/// <summary>
		/// forceGC and useWatcher are set only when the app setting is exactly "true"; any other
		/// value leaves them false.
		/// </summary>
		private bool forceGC;
		private bool useWatcher;
		/// <summary>
		/// Created in Start; GetArchiving, GetSecurity and GetOther read from it, so they must not
		/// run before Start.
		/// </summary>
		private CSLocalCache csl;
		/// <summary>
		/// Written by each Get* call and read by ProcessBatch and SendErrorMessage; it holds the
		/// outcome of whichever call ran last, across all batch threads.
		/// </summary>
		private bool safeMode;
		RCInformation licInfo;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main(string[] args)
		{
            // Console host: Init gets a null host, so the config directory comes from the
            // SettingsDir app setting or the base directory, and errors are only traced.
            LogScheduler test = new LogScheduler();

			test.Init(null);
			test.Start();
			Console.WriteLine("The host application is currently running. Press Enter to exit.");
			Console.ReadLine();
			test.Stop();
		}

		#endregion

		/// <summary>
		/// stopEvent signals shutdown to every loop and batch; runEvent wakes the worker early from
		/// watcher events; schedule is the polling interval taken from settings in minutes. The
		/// watcher exists only when useWatcher is set.
		/// </summary>
		System.IO.FileSystemWatcher watcher;
		ManualResetEvent stopEvent;
		ManualResetEvent runEvent;
		Thread workingProcess;
		TimeSpan schedule;
		/// <summary>
		/// Each template path joins the localized template folder for a fixed key with a template
		/// name; FailedSubmit picks one and SendErrorMessage hands it to NotificationObject.
		/// </summary>
		private string TemplateFailed
		{
			get { return string.Format("{0}/{1}", LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName("MAR6"), "transferfailed"); }
		}
		
		private string TemplateVersion
		{
            get { return string.Format("{0}/{1}", LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName("MAR6"), "transferversion"); }
		}

		private string TemplateSchema
		{
            get { return string.Format("{0}/{1}", LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName("MAR6"), "transferschema"); }
		}

        /// <summary>
        /// Created lazily for each pass of ProcessQueueFolder and closed and nulled at the end of
        /// that pass; ProcessBatch releases a slot only while it is non-null.
        /// </summary>
        private System.Threading.Semaphore pool;

        /// <summary>
        /// Both counters are guarded by rwLock. FailedSubmit sends a notification only when
        /// failCounter was zero, so a run of consecutive failures produces one message until
        /// SuccessfullSubmit clears it.
        /// </summary>
        private int failCounter = 0;
        private int successCounter = 0;
        private ReaderWriterLock rwLock = new ReaderWriterLock();

		public LogScheduler()
		{
		}

		/// <summary>
		/// Reads the archiving section inside an AdaCallContext; a ConfigurationException switches
		/// to the safe archiving object and sets safeMode, while success clears it.
		/// </summary>
		CSArchiving GetArchiving()
		{
			using (AdaCallContext context = AdaCallContext.Enter(false))
			{
				try
				{
					CSArchiving arch = csl.Archiving;
					safeMode = false;
					return arch;
				}
				catch (ConfigurationException)
				{
					safeMode = true;
					return csl.GetSafeArchiving();
				}
			}
		}

		/// <summary>
		/// Same fallback as GetArchiving, for the security section.
		/// </summary>
		CSSecurity GetSecurity()
		{
			using (AdaCallContext context = AdaCallContext.Enter(false))
			{
				try
				{
					CSSecurity sec = csl.Security;
					safeMode = false;
					return sec;
				}
				catch (ConfigurationException)
				{
					safeMode = true;
					return csl.GetSafeSecurity();
				}
			}
		}

		/// <summary>
		/// Same fallback as GetArchiving, for the section SendErrorMessage reads the admin address
		/// from.
		/// </summary>
		CSOther GetOther()
		{
			using (AdaCallContext context = AdaCallContext.Enter(false))
			{

				try
				{
				
					CSOther other = csl.Other;
					safeMode = false;
					return other;
				}
				catch (ConfigurationException)
				{
					safeMode = true;
					return csl.GetSafeOther(); 
				}
			}
		}


		#region IServicePlugin Members

		/// <summary>
		/// Config directory precedence: the host's directory, then the SettingsDir app setting,
		/// then the application base directory. Returns false after a remoting or settings failure;
		/// otherwise returns the result of LoadFilters.
		/// </summary>
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init", _cat);

			hsParent = host;
			if (host != null)
				configDir = host.GetConfigDir();
			else
			{
				string configPath = ConfigurationManager.AppSettings["SettingsDir"];
				if (configPath != null)//i.e. the service is installed
					configDir = configPath;
				else configDir = AppDomain.CurrentDomain.BaseDirectory;
			}

			if (ConfigurationManager.AppSettings["LogUseWatcher"] == "true")
				useWatcher = true;

			try
			{
				// Remoting is configured from the app domain's own config file; a
				// RemotingException aborts initialization.
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			}
			catch(RemotingException e)
			{
				Trace.WriteLine("Error - Cannot configure remoting: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LoggingException(LogError.InitFailed, e));
				return false;
			}

			//load settings, create filters
			try
			{
				string path = Path.Combine(configDir, configFile);
                Trace.WriteLine("Start. Loading settings from: " + path, _cat);
				settings = new LogSettings();
                // Only the first Settings row is used; an empty Settings table fails on the index
                // and is reported through the general catch as a format error. Interval 5, for
                // example, makes the worker wake every 5 minutes without a notification.
                settings.ReadXml(path, XmlReadMode.IgnoreSchema);
				
				schedule = TimeSpan.FromMinutes(settings.Settings[0].Interval);
				if (!settings.Settings[0].IsBatchSizeNull())
				{
					batchSize = settings.Settings[0].BatchSize;
				}
				if (!settings.Settings[0].IsMaxThreadsNull())
				{
					threadNum = settings.Settings[0].MaxThreads;
				}
				if (!settings.Settings[0].IsMaxBatchBinSizeNull())
				{
					maxBatchBinSize = settings.Settings[0].MaxBatchBinSize;
				}
				
			
				Trace.WriteLine("Batch size: " + batchSize + ", maxthreads: " + threadNum, _cat);
			}
			catch(IOException e)
			{
				Trace.WriteLine("Error - Cannot read settings. IO: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LoggingException(LogError.SettingsLoadFailed, e));
				return false;
			}
			catch(Exception e)
			{
				Trace.WriteLine("Error - Cannot read settings. Format: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new LoggingException(LogError.SettingsLoadFailed, e));
				return false;
			}
				
			return LoadFilters();
		}

		/// <summary>
		/// Needs Init first, since the worker uses schedule and filters. Returns false only when
		/// the configuration cache cannot be created; sourceDir is taken from EnvelopeTargetDir as
		/// is.
		/// </summary>
		public bool Start()
		{
			Trace.WriteLine("Start", _cat);

			//load settings
			try
			{
				csl = new CSLocalCache("Logging");
				csl.SettingsChanged += new SettingsChangedEventHandler(csl_SettingsChanged);
				licInfo = RCInformation.CreateInstance();
			}
			catch (ConfigurationException e)
			{
				Trace.WriteLine("Error-Init. Cannot load configuration: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), e);
				return false;
			}

			sourceDir = ConfigurationManager.AppSettings["EnvelopeTargetDir"];
			Trace.WriteLine("Source directory:" + sourceDir, _cat);

			if (ConfigurationManager.AppSettings["LogForceGC"] == "true")
				forceGC = true;

			// Both events are created fresh and unsignaled before the worker starts, so the worker
			// never sees a stale stop from an earlier run.
			disposed = false;

			//start tread
			Trace.WriteLine("Starting worker thread, interval=" + schedule.TotalMinutes, _cat);
			stopEvent = new ManualResetEvent(false);
			runEvent = new ManualResetEvent(false);
			workingProcess = new Thread(new ThreadStart(ProcessingThread));
			workingProcess.Start();

			return true;
		}

		/// <summary>
		/// Sets stopEvent before joining so the worker and running batches can see it and wind
		/// down; after 3 seconds the thread is aborted. Does nothing if Start never created
		/// stopEvent.
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine("Stop", _cat);
			if (stopEvent != null)
			{
				stopEvent.Set();
				try
				{
					csl.SettingsChanged -= new SettingsChangedEventHandler(csl_SettingsChanged);
				}
				catch
				{
					Trace.WriteLine("Warning: Event detach failed", _cat);
				}
				if (workingProcess != null)
				{
					if (workingProcess.Join(TimeSpan.FromSeconds(3)))
						Trace.WriteLine("Thread stoped", _cat);
					else
					{
						Trace.WriteLine("Terminating thread", _cat);
						workingProcess.Abort();
					}
				}
				// Clearing the thread field keeps a later Dispose from calling Stop a second time.
				workingProcess = null;
				if (filters != null)
				{
					foreach (ILogFilter f in filters)
					{
						try
						{
							IDisposable fd = f as IDisposable;
							if (fd != null)
								fd.Dispose();
						}
						catch
						{
							Trace.WriteLine("Warning: Filter dispose failed", _cat);
						}
					}
				}
				Trace.WriteLine("Full stop", _cat);
			}
		}

		public string GetPluginName()
		{
			return pluginName;
		}

		#endregion

		#region Filters

		/// <summary>
		/// Each enabled Filter row is loaded in table order, which is the order ProcessEnvelopes
		/// runs them. The path is tried relative to ProductPath first, else used as given; the type
		/// must implement ILogFilter, have a parameterless constructor and return true from
		/// Init(configDir). Each failure is reported and skips only that filter, and the method
		/// returns true even when no filter loaded.
		/// </summary>
		private bool LoadFilters()
		{
			Trace.WriteLine("Load filters", _cat);
			filters = new ArrayList();

			string productPath = ConfigurationManager.AppSettings["ProductPath"];

			foreach (LogSettings.FilterRow filter in settings.Filter)
			{
				if (filter.Enabled)
				{
					Assembly asm;
					string path = filter.Path;
					if (File.Exists(productPath + '\\' + path))//relative to product path
						path = Path.Combine(productPath, path);
					try
					{
						Trace.WriteLine("Loading filter from: " + path, _cat);
						asm = Assembly.LoadFrom(path);
					}
					catch(IOException e)
					{
						Trace.WriteLine("Warning: Cannot load filter, IO: " + e.Message, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), new LoggingException(LogError.FilterAssemblyNotFound, e));
						continue;
					}

					Trace.WriteLine("LoadFilters. Assembly loaded: " + path, _cat);
					Type type = asm.GetType(filter.FilterObject);
					if (type == null)
					{
						Trace.WriteLine("Warning: LoadFilters. Type not found: " + filter.FilterObject + ", assembly: " + path, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), new LoggingException(LogError.FilterTypeNotFound));
						continue;
					}

					if (!typeof(ILogFilter).IsAssignableFrom(type))
					{
						Trace.WriteLine("Warning-LoadFilters. Type not supported: " + filter.FilterObject + ", assembly: " + path, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), new LoggingException(LogError.FilterTypeNotSupported));
						continue;
					}

					Trace.WriteLine("LoadFilters. Create object: " + path + ", " + filter.FilterObject, _cat);

					ILogFilter f = null;
					try 
					{
						f = Activator.CreateInstance(type) as ILogFilter;
						Trace.WriteLine("LoadFilters. Initialize filter", _cat);
						if (!f.Init(configDir))
						{
							Trace.WriteLine("Warning: LoadFilters. Cannot initialize: " + path + ", " + filter.FilterObject, _cat);
							if (hsParent != null)
								hsParent.LogException(GetPluginName(), new LoggingException(LogError.FilterInitFailed));
							continue;
						}
						filters.Add(f);
						Trace.WriteLine("LoadFilters. Component initialized OK", _cat);
					}
					catch(LoggingException e)
					{
						Trace.WriteLine("Warning: LoadFilters. Cannot instantiate filter: " + path + ", " + filter.FilterObject + " error: " + e.Message, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), e);
					}
					catch(Exception e)
					{
						Trace.WriteLine("Warning: LoadFilters. Cannot instantiate filter: " + path + ", " + filter.FilterObject + " error: " + e.Message, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), new LoggingException(LogError.FilterInitFailed, e));
					}
				}
			}
			return true;
		}

		#endregion

		#region Processing

		/// <summary>
		/// Any created file matching the watcher filter wakes the worker.
		/// </summary>
		private void watcher_Created(object sender, System.IO.FileSystemEventArgs e)
		{
			runEvent.Set();
		}

		/// <summary>
		/// Fires only when the new name ends in .envelope, compared case-insensitively, so a file
		/// renamed into place after writing triggers a run.
		/// </summary>
		private void watcher_Renamed(object sender, System.IO.RenamedEventArgs e)
		{
			if (Path.GetExtension(e.Name).ToLower() == envelopeExt.ToLower())
				runEvent.Set();
		}
		
		#region ProcessingThread

		/// <summary>
		/// Waits LogTimeout seconds (0 when unset) before starting; a stop during that wait ends
		/// the thread at once. WaitAny returns 0 for stop, 1 for runEvent and WaitTimeout when the
		/// schedule interval passes, and the loop runs until it returns 0.
		/// </summary>
		private void ProcessingThread()
		{
			Trace.WriteLine("Processing. Start", _cat);
			try
			{
				int timeout = 0;
				string to = ConfigurationManager.AppSettings["LogTimeout"];
				if (to != null)
					timeout = Convert.ToInt32(to);

				Trace.WriteLine("Worker thread started. Wait " + timeout + " seconds ", _cat);
				if (!stopEvent.WaitOne(TimeSpan.FromSeconds(timeout), false))
				{
					if (useWatcher)
					{
						Trace.WriteLine("Starting watching folder: " + sourceDir, _cat);

						#region file watcher

						watcher = new System.IO.FileSystemWatcher();
						watcher.Path = sourceDir;
						watcher.Filter = "*.envelope";
						watcher.NotifyFilter = NotifyFilters.FileName;
						watcher.Created += new FileSystemEventHandler(watcher_Created);
						watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
						watcher.EnableRaisingEvents = true;

						#endregion
					}
					else
					{
						Trace.WriteLine("Starting polling folder: " + sourceDir, _cat);
					}
					int index = WaitHandle.WaitAny(new ManualResetEvent[]{stopEvent, runEvent}, schedule, false);
					bool nonlogged = false;
					BradaTro.Licensing.LicensingMode app_mode = 0;
					int licopt = 0;
					// The license mode is queried every skip-th pass; LicensingRunSkip values
					// outside 1 to 19 fall back to 5.
					int skip = 5;
					if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["LicensingRunSkip"]))
					{
						skip = Int32.Parse(ConfigurationManager.AppSettings["LicensingRunSkip"]);
						if (skip >= 20 || skip <= 0) skip = 5;
					}
					while(index != 0/*WAIT_OBJECT_0 - stop requested*/)
					{
						//every n-th time when loop is completed, license check is processed
						try
						{
							// With skip 5, licopt values 0, 5, 10 and so on query licInfo; the
							// other passes reuse app_mode.
							if (licopt % skip == 0)
							{
								app_mode = licInfo.SoftwareMode;
							}
							licopt++;
							// While Expired, no processing happens and the warning is traced once;
							// leaving this state is noticed only at the next licensing check, up
							// to skip passes later.
							if (app_mode == BradaTro.Licensing.LicensingMode.Expired)
							{
								if (!nonlogged)
								{
									Trace.WriteLine("Warning: Product is in expired mode, exiting", _cat);
									nonlogged = true;
								}
								runEvent.Reset();
								index = WaitHandle.WaitAny(new ManualResetEvent[]{stopEvent, runEvent}, schedule, false);
								continue;//suspend until the main problem is resolved
							}
						}
						catch (Exception ex)
						{
							Trace.WriteLine("Error: Licensing failed: " + ex.Message, _cat);
							// A licensing exception skips this pass and waits for the next event
							// or interval, just like the expired case.
							runEvent.Reset(); //assure resetting occurred
							index = WaitHandle.WaitAny(new ManualResetEvent[]{stopEvent, runEvent}, schedule, false);
							continue; //suspend the process for next iteration until resolved
						}
						nonlogged = false;
						if (index == WaitHandle.WaitTimeout)//scheduled waiting time has expired
							Trace.WriteLine("Processing by schedule", _cat);
						else Trace.WriteLine("Processing by notification", _cat);
						try
						{
							ProcessQueueFolder();
						}
						catch(LoggingException e)
						{
							//database submit failed
							if (e.GetMessageEventLogID() == (int)LogError.SubmitFailedLimitReached)
							{
								int wait_time = (int) schedule.TotalSeconds;
								string to2 = ConfigurationManager.AppSettings["LogTimeout"];
								if (to2 != null)
									wait_time = Convert.ToInt32(to2);
								stopEvent.WaitOne(TimeSpan.FromSeconds(wait_time), false);
							}
						}
						// Resetting here discards any signal set during processing, so files that
						// arrived meanwhile wait for the next notification or interval.
						runEvent.Reset();
						index = WaitHandle.WaitAny(new ManualResetEvent[]{stopEvent, runEvent}, schedule, false);
					}
					Trace.WriteLine("Shutting down worker thread", _cat);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Error: CRITICAL. Unhandled exception" + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(this, new LoggingException(LogError.Unknown, e));
			}
			finally
			{
				// Detaches the watcher handlers and stops events; the watcher object itself is
				// disposed in Dispose.
				if (watcher != null)
				{
					watcher.EnableRaisingEvents = false;
					watcher.Created -= new FileSystemEventHandler(watcher_Created);
					watcher.Renamed -= new RenamedEventHandler(watcher_Renamed);
				}
			}
		}

		/// <summary>
		/// MoveNext is called before the current file is sized, so hasmore tells whether this file
		/// is the last and closes the final batch. With limits 100 files and 10 MB, bodies of 6 MB,
		/// 5 MB and 1 MB give one batch of two (11 MB exceeds the cap after the second is added)
		/// and one batch of one closed by !hasmore. Files whose body is locked (size -1) are
		/// skipped this pass and stay on disk.
		/// </summary>
		private void ProcessQueueFolder()
		{
			Trace.WriteLine("Processing folder: " + sourceDir, _cat);

			try
			{
				//find files
				using(FileEnumerator fm = new FileEnumerator(sourceDir, "*" + envelopeExt))
				{
					string file = fm.GetFile();
					if (!string.IsNullOrEmpty(file))
					{
                        if (pool == null)
                            pool = new System.Threading.Semaphore(threadNum, threadNum);
                        // Slots this pass has taken back, so that no batch holds them.
                        int taken = 0;
                        try
                        {
                            List<string> fileBatch = null;
                            int bl = 0;
                            long currbinsize = 0;
                            while (true)
                            {
                                // Returning here runs the finally below, which waits for
                                // outstanding slots before closing the semaphore.
                                if (stopEvent.WaitOne(0, true))
                                {
                                    Trace.WriteLine("Stop requested!", _cat);
                                    return;
                                }
                                bool hasmore = fm.MoveNext();
                                long size = CheckBinarySize(file);
                                if (size > -1)
                                {
                                    if (fileBatch == null)
                                        fileBatch = new List<string>(batchSize);
                                    fileBatch.Add(file);
                                    currbinsize += size;
                                    if (fileBatch.Count == batchSize || currbinsize > maxBatchBinSize || !hasmore)
                                    {
                                        ++bl;
                                        WaitHandle[] waitArray = new WaitHandle[2];
                                        waitArray[0] = pool;
                                        waitArray[1] = stopEvent;
                                        // Each queued batch takes one semaphore slot, and
                                        // ProcessBatch gives it back when it ends, also on a
                                        // stop. At most threadNum batches run at once, and this
                                        // loop blocks until a slot frees or a stop is requested.
                                        if (WaitHandle.WaitAny(waitArray) == 1)
                                        {
                                            Trace.WriteLine("Stop requested!", _cat);
                                            return;
                                        }
                                        Trace.WriteLine("Pooling batch #" + bl + ", Size:" + fileBatch.Count + ", binsize:" + currbinsize, _cat);
                                        // An array copy is queued so the list can be replaced for
                                        // the next batch while the pool thread works on the copy.
                                        if (!System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessBatch), fileBatch.ToArray()))
                                            break;
                                        fileBatch = null;
                                        currbinsize = 0;
                                    }
                                }
                                if (!hasmore)
                                    break;
                                file = fm.GetFile();
                            }
                            //wait all threads in the pool to complete
                            for (int i = 0; i < threadNum; i++)
                            {
                                WaitHandle[] waitArray = new WaitHandle[2];
                                waitArray[0] = pool;
                                waitArray[1] = stopEvent;
                                if (System.Threading.WaitHandle.WaitAny(waitArray) == 1)
                                {
                                    Trace.WriteLine("Stop requested!", _cat);
                                    return;
                                }
                                taken++;
                            }
                            // taken now equals threadNum, so the finally closes the semaphore
                            // without waiting.
                            pool.Release(threadNum);


                            // Optional full collection and finalizer pass after each folder pass,
                            // enabled by LogForceGC.
                            if (forceGC)
                            {
                                Trace.WriteLine("Cleanup...", _cat);
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                Trace.WriteLine("Done", _cat);
                            }
                            Trace.WriteLine("Processing completed", _cat);
                        }
                        finally
                        {
                            if (pool != null)
                            {
                                // Batches still running (they end promptly on a stop) release the
                                // semaphore, so it is closed only once all their slots are back.
                                for (; taken < threadNum; taken++)
                                    pool.WaitOne();
                                pool.Close();
                                pool = null;
                            }
                        }
                    }
					else
					{
						Trace.WriteLine("No files to process", _cat);
					}
				}
			}
			finally
			{
				if (pool != null)
				{
					pool.Close();
					pool = null;
				}
			}
		}
        /// <summary>
        /// Returns the length of the .eml file next to the envelope, 0 when it does not exist, and
        /// -1 when it cannot be opened, for example while another process holds it for writing,
        /// which makes the caller skip that envelope this pass.
        /// </summary>
        private long CheckBinarySize(string envelopeFile)
        {
            string bodyFile = Path.ChangeExtension(envelopeFile, ".eml");
            if (!File.Exists(bodyFile))
            {
                Trace.WriteLine("Binfile : " + bodyFile + " not found", _cat);
                return 0;
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(bodyFile, FileMode.Open, FileAccess.Read);
                long size = fs.Length;
                return size;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Binfile : " + bodyFile + " is in use: " + e.Message, _cat);
                return -1;//not ready

            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

		/// <summary>
		/// Runs on a pool thread with a string[] state and must give back exactly one semaphore
		/// slot on every exit: the early stop, the safe-mode stop, the setup failure and the final
		/// finally. In safe mode it retries every 10 seconds; GetSecurity runs second, so its
		/// outcome decides safeMode.
		/// </summary>
		private void ProcessBatch(object state)
		{
			CSArchiving csArchiving = null;
			CSSecurity csSecurity = null;
			string[] files = null;

			Dictionary<string, Envelope> envelopes = null;
			// Envelope, body and source paths to delete after success; up to three per envelope.
			List<string> targets = null; // 3 files per envelope

			try
			{
				if (stopEvent.WaitOne(0, true))
				{
					//no processing if stop requested
					if (pool != null)
						pool.Release();
					return;
				}
						
				csArchiving = GetArchiving();
				csSecurity = GetSecurity();

				if (safeMode)
				{
					Trace.WriteLine("Warning - no processing in safe mode, wait", _cat);
					//sleep for a while and try again if configuration is fixed
					while (safeMode)
					{
						if (stopEvent.WaitOne(TimeSpan.FromSeconds(10), false))
						{
							Trace.WriteLine("Stop requested in safe mode", _cat);
							if (pool != null)
								pool.Release();
							return;//exit
						}
						csArchiving = GetArchiving();
						csSecurity = GetSecurity();
					}
				}

				files = (string[]) state;
				envelopes = new Dictionary<string, Envelope>(files.Length);
				targets = new List<string>(files.Length * 3);
			}
			catch(Exception e)
			{
				//most probably configuration problem
				Trace.WriteLine("Error: CRITICAL, failed to start batch processing: " + e.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(this, new LoggingException(LogError.Unknown, e));
				if (pool != null)
					pool.Release();
				return;
			}

			foreach(string filename in files)
			{
				try
				{
					Trace.WriteLine("Loading file: " + filename, _cat);
					//check if file has the lock on it
					FileStream fs = null;

					// The probe open only tests for a lock; after the 100 ms pause loading is
					// attempted anyway, and if that throws the catch below skips just this file.
					try
					{
						try
						{
							fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
						}
						catch(Exception e)
						{
							Trace.WriteLine("File is in use. Wait... : " + e.Message, _cat);
							if (stopEvent.WaitOne(TimeSpan.FromMilliseconds(100), true))
							{
								break;//stop: ProcessEnvelopes processes nothing, the slot is given back
							}
						}
					}
					finally
					{
						if (fs != null)
							fs.Close();
					}

					Envelope env = Envelope.Load(filename);
					env.Archive = true;

					//resolve paths, use directory of the source file
					//remove relative path dependancies
					//otherwise it will dependant on this process location.
					if (env.Source.File.Length != 0)
					{
						if (!File.Exists(env.Source.File))
							env.Source.File = Path.Combine(Path.GetDirectoryName(filename), env.Source.File);
						env.Source.File = Path.GetFullPath(env.Source.File);
					}
					if (env.Body.File.Length != 0)
					{
						if (!File.Exists(env.Body.File))
							env.Body.File = Path.Combine(Path.GetDirectoryName(filename), env.Body.File);
						env.Body.File = Path.GetFullPath(env.Body.File);
					}
					//prepare deletion list
					targets.Add(filename); //remove the envelope
					if (!string.IsNullOrEmpty(env.Body.File))
						targets.Add(env.Body.File);
					if (!string.IsNullOrEmpty(env.Source.File)) 
						targets.Add(env.Source.File);
					envelopes.Add(filename, env);
					if (stopEvent.WaitOne(0, true))
					{
						//no processing if stop requested
						break;
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine("Warning: Process batch failed for file " + filename + ", error: " + e.Message, _cat);
				}
			}

            try
            {
                // Files are deleted only on true; on false every file of the batch stays and is
                // picked up again on a later pass.
                if (ProcessEnvelopes(envelopes, csArchiving, csSecurity))
                {
                    foreach (string entry in targets)
                    {
                        try
                        {
                            File.Delete(entry);
                            // For an envelope entry, every file in the same folder with that base
                            // name and any extension is also deleted, e.g. a.envelope removes a.*.
                            if (Path.GetExtension(entry) == envelopeExt)
                            {
                                string fileNoExt = Path.GetFileNameWithoutExtension(entry) + ".*";
                                foreach (string fileSplit in Directory.GetFiles(Path.GetDirectoryName(entry), fileNoExt))
                                    File.Delete(fileSplit);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Warning: Process batch delete failed for file " + entry + ", error: " + e.Message, _cat);
                        }
                    }
                }
                Trace.WriteLine("Batch completed", _cat);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: Unexpected exception during batch processing: " + e.Message, _cat);
            }
            finally
            {
                // Returns this batch's slot whether the filters succeeded, failed or threw.
                if (pool != null)
                    pool.Release();
            }
			
		}

		/// <summary>
		/// Filters run in load order on the shared dictionary, so each one sees only envelopes no
		/// earlier filter rejected; filters implementing ILogFilterSecurity also get the security
		/// object. Returns false on stop, a null result or a LoggingException, keeping the files;
		/// returns true after all filters, or early once the dictionary is empty.
		/// </summary>
		private bool ProcessEnvelopes(Dictionary<string, Envelope> envelopes, CSArchiving csArchiving, CSSecurity csSecurity)
		{
			//process the queue
			if (stopEvent != null)
			{
				RegisteredWaitHandle rwh = null;
				if (stopEvent.WaitOne(0, true))
				{
					Trace.WriteLine("Stop requested!", _cat);
					return false;
				}
				foreach (ILogFilter filter in filters)
				{
					if (stopEvent.WaitOne(0, true))
					{
						Trace.WriteLine("Stop requested!", _cat);
						Trace.WriteLine("Files will not be removed", _cat);
						return false;
					}

					Trace.WriteLine("Filter: " + filter, _cat);
                    // One-shot wait on stopEvent: a stop during this filter's Process makes
                    // StopFilter call Terminate on it from a pool thread; the registration is
                    // removed in the finally.
                    rwh = ThreadPool.RegisterWaitForSingleObject(stopEvent, new WaitOrTimerCallback(StopFilter), filter, -1, true);
                    try
					{
						Dictionary<string, bool> remove;
						ILogFilterSecurity extFilter = filter as ILogFilterSecurity;
						if (extFilter != null)
							remove = extFilter.Process(envelopes, csArchiving, csSecurity);
						else
							remove = filter.Process(envelopes, csArchiving);
						if (remove == null)
							return false;

						//remove the envelopes filter rejected
						foreach (string key in remove.Keys)
						{
							// A false value removes the envelope from the batch; true values and
							// keys the filter did not return leave it in place.
							if (!remove[key])
							{
								//remove directly from batch collection
								Trace.WriteLine("Filter requested to stop processing file: " + key, _cat);
								envelopes.Remove(key);
							}
						}

						//no more envelopes, terminate
						if (envelopes.Count == 0)
						{
							Trace.WriteLine("No files left in the batch. Stop processing", _cat);
							// Early true skips the remaining filters and SuccessfullSubmit, but
							// the caller still deletes all listed files.
							return true;
						}
					}
					catch (LoggingException e)
					{
						// SubmitFailedLimitReached returns without touching the counters;
						// SubmitFailed goes through FailedSubmit, which may notify the admin.
						// Non-LoggingException errors reach ProcessBatch's catch, which traces
						// them and keeps the files.
						if (e.GetMessageEventLogID() == (int)LogError.SubmitFailedLimitReached)
						{
							Trace.WriteLine("Warning: Cache limit reached. Logging will be suspended", _cat);
							if (hsParent != null)
								hsParent.LogException(GetPluginName(), e);
                            return false;
						}
                        if (e.GetMessageEventLogID() == (int)LogError.SubmitFailed)
                        {
                            FailedSubmit(e.InnerException);
                        }
						//exceptions are propagated as LoggingException
						Trace.WriteLine("Error: Filter failed: " + filter + ",  error: " + e.Message, _cat);
						if (hsParent != null)
							hsParent.LogException(GetPluginName(), e);
						Trace.WriteLine("Warning: files will not be removed", _cat);
						return false;
					}
					finally
					{
						if (rwh != null)
						{
							rwh.Unregister(null);
						}
					}
				}
				Trace.WriteLine("Filters completed", _cat);
                //Envelopes will be removed normally
                SuccessfullSubmit();
				return true;
			}

			return false;
		}

		//callback from wait thread
		private void StopFilter(Object state, bool timedOut)
		{
			// state is the filter passed at registration; with an infinite timeout the callback
			// runs only on stop, and a failing Terminate is only traced.
			Trace.WriteLine("Stop filter", _cat);
			try
			{
				ILogFilter f = state as ILogFilter;
				if (f != null)
					f.Terminate();
			}
			catch(Exception e)
			{
				Trace.WriteLine("Warning: filter.Terminate failed: " + e.Message, _cat);
			}
		}

		#endregion

		#endregion

		#region IDisposable

		/// <summary>
		/// Acts once, after Start: stops the worker if its field is still set, closes both events
		/// and disposes the watcher. The finalizer calls the same path.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				if (workingProcess != null)
				{
					Stop();
				}
				if (stopEvent != null)
					stopEvent.Close();
				if (runEvent != null)
					runEvent.Close();
				if (watcher != null)
				{
					watcher.Dispose();
					watcher = null;
				}
				this.disposed = true;
				this.stopEvent = null;
				this.watcher = null;
				GC.SuppressFinalize(this);
			}
		}

		~LogScheduler()
		{
			Dispose();
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Only traces which section changed; nothing is reconfigured here.
		/// </summary>
		private void csl_SettingsChanged(object sender, SettingsEventArgs e)
		{
			try
			{
				//no logic to reconfigure...
				if (e.SectionChanged == CSType.Archiving)
					Trace.WriteLine("SettingsChanged (archiving)", _cat);
				if (e.SectionChanged == CSType.Security)
					Trace.WriteLine("SettingsChanged (security)", _cat);
			}
			catch(ConfigurationException ce)
			{
				Trace.WriteLine("Error: SettingsChanged - " + ce.Message, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), ce);
			}
		}

		#endregion

		/// <summary>
		/// A null lease gives the remoted instance an unlimited lifetime, so it is not collected
		/// while clients hold proxies.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Infrastructure=true)]
		public override object InitializeLifetimeService()
		{
			//infinite lifetime
			return null;
		}
        /// <summary>
        /// Action to perform when the Upload was successful.
        /// </summary>
        private void SuccessfullSubmit()
        {
            // Takes a reader lock and upgrades to a writer only when failCounter is above zero,
            // clearing both counters so the next failure notifies again. A lock timeout raises
            // ApplicationException, which is swallowed and leaves the counters as they were.
            try
            {
                //reader lock while checking the counters
                rwLock.AcquireReaderLock(TimeSpan.FromSeconds(5));
                if (failCounter > 0)
                {
                    //escalate the lock to write to change the counters
                    try
                    {
                        LockCookie lc = rwLock.UpgradeToWriterLock(TimeSpan.FromSeconds(10));
                        failCounter = 0;
                        successCounter = 0;
                        if (successCounter >= successCounterMax)
                        {
                            Trace.WriteLine("SuccessfullSubmit, reset counter", _cat);
                            rwLock.DowngradeFromWriterLock(ref lc);
                        }
                        else
                        {
                            successCounter++;
                        }
                    }
                    catch (ApplicationException)
                    {
                    }
                }
                rwLock.ReleaseReaderLock();
            }
            catch (ApplicationException)
            {
            }
        }
        /// <summary>
        /// Action to perform when the Upload was not successful.
        /// </summary>
        /// <param name="ex">The catched exception.</param>
        private void FailedSubmit(Exception ex)
        {
            // Holds the writer lock for the whole classification and notification. A
            // DataStoreCoreException selects the version or failed template by its code; other
            // localized and non-localized exceptions use the failed template with their message. A
            // writer-lock timeout is only traced.
            Trace.WriteLine("Warning: Submit error - " + ex.Message, _cat);
            try
            {
                //we want no bad writes while reading failCounter and
                //successCounter. No reader locks
                rwLock.AcquireWriterLock(TimeSpan.FromSeconds(10));
                successCounter = 0;
                try
                {
                    string template = "";
                    string msg = "";
                    if (ex is LANDETRO.Common.LocalizedException)
                    {
                        LANDETRO.Common.LocalizedException lex = (LANDETRO.Common.LocalizedException)ex;
                        if (lex is global::Store.Core.DataStoreCoreException)
                        {
                            switch ((global::Store.Core.CoreError)lex.GetMessageEventLogID())
                            {
                                // The version template is sent with an empty [ERROR] token.
                                case global::Store.Core.CoreError.InvalidBackEndVersion:
                                    Trace.WriteLine("Error: Upload, Wrong DB version", _cat);
                                    template = TemplateVersion;
                                    break;

                                case global::Store.Core.CoreError.UnkownDestination:
                                    Trace.WriteLine("Warning: Upload failed: " + ex.Message, _cat);
                                    template = TemplateFailed;
                                    msg = lex.GetLocalizedMessage();
                                    break;

                                case global::Store.Core.CoreError.PermissionDenied:
                                    Trace.WriteLine("Error: Upload, Permission denied", _cat);
                                    template = TemplateFailed;
                                    msg = "Permission denied";
                                    break;

                                case global::Store.Core.CoreError.SafeMode:
                                    Trace.WriteLine("Warning: Safe mode", _cat);
                                    template = TemplateFailed;
                                    msg = "Configuration service is down";
                                    break;
                                // Unlisted core codes leave template empty, so no message is sent,
                                // but failCounter still advances.
                                default:                                    
                                    break;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Error: Unknown MailArchiver error: " + ex.Message + ", type: " + ex.GetType().ToString(), _cat);
                            template = TemplateFailed;
                            msg = lex.GetLocalizedMessage();
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Error: Unknown external error: " + ex, _cat);
                        template = TemplateFailed;
                        msg = ex.Message;
                    }
                    //resend message
                    Trace.WriteLine("Failure counter: " + failCounter, _cat);
                    // The message goes out only when failCounter was 0 before incrementing: the
                    // first failure sends (0 to 1), the 500th resets it to 0, so the 501st
                    // consecutive failure sends again.
                    if (failCounter++ == 0 && !string.IsNullOrEmpty(template))
                    {
                        SendErrorMessage(template, msg);
                    }
                    //avoid overflows
                    if (failCounter >= failCounterMax)
                        failCounter = 0;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error: Report error failed - " + e.Message, _cat);
                }
                finally
                {
                    //always throw lock
                    rwLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {
                Trace.WriteLine("Warning: writer lock failed", _cat);
            }

        }


        /// <summary>
        /// [ERROR] in the template is replaced with errorMessage, and the admin address from
        /// GetOther is both sender and recipient. Nothing is sent when GetOther fell back to safe
        /// mode, and any failure is only traced; it runs under FailedSubmit's writer lock.
        /// </summary>
        void SendErrorMessage(string template, string errorMessage)
        {
            Trace.WriteLine("Send error message, template:" + template, _cat);

            Hashtable tokens = new Hashtable();
            tokens["[ERROR]"] = errorMessage;

            Trace.WriteLine("Creating NS", _cat);
            try
            {
                CSOther other = this.GetOther();
                string adminEmail = other.AdminEmail;
                if (safeMode)
                {
                    Trace.WriteLine("Warning: cannot send notifications in safe mode", _cat);
                    return;
                }
                using (NotificationObject nso = new NotificationObject(template))
                {
                    MessageEnvelope me = new MessageEnvelope();
                    me.Sender = adminEmail;
                    me.AddRecipient(adminEmail);
                    Trace.WriteLine("Resolving template", _cat);
                    nso.ResolveTemplates(tokens);
                    Trace.WriteLine("Sending", _cat);
                    nso.Submit(me);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: NS - " + e.Message , _cat);
            }

        }
	}
}
