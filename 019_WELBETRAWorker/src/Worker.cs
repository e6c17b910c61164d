/*
 * Runs as a service plugin that sorts queued mail envelopes into per-store queues and compresses
 * their sources. Init reads settings, subscribes to configuration events and renames earlier
 * sorted files back. Start builds the Sorter and a background thread running Process, which scans
 * the queue folder in batches, compresses each envelope's source, looks up its date and renames
 * the envelope with a store GUID or a month prefix. Stop signals workerMRE, which every wait in
 * Process watches, and configuration events pause the loop through configChangeMRE.
 */
namespace WELBETRA.Worker {
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Configuration;
	using System.Runtime.Remoting;

	using WELBETRA.Configuration;

	using ML.Svc;
	using System.IO;
	using System.IO.Compression;
	using WELBETRA.Supervisor;
	using BradaTro.Enveloping;
	using BradaTro.Utilities;

	public class Worker : MarshalByRefObject, IServicePlugin	{
		private IServiceHost host;
		private Thread workerThread;

		/// <summary>
		/// Signalled by Stop; each wait in Process includes it, so a stop cuts sleeps short and
		/// ends both loops.
		/// </summary>
		private ManualResetEvent workerMRE;
		/// <summary>
		/// Signalled while configuration updates run; Process polls it before each file and stalls
		/// while it is set.
		/// </summary>
		private ManualResetEvent configChangeMRE;

		// System wide mutex, make sure to use name not taken by any other programs running on same machine.
		private Mutex fileSystemMutex;

		private Sorter sorter;

		// Used to determine the state of the supervisor.
		private Lock stopLock;

		// Reference to the application configuration.
		private Config config;

		// Where are we queueing files for transmission.
		private string queuePath;

		// Interval for waiting while configuration updates are in progress.
		private int sleepShortInterval;

		// Interval between checks of the queue dir.
		private int sleepLongInterval;
		
        // The number of files to sort and compress at any one time.
		private int batchSize;

        /// <summary>
        /// When true the message date chooses both the queue and the month prefix, otherwise the
        /// received date does. It defaults to true when the setting is missing or cannot be parsed.
        /// </summary>
        private bool uploadByMessageDate;

		public Worker() {
			// The mutex is named, so other processes opening the same name share it. It is created
			// unowned and taken only by ResetQueues here.
			fileSystemMutex = new Mutex(false, "WELBETRA_FS_MUTEX");
		}

		/// <summary>
		/// Waits currentInterval between scans, and a timeout means no stop was requested, so a
		/// scan runs. Each scan opens a fresh enumerator, waits out any supervisor lock, then
		/// handles at most batchSize entries.
		/// </summary>
		private void Process() {
			Trace.WriteLine(">> Starting process", Globals.CATEGORY);

			// Interval between scans of the queue dir.
			int currentInterval = sleepLongInterval;
			string currentFileName = string.Empty;
			string prefix = string.Empty;
			bool compressed = false;

			while (WaitHandle.WaitAny(new WaitHandle[] { workerMRE }, currentInterval, false) == WaitHandle.WaitTimeout) {
				try{
					// Enumerate the envelopes to be compressed and sorted.
					using (FileEnumerator enumerator = new FileEnumerator(queuePath, "*.envelope")) {
						// Rechecks the supervisor lock once a minute and leaves at once when a
						// stop is signalled.
						while ((stopLock.CurrentLock > Lock.LockType.None) && (WaitHandle.WaitAny(new WaitHandle[] { workerMRE }, TimeSpan.FromMinutes(1), false) == WaitHandle.WaitTimeout)) {
							Trace.WriteLine("Process is put to sleep as there is a lock [" + stopLock.CurrentLock + "]", Globals.CATEGORY);
						}

						int counter = 0;
						// Directories and skipped envelopes count towards the batch as well.
						while (counter < batchSize && WaitHandle.WaitAny(new WaitHandle[] { workerMRE }, 0, false) == WaitHandle.WaitTimeout) {
							// Wait while configuration updates are in progress.
							while ((WaitHandle.WaitAny(new WaitHandle[] { configChangeMRE }, 0, false) != WaitHandle.WaitTimeout) &&
								(WaitHandle.WaitAny(new WaitHandle[] { workerMRE }, 0, false) == WaitHandle.WaitTimeout)) {
								WaitHandle.WaitAny(new WaitHandle[] { workerMRE }, sleepShortInterval, false);
							}

							FileEnumerator.WIN32_FIND_DATA entry = enumerator.GetSystemEntry();

							// An empty name means the enumerator has no more entries, so the batch
							// ends early.
							if (string.IsNullOrEmpty(entry.cFileName)) {
								break;
							}

							// skip directories, process just files.
							if ((entry.dwFileAttributes & FileAttributes.Directory) == 0) {
								currentFileName = Path.Combine(queuePath, entry.cFileName);

								Envelope evn = Envelope.Load(currentFileName);
								// Compression is skipped when the envelope is already marked
								// compressed or an .emc file already exists, so a retried file is
								// not compressed twice. An envelope that cannot be loaded is
								// skipped, so the files behind it are still handled; so is one
								// whose source cannot be compressed, which is left as it is for
								// a later scan.
								if (evn == null) {
									Trace.WriteLine(entry.cFileName + " could not be loaded and is skipped.", Globals.CATEGORY);
									++counter;
									enumerator.MoveNext();
									continue;
								}
								// The .emc name is derived from the source file, so a source x.eml
								// in the queue folder is compressed to x.emc.
								if (evn != null && evn.Source.Compressed == false && File.Exists(Path.ChangeExtension(Path.Combine(queuePath, evn.Source.File), "emc")) == false) {
									//  Compress the file.
									compressed = Compressor.Compress(Path.Combine(queuePath, evn.Source.File));
									if (compressed == false ) {
										Trace.WriteLine(evn.Source.File + " has not been compressed.", Globals.CATEGORY);
										++counter;
										enumerator.MoveNext();
										continue;
									}
								}

                                int queueNo = -3;
                                if (uploadByMessageDate)
                                {
                                    queueNo = sorter.GetQueue(evn.Header.MessageDate);
                                }
                                else
                                {
                                    queueNo = sorter.GetQueue(evn.Header.ReceivedDate);
                                }
                                
								Guid storeGuid;
								string queueName = "_";

								// Negative numbers come from GetQueue: -1 means no table, -2 an
								// unreadable number and -3 no matching range. All three are
								// handled alike.
								switch (queueNo) {
									// undefined queue, prefix the files with the month of the message.
									case -3:
									case -2:
									case -1:
                                        string dateFolder;
                                        if (uploadByMessageDate)
                                        {
                                            dateFolder = evn.Header.MessageDate.ToString("yyyyMM");
                                        }
                                        else
                                        {
                                            dateFolder = evn.Header.ReceivedDate.ToString("yyyyMM");
                                        }
                                       
                                        // The prefix is the year and month as six digits, so with
                                        // queue -3 an envelope x.envelope ends up as that prefix
                                        // followed by x.envelope.-3.
                                        prefix = dateFolder;
									
										// The check looks for the prefixed names the envelope and
										// .eml file are moved to below.
										if (File.Exists(Path.Combine(queuePath, prefix + Path.GetFileName(Path.ChangeExtension(currentFileName, "envelope." + queueNo)))) ||
											File.Exists(Path.Combine(queuePath, prefix + Path.GetFileName(Path.ChangeExtension(currentFileName, "eml"))))) {
											// Appending a new GUID keeps the moved names from
											// clashing with files already sorted under the same
											// month.
											prefix += Guid.NewGuid();
										}

										if (evn.Body.Type != BodyType.Empty) {
											evn.Body.File = prefix + evn.Body.File;
										}
										// The source and body references are rewritten and saved
										// before the moves below, so the envelope points at the
										// names those moves create.
										evn.Source.File = prefix + evn.Source.File;

										Envelope.Save(currentFileName, evn);

										break;

									default:
										storeGuid = sorter.GetStoreGuid(queueNo);
										queueName = storeGuid.ToString();

										break;
								}

								Trace.WriteLine("Message " + entry.cFileName + " is assigned queue " + queueNo + "[" + queueName +"]", Globals.CATEGORY);

								if (queueNo >= 0 ) {
									// For example x.envelope becomes x.envelope.<store guid>,
									// while its body and source files keep their names.
									File.Move(currentFileName, Path.ChangeExtension(currentFileName, "envelope." + queueName));
								}
								else {
									// The body, .eml and .emc names are derived from the
									// envelope's own file name, not from the references stored
									// inside it.
									string dir = Path.GetDirectoryName(currentFileName);
									string bodyFile = Path.ChangeExtension(currentFileName, "body");
									string envelope = Path.ChangeExtension(currentFileName, "eml");
									string compressedEnvelope = Path.ChangeExtension(currentFileName, "emc");
									string newQueue = Path.ChangeExtension(currentFileName, "envelope." + queueNo);

									// The files are moved in this order: envelope first, then
									// body, .eml and .emc. A move that throws leaves the
									// earlier ones done.
									File.Move(currentFileName, Path.Combine(dir, prefix + Path.GetFileName(newQueue)));

									if (evn.Body.Type != BodyType.Empty) {
										File.Move(bodyFile, Path.Combine(dir, prefix + Path.GetFileName(bodyFile)));
									}

									File.Move(envelope, Path.Combine(dir, prefix + Path.GetFileName(envelope)));
									File.Move(compressedEnvelope, Path.Combine(dir, prefix + Path.GetFileName(compressedEnvelope)));
								}

								evn = null;
							}

							++counter;
							enumerator.MoveNext();
						}
					}
				}
				catch(Exception e){
					// Only this scan is abandoned; files left unhandled are picked up after the
					// next interval.
					Trace.WriteLine("warning: Process() - " + e.Message, Globals.CATEGORY);
				}
			}

			Trace.WriteLine("<<Exit process", Globals.CATEGORY);
		}

		/// <summary>
		/// Strips the queue suffix from each sorted envelope, so Process sees it again as a plain
		/// .envelope and sorts it against the current table. For example x.envelope.&lt;guid&gt;
		/// becomes x.envelope, and a month-prefixed x.envelope.-3 keeps its prefix but loses .-3.
		/// The named mutex is held throughout and released even when enumeration throws.
		/// </summary>
		private void ResetQueues() {

			Trace.WriteLine("Resetting queue for queued messages.  This may take some time to complete.", Globals.CATEGORY);
			Trace.WriteLine("Reset queues is acquiring lock...", Globals.CATEGORY);
			fileSystemMutex.WaitOne();
			Trace.WriteLine("Reset queues given lock.", Globals.CATEGORY);

			try {
				using (FileEnumerator enumerator = new FileEnumerator(queuePath, "*.envelope.*")) 	{
					string entryName = string.Empty;

					for (FileEnumerator.WIN32_FIND_DATA entry = enumerator.GetSystemEntry(); string.IsNullOrEmpty(entry.cFileName) == false;
						enumerator.MoveNext(), entry = enumerator.GetSystemEntry()) {

						// skip directories, process just files.
						if ((entry.dwFileAttributes & FileAttributes.Directory) == 0) {

							try {
								entryName = Path.Combine(queuePath, entry.cFileName);
								// Names already ending in .envelope are left alone, since removing
								// their extension would drop the .envelope part.
								if (entryName.EndsWith(".envelope", StringComparison.CurrentCultureIgnoreCase) == false) {
									File.Move(entryName, Path.Combine(queuePath, Path.GetFileNameWithoutExtension(entryName)));
								}
							}
							catch(IOException e) {
								// A failed move, such as one onto a name that already exists, is
								// logged and the scan continues with the next file.
								Trace.WriteLine(string.Format("warning: ResetQueues() processing file {0} - {1}", entryName, e.Message), Globals.CATEGORY);
							}
						}
					}
				}
			}
			finally {
				fileSystemMutex.ReleaseMutex();
				Trace.WriteLine("Reset queues released lock.", Globals.CATEGORY);
			}
		}

		#region Event handlers
		/// <summary>
		/// configChangeMRE is set first, so Process stalls before the queue table and file names
		/// change, and it is cleared only once both are rebuilt.
		/// </summary>
		private void Event_config_SettingChangedEventHandler(object sender, EventArgs e) {

			configChangeMRE.Set();
			
			// Skip validation in Config while the queue table is updated.
			config.Reset = true;
			sorter.ResetQueues();
			ResetQueues();
			configChangeMRE.Reset();
			config.Reset = false;

		}

		/// <summary>
		/// A true state pauses Process and rebuilds the table and file names, while a false state
		/// only resumes, so Process stays paused between the two events.
		/// </summary>
		private void Event_config_UpdatesInProgressEventHandler(object sender, UpdatesEventArgs e) {
			if (e.State) {
				Trace.WriteLine("Compression and sorting processes are suspended due to configuration updates.", Globals.CATEGORY);
				configChangeMRE.Set();

				// Skip validation in Config while the queue table is updated.
				config.Reset = true;
				sorter.ResetQueues();
				ResetQueues();
			}
			else {
				Trace.WriteLine("Compression and sorting processes are resumed.", Globals.CATEGORY);
				configChangeMRE.Reset();

				config.Reset = false;
			}
		}
		#endregion

		#region IMarshalByRefObject
		public override object InitializeLifetimeService() {
			// Returning null gives the object an unlimited remoting lifetime, so lease expiry
			// never disconnects its proxy.
			return null;
		}
		#endregion

		#region IServicePlugin
		public string GetPluginName() {
			return "Sorting and Compression";
		}

		/// <summary>
		/// Must run before Start, because it sets queuePath, config, the event handlers,
		/// configChangeMRE, stopLock and the intervals that Process relies on. It always returns
		/// true.
		/// </summary>
		public bool Init(IServiceHost host){

			Trace.WriteLine("Init. WELBETRA.Worker", Globals.CATEGORY);

			this.host = host;

			queuePath = ConfigurationManager.AppSettings["EnvelopeTargetDir"].ToString();
            
            if (!bool.TryParse(ConfigurationManager.AppSettings["UploadByMessageDate"], out uploadByMessageDate))
            {
                uploadByMessageDate = true;
            }

			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);

			config = Config.CreateInstance();
			config.SettingsChangedEventHandler += new EventHandler(Event_config_SettingChangedEventHandler);
			config.UpdatesInProgressEventHandler += new Config.UpdatesEventHandler(Event_config_UpdatesInProgressEventHandler);

			// Runs before the first scan, so files left sorted by an earlier run are sorted again
			// against the current configuration.
			ResetQueues();

			configChangeMRE = new ManualResetEvent(false);

			stopLock = Lock.CreateInstance();

			// Intervals are in milliseconds. A missing, unparsable or non-positive value falls
			// back to 30000 here, to 5000 for the short interval and to 300 files per batch.
			if (int.TryParse(ConfigurationManager.AppSettings["WorkerLogInterval"], out sleepLongInterval) == false) {
				sleepLongInterval = 30000;
			}
			if (sleepLongInterval < 1) {
				sleepLongInterval = 30000;
			}

			if (int.TryParse(ConfigurationManager.AppSettings["WorkerShortInterval"], out sleepShortInterval) == false) {
				sleepShortInterval = 5000;
			}
			if (sleepShortInterval < 1) {
				sleepShortInterval = 5000;
			}

			if (int.TryParse(ConfigurationManager.AppSettings["BatchSize"], out batchSize) == false) {
				batchSize = 300;
			}
			if (batchSize < 1) {
				batchSize = 300;
			}

			Trace.WriteLine("Settings: ", Globals.CATEGORY);
			// Integer division shows whole seconds, so 1500 ms logs as 1s.
			Trace.WriteLine(string.Format(" Long sleep time: {0}s", (sleepLongInterval / 1000)), Globals.CATEGORY);
			Trace.WriteLine(string.Format(" Short sleep time: {0}s", (sleepShortInterval / 1000)), Globals.CATEGORY);
			Trace.WriteLine(" Transfer batch size: " + batchSize, Globals.CATEGORY);

			Trace.WriteLine("Init complete.", Globals.CATEGORY);

			return true;
		}

		public bool Start() {
			Trace.WriteLine(">>> Starting sorter and compressor plug-in...", Globals.CATEGORY);

			// Building the Sorter here loads the queue table before the thread starts.
			sorter = new Sorter();

			try {
				  workerMRE = new ManualResetEvent(false);
				  workerThread = new Thread(new ThreadStart(this.Process));
				  workerThread.Name = "Worker thread for sorting and compression";
				  workerThread.Start();
			}
			catch (Exception e){
				Trace.WriteLine("error: Start failed. - " + e.Message, Globals.CATEGORY);
			}

			// Returns true even if starting the thread failed; the failure is only traced.
			return true;
		}
		/// <summary>
		/// Signals workerMRE, gives the thread ten seconds to leave Process, then aborts it.
		/// Failures are traced and reported to the host when one was given to Init.
		/// </summary>
		public void Stop() {

			Trace.WriteLine("<<< Stopping sorter and compressor plug-in ...", Globals.CATEGORY);

			try {
				workerMRE.Set();
				if (workerThread != null && workerThread.Join(TimeSpan.FromSeconds(10)) == false) {
					Trace.WriteLine("error: The processing thread did not stop in timely fashion, aborting...", Globals.CATEGORY);
					workerThread.Abort();
				}
			}
			catch (Exception e) {
				Trace.WriteLine(string.Format("error: failed to stop processing threads[{0}]", e.Message), Globals.CATEGORY);
				if (host != null) {
					host.LogException(this.GetPluginName(), new ApplicationException("Failed to stop processing threads", e));
				}
			}

			Trace.WriteLine("Stop: <<", Globals.CATEGORY);
		}
		#endregion
	}
}
