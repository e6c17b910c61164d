using System.Collections.Generic;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace dtSearch.Engine
{
	/// <summary>
	/// Gathers the hits of one index, leaving out documents the search filter does not select.
	/// </summary>
	internal sealed class HitCollector : ICollector
	{
		private readonly int whichIndex;
		private readonly OpenBitSet allowed;
		private readonly List<SearchHit> hits;
		private Scorer scorer;
		private NumericDocValues ids;
		private int docBase;

		/// <param name="allowed">The DocIds the filter selects for this index; null for no filter.</param>
		internal HitCollector(int whichIndex, OpenBitSet allowed, List<SearchHit> hits)
		{
			this.whichIndex = whichIndex;
			this.allowed = allowed;
			this.hits = hits;
		}

		public void SetScorer(Scorer scorer)
		{
			this.scorer = scorer;
		}

		public void SetNextReader(AtomicReaderContext context)
		{
			ids = context.AtomicReader.GetNumericDocValues(IndexStore.DocIdField);
			docBase = context.DocBase;
		}

		public void Collect(int doc)
		{
			if (ids == null)
			{
				return;
			}
			int docId = (int)ids.Get(doc);
			if (allowed != null && (docId < 0 || !allowed.Get((long)docId)))
			{
				return;
			}
			SearchHit hit = new SearchHit();
			hit.WhichIndex = whichIndex;
			hit.DocId = docId;
			hit.LuceneDoc = docBase + doc;
			hit.Score = scorer.GetScore();
			hits.Add(hit);
		}

		public bool AcceptsDocsOutOfOrder
		{
			get { return true; }
		}
	}
}
