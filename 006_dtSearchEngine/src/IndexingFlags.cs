using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// The options an index was created with (IndexInfo.Flags). This engine creates every index
	/// the same way, so no flag is ever set.
	/// </summary>
	[Flags]
	public enum IndexingFlags : int
	{
	}
}
