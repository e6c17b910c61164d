using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ML.Svc;

namespace ML.Svc.Regcount
{
	/// <summary>
	/// This class implements an IServicePlugin interface.
	/// 
	/// When running these methods are called as listed:
	///
	/// [Step 1] Call Init with the pointer to IServiceHost
	/// [Step 2] Call Start, then Stop
	/// </summary>
	public class StartUp : MarshalByRefObject, IServicePlugin, IDisposable
	{
		const string strCat = "Regcount Plugin";
		private string strConfigDir = "";
		private IServiceHost hsParent = null;
		private Thread thProcess = null;		// worker thread
        private AutoResetEvent teStop = null;	// signal for the worker thread
		/// <summary>
		/// Filled by ProcessInit and handed back by reference to ProcessMain; the same field must
		/// reach both calls.
		/// </summary>
		private uint pdwPlugPtr = 0;		// C++ class internal use

		/// <summary>
		/// Returning null gives this remoting object an infinite lease, so the host's proxy never
		/// expires while the plugin is loaded.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Called by Service to initialized this plugin
		/// </summary>
		/// <param name="hostParent">Pointer to the service class</param>
		/// <returns></returns>
		public bool Init(IServiceHost hostParent)
		{
			Trace.WriteLine("Init", strCat);

			// Make our referene to host
			hsParent = hostParent;
			strConfigDir = hsParent.GetConfigDir();

			string sCurrDir = Directory.GetCurrentDirectory();

			// The app setting is only the relative part; the "usekey" value from the INI file is
			// prefixed to it with a backslash.
			string strRegKey = System.Configuration.ConfigurationSettings.AppSettings["PluginRegKey"];
			IniFile ini;
			try
			{
				// The INI path depends on the process current directory, not on the config
				// directory returned by the host.
				ini = new IniFile( sCurrDir + "\\registrykey.ini");
				ini.Section = "registrykey";
				// If the section or key is missing the default is empty, giving a key that starts
				// with a backslash; no exception is raised for that.
				strRegKey = ini.GetStrVal("usekey", "") + "\\" + strRegKey; 
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: Init - cannot load ini file: " + e.Message, strCat);
				hsParent.LogException( this, e);
				return false;
			}

			Trace.WriteLine("Init. Initializing REGCOUNT.DLL from: " + sCurrDir + "\\registrykey.ini; Regkey: " + strRegKey, strCat);
			
			string regFile;
			int iret;
			try
			{
				regFile = "";
				// A non-zero return from the library means failure and the plugin reports Init as
				// unsuccessful.
				iret = PIWrappers.ProcessInit(ref pdwPlugPtr, regFile, sCurrDir, strRegKey);
				if (iret != 0)
				{
					Trace.WriteLine("Error: Init - regcount error:" + iret, strCat);
					return false;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: Init - " + e.Message, strCat);
				hsParent.LogException( this, e);
				return false;
			}			
			return true;
		}

		public bool Start()
		{
			Trace.WriteLine("Start", strCat);
			try
			{
				// initialize
				teStop = new AutoResetEvent(false);
				Trace.WriteLine("Starting regcount in worker thread", strCat);
				
				teStop = new AutoResetEvent(false);
				// The worker thread is not a background thread, so the process stays alive until
				// ProcessMain returns.
				thProcess = new Thread( new ThreadStart(Processing));
				thProcess.Start();
            }
			catch (Exception e)
			{
				Trace.WriteLine("Error-Start: " + e.Message, strCat);
				hsParent.LogException( this, e);
			}
			return true;
		}

		public void Stop()
		{
			Trace.WriteLine("Stop", strCat);

			// Processing clears both fields when the worker ends, which can happen between the
			// checks below and their use, so Stop works on its own copies.
			AutoResetEvent stopEvent = teStop;
			Thread worker = thProcess;
			// Handle stops
			if (stopEvent != null)
			{	// stop active thread
				// The native loop waits on this event's handle; setting it is the only stop
				// request it receives.
				stopEvent.Set();
				// wait until thread really stoped
				if (worker != null)
					worker.Join();
 				Trace.WriteLine("Thread stoped", strCat);
			}
		}

		public string GetPluginName()
		{
			return "Regcount";
		}

		private void Processing()
		{
			Trace.WriteLine("Worker thread started", strCat);
			try
			{
				int iret;
				// Blocks until the library ends its loop, normally after the stop event is
				// signalled.
				iret = PIWrappers.ProcessMain( teStop.Handle, ref pdwPlugPtr);
				if (iret != 0)
				{
					Trace.WriteLine("Error: Processing - regcount error:" + iret, strCat);
					return;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error-Processing: " + e.Message, strCat);
				hsParent.LogException( this, e);
			}
			Trace.WriteLine("Shutting down worker thread", strCat);
			// Cleared here so a later Stop finds no thread to join once the worker has already
			// finished.
			thProcess = null;
			teStop = null;
			return;
		}
		
		//----------------------------------------------------------------
		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
