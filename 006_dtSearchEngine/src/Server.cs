namespace dtSearch.Engine
{
	/// <summary>
	/// The engine itself: its version (that of the Lucene.Net it hands the work to) and its debug
	/// log.
	/// </summary>
	public class Server
	{
		public Server()
		{
		}

		public int MajorVersion
		{
			get { return 4; }
		}

		public int MinorVersion
		{
			get { return 8; }
		}

		public int Build
		{
			get { return 18; }
		}

		/// <summary>
		/// Writes the engine's log lines to the file too; an empty path stops that.
		/// </summary>
		public static void SetDebugLogging(string logName, DebugLogFlags flags)
		{
			EngineLog.SetFile(logName, flags);
		}
	}
}
