using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using BradaTro.CS;
using ML.Remoting;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// The mailbox-sync remoting component (published by Core at /UMPolling). The pollers
	/// (BradaTro.UMPolling.EWSPolling.exe / ExPolling.exe) hand it their changes through ISharedQueue;
	/// it passes them on to the queue the UMPolling Core plug-in registered (RegisterQueue). The web
	/// application tests the mailbox-sync account through TestUMPolling, which runs the poller of the
	/// chosen connection type in its test mode and reads the TestResult from its exit code.
	/// </summary>
	public class UMRemote : MarshalByRefObject, IRemotingComponent, ISharedQueue
	{
		private const string _cat = "UMRemote";

		/// <summary>Poller executables, as MonitorPolling starts them.</summary>
		public const string ExPollingExe = "BradaTro.UMPolling.ExPolling.exe";
		public const string EWSPollingExe = "BradaTro.UMPolling.EWSPolling.exe";

		/// <summary>The argument that starts a poller in test mode; user and password follow on its standard input.</summary>
		public const string TestArgument = "-test";

		private static UMRemote INSTANCE;
		private static readonly object queueLock = new object();
		private static ISharedQueue queue;

		public UMRemote()
		{
			if (INSTANCE == null)
				INSTANCE = this;
		}

		public static UMRemote CreateInstance()
		{
			if (INSTANCE != null)
				return INSTANCE;
			return new UMRemote();
		}

		public bool Init(string configDir)
		{
			Trace.WriteLine("Initializing from: " + configDir, _cat);
			return true;
		}

		public void UnInit()
		{
			lock (queueLock)
			{
				queue = null;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Queue

		/// <summary>
		/// Called by the UMPolling Core plug-in when its queue database is open; the pollers' items go there from now on.
		/// </summary>
		public void RegisterQueue(ISharedQueue sharedQueue)
		{
			if (sharedQueue == null)
				throw new ArgumentNullException("sharedQueue");
			lock (queueLock)
			{
				queue = sharedQueue;
			}
			Trace.WriteLine("Queue registered", _cat);
		}

		/// <summary>
		/// Called by the UMPolling Core plug-in when it stops.
		/// </summary>
		public void UnregisterQueue()
		{
			lock (queueLock)
			{
				queue = null;
			}
			Trace.WriteLine("Queue unregistered", _cat);
		}

		public bool IsQueueRunning
		{
			get
			{
				lock (queueLock)
				{
					return queue != null;
				}
			}
		}

		private static ISharedQueue CurrentQueue
		{
			get
			{
				lock (queueLock)
				{
					if (queue == null)
						throw new InvalidOperationException("The UMPolling queue is not running");
					return queue;
				}
			}
		}

		public void Add(SharedQueueItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			CurrentQueue.Add(item);
		}

		public void Add(SharedQueueItem[] items)
		{
			if (items == null)
				throw new ArgumentNullException("items");
			if (items.Length == 0)
				return;
			CurrentQueue.Add(items);
		}

		#endregion

		#region Test

		/// <summary>
		/// Tests the mailbox-sync account: runs the poller of the connection type in test mode
		/// with the credentials on its standard input and returns its verdict.
		/// </summary>
		public TestResult TestUMPolling(string user, string pwd, ConnectionType connectionType)
		{
			string exeName = connectionType == ConnectionType.EWS ? EWSPollingExe : ExPollingExe;
			string dir = Path.GetDirectoryName(typeof(UMRemote).Assembly.Location);
			string exePath = Path.Combine(dir, exeName);
			if (!File.Exists(exePath))
			{
				Trace.WriteLine("error: Test - missing " + exePath, _cat);
				return connectionType == ConnectionType.EWS ? TestResult.ExchangeFailed : TestResult.MAPIFailed;
			}

			int timeout = 120;
			string timeoutSetting = ConfigurationManager.AppSettings["UMPollingTestTimeout"];
			if (timeoutSetting != null)
				Int32.TryParse(timeoutSetting, out timeout);

			ProcessStartInfo psi = new ProcessStartInfo();
			if (Type.GetType("Mono.Runtime") != null)
			{
				psi.FileName = "mono";
				psi.Arguments = "\"" + exePath + "\" " + TestArgument;
			}
			else
			{
				psi.FileName = exePath;
				psi.Arguments = TestArgument;
			}
			psi.WorkingDirectory = Path.Combine(dir, "..");
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardInput = true;

			try
			{
				using (Process process = Process.Start(psi))
				{
					process.StandardInput.WriteLine(user ?? String.Empty);
					process.StandardInput.WriteLine(pwd ?? String.Empty);
					process.StandardInput.Close();

					if (!process.WaitForExit(timeout * 1000))
					{
						Trace.WriteLine("error: Test - no answer within " + timeout + " s", _cat);
						try { process.Kill(); }
						catch (InvalidOperationException) { }
						return TestResult.Unknown;
					}

					int code = process.ExitCode;
					TestResult result = Enum.IsDefined(typeof(TestResult), code) ? (TestResult)code : TestResult.Unknown;
					Trace.WriteLine("Test " + connectionType + " " + user + ": " + result, _cat);
					return result;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: Test - " + ex.Message, _cat);
				return TestResult.Unknown;
			}
		}

		#endregion
	}
}
