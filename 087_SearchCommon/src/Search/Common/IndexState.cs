using System;

namespace Search.Common
{
	/// <summary>
	/// The state of one index as Search.Management keeps it in index.xml (the "currentstate"
	/// attribute, written by name). Unknown is the zero value, so an absent attribute reads as
	/// Unknown. Members are only ever added at the end.
	/// </summary>
	[Serializable]
	public enum IndexState
	{
		Unknown = 0,
		/// <summary>
		/// The index cannot be used (its folder or files are missing); a rebuild makes it New.
		/// </summary>
		Unavailable,
		/// <summary>
		/// A rebuild was asked for; the indexer resets the index on its next pass.
		/// </summary>
		New,
		/// <summary>
		/// The indexer is resetting the index (empty full-text index, new meta schema).
		/// </summary>
		Initialising,
		/// <summary>
		/// Up to date; new messages are indexed as they arrive.
		/// </summary>
		Normal,
		/// <summary>
		/// The whole store is being indexed in bulk after a reset.
		/// </summary>
		Bulk,
		/// <summary>
		/// Used as an error's next operation: the error leaves the state as it is.
		/// </summary>
		Indexing,
		Search,
		Index,
	}
}
