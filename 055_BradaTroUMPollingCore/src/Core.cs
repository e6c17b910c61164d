using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using BradaTro.UMPolling.Remote;
using ML.Svc;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// The mailbox-sync plug-in of Core's attendant service (ASettings StartupObject
	/// BradaTro.UMPolling.Core.Core): opens (or creates) the queue database, registers it with
	/// UMRemote (/UMPolling) so the pollers' changes land in it, and runs MonitorPolling, which
	/// keeps the poller of the configured connection type running once synchronisation is enabled,
	/// while QueueProcessor applies the queued changes to the archive stores.
	/// </summary>
	public class Core : MarshalByRefObject, IServicePlugin
	{
		const string _cat = "UMPoll";
		const string QueueFileName = "UMPollingQueue.fdb";
		/// <summary>Milliseconds between two passes over the queue.</summary>
		const int ProcessInterval = 10000;

		private IServiceHost host;
		private string queueFile;
		private Queue1 queue;
		private SharedQueue sharedQueue;
		private MonitorPolling monitor;
		private Thread monitorThread;
		private Thread processorThread;
		private volatile bool stopping;
		private readonly ManualResetEvent stopped = new ManualResetEvent(false);

		/// <summary>
		/// The service host calls the plug-in from another domain for as long as it runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public string GetPluginName()
		{
			return "UMPolling";
		}

		public bool Init(IServiceHost host)
		{
			this.host = host;
			try
			{
				// The plug-in's domain reaches /CS and /UMPolling through the service's remoting
				// configuration, and the remoting host calls back into SharedQueue over its channel.
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			}
			catch (RemotingException ex)
			{
				Trace.WriteLine("warning: remoting configuration " + ex.Message, _cat);
			}
			try
			{
				string dataDir = host != null ? host.GetConfigDir() : ConfigurationManager.AppSettings["SettingsDir"];
				this.queueFile = ConfigurationManager.AppSettings["UMPollingQueueFile"];
				if (String.IsNullOrEmpty(this.queueFile))
					this.queueFile = Path.Combine(dataDir ?? AppDomain.CurrentDomain.BaseDirectory, QueueFileName);

				if (Queue.CreateDatabase(this.queueFile))
					Trace.WriteLine("Queue database created/upgraded: " + this.queueFile, _cat);

				this.queue = new Queue1();
				this.queue.Init(this.queueFile);
				this.sharedQueue = new SharedQueue(this.queue);
				return true;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: Init " + ex.Message, _cat);
				if (host != null)
					host.LogException(this, ex);
				return false;
			}
		}

		public bool Start()
		{
			this.stopping = false;
			this.stopped.Reset();
			this.monitorThread = new Thread(new ThreadStart(this.Run));
			this.monitorThread.IsBackground = true;
			this.monitorThread.Name = "UMPolling monitor";
			this.monitorThread.Start();
			this.processorThread = new Thread(new ThreadStart(this.ProcessQueue));
			this.processorThread.IsBackground = true;
			this.processorThread.Name = "UMPolling queue";
			this.processorThread.Start();
			return true;
		}

		public void Stop()
		{
			this.stopping = true;
			this.stopped.Set();
			if (this.monitor != null)
			{
				this.monitor.Terminate = true;
				this.monitor.KillPollingProcess();
			}
			if (this.monitorThread != null && !this.monitorThread.Join(5000))
				this.monitorThread.Abort();
			this.monitorThread = null;
			if (this.processorThread != null && !this.processorThread.Join(30000))
				this.processorThread.Abort();
			this.processorThread = null;

			try
			{
				UMRemote.CreateInstance().UnregisterQueue();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("warning: Unregister queue " + ex.Message, _cat);
			}

			if (this.queue != null)
			{
				this.queue.CloseAndPersist();
				this.queue.UnInit();
				this.queue = null;
			}
		}

		/// <summary>
		/// The queue this plug-in owns (the consumer's view: getItems, Remove, Age).
		/// </summary>
		public Queue1 ItemQueue
		{
			get { return this.queue; }
		}

		private void Run()
		{
			try
			{
				// The remoting host may start after this plug-in: retry until UMRemote takes the queue.
				while (!this.stopping)
				{
					try
					{
						UMRemote.CreateInstance().RegisterQueue(this.sharedQueue);
						break;
					}
					catch (Exception ex)
					{
						Trace.WriteLine("warning: UMRemote not reachable yet: " + ex.Message, _cat);
						this.stopped.WaitOne(10000);
					}
				}

				// Synchronisation may be enabled while Core runs: the settings are read again on each pass.
				ConfigContainer configContainer = new ConfigContainer();
				while (!this.stopping && !configContainer.ConfigUM.Enabled)
				{
					this.stopped.WaitOne(60000);
					configContainer.ConfigUM = null;
					configContainer.ConfigDS = null;
				}
				if (this.stopping)
					return;

				this.monitor = new MonitorPolling(configContainer);
				this.monitor.StartPolling();
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: " + ex.Message, _cat);
				if (this.host != null)
					this.host.LogException(this, ex);
			}
		}

		/// <summary>
		/// Applies the queued changes every ProcessInterval until the plug-in stops; a failed pass
		/// (the Store not reachable) is traced and the next one follows.
		/// </summary>
		private void ProcessQueue()
		{
			QueueProcessor processor = new QueueProcessor(this.ItemQueue);
			while (!this.stopped.WaitOne(ProcessInterval))
			{
				try
				{
					processor.Process();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Trace.WriteLine("warning: queue " + ex.Message, _cat);
				}
			}
		}
	}
}
