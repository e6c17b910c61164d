using System;
using System.Diagnostics;
using System.Threading;
using System.Configuration;
using WELBETRA.Configuration;
using ML.Svc;
using LANDETRO.VSS;
using BradaTro.Utilities;

namespace WELBETRA.Supervisor {
	/// <summary>
	/// Service plug-in that polls folder counts and store setup on a worker thread and drives the
	/// shared Lock accordingly.
	/// </summary>
	public class Monitor: MarshalByRefObject, IServicePlugin {
		private static string CATEGORY = "Supervisor";

		private IServiceHost host;

		private Thread monitorThread;
		private ManualResetEvent monitorMRE;
		private VssWriterListener vssWriterListener;

		private Setup config;
		private Config welbetraConfig;
		private Lock stopLock;
		private string pickupDir;
		private string unclassifiedDir;
		private int monitorInterval;

		public Monitor() {}

		/// <summary>
		/// Core logic of the monitor loop.
		/// </summary>
		private void Process() {
			Trace.WriteLine(">> Starting process", CATEGORY);

			// Once a higher-priority lock is set in a pass, later checks in that pass must not
			// overwrite it.
			bool cleared = false; //prevents setting-removing-setting again.

			//first, when DS is starting up, it will not wait until it finds lock file.
			//second, subsequent instances will wait until (if) this lock file is removed.
			//removal should not happen because if thresholds are not being exceeded,
			//	this process does not touch the lock file at all...
			Trace.WriteLine("Removing lock", CATEGORY);
			// Clears any lock left from a previous run so startup is not blocked.
			stopLock.SetLock(Lock.LockType.None);

			VssWriterListener.Action del = new VssWriterListener.Action(this.SetBackupInProgressLock);
			// Each wait of monitorInterval ms is one poll; the loop ends only when Stop signals
			// the event.
			while (!monitorMRE.WaitOne(monitorInterval, false)) {
				try {
					cleared = false;

					// The delegate sets the backup lock during VSS participation, and the pass
					// still runs inside that scope.
					using(this.vssWriterListener != null ? (IDisposable)this.vssWriterListener.CheckVssParticipation(del) : null) {
						// No stores takes precedence over the folder checks, which only log while
						// it holds.
						if (CheckStores()) { //no need to check anything else
							if (stopLock.CurrentLock != Lock.LockType.NoStores)
								Trace.WriteLine("There are no stores configured.", CATEGORY);

							stopLock.SetLock(Lock.LockType.NoStores);
							cleared = true;
						}

						// Unclassified is checked before Pickup, so it wins when both exceed their
						// thresholds.
						if (config.Configuration.UnclassifiedConfig.UnclassifiedCheck && CheckUnclassified()) {
							if (stopLock.CurrentLock != Lock.LockType.Unclassified)
								Trace.WriteLine("Files in Unclassified folder exceeded " + config.Configuration.UnclassifiedConfig.UnclassifiedThreshold, CATEGORY);

							if (!cleared) //don't allow reset of no-store situation
								stopLock.SetLock(Lock.LockType.Unclassified);

							cleared = true;
						}
                
						if (config.Configuration.PickupConfig.PickupCheck && CheckPickup()) {
							if (stopLock.CurrentLock != Lock.LockType.Pickup)
								Trace.WriteLine("Files in Pickup folder exceeded " + config.Configuration.PickupConfig.PickupThreshold, CATEGORY);

							if (!cleared) //don't allow reset of another lock
								stopLock.SetLock(Lock.LockType.Pickup);

							cleared = true;
						}

						//reset the lock file
						if (!cleared && stopLock.CurrentLock != Lock.LockType.None) {
							Trace.WriteLine("Resources situation is getting back to normal.", CATEGORY);
							stopLock.SetLock(Lock.LockType.None);
						}
					}
				}
				catch (Exception ex) {
					// A failed pass is logged and polling continues on the next interval.
					Trace.WriteLine("warning: Monitor process is interrupted - " + ex.Message, CATEGORY);
				}
			}

			Trace.WriteLine("Setting stop lock", CATEGORY);
			// On exit the ServiceOff lock is written so loading stays paused while the monitor is
			// not running.
			stopLock.SetLock(Lock.LockType.ServiceOff);

			Trace.WriteLine("<< Exit process.", CATEGORY);
		} // Process()

		private void SetBackupInProgressLock() {
			if (this.stopLock.CurrentLock != Lock.LockType.BackupInProgress)
				Trace.WriteLine("A VSS activity is in operation.  Lock will be removed once the operation is over.", CATEGORY);

			this.stopLock.SetLock(Lock.LockType.BackupInProgress);

			//don't do anything else, we have to wait for backup to end
		}

		/// <summary>
		/// returns true if the file count in the folder reached the threshold
		/// </summary>
		/// <returns></returns>
		private bool CheckPickup() {
			return FileEnumerator.CheckMaximumCountReached(pickupDir, "*.*", config.Configuration.PickupConfig.PickupThreshold);
		}

		/// <summary>
		/// returns true if the file count in the folder reached the threshold
		/// </summary>
		/// <returns></returns>
		private bool CheckUnclassified() {
			return FileEnumerator.CheckMaximumCountReached(unclassifiedDir, "*.*", config.Configuration.UnclassifiedConfig.UnclassifiedThreshold);
		}

		/// <summary>
		/// If there are no stores, we do not want to process anything,
		/// prevent other locks from disabling this state.
		/// </summary>
		/// <returns></returns>
		private bool CheckStores() {
			// A null list and an empty list both count as no stores.
			return (welbetraConfig.DatabaseList == null || welbetraConfig.DatabaseList.Length == 0);
		}

		#region IServicePlugin Members

		/// <summary>
		/// Do not allow accidental expiration.
		/// </summary>
		/// <returns>Null (lease is infinite).</returns>
		public override object InitializeLifetimeService() {
			return null;
		}

		public string GetPluginName() {
			return "Threshold monitor";
		}

		public bool Init(IServiceHost host) {
			Trace.WriteLine("Init.", CATEGORY);
			this.host = host;

			//exposes remote object: Monitor
			System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
			
			//needed for Config class
			welbetraConfig = Config.CreateInstance();
			stopLock = Lock.CreateInstance();
			string settingsDir = ConfigurationManager.AppSettings["SettingsDir"].ToString();
			pickupDir = ConfigurationManager.AppSettings["DSTargetDir"].ToString();
			unclassifiedDir = ConfigurationManager.AppSettings["UnclassifiedDir"].ToString();

			//use appdomain's config
			config = new Setup(settingsDir);

			Trace.WriteLine("Thresholds:", CATEGORY);
			Trace.WriteLine(
				" Pickup folder has a threshold of " + config.Configuration.PickupConfig.PickupThreshold.ToString()
				+ " files [" + (config.Configuration.PickupConfig.PickupCheck ? string.Empty : "NOT ")
				+ "ENABLED]", CATEGORY);
			Trace.WriteLine(
				" Unclassified folder has a threshold of " + config.Configuration.UnclassifiedConfig.UnclassifiedThreshold.ToString()
				+ " files [" + (config.Configuration.UnclassifiedConfig.UnclassifiedCheck ? string.Empty : "NOT ")
				+ "ENABLED]", CATEGORY);

			monitorInterval = 0;
			// A missing, unparsable, zero or negative value falls back to 10000 ms, i.e. a 10
			// second poll.
			int.TryParse(ConfigurationManager.AppSettings["MonitorInterval"], out monitorInterval);
			if (monitorInterval <= 0)
				monitorInterval = 10000;

			return true; //all set.
		}

		public bool Start() {
			Trace.WriteLine(">>> Starting monitor plug-in...", CATEGORY);

			try {
				try {
					// A failure here is only logged; vssWriterListener stays null and Process then
					// runs its checks without VSS participation.
					vssWriterListener = new VssWriterListener(CATEGORY, "LANDETRO.MailArchiver.WELBETRA");
				}
				catch (Exception ex) {
					Trace.WriteLine("error: Error initializing VSS Listener - " + ex.Message, CATEGORY);
				}

				this.monitorMRE = new ManualResetEvent(false);

				this.monitorThread = new Thread(new ThreadStart(this.Process));
				this.monitorThread.Name = "Worker thread for monitor";
				this.monitorThread.Start();
			}
			catch (Exception ex) {
				Trace.WriteLine("error: Start failed. - " + ex.Message, CATEGORY);
			}

			return true; // monitor plug-in started
		}

		public void Stop() {
			Trace.WriteLine("<<< Stopping monitor plug-in ...", CATEGORY);

			try {
				this.monitorMRE.Set();
				// Waits up to 10 seconds for the loop to write ServiceOff and return before
				// aborting it.
				if (this.monitorThread != null && !this.monitorThread.Join(TimeSpan.FromSeconds(10))) {
					Trace.WriteLine("error: The processing thread did not stop in timely fashion, aborting...", CATEGORY);
					this.monitorThread.Abort();
				}

				try {
					if (this.vssWriterListener != null)
						this.vssWriterListener.Stop();
				}
				catch (Exception ex) {
					Trace.WriteLine("warning: VSS ended with a warning - " + ex.Message, CATEGORY);
				}
			}
			catch (Exception ex) {
				Trace.WriteLine(string.Format("error: failed to stop processing threads[{0}]", ex.Message), CATEGORY);
				if(this.host!=null)
					this.host.LogException(GetPluginName(), new ApplicationException("Failed to stop processing threads", ex));
			}
			Trace.WriteLine("Stop: <<", CATEGORY);
		}

		#endregion
	} //class Monitor
} //namespace WELBETRA.Supervisor
