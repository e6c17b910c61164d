/*
 * Runs scheduled indexing passes on a background worker thread, plus a timer that checks whether a
 * daily index merge is due. Init finds the settings directory, configures remoting, loads the
 * search and management settings and any app-setting overrides, and starts the merge timer. Start
 * subscribes to configuration changes and launches ProcessingThread. Stop signals stopEvent and
 * waits for that thread. The worker wakes every ten seconds, or on a stop or schedule-change
 * event. Once the schedule timer has set schedTimerElapsed, it takes jobs from the management
 * component, runs each as an IndexingJob and releases the index. The safeMode flag, set by the
 * configuration getters, blocks indexing and shortens the next schedule.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Remoting;
using System.Configuration;
using System.Security.Permissions;

using Store.Dal;


using LANDETRO.VSS;
using dtSearch.Engine;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;
using BradaTro.CS;

using ML.Svc;
using ML.Exceptions;

using Search.Common;
using Search.Meta;
using Search.Management;

namespace Search.Indexer
{
    /// <summary>
    /// Instances are handed out by reference over remoting and driven through the plug-in
    /// interface. Init must run before Start: the worker reads genericSettings and passes vssWriter
    /// to each job, and Stop calls vssWriter.Stop, so the fields Init fills are needed later.
    /// </summary>
    public class IndexScheduler : MarshalByRefObject, IServicePlugin, IDisposable
    {
        private const string cat = "IndexScheduler";
        private const string configFile = "search.core.xml";
        /// <summary>
        /// Holds NextMerge, which CheckDailyMerge reads and, on the first run, writes back.
        /// </summary>
        private const string managementConfigPath = "management.xml";
        private string configDir;
        private GenericSearchConfiguration genericSettings;
        private CSLocalCache csl;

        private VssWriterListener vssWriter;
        /// <summary>
        /// Static, so the lock is shared by every instance. It guards schedTimerElapsed between the
        /// timer callback thread and the worker.
        /// </summary>
        private static readonly object schedLock = new object();
        /// <summary>
        /// stopEvent is index 0 and scheduleChangedEvent index 1 in the worker's WaitAny array.
        /// Both are manual-reset, so once set they stay signaled until reset.
        /// </summary>
        private ManualResetEvent stopEvent;
        private ManualResetEvent scheduleChangedEvent;
        private Thread workingProcess;

        private Search.Management.Management management;

        private bool disposed = false;

        /// <summary>
        /// Written as a side effect of GetSearchCS and GetStoreCS. It keeps the outcome of
        /// whichever of the two ran last.
        /// </summary>
        private bool safeMode;
        

        /// <summary>
        /// Set by SchedCallback on a timer thread. The worker clears it only after it has handled a
        /// due run.
        /// </summary>
        private  bool schedTimerElapsed;

        //MergeIndexes
        private int mergeInterval = 600000; //10 min        

        //SubIndexing
        private int subIndexSize = 100000;
        /// <summary>
        /// subIndexSize and batchSize are passed unchanged into every IndexingJob the worker
        /// creates.
        /// </summary>
        private int batchSize = 1000;

        //Should failed databases be reindexed
        private bool processFailedDBS = true;

        private Timer mergeTimer = null;

        internal IServiceHost hsParent;

        /// <summary>
        /// Counts passes that reported a store error, keyed by database GUID. Start recreates it,
        /// so counts do not survive a restart.
        /// </summary>
        private Dictionary<string, int> storeFailures;

        public string GetPluginName()
        {
            return "Search.Indexer";
        }

        public bool Init(IServiceHost host)
        {
            Trace.WriteLine("Init", cat);
            hsParent = host;
            
            //discover configDir
            if (host != null)
            {
                this.configDir = host.GetConfigDir();
            }
            else
            {
                //try to pick up from app settings
                string cd = ConfigurationManager.AppSettings["SettingsDir"];
                if (cd != null)
                {
                    this.configDir = cd;
                }
                else // use default
                {
                    this.configDir = AppDomain.CurrentDomain.BaseDirectory;
                }
            }

            try
            {
                // Remoting is configured from the process configuration file. A failure is logged
                // to the host and ends Init with false before any settings are read.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
            }
            catch (RemotingException e)
            {
                Trace.WriteLine("Error - Cannot configure remoting: " + e.Message, cat);
                if (this.hsParent != null)
                    this.hsParent.LogException(GetPluginName(), new SearchException(SearchError.InitializeFailed, e));
                return false;
            }

           

            try
            {
                string s = Path.Combine(configDir, configFile);
                Trace.WriteLine(String.Format("Start. Loading settings from: {0}", s), cat);
                // An IO failure and any other failure, such as a bad format, are handled the same
                // way: logged and Init returns false. No timer is started then.
                this.genericSettings = GenericSearchConfiguration.Load(s);
                
            }
            catch (IOException e)
            {
                Trace.WriteLine("Error - Cannot read settings. IO: " + e.Message, cat);
                if (this.hsParent != null)
                    this.hsParent.LogException(GetPluginName(),
                        new SearchException(SearchError.InitializeFailed, e));
                return false;
            }
            catch (Exception e) //could be casting error
            {
                Trace.WriteLine(String.Format("Error - Cannot read settings. Format: {0}", e.Message), cat);
                if (this.hsParent != null)
                    this.hsParent.LogException(GetPluginName(),
                        new SearchException(SearchError.InitializeFailed, e));
                return false;
            }
            vssWriter = new VssWriterListener("IndexScheduler_vss");
            ManagementConfig mc ;

            try
            {
                // If reading the management file throws, a default with NextMerge at
                // DateTime.MinValue is written. The first CheckDailyMerge then schedules a merge
                // instead of running one. A failed save is only traced.
                ManagementConfig.Load(Path.Combine(configDir, managementConfigPath));
            }
            catch
            {
                mc = new ManagementConfig();
                mc.NextMerge = DateTime.MinValue;

                try
                {
                    ManagementConfig.Save(Path.Combine(configDir, managementConfigPath), mc);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("Error: Load management configuration file {0}", ex.Message), cat);
                }
            }
            
            // Clears the temporary file area before any job can create temp files in it.
            TempFileWrapper.CleanTemp();

            Options om = new Options();
            // 1073741824 bytes is 2^30, or 1 GiB. The option is saved so the engine uses this
            // filter block size.
            om.UnicodeFilterBlockSize = 1073741824;//1073741824 bytes
            om.Save();


            // Each override follows the same rule: a missing or empty key keeps the default, and a
            // value that does not parse keeps the default with a trace line. For example,
            // MergeTimerInterval set to "abc" leaves 600000.
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["MergeTimerInterval"])) {
                try
                {
                    mergeInterval = int.Parse(ConfigurationManager.AppSettings["MergeTimerInterval"]);
                }
                catch
                {
                    Trace.WriteLine(String.Format("MergeTimerInterval was not updated from Configuration - set to {0}", mergeInterval), cat);
                }
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["SubIndexSize"]))
            {
                try
                {
                    subIndexSize = int.Parse(ConfigurationManager.AppSettings["SubIndexSize"]);
                }
                catch
                {
                    Trace.WriteLine(String.Format("SubIndexSize was not updated from Configuration - set to {0}", subIndexSize), cat);
                }
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["BatchSize"]))
            {
                try
                {
                    batchSize = int.Parse(ConfigurationManager.AppSettings["BatchSize"]);
                }
                catch
                {
                    Trace.WriteLine(String.Format("BatchSize was not updated from Configuration - set to {0}", batchSize), cat);
                }
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["ProcessFailedDBS"]))
            {
                try
                {
                    processFailedDBS = bool.Parse(ConfigurationManager.AppSettings["ProcessFailedDBS"]);
                }
                catch
                {
                    Trace.WriteLine(String.Format("ProcessFailedDBS was not updated from Configuration - set to {0}", processFailedDBS), cat);
                }
            }

            vssWriter = new VssWriterListener("IndexScheduler_vss");
            // The timer is started last, so its first callback sees a loaded configuration. It
            // fires first after mergeInterval and then repeats at that period.
            mergeTimer = new Timer(new TimerCallback(MergeCallback), null, mergeInterval, mergeInterval);
            
            return true;
        }

        public bool Start()
        {
            Trace.WriteLine("Start", cat);
            // Clears the flag so that Dispose does its work again after a Stop and a new Start.
            disposed = false;
            try
            {
                // If the configuration cache cannot be created, Start returns false before the
                // events and thread exist. A later Stop then finds stopEvent null and only traces.
                csl = new CSLocalCache("Indexer");
                csl.SettingsChanged += new BradaTro.CS.SettingsChangedEventHandler(csl_SettingsChanged);
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                Trace.WriteLine("Error-Init. Cannot load configuration: " + ex.Message, cat);
                if (this.hsParent != null)
                    this.hsParent.LogException(GetPluginName(), ex);
                return false;
            }

           
            Trace.WriteLine("Starting worker thread", cat);
            // The events and the failure table are created new on every Start, all unsignaled or
            // empty, before the thread that uses them starts.
            stopEvent = new ManualResetEvent(false);
            scheduleChangedEvent = new ManualResetEvent(false);

            storeFailures = new Dictionary<string, int>();

            workingProcess = new Thread(new ThreadStart(ProcessingThread));
            workingProcess.Start();
            return true;
        }

        public void Stop()
        {
            Trace.WriteLine("Stop", cat);

            if (stopEvent != null)
            {
                // The stop is signaled first. The worker's wait and the running job, which gets
                // stopEvent through RunningJobParams, can then begin to wind down while the rest
                // of Stop runs.
                stopEvent.Set();
                vssWriter.Stop();

                try
                {
                    csl.SettingsChanged -= new BradaTro.CS.SettingsChangedEventHandler(csl_SettingsChanged);
                }
                catch
                {
                    Trace.WriteLine("Warning: Event detach failed", cat);
                }

                if (workingProcess != null)
                {
                    // The worker gets 30 seconds to finish on its own. After that it is aborted,
                    // which interrupts any pass in progress.
                    if (workingProcess.Join(TimeSpan.FromSeconds(30)))
                    {
                        Trace.WriteLine("Thread stoped", cat);
                    }
                    else
                    {
                        Trace.WriteLine("Terminating thread", cat);
                        workingProcess.Abort();                        
                    }
                }

                workingProcess = null;

            }
            Trace.WriteLine("Full stop", cat);
            // With disposed set, a later Dispose call returns at once and does no further work.
            disposed = true;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Stop is called only while a worker thread is recorded. After a Stop,
                // workingProcess is already null.
                if (workingProcess != null)
                {
                    Stop();
                }

                if (stopEvent != null)
                {
                    stopEvent.Close();
                }

                if (scheduleChangedEvent != null)
                {
                    scheduleChangedEvent.Close();
                }

                disposed = true;
                stopEvent = null;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The finalizer routes to Dispose, which returns at once if Stop or Dispose has already
        /// run.
        /// </summary>
        ~IndexScheduler()
        {
            Dispose();
        }

        private void csl_SettingsChanged(object sender, SettingsEventArgs e)
        {
            try
            {
                // Only changes to the Search section wake the worker. Other sections are ignored.
                if (e.SectionChanged == CSType.Search)
                {
                    Trace.WriteLine("SettingsChanged", cat);
                    scheduleChangedEvent.Set();
                }
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                Trace.WriteLine("Error: SettingsChanged - " + ex.Message, cat);
                if (this.hsParent != null)
                    this.hsParent.LogException(GetPluginName(), ex);
            }//sink
        }

        [SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoted object an infinite lease, so remoting never
            // collects it while the host runs.
            return null;//infinite
        }


        public CSSearch GetSearchCS()
        {
            try
            {
                // The configuration is read inside an AdaCallContext entered with false. If the
                // read succeeds, safeMode is cleared. Any exception falls through to the safe-mode
                // path, which sets safeMode and returns the cache's safe fallback.
                using (AdaCallContext adaCtx = AdaCallContext.Enter(false))
                {//non-interrupted service. this is not ask, but service !!!
                    CSSearch res = csl.Search;
                    safeMode = false;
                    return res;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: Failed to get CS configuration. Switching to safe mode: " + ex.Message, cat);                
            }

            safeMode = true;
            return csl.GetSafeSearch();
        }


        public CSDatabases GetStoreCS()
        {
            try
            {
                // Same pattern as GetSearchCS, for the store configuration. Because both getters
                // write safeMode, the worker's safeMode check reflects this call, the later of the
                // two.
                using (AdaCallContext adaCtx = AdaCallContext.Enter(false))
                {//non-interrupted service. this is not ask, but service !!!
                    CSDatabases res = csl.Store;
                    safeMode = false;
                    return res;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: Failed to get CS configuration. Switching to safe mode: " + ex.Message, cat);                
            }

            safeMode = true;
            return csl.GetSafeStore();
        }

        public DateTime LastRun {get;set;}

        public TimeSpan GetNextRunSchedule()
        {
            // In safe mode the worker rechecks in one minute, without reading the schedule.
            if (safeMode)
            {
                return TimeSpan.FromMinutes(1);//return quickly. 
            }


            SchedulerConf sc = this.GetSearchCS().SchedulerConfiguration;
            TimeSpan x = TimeSpan.FromMilliseconds(this.GetSearchCS().SchedulerConfiguration.CalculateIntervalInMS());
            // For the Immediate and Interval methods, the wait counts from LastRun. Example: an
            // interval of 60000 ms with LastRun 20 s ago gives about 40 s. If the interval has
            // already passed, the result is zero. Every other method returns the full interval
            // from now.
            if (sc.Method == SchedulerConf.SchedulerMethod.Immediate ||
                sc.Method == SchedulerConf.SchedulerMethod.Interval)
            {
                if (this.LastRun == new DateTime(0)) //initial
                    return TimeSpan.FromMilliseconds(sc.CalculateIntervalInMS());
                TimeSpan t = this.LastRun.AddMilliseconds(sc.CalculateIntervalInMS()) - DateTime.Now;
                if (t > new TimeSpan(0))
                    return t;
                else
                    return new TimeSpan(0);//run immediately
            }

            return TimeSpan.FromMilliseconds(sc.CalculateIntervalInMS());

        }

        public void UpdateLastRun()
        {
            this.LastRun = DateTime.Now;
        }

        private void MergeCallback(Object state)
        {
            Trace.WriteLine(String.Format("Merge Timer Elapsed"), cat);
            // Change(-1, -1) disables the timer, so a slow merge check cannot overlap the next
            // callback. The timer is re-armed with the full interval afterwards.
            mergeTimer.Change(-1, -1);
            Trace.WriteLine(String.Format("Merge Needed : {0}", CheckDailyMerge()), cat);
            mergeTimer.Change(mergeInterval, mergeInterval);
        }

        /// <summary>
        /// Runs on a timer thread. It only raises the flag; the worker notices it on its next
        /// wake-up, which is at most ten seconds later.
        /// </summary>
        private void SchedCallback(Object state)
        {
            lock (schedLock)
            {
                schedTimerElapsed = true;
            }
        }

        private void ProcessingThread()
        {
            UpdateLastRun();
            // Ten seconds is the first wait and also the timeout of every later WaitAny, so the
            // worker polls the schedule flag at that rate.
            long initialRunDelay = 10 * 1000;
            TimeSpan scheduleInterval = GetNextRunSchedule();
            Trace.WriteLine(String.Format("Processing. Start. Initial Indexing schedule: {0} ms",  (int)initialRunDelay), cat);

            if (stopEvent.WaitOne(0, true))
            {
                Trace.WriteLine("Stop requested!", cat);
                return;
            }

            // The schedule timer is armed from the first computed interval, converted to whole
            // milliseconds. Its callbacks only set schedTimerElapsed.
            Timer SchedTimer = new Timer(new TimerCallback(SchedCallback), null, (int)scheduleInterval.TotalMilliseconds, (int)scheduleInterval.TotalMilliseconds);
            try
            {
                WaitHandle[] handles = new WaitHandle[] { stopEvent, scheduleChangedEvent };
                // WaitAny returns 0 for stop, 1 for a schedule change, or 258 on timeout. 258 is
                // the value of WaitHandle.WaitTimeout.
                int wh = WaitHandle.WaitAny(handles, (int)initialRunDelay, false);
                while (wh != 0)
                {
                    if (wh == 258) //timeout- timer
                    {
                        // A timeout with the flag still clear does nothing; the loop simply waits
                        // again.
                        if (schedTimerElapsed)
                        {
                            Trace.WriteLine("Index Timer Elapsed - checking Databases", cat);
                            this.UpdateLastRun();

                            // Both calls refresh safeMode. Indexing runs only if the store
                            // configuration, read last, could be fetched.
                            GetSearchCS();
                            GetStoreCS();


                            if (!safeMode)
                            {
                                Semaphore filter = null;
                                SyncManager jobContext = null;
                                try
                                {
                                    Trace.WriteLine("Loading index jobs", cat);

                                    // The management instance is created once, on the first pass
                                    // that is not in safe mode, and reused for later passes.
                                    if (management == null)
                                    {
                                        using (AdaCallContext ctx = AdaCallContext.Enter(false))
                                        {
                                            this.management = Search.Management.Management.CreateInstance();
                                        }
                                    }

                                    Search.Management.IndexData indexJob;
                                    // Jobs are taken one at a time until GetIndexJob returns null,
                                    // so one pass can index several databases.
                                    while ((indexJob = management.GetIndexJob()) != null)
                                    {
                                        State state = null;
                                        Trace.WriteLine(String.Format(" {0} - IndexState : {1} - MergeState : {2}", indexJob.DatabaseGuid, indexJob.CurrentState, indexJob.MergeState), cat);
                                        // UseIndex must succeed before a job runs. It hands back
                                        // the index state the job starts from. If it fails, the
                                        // job is skipped with a trace line.
                                        if (management.UseIndex(IndexOperation.Index, indexJob.DatabaseGuid, out state))
                                        {
                                            IndexingJob ij = null;
                                            // Set once the index is released, so a failure after
                                            // that does not release it a second time.
                                            bool released = false;
                                            try
                                            {
                                                //needed to track Failed Databases - New- Admin/IndexingOptions
                                                bool hadStoreError = false;
                                                //MERGE_Change: pass on the batch size to be used
                                                ij = new IndexingJob(indexJob, state, this.genericSettings, this.vssWriter, this.subIndexSize, this.batchSize);
                                                // The job gets stopEvent so it can end early. filter
                                                // and jobContext are null here.
                                                ij.RunIndexing(
                                                    new RunningJobParams(
                                                        ij.batchSize,
                                                        this.stopEvent,
                                                        filter,
                                                        jobContext),out hadStoreError);

                                                //after RunIndexing returns find out why ...
                                                state = ij.state;

                                                // A stop seen after the job returns releases the
                                                // index as unfinished and leaves the thread. Jobs
                                                // not yet fetched stay for a later run.
                                                if (stopEvent.WaitOne(0, true))
                                                {
                                                    Trace.WriteLine("Stop requested while indexing", cat);
                                                    // The pass may not have finished.
                                                    ReleaseUnfinished(indexJob.DatabaseGuid, state);
                                                    return;
                                                }
                                                // The index is released with the job's resulting
                                                // state and error. released is set at once, so the
                                                // catch below does not release it again.
                                                management.ReleaseIndex(IndexOperation.Index,
                                                    indexJob.DatabaseGuid, state, ij.error);
                                                released = true;

                                              

                                                //is this a Failed compound store??
                                                if (!processFailedDBS)
                                                {
                                                    if (hadStoreError)
                                                    {
                                                        if (storeFailures.ContainsKey(indexJob.DatabaseGuid))
                                                        {
                                                            // The stored count is read before the increment.
                                                            // Trace: the first error stores 1, and the next five
                                                            // errors read 1, 2, 3, 4, 5. On the sixth error in
                                                            // all, the read value 5 is above 4, so the database
                                                            // is held and its entry removed.
                                                            int count = storeFailures[indexJob.DatabaseGuid]++;
                                                            if (count > 4)
                                                            {
                                                                //Notify operator - this store should be on Hold
                                                                Trace.WriteLine(String.Format("Putting Database {0} on hold because of Store Errors..", indexJob.DatabaseGuid), cat);
                                                                //hold the store
                                                                management.HoldIndex(indexJob.DatabaseGuid);
                                                                //remove no store error
                                                                storeFailures.Remove(indexJob.DatabaseGuid);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            storeFailures.Add(indexJob.DatabaseGuid, 1);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure of a single job is logged and the loop
                                                // goes on with the next job. An index not released
                                                // yet is released as on a stop.
                                                Trace.WriteLine(String.Format("Error: Indexing Job failed: {0}", ex.Message), cat);
                                                if (!released)
                                                    ReleaseUnfinished(indexJob.DatabaseGuid, state);
                                            }
                                            finally
                                            {
                                                // The job is disposed whether it succeeded, failed
                                                // or was stopped.
                                                if (ij != null)
                                                    ij.Dispose(); // closing files and removing temps
                                            }
                                        }
                                        else
                                        {
                                            Trace.WriteLine("Index cannot be used", cat);
                                        }
                                    }

                                    Trace.WriteLine("Done", cat);

                                }
                                catch (SearchException ex)
                                {
                                    Trace.WriteLine("Error: CRITICAL. Unhandled exception" + ex, cat);
                                    if (this.hsParent != null)
                                        hsParent.LogException(this, new SearchException(SearchError.Critical, ex));
                                }
                                finally
                                {
                                    if (jobContext != null)
                                        jobContext.Dispose();
                                    if (filter != null)
                                        filter.Close();
                                }
                            }
                            else
                            {
                                Trace.WriteLine("Warning: no indexing in safe mode", cat);
                            }

                            lock (schedLock)
                            {
                                // The flag is cleared whether or not indexing ran, so a pass
                                // skipped in safe mode waits for the next timer tick.
                                schedTimerElapsed = false;//next time in case safe mode is on
                            }
                            // The next interval is counted from the LastRun set when this pass
                            // began. A pass longer than the interval therefore gives a zero wait.
                            scheduleInterval = GetNextRunSchedule();

                            SchedTimer.Change(scheduleInterval, scheduleInterval);
                        } //timer
                    }
                    else //handle schedule change + run immediatelly
                    {
                        // The event is reset after rescheduling. Otherwise the manual-reset event
                        // would make WaitAny return 1 again at once.
                        scheduleInterval = GetNextRunSchedule();
                        Trace.WriteLine(String.Format("Schedule change notification. Next run in: {0} sec", (int)scheduleInterval.TotalSeconds), cat);
                        SchedTimer.Change(scheduleInterval, scheduleInterval);
                        scheduleChangedEvent.Reset();
                    }

                    wh = WaitHandle.WaitAny(handles, (int)initialRunDelay, false);
                }

                Trace.WriteLine("Shutting down worker thread", cat);


            }
            catch (Exception ex)//IServicePlugin will not be notified
            {
                Trace.WriteLine("Error: CRITICAL. Unhandled exception" + ex.Message, cat);
                if (this.hsParent != null)
                    hsParent.LogException(this, new SearchException(SearchError.Critical, ex));
            }
        }

        /// <summary>
        /// Releases an index whose pass did not finish (a stop or a failed job) in the state it was
        /// handed out in, without the pass's progress, so the next run does the pass again.
        /// </summary>
        private void ReleaseUnfinished(string databaseGuid, State state)
        {
            Search.Management.Error unfinished = new Search.Management.Error();
            unfinished.NextOperation = state.IndexState;
            management.ReleaseIndex(IndexOperation.Index, databaseGuid, null, unfinished);
        }

        private bool CheckDailyMerge()
        {
            try
            {
                // The management file is read again on every check, so a NextMerge written
                // elsewhere is picked up.
                ManagementConfig mc = ManagementConfig.Load(Path.Combine(configDir, managementConfigPath));
                if (mc.NextMerge.Equals(DateTime.MinValue))
                {
                    // On the first check, the merge is set for the next day at 02:00 local time.
                    // Example: a check at 15:30 gives 02:00 the following day. No merge runs on
                    // this call.
                    DateTime nextMerge = DateTime.Now.Date.AddDays(1);
                    nextMerge = nextMerge.AddHours(2); //Make the Time 2am
                    mc.NextMerge = (DateTime)nextMerge;
                    Trace.WriteLine(String.Format("Installation Merge Time Read... Merge Time set to {0}", (DateTime)nextMerge), cat);
                    ManagementConfig.Save(Path.Combine(configDir, managementConfigPath), mc);
                }
                else
                {
                    if (DateTime.Now > mc.NextMerge)
                    {
                        // A separate management instance is created for each merge. The return
                        // value is used only in MergeCallback's trace line.
                        Search.Management.Management m = Search.Management.Management.CreateInstance();
                        Trace.WriteLine(String.Format("Next Merge Time has passed...calling merge"), cat);
                        m.MergeIndexes();
                        return true;
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Next Merge Time is in the future"), cat);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in MergeIndexes, is traced and the check returns false.
                Trace.WriteLine(String.Format("Error Loading management configuration {0}", ex.Message), cat);
            }

            return false;


        }
    }
}
