using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Transactions;
using System.Configuration;
using System.Diagnostics;

using ML.Svc;

using DLE;
using DLE.Base;

using BradaTro.Utilities;
using BradaTro.Enveloping;

using WELBETRA.Configuration;
using WELBETRA.Supervisor;

namespace WELBETRA.Uploader
{

	/// <summary>
	/// Transfer plug-in class for WELBETRA service.
	/// </summary>
	public class Transfer : MarshalByRefObject, IServicePlugin
	{
    #region Members
    // interface
    private IServiceHost host;
    // thread object
    private Thread uploadThread;
    private ManualResetEvent uploadMRE;
    private ManualResetEvent configChangedMRE;
    // config instance
    private Config config;
    // agent instance
    private Agent dleAgent;
    // lock instance
    private Lock stopLock;
    // cached list of store guids
    private List<string> storeGuidsList;

    private TraceSwitch globalSwitch;
    private string queuePath;
    private string unclassifiedPath;
    private int sleepLongInterval;
    private int sleepShortInterval;
    private int batchSize;
    private static string CATEGORY = "Transfer";
    #endregion

    #region Constructors
    /// <summary>
		/// Default constructor
		/// </summary>
		public Transfer()
		{
		}
		#endregion

    #region Private methods
    /// <summary>
		/// Processing thread
		/// </summary>
    private void Process()
    {
      Trace.WriteLine(">> Starting transfer process...", CATEGORY);
      // default sleep time
      int sleepTime = sleepShortInterval;
      // Used as the fallback when TransactionTimeout is missing, not a number, zero or negative.
      int transactionSeconds = 30;
      int envelopesTransfered = 0;
      int bufferLength = 80 * 1024;

      string envelopeFullName = string.Empty;
      // buffer to read objects from stream
      Byte[] buffer = new Byte[bufferLength];
      // initial number of bytes read
      int bytesread = 0;
      // format and stream to holder the files to transfer
      IFormatter formatter = new BinaryFormatter();
      MemoryStream stream = new MemoryStream();
      DataItem item = new DataItem("LANDETRO.MAR", "welbetra.eml");
      Mutex fsMutex = new Mutex(false, "WELBETRA_FS_MUTEX");
      // read transaction timeout setting from appSettings
      Int32.TryParse(ConfigurationManager.AppSettings["TransactionTimeout"], out transactionSeconds);
      // if value is not found, set it to 30
      if (transactionSeconds <= 0)
        transactionSeconds = 30;

      // enter processing loop -- one complete pass is done each time uploadMRE is signaled or when
      // process times out.
      while (!uploadMRE.WaitOne(sleepTime, false))
      {
        // set the default sleep time
        sleepTime = sleepShortInterval;
        // sleep while updates happen..
        while (uploadMRE.WaitOne(0, false) || configChangedMRE.WaitOne(0, false))
          Thread.Sleep(sleepShortInterval);

        try
        {
          // wait while we have a lock
          while (stopLock.CurrentLock > Lock.LockType.None)
          {
            Trace.WriteLine("Process is put to sleep as there is a lock [" + stopLock.CurrentLock + "]", CATEGORY);
            // A stop signal ends this wait early; the loop condition then sees uploadMRE set and
            // the thread exits.
            if (uploadMRE.WaitOne(TimeSpan.FromMinutes(1), false))
              break;
          }

          // get batch of envelopes ready to transfer (have both body and source files)
          foreach (string storeGuid in storeGuidsList)
          {
            // A settings change stops work on the current store list, which the change handler is
            // rebuilding.
            if (configChangedMRE.WaitOne(0, false))
              break;
            // update status
            config.SetStoreActivity(new Guid(storeGuid), WELBETRA_Uploader_Resources.MessageCheckEmails);
            envelopesTransfered = 0;
            try
            {
              // hashtable to hold file path and envelopes to transfer
              Hashtable fileList = new Hashtable();
              // lock and get a batch of envelopes to transfer
              if (globalSwitch.TraceVerbose)
                Trace.WriteLine("Acquiring lock to prepare files...", CATEGORY);
              // The named mutex is shared by name across processes on the machine, so other
              // holders of WELBETRA_FS_MUTEX cannot change the queue while it is being read.
              fsMutex.WaitOne();
              if (globalSwitch.TraceVerbose)
                Trace.WriteLine("Lock is aquired.", CATEGORY);
              try
              {
                // The search pattern ends in the store guid, so each store only picks up envelopes
                // sorted for it.
                using (FileEnumerator fe = new FileEnumerator(queuePath, "*.envelope."+storeGuid))
                {
                  // At most batchSize entries are examined per store per pass, directories and
                  // envelopes whose files are not all present included, so fewer than batchSize
                  // may be sent.
                  for (int i = 0; i < batchSize; i++)
                  {
                    if (uploadMRE.WaitOne(0, false) || configChangedMRE.WaitOne(0, false) )
                      break;

                    FileEnumerator.WIN32_FIND_DATA fe_data = fe.GetSystemEntry();
                    if (string.IsNullOrEmpty(fe_data.cFileName))
                      break;

                    // envelopesTransfered is reset per store, so this header is written once per
                    // store before the first accepted envelope.
                    if (envelopesTransfered == 0)
                      Trace.WriteLine(">>Transfer messages to store [" + storeGuid + "]", CATEGORY);

                    // if this is a directory, skip it
                    if ((fe_data.dwFileAttributes & FileAttributes.Directory) != 0)
                    {
                      fe.MoveNext();
                      continue;
                    }

                    envelopeFullName = Path.Combine(queuePath, fe_data.cFileName);
                    // load envelope
                    Envelope e = Envelope.Load(envelopeFullName);
                    // check if files exist
                    string bodyFile = string.Empty;
                    // An Empty body has no file, so bodyFile stays empty and only the source file
                    // has to exist.
                    if (e.Body.Type != BodyType.Empty)
                    {
                      bodyFile = Path.GetFullPath(Path.Combine(queuePath, e.Body.File));
                    }
                    // The transfer sends the compressed .emc copy, not the file named in the
                    // envelope, which is why Compressed is set to true below.
                    string sourceFile = Path.GetFullPath(Path.ChangeExtension(Path.Combine(queuePath, e.Source.File), "emc"));

                    if (e != null)
                    {
                      // check if both body and source exist
                      if ((e.Body.Type == BodyType.Empty) || File.Exists(bodyFile))
                      {
                        // Envelopes whose body or source file is not yet on disk are left in the
                        // queue and picked up on a later pass.
                        if (File.Exists(sourceFile))
                        {
                          // if body exist update its file name
                          if (e.Body.Type != BodyType.Empty)
                            e.Body.File = bodyFile;
                          // update source file name
                          e.Source.File = sourceFile;
                          e.Source.Compressed = true;
                          // add to list
                          fileList.Add(envelopeFullName, e);
                          envelopesTransfered++;
                        }
                      }
                    }

                    fe.MoveNext();
                  }
                }
              }
              finally
              {
                // release the lock
                fsMutex.ReleaseMutex();
                if (globalSwitch.TraceVerbose)
                  Trace.WriteLine("Released lock.", CATEGORY);
              }

              // check if we have some messages to transfer
              if ((envelopesTransfered > 0) && (!configChangedMRE.WaitOne(0, false)) && (!uploadMRE.WaitOne(0, false)))
              {
                if (globalSwitch.TraceVerbose)
                  Trace.WriteLine("Acquiring lock...", CATEGORY);
                // The mutex is taken a second time for the transfer, so files gathered in the
                // first pass may have changed in between; it is held across the whole transaction
                // so the deletes stay in step with the commit.
                fsMutex.WaitOne();
                if (globalSwitch.TraceVerbose)
                  Trace.WriteLine("Lock acquired", CATEGORY);

                try
                {
                  // update status
                  config.SetStoreActivity(new Guid(storeGuid), WELBETRA_Uploader_Resources.MessageTransferEmails);

                  // The scope timeout is built with TimeSpan.FromMinutes, so the
                  // TransactionTimeout value is read as minutes even though it is held in
                  // transactionSeconds; a setting of 30 gives a 30 minute scope.
                  bool transferred = false;
                  using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(transactionSeconds)))
                  {
                    // begin transfer transaction
                    item.ExtraInfo = storeGuid;
                    // Mono cannot serialize a Transaction (and has no DTC to carry it to the Store's
                    // process), so a remote agent gets none and commits in its own transaction.
                    AgentTransaction transaction = dleAgent.BeginTransaction(item, RemotingServices.IsTransparentProxy(dleAgent) ? null : Transaction.Current);
                    // write object in blocs of 81920 bytes
                    formatter = new BinaryFormatter();
                    stream = new MemoryStream();
                    // serialize file list
                    formatter.Serialize(stream, fileList);
                    stream.Position = 0;
                    // The serialized list is sent in chunks of bufferLength bytes (80 * 1024 =
                    // 81920); a 200000 byte stream goes as 81920, 81920 and 36160.
                    while ((bytesread = stream.Read(buffer, 0, bufferLength)) > 0)
                    {
                      // A full chunk is passed as the shared buffer itself; only a short last
                      // chunk is copied, so the receiver never sees stale bytes past bytesread.
                      if (bytesread == bufferLength)
                      {
                        transaction.WriteObjectStream(buffer);
                      }
                      else
                      {
                        byte[] temp = new byte[bytesread];
                        Array.Copy(buffer, temp, bytesread);
                        transaction.WriteObjectStream(temp);
                      }
                    }
                    // transfer
                    if (transaction.Transfer(out fileList))
                    {
                      if (envelopesTransfered > 0)
                        Trace.WriteLine(" Transfer complete.", CATEGORY);
                      Trace.WriteLine(" Deleting transferred messages from queue.", CATEGORY);
                      // transfer was successful, envelopes are deleted once the transaction commits
                      transferred = true;

                      // complete transaction
                      scope.Complete();
                      Trace.WriteLine("<<Transferred " + envelopesTransfered + " messages to store [" + storeGuid + "]", CATEGORY);
                    }
                    else
                    {
                      // transfer failed.
                      if (envelopesTransfered > 0)
                      {
                        Trace.WriteLine("<<Transfer Failed.", CATEGORY);
                        config.SetStoreActivity(new Guid(storeGuid), WELBETRA_Uploader_Resources.MessageTransferFailed);
                      }
                    }
                  }
                  // transaction committed, delete the envelopes
                  if (transferred)
                  {
                    foreach (DictionaryEntry de in fileList)
                      DeleteFiles(de.Key.ToString());
                  }
                }
                finally
                {
                  // release the lock
                  fsMutex.ReleaseMutex();
                  if (globalSwitch.TraceVerbose)
                    Trace.WriteLine("Lock released.", CATEGORY);
                }
              }
            }
            finally
            {
              // Runs even when the transfer fails, so the failed status set above is at once
              // replaced by no activity.
              config.SetStoreActivity(new Guid(storeGuid), WELBETRA_Uploader_Resources.MessageNoActivity);
            }
          }
          
          // lastly, move remaining files to unclassified folder
          if (!uploadMRE.WaitOne(0, false) && !configChangedMRE.WaitOne(0, false))
          {
            if (globalSwitch.TraceVerbose)
              Trace.WriteLine("Acquiring lock to transfer files to unclassified folder...", CATEGORY);
            fsMutex.WaitOne();
            if (globalSwitch.TraceVerbose)
              Trace.WriteLine("Lock to transfer files to unclassified acquired.", CATEGORY);
            try
            {
              // Envelopes with the -3 suffix are moved out of the queue; at most 100 entries per
              // pass, directories counted.
              using (FileEnumerator fe_2 = new FileEnumerator(queuePath, "*.envelope.-3"))
              {
                envelopesTransfered = 0;
                // The counter also counts skipped directories, so the logged number can be larger
                // than the envelopes moved.
                for (; envelopesTransfered < 100; envelopesTransfered++)
                {
                  FileEnumerator.WIN32_FIND_DATA fe_data = fe_2.GetSystemEntry();
                  if (string.IsNullOrEmpty(fe_data.cFileName))
                    break;

                  // if this is a directory, skip it
                  if ((fe_data.dwFileAttributes & FileAttributes.Directory) != 0)
                  {
                    fe_2.MoveNext();
                    continue;
                  }

                  envelopeFullName = Path.Combine(queuePath, fe_data.cFileName);
                  MoveFiles(envelopeFullName);
                  fe_2.MoveNext();
                }
                
                if (envelopesTransfered > 0)
                  Trace.WriteLine("Moved " + envelopesTransfered + " message(s) to unclassified folder.", CATEGORY);    
              }
            }
            finally
            {
              fsMutex.ReleaseMutex();
              if (globalSwitch.TraceVerbose)
                Trace.WriteLine(@"Lock to transfer files to unclassified folder is release.",CATEGORY);
            }
          }
        }
        catch (RemotingException)
        {
          Trace.WriteLine("warning: Cannot connect to remoting services. Make sure LANDETRO MailArchiver Store service is running.", CATEGORY);
          // Any failure makes the next pass wait the long interval instead of the short one.
          sleepTime = sleepLongInterval;
        }
        catch (Exception e)
        {
          Trace.WriteLine("warning: Transfer has been interrupted. - " + e.Message, CATEGORY);
          sleepTime = sleepLongInterval;
        }
			}

			Trace.WriteLine("<<Exit process", CATEGORY);
		}

    /// <summary>
    /// delete files if transfer was successful
    /// </summary>
    /// <param name="envelopeName"></param>
    private void DeleteFiles(string envelopeName)
    {
      // The envelope name has two extensions, and GetFileNameWithoutExtension drops only the last
      // one (the store guid); ChangeExtension then swaps ".envelope" for the sibling file's
      // extension.
      string fileWithoutExtension = Path.Combine(queuePath, Path.GetFileNameWithoutExtension(envelopeName));

      // envelope
      File.Delete(envelopeName);
      // body
      File.Delete(Path.ChangeExtension(fileWithoutExtension, "body"));
      // entire message
      File.Delete(Path.ChangeExtension(fileWithoutExtension, "eml"));
      // compressed source
      File.Delete(Path.ChangeExtension(fileWithoutExtension, "emc"));
    }

    /// <summary>
    /// move files to unclassified folder
    /// </summary>
    /// <param name="envelopeName"></param>
    private void MoveFiles(string envelopeName)
    {
      string fileWithoutExtension = Path.Combine(queuePath, Path.GetFileNameWithoutExtension(envelopeName));
      string body = Path.ChangeExtension(fileWithoutExtension, "body");
      string eml = Path.ChangeExtension(fileWithoutExtension, "eml");
      string emc = Path.ChangeExtension(fileWithoutExtension, "emc");
      
      // The moved envelope loses its last extension, the store guid.
      string toenvelopeName = Path.Combine(unclassifiedPath, Path.GetFileName(fileWithoutExtension));
      string tobody = Path.Combine(unclassifiedPath, Path.GetFileName(body));
      string toeml = Path.Combine(unclassifiedPath, Path.GetFileName(eml));
      string toemc = Path.Combine(unclassifiedPath, Path.GetFileName(emc));

      // A name clash in the unclassified folder is avoided by putting all four files into a new
      // guid-named subfolder.
      if (File.Exists(toenvelopeName))
      {
        string newId = Guid.NewGuid().ToString();
        // create new sub folder
        string subfolder = Path.Combine(Path.GetDirectoryName(toenvelopeName), newId);
        Directory.CreateDirectory(subfolder);

        // redefine all the paths with new subfolders
        toenvelopeName = Path.Combine(subfolder, Path.GetFileName(toenvelopeName));
        tobody = Path.Combine(subfolder, Path.GetFileName(tobody));
        toeml = Path.Combine(subfolder, Path.GetFileName(toeml));
        toemc = Path.Combine(subfolder, Path.GetFileName(toemc));
      }

      // envelope
      File.Move(envelopeName, toenvelopeName);
      // body
      if(File.Exists(body))
        File.Move(body, tobody);
      // entire message
      File.Move(eml, toeml);
      // compressed source
      File.Move(emc, toemc);
    }

    // event handler for settings changed.
    private void Event_config_SettingChangedEventHandler(object sender, EventArgs e)
    {
      // signal that the settings have changed
      configChangedMRE.Set();

      // wait until reset is turned off..
      while (config.Reset)
        Thread.Sleep(1000);

      // Called from the config's event, off the worker thread; the list is cleared and refilled
      // while Process may still hold it, and configChangedMRE is set first so the worker leaves
      // its foreach.
      storeGuidsList.Clear();
      if (config.DatabaseList != null)
      {
        foreach (DatabaseInfo store in config.DatabaseList)
        {
          storeGuidsList.Add(store.StoreGuid.ToString());
        }
      }

      // reset our signal
      configChangedMRE.Reset();
    }

    private void Event_config_UpdatesInProgressEventHandler(object sender, UpdatesEventArgs e)
    {
      if (e.State)
      {
        Trace.WriteLine("Transfer is suspended due to changes in configuration.", CATEGORY);
        configChangedMRE.Set();
        return;
      }

      Trace.WriteLine("Transfer will resume as soon at the sorting process is ready.", CATEGORY);

      // The store list is rebuilt before waiting for Reset, unlike the settings handler, which
      // waits first.
      storeGuidsList.Clear();
      if (config.DatabaseList != null)
      {
        foreach (DatabaseInfo store in config.DatabaseList)
        {
          storeGuidsList.Add(store.StoreGuid.ToString());
        }
      }

      // transfer only resets AFTER sort has finished processing settings and calls reset to false.
      while (config.Reset)
      {
        Thread.Sleep(1000);
      }

      // Clearing the signal only after Reset is off keeps the worker paused until sorting has
      // finished with the new settings.
      configChangedMRE.Reset();

      Trace.WriteLine("Transfer process is resumed.", CATEGORY);
    }

    #endregion

    #region IServicePlugin members
    /// <summary>
    /// Tells the application that this object should not expire!
    /// </summary>
    /// <returns></returns>
    public override object InitializeLifetimeService()
    {
      // A null lease keeps this remoted object alive for the life of the application domain.
      return null;
    }

    /// <summary>
    /// Returns plug-in name
    /// </summary>
    /// <returns></returns>
    public string GetPluginName()
    {
      return "Transfer";
    }

    /// <summary>
    /// Init method
    /// </summary>
    /// <param name="host"></param>
    /// <returns></returns>
    public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init.", CATEGORY);
      this.host = host;
      // get queuepath
      queuePath = ConfigurationManager.AppSettings["EnvelopeTargetDir"].ToString();
      unclassifiedPath = ConfigurationManager.AppSettings["UnclassifiedDir"].ToString();

      // set up remoting enviroment
      RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, true);
      // initialize global switch
			this.globalSwitch = new TraceSwitch("Global", "All purpose switch");

      // create agent instance
      dleAgent = Agent.CreateInstance();

      // initialize change MRE
      configChangedMRE = new ManualResetEvent(false);

      // create config instance
      config = Config.CreateInstance();
      config.SettingsChangedEventHandler += new EventHandler(Event_config_SettingChangedEventHandler);
      config.UpdatesInProgressEventHandler += new Config.UpdatesEventHandler(Event_config_UpdatesInProgressEventHandler);

      storeGuidsList = new List<string>();
      if (config.DatabaseList != null)
      {
        foreach (DatabaseInfo store in config.DatabaseList)
        {
          storeGuidsList.Add(store.StoreGuid.ToString());
        }
      }

      // setup stop lock
			this.stopLock = Lock.CreateInstance();

      // holds the transfer log interval in milliseconds
      if (!Int32.TryParse(ConfigurationManager.AppSettings["TransferLogInterval"], out sleepLongInterval))
        sleepLongInterval = 60000;

      // Zero or negative intervals fall back to the defaults; Int32 parsing alone would accept
      // them.
      if (sleepLongInterval < 1)
        sleepLongInterval = 60000;

      // holds the transfer process interval in milliseconds
      if (!Int32.TryParse(ConfigurationManager.AppSettings["TransferShortInterval"], out sleepShortInterval))
        sleepShortInterval = 5000;

      if (sleepShortInterval < 1)
        sleepShortInterval = 5000;

      // holds the max number of messages to process at one time
      if (!Int32.TryParse(ConfigurationManager.AppSettings["TransferBatchSize"], out batchSize))
        batchSize = 300;
      if (batchSize < 1)
        batchSize = 300;
      
      Trace.WriteLine("Settings: ", CATEGORY);
      // Intervals are milliseconds; integer division shows 1500 as 1s.
      Trace.WriteLine(string.Format(" Long sleep time: {0}s", sleepLongInterval / 1000), CATEGORY);
      Trace.WriteLine(string.Format(" Short sleep time: {0}s", sleepShortInterval / 1000), CATEGORY);
      Trace.WriteLine(" Transfer batch size: " + batchSize, CATEGORY);
      
      Trace.WriteLine("Init complete.", CATEGORY);
			return true;
		}

		/// <summary>
		/// Start method -- expected to return immediately
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			Trace.WriteLine(">>> Starting upload plug-in...", CATEGORY);
			try
			{
				// create our Manual Reset Event
				uploadMRE =  new ManualResetEvent(false);
				// create processing thread
				uploadThread = new Thread(new ThreadStart(Process));
				uploadThread.Name = "Worker thread for upload";
				// start thread
				uploadThread.Start();				
			}
		  catch (Exception e)
		  {
		      Trace.WriteLine("error: Start failed. - " + e.Message, CATEGORY);
		  }

			return true;
		}

		/// <summary>
		/// Stop
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine("<<< Stopping upload plug-in ...", CATEGORY);
			try
			{
				// Setting uploadMRE ends the main wait loop and the inner checks, so a stop takes
				// effect between files.
				uploadMRE.Set();
				// wait for processing thread to finish; if it has not ended, abort it
				if (uploadThread != null && !uploadThread.Join(TimeSpan.FromSeconds(10)))
				{
					Trace.WriteLine("error: The processing thread did not stop in timely fashion, aborting...", CATEGORY);
					// After 10 seconds the thread is aborted, which can land inside a transaction
					// or between file moves.
					uploadThread.Abort();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("error: failed to stop processing threads[{0}]", e.Message), CATEGORY);
        if(host!= null)
          host.LogException(this.GetPluginName(), new ApplicationException("Failed to stop processing threads", e));
			}
			Trace.WriteLine("Stop: <<", CATEGORY);
		}
    #endregion
	}
}
