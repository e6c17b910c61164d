/*
 * Holds one index's counts and sizes beside its store's DBInfo and formats both into one line of
 * text.
 */
using System;
using System.Text;

using Search.Meta;

namespace Search.Indexer
{
	[Serializable]
	public class SearchIndexInfo{

		public Guid MetaGuid;

		public uint IndexDocCount;

		public uint IndexFragmentation;

		public ulong IndexSize;

		public ulong IndexWordCount;

		public DBInfo StoreInfo;

		public SearchIndexInfo(Guid metaguid, uint indexdoccount, uint Indexfragmentation, ulong indexsize, ulong indexwordcount, DBInfo _storeinfo)
		{
			MetaGuid = metaguid;
			IndexDocCount = indexdoccount;
			IndexFragmentation = Indexfragmentation;
			IndexSize = indexsize;
			IndexWordCount = indexwordcount;
			StoreInfo = _storeinfo;
		}

		/// <summary>
		/// Formats the index and store information as one line of text.
		/// </summary>
		public string toString(){
			StringBuilder sb = new StringBuilder();

			// Values use default formatting; the trailing space keeps this part apart from the
			// store part appended next.
			sb.AppendFormat("meta: [{0}] doc#: {1} frag: {2} index size: {3} word#: {4} ",
				MetaGuid, IndexDocCount, IndexFragmentation, IndexSize, IndexWordCount );

			// StoreInfo is not checked in the constructor, so a null StoreInfo throws
			// NullReferenceException here.
			sb.AppendFormat("sguid: [{0}] ttl#: {1} ver: {2} 1st:[{3}] last:[{4}]",
				StoreInfo.StoreGuid, StoreInfo.TotalMessages, StoreInfo.Version, StoreInfo.FirstMessage, StoreInfo.LastMessage);
			return sb.ToString();
		}
	}
}
