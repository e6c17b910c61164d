using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Security.Permissions;
using System.Timers;
using System.Threading;
using System.Collections;
using System.Runtime.Remoting;
using BradaTro.Ada.Security;

using BradaTro.CS;
using ML.Svc;
using BradaTro.Exceptions;
using ML.NS;
using BradaTro.Licensing;

namespace BradaTro.PoolBuilder
{
	/// <summary>
	/// Hosted as a remoting-visible plugin; the timer thread calls Process, which reads the pool
	/// settings, reminds the admin five days ahead, tests the next database and swaps it into the
	/// store when the swap date has been reached.
	/// </summary>
	public class PoolScheduler : MarshalByRefObject, IServicePlugin
	{
		const string CATEGORY = "PoolBuilder";
		const string timerSettings = "PSettings.xml";

		CSLocalCache csCoordinator = null;
		CSDatabases csDatabases = null;
		CSDbPool csDbPool = null;
        RCInformation licInfo = null;
		bool isExpired = false;
		CSSearch csSearch = null;

		IServiceHost svcHost  = null;

		string configDir = null; 

		/// <summary>
		/// Poola m entry point
		/// </summary>

		public PoolScheduler()
		{
		}

		/// <summary>
		/// Initialize the plugin Remoting Service
		/// </summary>

		[SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
		public override Object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never expires this object, so the
			// host can keep calling it for the life of the process.
			return null;
		}

		// Plugin Interface

		/// <summary>
		/// Provide a service host that the plugin will automatically
		/// use to log notable events.
		/// </summary>
		/// <param name="host">An instance of a service host the plugin 
		/// that the service may use</param>
		/// <returns>true if the init completed successfully</returns>
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Initialising Pool Builder Service Plugin " + host,CATEGORY);

			try
			{				
				//Store the svcHost
				svcHost = host;

                //Enable the remoting from the configuration file
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,true);

                //Store the settings directory from the hosts config
                configDir = svcHost.GetConfigDir();

			}
			catch (Exception e)
			{
				Trace.WriteLine("Error-Initialize Components. Cannot initialize pool: " + e.Message,CATEGORY);

				// The host may be null here, since this path runs before or after it is stored,
				// and it is checked before the failure is logged.
				if(host != null)
					host.LogException(GetPluginName(), new BradaTro.Exceptions.PoolExceptions(PoolError.InitFailed, e));
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Top-level service start, do whatever is best to start the plugin
		/// here.
		/// </summary>
		/// <returns>true if the plugin started ok</returns>
		public bool Start()
		{
			try
			{
				//Get the settings store instance and load the current cs settings
				Trace.WriteLine("Loading CS Settings from local cache >> ",CATEGORY);        
                // Settings are read again from the cache on every tick in LoadStoreSettings, so
                // this only sets up the source object.
                csCoordinator = new CSLocalCache();

                //Get license info
                licInfo = RCInformation.CreateInstance();
                // Reset so the expiry warning in OnTimedEvent is traced once after each start, not
                // on every tick.
                isExpired = false;

				Trace.WriteLine("Pool Builder Started ",CATEGORY);	
				// SetTimer reads a file and may throw; running it on its own thread keeps Start
				// from blocking, and any exception there is not caught by this method.
				Thread pThread = new Thread(new ThreadStart(SetTimer));
				try
				{
					pThread.Start();
					Trace.WriteLine("Process Thread started successfully ", CATEGORY);
				}
				catch(ThreadStateException)
				{
					Trace.WriteLine("Error: ThreadStateException ", CATEGORY);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Error-Start: " + e.Message,CATEGORY);
				if(svcHost != null)
					svcHost.LogException(GetPluginName(), new BradaTro.Exceptions.PoolExceptions(PoolError.SettingsLoadFailed, e));
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Service top-level. Perhaps the service has been asked to shut down
		/// or has elected to shut down because something scarely bad 
		/// has happened? Don't go into this function waiting
		/// for any significant amount of time to pass. It's here to kill threads,
		/// not to finish up work which might take too long. Kill down threads
		/// here, shutdown your helper processes, whatever is drastically
		/// needed to shut your service down. It's always better to stop()
		/// quickly and cleanly than to have to be terminated due to
		/// holding up the service host for too long waiting for the plugin
		/// to respond.
		/// </summary>

		public void Stop()
		{
			Trace.WriteLine("Pool Builder Plugin stopped ",CATEGORY);
				
		}


		/// <summary>
		/// Return the unique name of the service plugin.
		/// </summary>

		public string GetPluginName()
		{
			return (CATEGORY);
		}

		//Implementation

		private void SetTimer()
		{
            XmlDocument doc = new XmlDocument();
			string strInterval;
			//The default value of the interval is one min
			double intervalTime = 1000 * 60;
			// With no settings file the interval stays at one minute; with a bad Interval value
			// the conversion fails and the default is kept too.
			if(File.Exists(Path.Combine(configDir, timerSettings)))
			{
				doc.Load(Path.Combine(configDir, timerSettings));

				// A file that lacks a Settings element or an Interval attribute throws here,
				// outside the try, and the timer is never created.
				strInterval = doc.GetElementsByTagName("Settings").Item(0).Attributes["Interval"].Value;
				try
				{
					// Interval is in minutes; for example "30" gives 30 * 1000 * 60 = 1,800,000
					// ms.
					intervalTime = Convert.ToDouble(strInterval) * 1000 * 60;

				}
				catch(Exception ex)
				{
					Trace.WriteLine("Not a valid time interval " + ex.Message,CATEGORY);
				}				
			}

			// The timer is held only by this local, and its Elapsed handler runs on thread-pool
			// threads, so ticks can overlap if Process runs longer than the interval.
			System.Timers.Timer myTimer = new System.Timers.Timer();
			// Add a handler if it aint there
			myTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
			// Set the Interval to some time.
			myTimer.Interval = intervalTime;
			// Enabled like the Interz'
			myTimer.Enabled = true;

		}

		/// <summary>
		/// Returns true when the stored settings could not be deserialized and the safe defaults
		/// were loaded instead; Process then must not swap.
		/// </summary>
		private bool LoadStoreSettings()
		{
			bool unsafeMode = false;

			using (AdaCallContext ctx = AdaCallContext.Enter(false))
			{
				try
				{
					csDatabases = csCoordinator.Store;
					csDbPool = csCoordinator.PoolConnections;
					csSearch = csCoordinator.Search;

					Trace.WriteLine("CS Settings loaded successfully ",CATEGORY);	
				}
				catch (BradaTro.Exceptions.ConfigurationException e)
				{
					// We're here because the XML settings files for the three
					// objects has been damaged and therefore causes a deserialization
					// problem. We are trying to recover from this error. In this
					// case, we pull back the settings in safe mode, and return
					// the default settings. These settings REMOVE all
					// features and actually make the system non-functional
					// until you set things right.

					unsafeMode = true;
					csDatabases = csCoordinator.GetSafeStore();
					csDbPool = csCoordinator.GetSafePool();
					csSearch = csCoordinator.GetSafeSearch();
					Trace.WriteLine("Warning: CS Settings loaded in safe mode: "
						+ e.Message,CATEGORY);
				}
			}
			return unsafeMode;
		}

		/// <summary>
		/// Every exception is caught and traced, so one failed tick never stops later ticks.
		/// </summary>
		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			try
			{
                if (licInfo.SoftwareMode != LicensingMode.Expired)
				{
					Process();                    
				}
				else
				{
				    if (!isExpired)
				    {                        
                        Trace.WriteLine("MailArchiver is expired: no database swaps will take place ", CATEGORY);
					    isExpired = true;
				    }
				}
			}
			catch(Exception x)
			{
				Trace.WriteLine("Error: OnTimedEvent: " + x.Message,CATEGORY);
			}
			
		}

		/// <summary>
		/// Performs the swap of databases and sets the next schedule
		/// according to the values from the cs xml settings
		/// </summary>
		public void Process()
		{
			// Reused twice: first to build the new store database list, then cleared and reused
			// for the remaining pool databases.
			ArrayList arrList = new ArrayList(); 

			try 
			{
				//Get our settings from the cs cache				
				bool unsafeMode = LoadStoreSettings();

				// Enabled is stored as a string, so Convert.ToBoolean throws on anything other
				// than "true" or "false" and the tick ends in the catch below.
				if(Convert.ToBoolean(csDbPool.Enabled) && csDbPool.Databases.Length > 0)
				{

					//If the schedudle is active exam if the next swap date is 5 days before last date of the current db
					// and in this case, send an email to the admin notifying about the amount of space left in the current db
					string strDate = Convert.ToDateTime(csDbPool.NextSwapDate).AddDays(-5).ToString("yyyy-MM-dd HH:mm");

					//Try to send an email if the current db is nearly full, before the swap. Only if the top prority
					//is 1 and that is the one which will get swapped.
					for(int x=0; x< csDbPool.Databases.Length; x++)
					{
						// Only the priority 1 entry is acted on; the loop ends at it with break
						// whether or not a swap takes place.
						if(csDbPool.Databases[x].Priority == 1)
						{
					
                            //Compare the + 5 days date with now
                            if (Convert.ToDateTime(strDate).CompareTo(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"))) == 0)
							{
                                // The reminder compares times to the minute, so it fires only on a
                                // tick that falls in that exact minute; with a tick longer than
                                // one minute it can be missed.
                                if(!TestConnection(x))
                                    break;

								SendEmail(csCoordinator.Other.AdminEmail.ToString(), "poolreminder", "", 
									csDbPool.Databases[x].DatabaseName + 
									"_" + Convert.ToDateTime(csDbPool.NextSwapDate).Month.ToString().PadLeft(2, '0') +
									Convert.ToDateTime(csDbPool.NextSwapDate).Year.ToString());
								break;
							}
						
							// Swap only once the swap time has passed and the settings are not in
							// safe mode. TestConnection runs last because of short-circuit
							// evaluation, and on failure it disables the pool.
							if(Convert.ToDateTime(csDbPool.NextSwapDate).CompareTo(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"))) > 0 || unsafeMode || !TestConnection(x))
								break;

                            //Load the current databases
                            foreach(Database db in csDatabases.Databases)
	                            arrList.Add(db);

							//Add the newly created database to the database array
							Database newDb = new Database();
							newDb.ConfigArchive = csDbPool.Databases[x].ConfigArchive;
							newDb.ConfigBrowse = csDbPool.Databases[x].ConfigBrowse;
							// The name gets a MMyyyy suffix from today, for example "Archive" in
							// March 2024 becomes "Archive_032024"; the reminder builds the same
							// suffix from the swap date instead.
							newDb.DatabaseName = csDbPool.Databases[x].DatabaseName + "_" + DateTime.Today.Month.ToString().PadLeft(2, '0') + DateTime.Now.Year.ToString();
							newDb.DatabaseType = csDbPool.Databases[x].DatabaseType;
							newDb.Visible = csDbPool.Databases[x].Visible;

							// The store entry keeps the pool entry's Guid, which is what the
							// active database and index records below are matched on.
							newDb.Guid = csDbPool.Databases[x].Guid;

							newDb.MessageType = csDbPool.Databases[x].MessageType;
							newDb.MetaEngine = csDbPool.Databases[x].MetaEngine;
							newDb.Description = csDbPool.Databases[x].Description;
							newDb.ReadOnly = csDbPool.Databases[x].ReadOnly;
							newDb.Retention = csDbPool.Databases[x].Retention;
							arrList.Add(newDb);

	                        Database[] allDatabases = new Database[arrList.Count];
							arrList.CopyTo(allDatabases);
							csDatabases.Databases = allDatabases;

							//Update active databases
							bool addNew =false; 
							// Each message type has at most one active database here: an existing
							// entry for the type is pointed at the new Guid, otherwise a new entry
							// is appended.
							for(int i=0; i< csDatabases.ActiveDatabases.Length; i++)
							{
								if(csDatabases.ActiveDatabases[i].MessageType.CompareTo(csDbPool.Databases[x].MessageType) == 0)
								{
									csDatabases.ActiveDatabases[i].DatabaseGuid = csDbPool.Databases[x].Guid;
									addNew=true; 
									break;
								}
							}

							if(!addNew)
							{
								ArrayList arrListDbs = new ArrayList();
								//Load the current active databases
								foreach(ActiveDatabase d in csDatabases.ActiveDatabases)
									arrListDbs.Add(d);

								ActiveDatabase newActiveDb = new ActiveDatabase();
								newActiveDb.DatabaseGuid = csDbPool.Databases[x].Guid;
								newActiveDb.MessageType = csDbPool.Databases[x].MessageType;
								arrListDbs.Add(newActiveDb);

								ActiveDatabase[] activeDbs = new ActiveDatabase[arrListDbs.Count];
								arrListDbs.CopyTo(activeDbs);
								csDatabases.ActiveDatabases = activeDbs;
							}
										
							//Update databases used in pool
	                        arrList.Clear();	                        
	                        foreach(PoolDatabase pDb in csDbPool.Databases)
	                        {
		                        // The swapped entry is dropped and every other entry moves up one,
		                        // so the priority 2 entry becomes the next priority 1.
		                        if(pDb.Priority != 1)
		                        {
			                        pDb.Priority = pDb.Priority - 1;
			                        arrList.Add(pDb);
		                        }
	                        }

	                        PoolDatabase[] poolDbs = new PoolDatabase[arrList.Count];
	                        arrList.CopyTo(poolDbs);

							//Update index information
							ArrayList arrIndexList = new ArrayList();
							IndexData archivedIndex = new IndexData();

							// The index for the swapped database moves from the pool to search
							// data; with no match, a new empty IndexData is added instead.
							foreach(IndexData myIndex in csDbPool.Indexes)
							{
								if(!myIndex.DatabaseId.Equals(csDbPool.Databases[x].Guid, StringComparison.InvariantCultureIgnoreCase))
								{
									arrIndexList.Add(myIndex);
								}
								else
								{
									archivedIndex = myIndex;
								}
							}								
							
							archivedIndex.Active = true;
							csDbPool.Databases = poolDbs;

							string nextSwap = csDbPool.NextSwapDate;
							// Day 1 and the schedule's month step are fixed here, so swaps fall on
							// the first of the month. The "yyy" year format writes at least three
							// digits, so four-digit years come out unchanged.
							string newNextSwap = GetNextSwapDate(Convert.ToDateTime(nextSwap), 1, Convert.ToInt32(csDbPool.Schedule.Month)).ToString("yyy-MM-dd HH\\:mm");

							// The pool is disabled once it is empty, and the next swap date is
							// left unchanged.
							if(csDbPool.Databases.Length == 0)
							{
								csDbPool.Enabled="false";
							}
							else
							{
								csDbPool.NextSwapDate = newNextSwap;
							}						

							//copy array list to back to pool indexes
							IndexData[] poolIndexes = new IndexData[arrIndexList.Count];
							arrIndexList.CopyTo(poolIndexes);
							csDbPool.Indexes = poolIndexes;								                     
							csSearch.DBData.Add(archivedIndex);

							//Store the updated setting back to the cs store
							csCoordinator.Store = csDatabases;
							csCoordinator.Search = csSearch;
							csCoordinator.PoolConnections = csDbPool;

							if(csDbPool.Databases.Length == 0)
							{
								SendEmail(csCoordinator.Other.AdminEmail.ToString(), "nopooldb", newDb.DatabaseName, "");
								Trace.WriteLine("Swap performed. No more pool databases available; schedule set to inactive",CATEGORY);
								break;
							}
							else
							{
								//Try to send an email about the swap
								SendEmail(csCoordinator.Other.AdminEmail.ToString(), "swapsuccessful", newDb.DatabaseName, "");
								Trace.WriteLine("Schdeule Active and next swap date set to "  + newNextSwap,CATEGORY);								
							}
							break;
						}
					}

					if(unsafeMode)
					{
						Trace.WriteLine("Settings loaded in safe mode - skipping processing",CATEGORY);
					}
				}
			} 
			catch(Exception ex) 
			{
				Trace.WriteLine("Error-Process: " + ex.Message,CATEGORY);
				if(svcHost != null)
					svcHost.LogException(GetPluginName(), new BradaTro.Exceptions.PoolExceptions(PoolError.PoolFailed, ex));
			}
		}

		/// <summary>
		/// Tests database connectivity prior to the swap
		/// </summary>
		public bool TestConnection(int currentDatabase)
		{
			// All three checks must pass. Any failure emails the admin and disables the pool, and
			// this persists the setting straight away.
			bool boolArchiving = false;
			bool boolBrowsing = false;
			bool correctVersion= false;
			string schemaVersion = string.Empty;
			
			DatabaseType currentDBType = csDbPool.Databases[currentDatabase].DatabaseType; //get the type of the database
			XmlElement archiveXml = csDbPool.Databases[currentDatabase].ConfigArchive; //get the archving information installed
			XmlElement browseXml = csDbPool.Databases[currentDatabase].ConfigBrowse; //get the browsing information installed

			//Convert our xml elements into strings...
			string archiveConfig=string.Empty; //actually the full database connection sys string
			string browseConfig=string.Empty; //actually the full database connection sys string

			// Both config elements are used without a null check, so a missing ConfigArchive or
			// ConfigBrowse throws to the caller's catch.
			archiveConfig = archiveXml.OuterXml;
			browseConfig = browseXml.OuterXml;	

			BradaTro.Store.Management storeManagementObj = BradaTro.Store.Management.CreateInstance();

			global::Store.Management.SchemaDetails schemaDetails = new global::Store.Management.SchemaDetails();
			// The two MessageType enums number their members differently (Audit is 2 in CS, 3 here), so
			// the value is carried over by name.
			schemaDetails.MsgType  = (global::Store.Management.MessageType)Enum.Parse(typeof(global::Store.Management.MessageType), csDbPool.Databases[currentDatabase].MessageType.ToString());

			//switch the database type
			switch(csDbPool.Databases[currentDatabase].DatabaseType) 
			{
				case BradaTro.CS.DatabaseType.MsSql:
					schemaDetails.DbType = global::Store.Management.DatabaseType.MsSql;
					break;
				case BradaTro.CS.DatabaseType.MySql:
					schemaDetails.DbType = global::Store.Management.DatabaseType.MySql;
					break;
				// Oracle, PostgreSQL and Vistadb exist in neither DatabaseType enum; the store types
				// both enums do carry (Firebird, file system) are passed on instead.
				case BradaTro.CS.DatabaseType.FireBird:
					schemaDetails.DbType = global::Store.Management.DatabaseType.FireBird;
					break;
				case BradaTro.CS.DatabaseType.Access:
					schemaDetails.DbType = global::Store.Management.DatabaseType.Access;
					break;
				case BradaTro.CS.DatabaseType.FS:
					schemaDetails.DbType = global::Store.Management.DatabaseType.FS;
					break;
			}
			//switch the metaengine type
			switch(csDbPool.Databases[currentDatabase].MetaEngine) 
			{
				case BradaTro.CS.MetaDbEngine.MsSql:
					schemaDetails.MetaEngine = global::Store.Management.DatabaseType.MsSql;
					break;
				// MetaDbEngine has no MySQL member; its Firebird engine is passed on.
				case BradaTro.CS.MetaDbEngine.FireBird:
					schemaDetails.MetaEngine = global::Store.Management.DatabaseType.FireBird;
					break;
				// An entry with no meta engine is tested as MSAccess; other unmatched values leave
				// the defaults of SchemaDetails.
				case BradaTro.CS.MetaDbEngine.None:
					schemaDetails.MetaEngine = global::Store.Management.DatabaseType.Access;
					break;
			}

			Trace.WriteLine(string.Format("Testing database connectivity for database {0} priority {1} which is to be used in next swap ", csDbPool.Databases[currentDatabase].DatabaseName, csDbPool.Databases[currentDatabase].Priority) ,CATEGORY);

			//Test archiving connection			
            try
            {
                using (AdaCallContext.Enter(true))
                {
                    storeManagementObj.TestArchivingUser(archiveConfig, schemaDetails);
                }
                Trace.WriteLine("Testing Archiving Connection - OK ", CATEGORY);
                boolArchiving = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Testing Archiving Connection - Failed {0}", ex.Message), CATEGORY);
            }
			

			//Test browsing connection			
			try
			{
                using (AdaCallContext.Enter(true))
                {
                    storeManagementObj.TestBrowsingUser(browseConfig, schemaDetails);
                }
                Trace.WriteLine("Testing Browsing Connection - OK ", CATEGORY);		
				boolBrowsing = true;
			}
			catch(Exception ex)
			{
				Trace.WriteLine(String.Format("Testing Browsing Connection - Failed {0}", ex.Message) ,CATEGORY);		
			}

			//Test the version of the database schema
			try
			{
                using (AdaCallContext.Enter(true))
                {
                    if (storeManagementObj.CheckVersion(archiveConfig, schemaDetails))
                    {
                        Trace.WriteLine("Testing Database Version - Current ", CATEGORY);
                        correctVersion = true;
                    }
                    else
                    {
                        Trace.WriteLine("Database has the wrong schema version ", CATEGORY);
                        schemaVersion = "IncompatibleVersion";
                    }
                }
			}
			catch(Exception)
			{
				Trace.WriteLine("Database has the wrong schema version ", CATEGORY);
				schemaVersion = "IncompatibleVersion";
			}

			if(!boolArchiving || !boolBrowsing || !correctVersion)
			{
				//Send an email about the error if something goes wrong
				if(schemaVersion.CompareTo("IncompatibleVersion") == 0)
				{
					SendEmail(csCoordinator.Other.AdminEmail.ToString(),"badschema", "", csDbPool.Databases[currentDatabase].DatabaseName);
				}
				else
				{
					SendEmail(csCoordinator.Other.AdminEmail.ToString(), "poolconnection", "", csDbPool.Databases[currentDatabase].DatabaseName);
				}
				Trace.WriteLine("Test failed. Please check your database configuration or select a different database. ", CATEGORY);		
			}

			//if everything is fine dont do anything, if somethiong fails disable the schedule and return false
            if (boolArchiving && boolBrowsing && correctVersion)
            {
                return true;
            }
            else
            {
                csDbPool.Enabled = "false";
                csCoordinator.PoolConnections = csDbPool;
                return false;
            }
		}

		/// <summary>
		/// Sends an email to the admin about an event
		/// </summary>
		private void SendEmail(string adminEmail, string notPath, string currentDb, string poolDb)
		{
			// Failures are traced and swallowed, so a mail problem never stops a swap or changes
			// what the caller returns.
			try
			{
				// Localize the NotificationPath
				string notificationPath = LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName("MAR6");
				// notPath names the template, for example "swapsuccessful", under the localized
				// template folder.
				notificationPath = string.Format("{0}/{1}",notificationPath, notPath);

				// Create the hashtable of variables
				Hashtable variables = new Hashtable();
				variables["[DATE]"] = DateTime.Now;					
				variables["[FROM]"] = adminEmail;	
				variables["[To]"] = adminEmail;
				variables["[ACTIVEDB]"] = currentDb;
				variables["[POOLDB]"] = poolDb;
				variables["[SWAPDATE]"] = DateTime.Now.ToString("dd MMM yyyy HH:mm");	

				// Create the notification object
				using ( NotificationObject notification = new NotificationObject(notificationPath) )
				{
					notification.ResolveTemplates(variables);
					// Create the message envelope and submit the message.
					MessageEnvelope envelope = new MessageEnvelope();
					envelope.AddRecipient(adminEmail);
					envelope.Sender = adminEmail;
					notification.Submit(envelope);
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error-Send Email: " + ex.Message,CATEGORY);
			}
		}

		/// <summary>
		/// It returns the date that should be the next day of swap depending on a given day. If this day has passed then
		/// returns daytime + 1month, if not the current day
		/// </summary>
        private DateTime GetNextSwapDate(DateTime Date, int Day, int Month)
		{
            DateTime dt = DateTime.Now;

			if(Date.CompareTo(Convert.ToDateTime(dt.ToString("yyyy-MM-dd HH:mm"))) <= 0 && (Day <= Date.Day || Day > DateTime.DaysInMonth(Date.Year, Date.Month)))
			{
				Date = Date.AddMonths(Month);
			}
			else
			{
				if(Day > Date.Day)
				{                        
					Date = Date.AddMonths(Month-1);
				}
				else if(Day<Date.Day)
				{
					Date = Date.AddMonths(Month);
				}
			}

			// Clamps the day, for example Day 31 in February gives the 28th or 29th.
			if(DateTime.DaysInMonth(Date.Year, Date.Month) < Day)
			{
				Date = new DateTime(Date.Year, Date.Month, DateTime.DaysInMonth(Date.Year, Date.Month), Date.Hour, Date.Minute, Date.Second);
			}
			else
			{
				Date = new DateTime(Date.Year, Date.Month, Day, Date.Hour, Date.Minute, Date.Second);
			}

			if(Date.CompareTo(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"))) < 0)
            {
				return GetNextSwapDate(Date, Day, Month);
            }

			return Date;
		}

	}
}
