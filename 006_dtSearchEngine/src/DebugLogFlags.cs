using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// Server.SetDebugLogging: dtsLogTime puts the time before each line, dtsLogAppend adds to
	/// the file instead of starting it anew.
	/// </summary>
	[Flags]
	public enum DebugLogFlags : int
	{
		dtsLogTime = 1,
		dtsLogAppend = 2,
	}
}
