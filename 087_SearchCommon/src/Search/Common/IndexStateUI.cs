using System;

namespace Search.Common
{
	/// <summary>
	/// The state of an index as the web pages show it, derived by Search.Query from the
	/// management state (IndexState, merge step and hold flag).
	/// </summary>
	[Serializable]
	public enum IndexStateUI
	{
		/// <summary>
		/// The index is not known or its state could not be read.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// The index is being initialised (emptied and its meta store recreated).
		/// </summary>
		Create,
		/// <summary>
		/// A rebuild was asked for and waits for the indexer.
		/// </summary>
		Pending,
		InitialAndBulkIndexing,
		InitialAndBulkIndexingOnHold,
		Online,
		OnlineOnHold,
		Merge,
		MergeOnHold,
		/// <summary>
		/// The index is unavailable and must be rebuilt.
		/// </summary>
		Invalid,
	}
}
