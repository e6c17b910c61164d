using System;
using System.Collections.Generic;
using ML.Svc;

namespace Tests.Shared
{
	/// <summary>
	/// The service host a plug-in is given: its configuration folder, and the exceptions it logs
	/// (in order).
	/// </summary>
	public class TestHost : MarshalByRefObject, IServiceHost
	{
		private readonly string configDir;
		public readonly List<Exception> Logged = new List<Exception>();

		public TestHost(string configDir)
		{
			this.configDir = configDir;
		}

		public void LogEvent(string Message, int EventID)
		{
		}

		public void LogException(string PluginName, Exception Exception)
		{
			lock (Logged)
				Logged.Add(Exception);
		}

		public void LogException(IServicePlugin Plugin, Exception Exception)
		{
			lock (Logged)
				Logged.Add(Exception);
		}

		public string GetConfigDir()
		{
			return configDir;
		}
	}
}
