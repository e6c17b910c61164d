using System;

namespace ML.Svc
{
	/// <summary>
	/// What the attendant service host offers its plug-ins: the configuration folder and the event log.
	/// </summary>
	public interface IServiceHost
	{
		/// <summary>
		/// Log an event with its event id.
		/// </summary>
		void LogEvent(string Message, int EventID);

		/// <summary>
		/// Log an exception raised by the named plug-in.
		/// </summary>
		void LogException(string PluginName, Exception Exception);

		/// <summary>
		/// Log an exception raised by the given plug-in.
		/// </summary>
		void LogException(IServicePlugin Plugin, Exception Exception);

		/// <summary>
		/// The folder where the service keeps its configuration files.
		/// </summary>
		string GetConfigDir();
	}
}
