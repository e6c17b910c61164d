namespace dtSearch.Engine
{
	/// <summary>
	/// How far a running IndexJob has got, filled in by IsThreadDone.
	/// </summary>
	public class IndexProgressInfo
	{
		/// <summary>
		/// Documents taken from the data source so far.
		/// </summary>
		public int DocsRead;
		/// <summary>
		/// Documents indexed so far.
		/// </summary>
		public int DocsIndexed;
		/// <summary>
		/// Documents that could not be indexed.
		/// </summary>
		public int DocsWithErrors;

		public IndexProgressInfo()
		{
		}

		internal void CopyFrom(IndexProgressInfo other)
		{
			DocsRead = other.DocsRead;
			DocsIndexed = other.DocsIndexed;
			DocsWithErrors = other.DocsWithErrors;
		}
	}
}
