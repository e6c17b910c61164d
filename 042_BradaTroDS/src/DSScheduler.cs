/*
 * Runs a scheduler plugin. Start starts one foreground worker thread for each configured data
 * source location, and the workers then get streams from this object. Init reads the interval and
 * remoting setup, and must run first. Start loads the data sources and then arms a timer whose
 * Processing callback builds the workers. Each stream starts as a temporary file or a memory
 * buffer and ends in CommitStream or RollbackStream. A committed file is renamed to the result
 * extension, and a committed buffer goes to the in-memory enveloper. A shared stop event, a
 * reader/writer lock over the thread table, and per-thread item counters coordinate stopping,
 * restarts after settings changes, and throttling.
 */
using System;
using System.IO;
using System.Data;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;

using System.Runtime.Remoting;

using BradaTro.Utilities;
using BradaTro.CS;
using BradaTro.DS;

using BradaTro.Exceptions;

namespace BradaTro.DS
{
    /// <summary>This is the main class of the datasource scheduler plugin.
    /// It implements the IServicePlugin interface which is the standard interface
    /// that all service plugins should implement.
    /// </summary>
	public class DSScheduler : MarshalByRefObject, ML.Svc.IServicePlugin, IDisposable, IStreamProvider
    {
        #region Constants
        /// <summary>Logging category.</summary>
		private const string _cat = "DSScheduler";
        /// <summary>Plugin interface name.</summary>
        private const string pluginName = "DSScheduler";
        /// <summary>Plugin Config file name.
        /// Note: Scheduler settings reside under the same folder with other services settings file.
        /// </summary>
        private const string configFile = "DSSettings.xml";
		#endregion
		#region Fields
        #region public fields
        /// <summary>Parent plugin host of the current plugin (provides common services for the plugin)
        /// </summary>
		internal ML.Svc.IServiceHost hsParent;
		/// <summary>
		/// Folder that holds DSSettings.xml and is passed to ProvidersFactory. It comes from the
		/// host when there is one, otherwise from the SettingsDir app setting, otherwise from the
		/// application base directory.
		/// </summary>
		private string configDir;
        /// <summary>ProvidersFactory object.
        /// Contains the creation logic for the providers.
        /// </summary>
		internal ProvidersFactory providersFactory;
        /// <summary>
        /// Data sources last read by Processing; their locations decide how many worker threads
        /// exist.
        /// </summary>
        private BradaTro.CS.CSDataSources dataSources;
        /// <summary>
        /// Pickup folder for temporary and committed files, taken from the DSTargetDir app setting
        /// in Start.
        /// </summary>
        private string targetDir;
        /// <summary>
        /// Passed to every ENStream created by GetNewStream; it is set only when the EncodeStreams
        /// app setting is exactly "true".
        /// </summary>
        private bool encodeStream;
        /// <summary>
        /// Local settings cache created in Start; its SettingsChanged event drives thread restarts.
        /// </summary>
        CSLocalCache csl;
        /// <summary>
        /// True while the data sources could only be read through the safe fallback; Processing
        /// waits instead of starting threads.
        /// </summary>
        private bool safeMode;
        internal BradaTro.Licensing.RCInformation licInfo;
        /// <summary>Timer callback.</summary>
		private Timer threadHandle;
        /// <summary>'Stop threads' signal.
        /// Single object to be used by all threads to announce that a general stop has been notified.
        /// </summary>
		private ManualResetEvent stopThreadsEvent;
        /// <summary>Time intervals between each folder checkup for data.
        /// </summary>
		private TimeSpan schedule;
        /// <summary>
        /// Worker thread mapped to the number of items it has been granted by AllowItemProcessing.
        /// It is rebuilt in Processing and cleared in WaitThreads, and guarded by rwlTreads.
        /// </summary>
        private Dictionary<Thread, int> threadsList;

        /// <summary>
        /// In-memory enveloper; null when its initialisation failed, which makes GetNewStream(int)
        /// always fall back to temporary files.
        /// </summary>
        private Enveloping.Enveloper enveloper;
        /// <summary>
        /// Checked before creating or committing any stream so that work stops while a shutdown is
        /// in progress.
        /// </summary>
        LANDETRO.VSS.VssWriterListener vssWriter;
        /// <summary>
        /// Seconds before the first Processing run, from the DSTimeout app setting; 0 when unset.
        /// </summary>
        private int timeout;

        /// <summary>
        /// Lets the plugin run standalone as a console program with no host, using app settings for
        /// its configuration.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            // Init(null) makes Init take the configuration directory from app settings or the base
            // directory.
            DSScheduler plg = new DSScheduler();

            plg.Init(null);
            plg.Start();

            Console.WriteLine("The host application is currently running. Press Enter to exit.");
            Console.ReadLine();

            // Stop signals the workers and joins or aborts them before the program exits.
            plg.Stop();
        }
        #endregion
        #region private fields
        /// <summary>Temp file extension.</summary>
        private string tempExt = ".tmp";
        /// <summary>Resulting data extension.</summary>
        private string streamExt = ".raw";
        /// <summary>Set it to true in your own Dispose method so that the garbage
        /// collector knows that it is not longer need to invoke your finalizer.</summary>
        bool disposed = true;
        /// <summary>
        /// Pickup folder file limit used by AllowFolderProcessing; the MaxQueueSize app setting can
        /// replace it.
        /// </summary>
        int iMaxSize = 1000;
        /// <summary>
        /// Largest size in bytes that GetNewStream(int) serves from memory; the DSMaxMemoryStream
        /// app setting can replace it.
        /// </summary>
        private int iMaxMemoryStream = 81920;
        const int MAX_NON_LOH = 81920;
        /// <summary>
        /// Writers are Processing and WaitThreads, which rebuild or clear threadsList;
        /// AllowItemProcessing reads under it from the worker threads.
        /// </summary>
        private ReaderWriterLock rwlTreads = new ReaderWriterLock();
        #endregion
        #endregion

        #region Constructors
        #endregion

        #region private functions

        /// <summary>Acquires the available data sources.</summary>
        /// <returns></returns>
        BradaTro.CS.CSDataSources GetDataSources()
        {
            // The whole read runs inside this call context, including the fallback read.
            using (BradaTro.Ada.Security.AdaCallContext acc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                try
                {
                    // Reading DataSources throws ConfigurationException when the configuration is
                    // not usable. The catch then switches to safe mode instead of failing.
                    BradaTro.CS.CSDataSources ds = csl.DataSources;
                    safeMode = false;
                    return ds;
                }
                catch (BradaTro.Exceptions.ConfigurationException)
                {
                    safeMode = true;
                    // safeMode stays true until a later call reads the normal data sources;
                    // Processing polls this method every 10 seconds until that happens.
                    return csl.GetSafeDataSources();
                }
            }
        }
        #endregion

        #region public functions
        /// <summary>Perform data initialization.
        /// Note: Don't start, just prepare to, in this function.
        /// Called on service initialization.
        /// </summary>
        /// <param name="host">Interface for host communication.
        /// Pass null if you don't use it.</param>
        public bool Init(ML.Svc.IServiceHost host)
        {
            // Returns false on remoting or settings failures but true when only the enveloper
            // fails, because that failure only disables in-memory streams.
            System.Diagnostics.Trace.WriteLine("Init", _cat);
            hsParent = host;
            if (host != null)
                configDir = host.GetConfigDir();
            else
            {
                // Without a host, the SettingsDir app setting chooses the folder, and the
                // application base directory is the last fallback.
                string cfgHome = System.Configuration.ConfigurationManager.AppSettings["SettingsDir"];
                if (cfgHome != null)
                    configDir = cfgHome;
                else
                    configDir = System.AppDomain.CurrentDomain.BaseDirectory;
            }
            try
            {
                // Applies the remoting configuration from this AppDomain's own configuration file.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                System.Diagnostics.Trace.WriteLine("Error - Cannot configure remoting: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), new DSException(DSError.InitFailed, e));
                return false;
            }
            try
            {
                string settingsFile = Path.Combine(configDir, configFile);
                System.Diagnostics.Trace.WriteLine("Start. Loading settings from: " + settingsFile, _cat);
                SchedulerSettings ss = new SchedulerSettings();
                // Only the first Settings row is used; a missing row or Interval lands in the
                // general catch below and fails Init.
                ss.ReadXml(settingsFile, XmlReadMode.IgnoreSchema);

                // Interval is in minutes, for example 5 gives a five-minute schedule, which is
                // handed to every DSThread.
                schedule = TimeSpan.FromMinutes((double)ss.Settings[0].Interval);
            }
            catch (System.IO.IOException e)
            {
                System.Diagnostics.Trace.WriteLine("Error - Cannot read settings. IO: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), new DSException(DSError.InitFailed, e));
                return false;
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error - Cannot read settings. Format: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), new DSException(DSError.InitFailed, e));
                return false;
            }

            string maxMemoryStream = System.Configuration.ConfigurationManager.AppSettings["DSMaxMemoryStream"];
            if (!string.IsNullOrEmpty(maxMemoryStream))
            {
                // int.Parse throws on a non-numeric value; nothing here catches it, so the
                // exception leaves Init.
                iMaxMemoryStream = int.Parse(maxMemoryStream);
            }

            //Create in-memory enveloper
            System.Diagnostics.Trace.WriteLine("Initializing in-memory enveloper", _cat);
            try
            {
                enveloper = new BradaTro.Enveloping.Enveloper();
                // On any failure enveloper is set back to null, and CommitStream never sees a
                // MemoryStream because GetNewStream(int) checks for null first.
                enveloper.InitInternal(host);
                System.Diagnostics.Trace.WriteLine("Enveloper initialized ok", _cat);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Initializing remoting: " + e.Message, _cat);
                enveloper = null;
            }

            //create the VSS writer
            vssWriter = new LANDETRO.VSS.VssWriterListener("DSScheduler_vss");
            return true;
        }

        /// <summary>
        ///     Loads the configuration, creates the factory and schedules the processing threads.
        /// </summary>
        public bool Start()
        {
            System.Diagnostics.Trace.WriteLine("Start", _cat);
            // Cleared here so Dispose and the finalizer call Stop once Start has begun; the field
            // starts as true, so before Start they do nothing.
            disposed = false;
            try
            {
                csl = new CSLocalCache("Datasources");
                // Subscribed before any threads exist so that a data source change restarts them
                // through csl_SettingsChanged.
                csl.SettingsChanged += csl_SettingsChanged;
                licInfo = BradaTro.Licensing.RCInformation.CreateInstance();
            }
            catch (BradaTro.Exceptions.ConfigurationException e)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot load configuration: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), e);
                return false;
            }

            System.Diagnostics.Trace.WriteLine("Creating factory", _cat);
            try
            {
                // ProvidersFactory throws DSException, which makes Start return false before any
                // thread is scheduled.
                providersFactory = new ProvidersFactory(configDir);
            }
            catch (DSException e)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot create factory: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), e);
                return false;
            }
            targetDir = System.Configuration.ConfigurationManager.AppSettings["DSTargetDir"];
            System.Diagnostics.Trace.WriteLine("Target directory:" + targetDir, _cat);
            // If EncodeStream is "true" encode data
            if (System.Configuration.ConfigurationManager.AppSettings["EncodeStreams"] == "true")
            {
                encodeStream = true;
            }

            System.Diagnostics.Trace.WriteLine("Cleaning temp files", _cat);
            try
            {
                //clean the temporary files
                foreach (string sFile in System.IO.Directory.GetFiles(targetDir, "*" + tempExt))
                {
                    // Removes temporary files left by streams that were never committed or rolled
                    // back. Workers have not started yet, so none of these files belong to them.
                    File.Delete(sFile);
                }
            }
            catch
            {
                // Any failure here, including a missing or unset DSTargetDir, only logs a warning
                // and Start goes on.
                System.Diagnostics.Trace.WriteLine("Warning: Cleaning temp files failed", _cat);
            }

            string sMaxSize = System.Configuration.ConfigurationManager.AppSettings["MaxQueueSize"];
            if (sMaxSize != null && sMaxSize.Length > 0)
            {
                // Parsed in base 10; a non-numeric value throws out of Start.
                iMaxSize = Convert.ToInt32(sMaxSize, 10);
            }
            System.Diagnostics.Trace.WriteLine("Throttling size: " + iMaxSize.ToString(), _cat);


            System.Diagnostics.Trace.WriteLine("Interval=" + schedule.TotalMinutes, _cat);

            string sTimeout = System.Configuration.ConfigurationManager.AppSettings["DSTimeout"];
            if (sTimeout != null)
                timeout = Convert.ToInt32(sTimeout);

            threadsList = new Dictionary<Thread, int>();
            // Only arms the timer; the worker threads are created later by Processing on a
            // thread-pool thread.
            StartThreads(TimeSpan.FromSeconds((double)timeout));
            return true;
        }

        /// <summary>
        ///     You should stop all of your session's processing and stop all threads that
        ///     may have been spawned by this DataSource plugin.
        /// </summary>
        public void Stop()
        {
            // The timer is disposed first so Processing cannot start a new set of threads while
            // the current ones are being stopped.
            System.Diagnostics.Trace.WriteLine("Stop", _cat);

            //signal the timer to stop
            if (threadHandle != null)
            {
                threadHandle.Dispose();
            }
            threadHandle = null;
            //signal the threads stop. This will only set a flag to stop threads, they will stop when the current processing is finished
            StopThreads();

            if (stopThreadsEvent != null)
                stopThreadsEvent.Close();
            // Clearing the field makes a later StartThreads create a new event and lets Dispose
            // skip closing it again.
            stopThreadsEvent = null;

            //unregister the VSS writer
            vssWriter.Stop();

            //remove the events for settings change
            try
            {
                // Detaching with a new delegate of the same method removes the handler added in
                // Start; failures are only logged.
                csl.SettingsChanged -= new SettingsChangedEventHandler(csl_SettingsChanged);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Warning: Event detach failed", _cat);
            }

            System.Diagnostics.Trace.WriteLine("Full stop", _cat);
            // Marks the instance as stopped so that Dispose and the finalizer skip Stop.
            disposed = true;
        }

        /// <summary>
        ///     Method to return the name of the plugin. This function is invoked by the host program,
        ///     displayed in output messages.
        /// </summary>
        /// <returns>Plugin name</returns>
        public string GetPluginName()
        {
            return pluginName;
        }

        /// <summary>
        /// Called from Start with the DSTimeout delay and from csl_SettingsChanged with zero delay.
        /// </summary>
        private void StartThreads(TimeSpan delay)
        {
            System.Diagnostics.Trace.WriteLine("StartThreads. Delay " + delay.Seconds + " seconds", _cat);
            //initialize the events for the threads
            if (stopThreadsEvent == null)
            {
                // Created only once and shared by all workers; StopThreads sets it and then resets
                // it so restarted workers see it cleared.
                stopThreadsEvent = new ManualResetEvent(false);
            }

            if (threadHandle == null)
            {
                // The negative period makes the timer fire once; Processing then runs on a
                // thread-pool thread after the delay.
                threadHandle = new Timer(new TimerCallback(Processing), null, delay, new TimeSpan(-1));
            }
            else //reschedule to trigger immediately
            {
                // After a settings change the existing timer is moved so that Processing runs
                // again after the new delay.
                threadHandle.Change(delay, new TimeSpan(-1));
            }
        }

        // This is the top-level thread function. Starts one worker thread per data source location.
        private void Processing(object state)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Processing", _cat);

                // Re-read each run so that a restart after a settings change picks up the current
                // locations.
                dataSources = GetDataSources();
                if (safeMode)
                {
                    System.Diagnostics.Trace.WriteLine("Warning - no processing in safe mode, wait", _cat);
                    while (safeMode)
                    {
                        // Waking every 10 seconds lets a Stop end the wait through the stop event,
                        // without any worker having been started.
                        if (stopThreadsEvent.WaitOne(TimeSpan.FromSeconds(10d), false))
                        {
                            System.Diagnostics.Trace.WriteLine("Stop requested and no threads were started", _cat);
                            return;
                        }
                        dataSources = GetDataSources();
                    }
                }

                try
                {
                    // The writer lock keeps AllowItemProcessing readers out while the table is
                    // cleared and refilled; a wait longer than five minutes throws into the catch
                    // below.
                    rwlTreads.AcquireWriterLock(TimeSpan.FromMinutes(5d));
                    try
                    {
                        // Workers from an earlier run were already joined and removed by
                        // StopThreads, so clearing starts every item counter at zero.
                        threadsList.Clear();
                        foreach (BradaTro.CS.Location location in dataSources.Locations)
                        {
                            // Each worker gets its location, the interval, the shared stop event
                            // and this object as its stream provider.
                            DSThread threadDatasource = new DSThread(location, schedule, stopThreadsEvent, this);
                            Thread worker = new Thread(new ThreadStart(threadDatasource.ThreadProc));
                            // The thread name is the key that AllowItemProcessing matches against
                            // Thread.CurrentThread.Name to find the worker's counter.
                            worker.Name = "DS_" + location.DatasourceName;
                            // Foreground threads keep the process alive until they finish, which
                            // is why Stop must join or abort them.
                            worker.IsBackground = false;
                            threadsList.Add(worker, 0);
                            worker.Start();
                            System.Diagnostics.Trace.WriteLine("Processing. Thread started: " + worker.Name, _cat);
                        }
                    }
                    finally
                    {
                        rwlTreads.ReleaseWriterLock();
                    }
                    System.Diagnostics.Trace.WriteLine("Processing. All threads spawned", _cat);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Processing: " + e.Message, _cat);
                    if (hsParent != null)
                        hsParent.LogException(this, e);
                }
            }
            catch (Exception e)
            {
                // Outer catch for failures outside the thread loop, such as reading data sources;
                // they are reported as DSError.Unknown.
                System.Diagnostics.Trace.WriteLine("Error: CRITICAL, Unknown processing start error: " + e.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(this, new DSException(DSError.Unknown, e));
            }
        }

        // Waits for the worker threads to finish, aborting those that do not stop in time.
        private void WaitThreads()
        {
            System.Diagnostics.Trace.WriteLine("WaitThreads", _cat);
            try
            {
                // Holding the writer lock keeps Processing from refilling the table while workers
                // are joined.
                rwlTreads.AcquireWriterLock(TimeSpan.FromMinutes(5d));
                try
                {
                    foreach (Thread worker in threadsList.Keys)
                    {
                        // Each worker gets up to three seconds after the stop event is set; one
                        // that is still running is aborted.
                        if (worker.Join(TimeSpan.FromSeconds(3d)))
                            System.Diagnostics.Trace.WriteLine("Thread stoped: " + worker.Name, _cat);
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Terminate thread: " + worker.Name, _cat);
                            worker.Abort();
                        }
                    }
                    // Emptied so no counter survives into the next Processing run.
                    threadsList.Clear();
                }
                finally
                {
                    rwlTreads.ReleaseWriterLock();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Stop threads: " + e.Message, _cat);
            }

            System.Diagnostics.Trace.WriteLine("WaitThreads: ready", _cat);
        }

        private void StopThreads()
        {
            if (stopThreadsEvent != null)
            {
                System.Diagnostics.Trace.WriteLine("Stop threads", _cat);
                // Workers watch this event and end after their current work; the reset after
                // WaitThreads lets the same event be used by the next set of threads.
                stopThreadsEvent.Set();
                WaitThreads();
                stopThreadsEvent.Reset();
            }
        }

        #region IDispose
        /// <summary>
        /// Does nothing unless Start has cleared disposed and Stop has not run since.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                Stop();

                if (stopThreadsEvent != null)
                    stopThreadsEvent.Close();
                // Note disposing has been done.
                disposed = true;

                stopThreadsEvent = null;

                // Suppress finalization of this disposed instance.
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The finalizer runs the same path, so an instance that was started but never stopped gets
        /// Stop called from the finalizer thread.
        /// </summary>
        ~DSScheduler()
        {
            Dispose();
        }
        #endregion

        /// <summary>
        /// Throttles each worker by counting the items it has been granted. Calls increment the
        /// count up to 1001, so the first 1001 calls pass freely. After that every call asks
        /// AllowFolderProcessing, and the count is not incremented again. Returns true when the
        /// calling thread is not in the table and false when the lock times out or anything throws.
        /// </summary>
        private bool AllowItemProcessing()
        {
            try
            {
                rwlTreads.AcquireReaderLock(TimeSpan.FromSeconds(10d));
                try
                {
                    // Locking the dictionary as well makes the counter updates from different
                    // reader threads take turns.
                    lock (threadsList)
                    foreach (Thread worker in threadsList.Keys)
                    {
                        // Matched by thread name, the same name given in Processing.
                        if (worker.Name == Thread.CurrentThread.Name)
                        {
                            int count = threadsList[worker];
                            if (count > 1000)
                            {
                                System.Diagnostics.Trace.WriteLine("Check resources availability", _cat);
                                if (!AllowFolderProcessing())
                                {
                                    System.Diagnostics.Trace.WriteLine("Warning: processing shall be stopped", _cat);
                                    return false;
                                }
                            }
                            else
                                threadsList[worker] = count + 1;
                            return true;
                        }
                    }

                }
                finally
                {
                    // Released on every path, including the early returns inside the loop.
                    rwlTreads.ReleaseReaderLock();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: AllowItemProcessing: " + e.Message, _cat);
                return false;
            }
            // Reached when no worker in the table has the calling thread's name.
            return true;
        }

        #region streams
        /// <summary>
        /// A worker calls this to get a stream in the pickup folder. It throws
        /// ThreadInterruptedException during a shutdown and DSException QueueFull when throttled,
        /// and otherwise returns an ENStream over a new temporary file.
        /// </summary>
        public Stream GetNewStream()
        {
            using (LANDETRO.VSS.VssWriterListener.VssParticipation vssParticipation = vssWriter.CheckVssParticipation())
            {
                if (vssParticipation == LANDETRO.VSS.VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    System.Diagnostics.Trace.WriteLine("Processing will be aborted as a shutdown operation is in progress.", _cat);
                    throw new ThreadInterruptedException();
                }
                if (!AllowItemProcessing())
                    throw new DSException(DSError.QueueFull);

                string fileName;
                do
                {
                    // A GUID with the temporary extension gives a name like "<guid>.tmp". The loop
                    // repeats only if such a file already exists.
                    fileName = Path.Combine(targetDir, Guid.NewGuid().ToString() + tempExt);
                } while (File.Exists(fileName));
                System.Diagnostics.Trace.WriteLine("GetNewStream: " + fileName, _cat);
                // FileMode.Create opens the file for writing; it stays open until CommitStream or
                // RollbackStream closes it.
                FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                ENStream eStream = new ENStream(fs, encodeStream);
                return eStream;
            }
        }

        /// <summary>
        /// Chooses a memory buffer for small payloads and a file otherwise.
        /// </summary>
        public Stream GetNewStream(int size)
        {
            using (LANDETRO.VSS.VssWriterListener.VssParticipation vssParticipation = vssWriter.CheckVssParticipation())
            {
                if (vssParticipation == LANDETRO.VSS.VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    System.Diagnostics.Trace.WriteLine("Processing will be aborted as a shutdown operation is in progress.", _cat);
                    throw new ThreadInterruptedException();
                }
                System.Diagnostics.Trace.WriteLine("GetNewStream: size: " + size, _cat);

                // For example, with the default limit of 81920, a size of 4096 gets a
                // MemoryStream, while 100000, 0 or a missing enveloper goes to the file path.
                if (size == 0 || size > iMaxMemoryStream || enveloper == null)
                {
                    // The file path does its own shutdown check and throttling.
                    return GetNewStream();
                }
                else
                {
                    if (!AllowItemProcessing())
                        throw new DSException(DSError.QueueFull);
                    System.Diagnostics.Trace.WriteLine("GetNewStream: in-memory", _cat);
                    // The size is only the initial capacity; the MemoryStream can still grow past
                    // it when written.
                    MemoryStream stream = new MemoryStream(size);
                    return stream;
                }
            }
        }

        /// <summary>
        /// Completes a stream created by GetNewStream. Memory data is handed to the enveloper, and
        /// file data is renamed from the temporary to the result extension.
        /// </summary>
        public void CommitStream(Stream stream)
        {
            string fileName = "";
            using (LANDETRO.VSS.VssWriterListener.VssParticipation vssParticipation = vssWriter.CheckVssParticipation())
            {
                if (vssParticipation == LANDETRO.VSS.VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    System.Diagnostics.Trace.WriteLine("Processing will be aborted as a shutdown operation is in progress.", _cat);
                    throw new ThreadInterruptedException();
                }
                if (stream is MemoryStream)
                {
                    // Rewinds the buffer so that the enveloper reads it from the start.
                    stream.Position = 0;
                    fileName = Guid.NewGuid().ToString() + streamExt;
                    System.Diagnostics.Trace.WriteLine("Provided stream is in-memory. Given name: " + fileName, _cat);
                    bool success = false;
                    try
                    {
                        // The buffer gets a new "<guid>.raw" name for the enveloper; no file is
                        // written to the pickup folder for it.
                        success = enveloper.ProcessStream(stream, false, fileName);
                    }
                    catch (System.Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: " + e.Message, _cat);
                        // Enveloper exceptions are wrapped as TargetSaveFailed, like a false
                        // result, so callers handle both failures the same way.
                        throw new DSException(DSError.TargetSaveFailed, e);
                    }

                    if (success == false)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: in-memory enveloping failed", _cat);
                        // This will result in the rollback-ing this data!!!
                        throw new DSException(DSError.TargetSaveFailed);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("In-memory enveloping success", _cat);
                    }
                    return;
                }
                if (stream is FileStream)
                {
                    fileName = (stream as FileStream).Name;
                }
                // Checked after the FileStream test, so an ENStream's own Name is the one used for
                // the rename.
                ENStream eStream = stream as ENStream;
                if (eStream != null)
                {
                    fileName = eStream.Name;
                }

                // Only streams whose name was found above get through; any other stream type
                // throws ArgumentException.
                if (fileName.Length == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Provided stream is not a FileStream", _cat);
                    throw new ArgumentException("Not a FileStream", "stream");
                }
                // For example "C:\drop\abc.tmp" becomes "C:\drop\abc.raw"; only the extension
                // changes, so the file stays in the pickup folder.
                string targetFileName = Path.ChangeExtension(fileName, streamExt);
                System.Diagnostics.Trace.WriteLine("Commiting stream from '" + fileName + "' to '" + targetFileName + "'", _cat);
                //Note: we use file.move so the global enveloper can get notification via IO watching
                //and to not have to potentially copy bits around
                stream.Close();
                // The stream must be closed first, because the file is still open for writing and
                // cannot be moved while open.
                File.Move(fileName, targetFileName);
            }
        }

        /// <summary>
        /// Discards a stream's data: a memory buffer is only closed, while a file is closed and
        /// then deleted.
        /// </summary>
        public void RollbackStream(Stream stream)
        {
            if (stream is System.IO.MemoryStream)
            {
                System.Diagnostics.Trace.WriteLine("Rolling back memory stream", _cat);
                stream.Close();
                return;
            }

            // Same name lookup as CommitStream: an ENStream's Name overrides a FileStream's, and
            // an empty result is rejected.
            string fileName = "";
            if (stream is FileStream)
            {
                fileName = (stream as FileStream).Name;
            }
            ENStream eStream = stream as ENStream;
            if (eStream != null)
            {
                fileName = eStream.Name;
            }
            if (fileName.Length == 0)
            {
                System.Diagnostics.Trace.WriteLine("Provided stream is not a FileStream", _cat);
                throw new ArgumentException("Not a FileStream", "stream");
            }

            System.Diagnostics.Trace.WriteLine("Rolling back stream '" + fileName + "'", _cat);
            stream.Close();
            // Closing before deleting releases the write handle opened in GetNewStream.
            File.Delete(fileName);
        }
        #endregion
        /// <summary>Called by local cache when current settings for this service have been updated</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void csl_SettingsChanged(object sender, SettingsEventArgs e)
        {
            try
            {
                // Other configuration sections are ignored, so only data source changes restart
                // the workers.
                if (e.SectionChanged == CSType.DataSources)
                {
                    // values were updated in the config file but are not read yet. Reset the thread to trigger a recalculation
                    System.Diagnostics.Trace.WriteLine("SettingsChanged", _cat);
                    // Stopping waits for or aborts the current workers. Restarting with zero delay
                    // then makes Processing run at once with the new locations.
                    StopThreads();
                    StartThreads(TimeSpan.FromSeconds(0));
                }
            }
            catch (BradaTro.Exceptions.ConfigurationException exc)
            {
                System.Diagnostics.Trace.WriteLine("Error: SettingsChanged - " + exc.Message, _cat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), exc);
            }
        }

        /// <summary>
        /// Returning null gives this remoting object a lease that never expires, so it stays
        /// reachable for as long as the process runs.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            //indefinite lifetime - not control bt sponsors
            return null;
        }

        /// <summary>
        /// Determine whether the pickup folder is too large so that processing should be skipped
        /// Check overall processing limit
        /// </summary>
        /// <returns></returns>
        public bool AllowFolderProcessing()
        {
            // Used by AllowItemProcessing once a worker has passed its item count.
            try
            {
                // The same file limit for the pickup folder, iMaxSize, applies to every worker.
                if (FileEnumerator.CheckMaximumCountReached(targetDir, "*.*", iMaxSize))
                {
                    System.Diagnostics.Trace.WriteLine("Warning: AllowFolderProcessing - max pickup size exceeded, skipping processing", _cat);
                    return false;
                }

                // Checked only when an enveloper exists; without one only the folder count limits
                // processing.
                if (enveloper != null && enveloper.IsDestinationQueueFull())
                {
                    System.Diagnostics.Trace.WriteLine("Warning: AllowFolderProcessing - max queue size exceeded, skipping processing", _cat);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Warning: AllowFolderProcessing - failed to determine the size of the target folder: " + e.Message, _cat);
                // When the check itself fails, processing is allowed rather than blocked.
                return true;
            }
        }
        #endregion
    }
}
