using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace dtSearch.Engine
{
	/// <summary>
	/// Runs one SearchJob over its indexes. Request, FileConditions and BooleanConditions must all
	/// hold. Hits are ranked by score, equal scores by higher DocId first, so xfirstword with
	/// AutoStopLimit 1 yields the highest DocId of an index. With a filter set, an index the
	/// filter does not hold gives no hits at all.
	/// </summary>
	internal sealed class SearchExecution
	{
		private readonly SearchJob job;
		private readonly JobErrorInfo errors;

		internal SearchExecution(SearchJob job, JobErrorInfo errors)
		{
			this.job = job;
			this.errors = errors;
		}

		internal int FileCount;
		internal int HitCount;

		internal SearchResults Run(StringCollection indexes, SearchFilter filter, IndexCache cache)
		{
			Query query;
			using (Analyzer analyzer = IndexStore.CreateAnalyzer())
			{
				QueryTranslator translator = new QueryTranslator(analyzer, Options.CurrentBooleanConnectors);
				try
				{
					Query request = translator.Translate(job.Request, false);
					Query conditions = translator.Translate(job.FileConditions, true);
					Query boolean = translator.Translate(job.BooleanConditions, true);
					BooleanQuery all = new BooleanQuery();
					all.Add(request, Occur.MUST);
					if (conditions != null)
					{
						all.Add(conditions, Occur.MUST);
					}
					if (boolean != null)
					{
						all.Add(boolean, Occur.MUST);
					}
					query = all;
				}
				catch (QuerySyntaxException e)
				{
					errors.Add((int)ErrorCodes.dtsErrorSyntax, e.Message);
					return null;
				}
			}

			SearchResults results = new SearchResults();
			results.SetRequest(job.Request);
			if (indexes == null || indexes.Count == 0)
			{
				errors.Add(EngineErrors.BadArgument, "No index to search");
				return null;
			}

			List<SearchHit> hits = new List<SearchHit>();
			List<IndexReader> readers = new List<IndexReader>();
			List<IndexSearcher> searchers = new List<IndexSearcher>();
			int searched = 0;
			try
			{
				for (int i = 0; i < indexes.Count; i++)
				{
					string path = indexes[i];
					OpenBitSet allowed = null;
					if (filter != null)
					{
						allowed = filter.SelectedFor(path);
						if (allowed == null)
						{
							readers.Add(null);
							searchers.Add(null);
							continue;
						}
					}
					IndexReader reader;
					try
					{
						reader = cache != null ? cache.Acquire(path) : IndexCache.OpenReader(path);
					}
					catch (Exception e)
					{
						errors.Add(EngineErrors.NotAnIndex, "Unable to open index " + path + ": " + e.Message);
						readers.Add(null);
						searchers.Add(null);
						continue;
					}
					readers.Add(reader);
					IndexSearcher searcher = new IndexSearcher(reader);
					searchers.Add(searcher);
					searcher.Search(query, new HitCollector(i, allowed, hits));
					searched++;
				}
				if (searched == 0 && errors.Count > 0)
				{
					return null;
				}

				hits.Sort(delegate(SearchHit a, SearchHit b)
				{
					int c = b.Score.CompareTo(a.Score);
					if (c == 0)
					{
						c = b.DocId.CompareTo(a.DocId);
					}
					if (c == 0)
					{
						c = a.WhichIndex.CompareTo(b.WhichIndex);
					}
					return c;
				});

				int found = hits.Count;
				if (job.AutoStopLimit > 0 && found > job.AutoStopLimit)
				{
					found = job.AutoStopLimit;
				}
				int keep = found;
				if (job.MaxFilesToRetrieve > 0 && keep > job.MaxFilesToRetrieve)
				{
					keep = job.MaxFilesToRetrieve;
				}
				FileCount = found;
				HitCount = found;

				float best = hits.Count > 0 ? hits[0].Score : 0f;
				for (int h = 0; h < keep; h++)
				{
					SearchHit hit = hits[h];
					Document doc = searchers[hit.WhichIndex].Doc(hit.LuceneDoc);
					results.Add(MakeItem(hit, doc, indexes[hit.WhichIndex], best));
				}
				return results;
			}
			catch (BooleanQuery.TooManyClausesException e)
			{
				errors.Add(EngineErrors.TooGeneric, "Search request is too generic: " + e.Message);
				return null;
			}
			finally
			{
				for (int i = 0; i < readers.Count; i++)
				{
					if (readers[i] == null)
					{
						continue;
					}
					if (cache != null)
					{
						cache.Release(readers[i]);
					}
					else
					{
						readers[i].Dispose();
					}
				}
			}
		}

		private static SearchResultsItem MakeItem(SearchHit hit, Document doc, string indexPath, float best)
		{
			SearchResultsItem item = new SearchResultsItem();
			item.DocId = hit.DocId;
			item.WhichIndex = hit.WhichIndex;
			item.IndexRetrievedFrom = indexPath;
			item.Filename = doc.Get(IndexStore.DocNameField) ?? String.Empty;
			item.DisplayName = doc.Get(IndexStore.DisplayNameField) ?? String.Empty;
			item.Title = item.DisplayName;
			item.ShortName = item.Filename;
			item.Location = indexPath;
			IIndexableField modified = doc.GetField(IndexStore.ModifiedField);
			if (modified != null && modified.GetInt64Value().HasValue)
			{
				item.ModifiedDate = new DateTime(modified.GetInt64Value().Value);
			}
			IIndexableField size = doc.GetField(IndexStore.SizeField);
			if (size != null && size.GetInt32Value().HasValue)
			{
				item.Size = size.GetInt32Value().Value;
			}
			item.HitCount = 1;
			item.Score = (int)Math.Round(hit.Score * 1000);
			item.ScorePercent = best > 0 ? (int)Math.Round(hit.Score / best * 100) : 100;
			item.UserFields = new StringDictionary();
			foreach (IIndexableField field in doc.Fields)
			{
				if (!field.Name.StartsWith(IndexStore.UserPrefix, StringComparison.Ordinal))
				{
					continue;
				}
				string name = field.Name.Substring(IndexStore.UserPrefix.Length);
				string value = field.GetStringValue() ?? String.Empty;
				// A repeated field comes back as one value, its parts separated by spaces.
				string before = item.UserFields[name];
				item.UserFields[name] = before == null ? value : before + " " + value;
			}
			return item;
		}
	}
}
