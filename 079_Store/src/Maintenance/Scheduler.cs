/*
 * Runs periodic and once-a-day maintenance over the configured databases by calling loaded
 * maintenance plugins on two background threads. Init must run first: it picks the settings
 * directory and the daily retry interval. Start then configures remoting, may open a VSS writer
 * listener, reads the settings, loads each plugin by reflection, and starts a worker thread
 * running Process and a one-off thread running DailyProcess. Process wakes every schedule
 * interval, tries the daily pass, then maintains each visible database. Both passes read the
 * database list through GetCSDatabases, which sets the shared safeMode flag that makes them skip
 * all work. Stop signals stopEvent and joins, or aborts, both threads.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;

using MSS = Store.Maintenance.Base;
using MSEx = Store.Exceptions;

using LANDETRO.VSS;

using BradaTro;
using BradaTro.CS;

namespace Store.Maintenance
{
    /// <summary>
    /// Derives from MarshalByRefObject so remoting clients reach this instance by reference.
    /// Together with the InitializeLifetimeService override, that reference is not dropped by lease
    /// expiry.
    /// </summary>
    class Scheduler : MarshalByRefObject, ML.Svc.IServicePlugin, IDisposable
    {
        /// <summary>
        /// Used both as the trace category for every message and as the name returned by
        /// GetPluginName when exceptions are logged to the host.
        /// </summary>
        private const string CATEGORY  = "MaintenanceScheduler";

        /// <summary>
        /// Set once by Init and passed to SettingsLoader and to each plugin constructor, so Init
        /// must run before Start.
        /// </summary>
        private string configDir;
        /// <summary>
        /// Next time the daily pass is due. DailyProcess compares it with the current time and,
        /// after a pass outside safe mode, moves it to tomorrow and writes it back to the settings
        /// file.
        /// </summary>
        private DateTime dailyMaintenance;
        private ML.Svc.IServiceHost host;
        /// <summary>
        /// Wait between passes of Process, built from the settings Interval in minutes. For
        /// example, Interval 15 gives a 15-minute wait before each pass, including the first.
        /// </summary>
        private TimeSpan schedule;
        /// <summary>
        /// Manual-reset event shared by both threads. Once Stop sets it, the Process wait returns
        /// true and both database loops stop at their next check.
        /// </summary>
        private ManualResetEvent stopEvent;
        private VssWriterListener vssWriterListener;
        private Thread workingProcess;
        private Thread dailyProcess;

        CSLocalCache csLocalCache;

        /// <summary>
        /// Maps each plugin instance to the BradaTro3Compliant flag read from its settings entry.
        /// The dictionary is filled only in Start, before the threads begin.
        /// </summary>
        private Dictionary<MSS.IMaintenance, bool> plugins;
        /// <summary>
        /// Period, in passes of Process, for maintaining inactive databases. The pass counter in
        /// Process runs from 0 to this value minus 1.
        /// </summary>
        private int inactiveDBRun;
        /// <summary>
        /// Minutes reported in the safe-mode trace of DailyProcess. Init forces it to at least 1.
        /// </summary>
        private int dailyMaintenanceLoopInterval;

        private bool disposed = false;

        /// <summary>
        /// Console entry point: runs the scheduler without a host, so configuration comes from app
        /// settings and exceptions are only traced. It runs until Enter is pressed, then calls
        /// Stop.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            Scheduler maintenanceScheduler = new Scheduler();
            maintenanceScheduler.Init(null);
            maintenanceScheduler.Start();
            Console.WriteLine("The host application is currently running. Press Enter to exit.");
            Console.ReadLine();
            maintenanceScheduler.Stop();
        }

        #region public implementation
        /// <summary>
        /// stopEvent is created unsignalled here rather than in Start, so Stop can always signal it
        /// even if Start failed early.
        /// </summary>
        public Scheduler()
        {
            host = null;
            stopEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// The finalizer path passes false, so the cache is not disposed from here.
        /// </summary>
        ~Scheduler()
        {
            Dispose(false);
        }

        public string GetPluginName()
        {
            return CATEGORY;
        }

        /// <summary>
        /// With no host, the settings directory comes from the SettingsDir app setting, or else the
        /// application base directory. It always returns true.
        /// </summary>
        public bool Init(ML.Svc.IServiceHost host)
        {
            Trace.WriteLine("Init", CATEGORY);

            this.host = host;

            if (host != null)
            {
                configDir = host.GetConfigDir();
            }
            else
            {
                string configDirOverride = ConfigurationManager.AppSettings["SettingsDir"];
                if (configDirOverride != null)
                {
                    configDir = configDirOverride;
                }
                else
                {
                    configDir = AppDomain.CurrentDomain.BaseDirectory;
                }
            }

            // check for daily maintenance retry interval setting
            int.TryParse(ConfigurationManager.AppSettings["DailyMaintenanceLoopInterval"], out dailyMaintenanceLoopInterval);
            
            // TryParse leaves 0 when the setting is missing or not a number. Any value of 0 or
            // below becomes 5: "abc" or "-2" gives 5, while "10" gives 10 and is traced.
            if (dailyMaintenanceLoopInterval <= 0)
            {
                dailyMaintenanceLoopInterval = 5;
            }
            else
            {
                Trace.WriteLine(string.Format("Daily maintenance loop interval is set to {0} minute(s)", dailyMaintenanceLoopInterval), CATEGORY);
            }

            return true;
        }

        /// <summary>
        /// Returns false and starts no threads if remoting setup, VSS setup or settings reading
        /// fails. A plugin that cannot be loaded only writes a warning, and the remaining plugins
        /// are still loaded.
        /// </summary>
        public bool Start()
        {
            Trace.WriteLine("Start", CATEGORY);

            //configure remoting
            try
            {                
                // Reads remoting settings from this AppDomain's configuration file, with the
                // security flag set to true. A RemotingException aborts the start.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);                
            }
            catch (RemotingException re)
            {
                Trace.WriteLine("Error - Cannot configure remoting: " + re.Message, CATEGORY);

                if (host != null)
                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.InitFailed, re));

                return false;
            }

            // if VSS not disabled, initialize VSS listening
            bool disable = false;
            // A missing or unparsable DisableVSS leaves disable false, so VSS listening is on
            // unless the setting parses as true.
            bool.TryParse(ConfigurationManager.AppSettings["DisableVSS"], out disable);

            if (disable)
            {
                Trace.WriteLine("VSS is not enabled.", CATEGORY);
            }
            else
            {
                try
                {
                    // If the listener cannot be created, Start returns false without logging to
                    // the host.
                    vssWriterListener = new VssWriterListener(CATEGORY, "LANDETRO.MailArchiver.Store");
                }
                catch (Exception e)
                {
                    Trace.WriteLine("error: Cannot initialize VSS - " + e.Message, CATEGORY);
                    return false;
                }
            }

            try
            {
                // The cache is created before the settings are read. GetCSDatabases relies on it,
                // so neither thread may run before this line.
                csLocalCache = new CSLocalCache();
                
                //load settings
                SettingsLoader settings = new SettingsLoader(configDir);
                schedule = TimeSpan.FromMinutes(settings.MaintenanceSettings.Interval);
                inactiveDBRun = settings.MaintenanceSettings.InactiveDBRun;
                dailyMaintenance = settings.MaintenanceSettings.DailyMaintenance;

                //load plugins
                plugins = new Dictionary<MSS.IMaintenance, bool>(settings.MaintenanceSettings.Plugins.Length);

                // Each plugin has its own try block, so a bad assembly path, a missing type or a
                // throwing constructor affects only that entry.
                foreach (MaintenancePlugin plugin in settings.MaintenanceSettings.Plugins)
                {
                    //load assembly
                    try
                    {
                        Assembly assembly = Assembly.LoadFrom(plugin.AssemblyName);
                        Type t = assembly.GetType(plugin.ObjectName);
                        if (t != null)
                        {
                            Trace.WriteLine("Loading maintenance plugin: " + plugin.Description, CATEGORY);

                            // The type must have a constructor that takes the settings directory,
                            // and the instance must implement the maintenance interface, or the
                            // cast throws and the plugin is skipped with a warning.
                            plugins.Add((MSS.IMaintenance)Activator.CreateInstance(t, configDir),
                                plugin.BradaTro3Compliant);

                            Trace.WriteLine("Plugin loaded.", CATEGORY);
                        }
                        else
                        {
                            Trace.WriteLine("warning: Failed to load object " + plugin.ObjectName + " from assembly " + plugin.AssemblyName, CATEGORY);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("warning: Loading plugins failed. - " + e.Message, CATEGORY);
                    }
                }

            }
            catch (MSEx.MaintenanceException me)
            {
                Trace.WriteLine("Error - Cannot read settings: MaintenanceException:" + me.Message, CATEGORY);

                if (host != null)
                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.InitFailed, me));

                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error - Cannot read settings. Format: " + e.Message, CATEGORY);

                if (host != null)
                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.InitFailed, e));

                return false;
            }

            //start the maintenance thread
            Trace.WriteLine("Starting worker thread, interval=" + schedule.TotalSeconds + " seconds, process inactive db every " + inactiveDBRun + " times", CATEGORY);
            // Process waits one full schedule interval before its first pass. The separate daily
            // thread below lets an overdue daily pass start at once instead.
            workingProcess = new Thread(new ThreadStart(Process));
            workingProcess.Name = "Maintenance thread";
            workingProcess.Start();

            Trace.WriteLine("Daily maintenance will run at " + dailyMaintenance.ToString("HH:mm"), CATEGORY);
            Trace.WriteLine("Daily maintenance next schedule is for " + dailyMaintenance.ToString("dd-MMM-yyyy"), CATEGORY);

            //start the daily maintenance thread
            dailyProcess = new Thread(new ThreadStart(StartupDailyProcess));
            dailyProcess.Name = "Daily maintenance thread";
            dailyProcess.Start();
            return true;
        }

        /// <summary>
        /// The VSS listener is stopped first, then both threads get up to 3 seconds each to see
        /// stopEvent. A thread still running after that is aborted. Both thread fields are cleared
        /// afterwards.
        /// </summary>
        public void Stop()
        {
            Trace.WriteLine("Stop", CATEGORY);

            if (vssWriterListener != null)
            {
                vssWriterListener.Stop();
            }

            if (stopEvent != null)
            {
                stopEvent.Set();

                if (workingProcess != null)
                {
                    // maximum wait for 3 seconds
                    if (workingProcess.Join(TimeSpan.FromSeconds(3)))
                    {
                        Trace.WriteLine("Working thread stopped", CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine("Terminating working thread", CATEGORY);
                        workingProcess.Abort();
                    }
                }

                if (dailyProcess != null)
                {
                    // maximum wait for 3 seconds
                    if (dailyProcess.Join(TimeSpan.FromSeconds(3)))
                    {
                        Trace.WriteLine("Daily thread stopped", CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine("Terminating daily thread", CATEGORY);
                        dailyProcess.Abort();
                    }
                }

                workingProcess = null;
                dailyProcess = null;
                Trace.WriteLine("Full stop", CATEGORY);
            }
        }

        /// <summary>
        /// Shared by both threads. It starts true and is only cleared inside GetCSDatabases, so it
        /// reflects the most recent configuration read from either thread.
        /// </summary>
        bool safeMode = true;

        /// <summary>
        /// Guards DailyProcess so the startup thread and the worker thread never run a daily pass
        /// at the same time.
        /// </summary>
        private readonly object dailyLock = new object();

        #endregion

        #region Disposable Implementation
        public void Dispose()
        {
            if (!this.disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// A null lease means remoting never disconnects this object because of lease timeout.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null; // infinite lifetime
        }

        #endregion

        #region private implementation
        
        // gets if the database is active or inactive
        bool IsActiveDB(string guid)
        {
            bool result = false;

            CSDatabases stores = GetCSDatabases();

            for (int i = 0; i < stores.ActiveDatabases.Length; i++)
            {
                if (stores.ActiveDatabases[i].DatabaseGuid.CompareTo(guid) == 0)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Clears safeMode before the read and sets it again only on ConfigurationException. The
        /// result is either the current store or the cache's safe store. Callers check safeMode
        /// right after the call to decide whether to do any work.
        /// </summary>
        private CSDatabases GetCSDatabases()
        {
            try
            {
                safeMode = false;
                // enter a Configuration services context so reads are always successfull and
                // references are properly updated
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    return csLocalCache.Store;
                }
            }
            catch (BradaTro.Exceptions.ConfigurationException ce)
            {
                safeMode = true;
                Trace.WriteLine("warning: GetCSDatabases() - " + ce.Message, CATEGORY);
                return csLocalCache.GetSafeStore();
            }
        }

        /// <summary>
        /// Runs one daily pass at startup so an overdue schedule is handled without waiting for the
        /// first Process tick. Any exception ends this thread after being traced and logged.
        /// </summary>
        private void StartupDailyProcess()
        {
            try
            {
                DailyProcess();
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: DailyProcess failed - " + e.Message, CATEGORY);
                if (host != null)
                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
            }
        }

        /// <summary>
        /// Runs only when the current time has reached dailyMaintenance. Each writable, non-Journal
        /// database is then passed to every compliant plugin. The finally block decides the next
        /// due time even if the loop throws.
        /// </summary>
        private void DailyProcess()
        {
            // Only one daily pass runs at a time; a caller that finds one running returns at once.
            if (!Monitor.TryEnter(dailyLock))
                return;
            try
            {
            DateTime now = DateTime.Now;
            if (now.CompareTo(dailyMaintenance) >= 0)
            {
                try
                {
                    Trace.WriteLine("------------------------------------", CATEGORY);
                    Trace.WriteLine("Daily Processing. Start", CATEGORY);

                    CSDatabases stores = GetCSDatabases();

                    // The loop runs while not in safe mode and stopEvent is unset. The zero
                    // timeout means each check polls without blocking.
                    for (int i = 0; i < stores.Databases.Length && !safeMode && !stopEvent.WaitOne(0, false); i++)
                    {
                        // we need to ignore Journal archive since this is a special database
                        // which contains a journal of transactions (it should not be maintained)
                        if (stores.Databases[i].MessageType.ToString() == "Journal") continue; // BradaTro.CS has no Journal member yet (MessageType, as 001 uses)

                        // we need to ignore readonly databases, daily maintenance does not apply for those
                        if (stores.Databases[i].ReadOnly) continue;

                        // The value is the BradaTro3Compliant flag from settings. Plugins loaded with
                        // false are never invoked here or in Process.
                        foreach (KeyValuePair<MSS.IMaintenance, bool> maintenance in (Dictionary<MSS.IMaintenance, bool>)plugins)
                        {
                            if (maintenance.Value) // only for BradaTro 3 compliant plugins
                            {
                                try
                                {
                                    Trace.WriteLine(string.Format(">DailyProcessing. Maintaining database [{0}] for messages of type {1}", stores.Databases[i].Guid, stores.Databases[i].MessageType.ToString()), CATEGORY);
                                    // When VSS is disabled the state is null. The using statement
                                    // then skips Dispose, and the shutdown check is false.
                                    using (VssWriterListener.VssParticipation vssState = vssWriterListener != null ? vssWriterListener.CheckVssParticipation() : null)
                                    {
                                        if (vssState != null && vssState.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                                        {
                                            Trace.WriteLine("<DailyProcessing is aborted during a VSS operation as shutdown is in progress.", CATEGORY);
                                            // This break leaves only the plugin loop for the
                                            // current database. The outer loop then moves on to
                                            // the next database.
                                            break;
                                        }

                                        maintenance.Key.PerformDailyMaintenance(stores.Databases[i].MessageType, stores.Databases[i].Guid);
                                    }
                                    Trace.WriteLine("<DailyProcessed.", CATEGORY);
                                }
                                catch (MSEx.MaintenanceException e)
                                {
                                    if (host != null)
                                        host.LogException(GetPluginName(), e);

                                    // Walks the InnerException chain. For example, an exception
                                    // wrapping one inner exception yields two message and
                                    // stack-trace pairs, written to both the console and the
                                    // trace.
                                    StringBuilder sb = new StringBuilder();
                                    sb.AppendFormat("Error: DailyProcessing - {0}", e.Message);
                                    sb.AppendLine();

                                    Exception innerEx = e;
                                    while (innerEx != null)
                                    {
                                        sb.AppendFormat("message: {0} ", innerEx.Message);
                                        sb.AppendLine();
                                        sb.AppendFormat("stack trace: {0} ", (innerEx.StackTrace == null? "-none-": innerEx.StackTrace));
                                        sb.AppendLine();

                                        innerEx = innerEx.InnerException;
                                    }

                                    Console.Out.WriteLine(sb.ToString());
                                    Trace.WriteLine(sb.ToString(), CATEGORY);
                                }
                                catch (FileNotFoundException e)
                                {
                                    Trace.WriteLine("Error: DailyProcessing - " + e.Message, CATEGORY);
                                    if (host != null)
                                        host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine("Error: DailyProcessing - " + e.Message, CATEGORY);
                                    if (host != null)
                                        host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
                                }
                            }
                        }
                    }

                    if (safeMode)
                    {
                        Trace.WriteLine("Daily maintenance process was not executed since the Configuration Services are running in safe mode", CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine("DailyProcessing. Complete", CATEGORY);
                    }
                }
                finally
                {
                    // In safe mode dailyMaintenance stays in the past, so the next call of
                    // DailyProcess from Process repeats the pass.
                    if (!safeMode)
                    {
                        // set to 'tomorrow' and write back to the settings file
                        dailyMaintenance = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                            dailyMaintenance.Hour, dailyMaintenance.Minute, dailyMaintenance.Second).AddDays(1);

                        // A fresh SettingsLoader rereads the file before the new schedule is
                        // written, so the file holds the updated daily time.
                        SettingsLoader settings = new SettingsLoader(configDir);
                        settings.DailyMaintenanceSchedule = dailyMaintenance;
                        settings.Write();

                        Trace.WriteLine(string.Format("Daily Maintenance is set to run on {0} at {1}", dailyMaintenance.ToString("dd-MMM-yyyy"), dailyMaintenance.ToString("HH:mm")), CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Since Configuration Services are running in safe mode, daily maintenance was skipped.  It will retry in {0} minute(s).", dailyMaintenanceLoopInterval), CATEGORY);
                    }
                }
            }
            }
            finally
            {
                Monitor.Exit(dailyLock);
            }
        }

        /// <summary>
        /// Loops until stopEvent is set, with one pass per schedule interval. The outer catch keeps
        /// any failure in a pass from ending the thread.
        /// </summary>
        private void Process()
        {
            int run = 0;

            while (!stopEvent.WaitOne(schedule, false))
            {
                try
                {
                    // Daily pass errors are caught here so the regular pass still runs in the same
                    // tick.
                    try //daily process
                    {        
                        DailyProcess();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error: DailyProcess failed - " + e.Message, CATEGORY);
                    }

                    Trace.WriteLine("------------------------------------", CATEGORY);
                    Trace.WriteLine("Processing. Start", CATEGORY);

                    CSDatabases stores = GetCSDatabases();

                    for (int i = 0; i < stores.Databases.Length && !safeMode && !stopEvent.WaitOne(0, false); i++)
                    {

                        // Databases with Visible false get no regular maintenance, but
                        // DailyProcess does not check Visible.
                        if (!stores.Databases[i].Visible)
                            continue;

                        foreach (KeyValuePair<MSS.IMaintenance, bool> maintenance in plugins)
                        {
                            try
                            {
                                if (maintenance.Value)
                                {
                                    // Inactive databases are maintained only when run equals
                                    // inactiveDBRun minus 1. With inactiveDBRun 3, run goes 0, 1,
                                    // 2, so inactive ones are handled on the 3rd, 6th, 9th pass
                                    // and so on. With 1, they are handled on every pass.
                                    bool active = IsActiveDB(stores.Databases[i].Guid);

                                    if (active || run == inactiveDBRun - 1)
                                    {
                                        Trace.WriteLine(string.Format(">Processing. Maintaining {0} database [{1}] for messages of type {2} [{3}]", active?"active":"inactive", stores.Databases[i].Guid, stores.Databases[i].MessageType.ToString(), maintenance.Key.Description), CATEGORY);
                                        using (VssWriterListener.VssParticipation vssState = vssWriterListener != null ? vssWriterListener.CheckVssParticipation() : null)
                                        {
                                            if (vssState != null && vssState.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                                            {
                                                Trace.WriteLine("<Processing is aborted during a VSS operation as shutdown is in progress.", CATEGORY);
                                                break;
                                            }
                                            // Each plugin call has its own try block, so one
                                            // failing plugin or database does not stop the others.
                                            // Errors are traced and logged to the host when there
                                            // is one.
                                            maintenance.Key.PerformMaintenance(stores.Databases[i].MessageType, stores.Databases[i].Guid);
                                        }
                                        Trace.WriteLine("<Processed.", CATEGORY);
                                    }
                                }

                            }
                            catch (MSEx.MaintenanceException e)
                            {
                                Trace.WriteLine("Error: Processing - " + e.Message, CATEGORY);
                                if (host != null)
                                    host.LogException(GetPluginName(), e);
                            }
                            catch (FileNotFoundException e)
                            {
                                Trace.WriteLine("Error: Processing - " + e.Message, CATEGORY);
                                if (host != null)
                                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("Error: Processing - " + e.Message, CATEGORY);
                                if (host != null)
                                    host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
                            }
                        }
                    }

                    // The counter advances on every pass, including passes skipped in safe mode or
                    // cut short by stopEvent, and wraps back to 0 after inactiveDBRun minus 1.
                    run++; run %= inactiveDBRun;

                    if (safeMode)
                    {
                        Trace.WriteLine("Maintenance process was not executed since the Configuration Services are running in safe mode", CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine("Processing. Complete", CATEGORY);
                    }
                }                
                catch (Exception e)
                {
                    Trace.WriteLine("error: Process failed - " + e.Message, CATEGORY);

                    if (host != null)
                        host.LogException(GetPluginName(), new MSEx.MaintenanceException(MSEx.MaintenanceError.MaintenanceFailed, e));
                }
            }
        }

        /// <summary>
        /// Releases the configuration cache only on explicit disposal. With disposing false it does
        /// nothing.
        /// </summary>
        virtual protected void Dispose(bool disposing)
        {
            if (disposing && csLocalCache != null)
            {
                csLocalCache.Dispose();
            }        
        }
        #endregion
    }
}
