namespace dtSearch.Engine
{
	/// <summary>
	/// One matching document while a search runs: which index, its DocId, Lucene's number for it
	/// and its score.
	/// </summary>
	internal struct SearchHit
	{
		internal int WhichIndex;
		internal int DocId;
		internal int LuceneDoc;
		internal float Score;
	}
}
