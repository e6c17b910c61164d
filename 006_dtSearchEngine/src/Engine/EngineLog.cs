using System;
using System.Diagnostics;
using System.IO;

namespace dtSearch.Engine
{
	/// <summary>
	/// The engine's own log: every line goes to Trace under the "dtSearch" category, and also to
	/// the debug log file once Server.SetDebugLogging has named one.
	/// </summary>
	internal static class EngineLog
	{
		internal const string CATEGORY = "dtSearch";

		private static readonly object sync = new object();
		private static string logFile;
		private static DebugLogFlags logFlags;

		internal static void SetFile(string path, DebugLogFlags flags)
		{
			lock (sync)
			{
				logFile = String.IsNullOrEmpty(path) ? null : path;
				logFlags = flags;
				if (logFile != null && (flags & DebugLogFlags.dtsLogAppend) == 0)
				{
					// Without the append flag a new log replaces the old one.
					File.WriteAllText(logFile, String.Empty);
				}
			}
		}

		internal static void Write(string message)
		{
			Trace.WriteLine(message, CATEGORY);
			lock (sync)
			{
				if (logFile == null)
				{
					return;
				}
				try
				{
					string line = (logFlags & DebugLogFlags.dtsLogTime) != 0
						? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message
						: message;
					File.AppendAllText(logFile, line + Environment.NewLine);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Cannot write the debug log: " + e.Message, CATEGORY);
				}
			}
		}
	}
}
