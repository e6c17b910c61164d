using System;

namespace Search.Common
{
	/// <summary>
	/// The answer of the search service's self test.
	/// </summary>
	[Serializable]
	public enum Status
	{
		/// <summary>
		/// The service answered and every index it was asked about has a known state.
		/// </summary>
		SearchIndexesValid = 0,
		/// <summary>
		/// The service answered, but at least one index is in no known state.
		/// </summary>
		SearchIndexesInvalid,
		/// <summary>
		/// The test itself failed.
		/// </summary>
		Exception,
	}
}
