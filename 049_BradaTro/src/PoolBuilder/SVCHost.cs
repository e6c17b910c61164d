using System;
using ML.Svc;
using System.Configuration;

namespace BradaTro.PoolBuilder
{
	/// <summary>
	/// A simple console logger
	/// </summary>

	public class SVCHost : IServiceHost
	{
		/// <summary>
		/// Console-only host, for running the plugin outside the service; it writes messages to
		/// standard output.
		/// </summary>
		public SVCHost()
		{
		}

		/// <summary>
		/// Actually log an event
		/// </summary>
		/// <param name="Message">The message to log</param>
		/// <param name="EventID">The corresponding Event ID for the message</param>

		public void LogEvent(string Message, int EventID)
		{
			Console.Out.WriteLine (Message + ": " + EventID);
		}

		/// <summary>
		/// Log an exception
		/// </summary>
		public void LogException(string PluginName, Exception Exception)
		{
			Console.Out.WriteLine ("{0}: {1}", PluginName, Exception.Message);
		}
        
        /// <summary>
        /// Pass in a service plugin which is causing the exception
        /// (MS must have the plugin implementation in one of its
        /// data members)
        /// </summary>
		void IServiceHost.LogException(IServicePlugin Plugin, Exception Exception)
		{
			Console.Out.WriteLine ("{0}: {1}", Plugin, Exception.Message);
		}        

		/// <summary>
		/// Returns the directory that the service should use to store and
		/// reference its configuration files
		/// </summary>
		public string GetConfigDir()
		{
			// Returns null when SettingsDir is not set, and Path.Combine in SetTimer then throws.
			return ConfigurationManager.AppSettings["SettingsDir"];
		}

	}
}
