using System;

namespace Search.Common
{
	/// <summary>
	/// The errors of the search service. The values are event log ids and must not be renumbered;
	/// the names form the localisation key suffix (ERROR.SEARCH.&lt;name&gt;).
	/// </summary>
	public enum SearchError : int
	{
		Unknown = 0,
		Critical = 3500,
		ErrorExtracting = 3501,
		FailedAccessingSearchData = 3502,
		IndexingCancelled = 3503,
		InitializeFailed = 3504,
		NotEmailQuery = 3505,
		OperationCancelled = 3506,
		QueryTooGeneric = 3507,
		StopRequested = 3508,
		fatalError = 3509,
	}
}
