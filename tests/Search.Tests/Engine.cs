using System.Collections.Specialized;
using System.IO;
using dtSearch.Engine;
using Xunit;

namespace Search.Tests
{
	/// <summary>
	/// The engine calls as the indexer (068) and the query service (071) make them.
	/// </summary>
	internal static class Engine
	{
		internal const string Connectors = "{__to=to}{__and=and}{__or=or}{__not=not}{__contains=contains}{__w/=w/}{__andany=andany}";

		/// <summary>
		/// As Search.Query's Init sets the options.
		/// </summary>
		internal static void SetQueryOptions()
		{
			Options o = new Options();
			o.MaxWordLength = 128;
			o.MaxStoredFieldSize = 4096;
			o.FieldFlags = FieldFlags.dtsFieldDefsForNewIndex;
			o.TextFlags = TextFlags.dtsTextFlagSkipWebStyleHyphenatedWords;
			o.IndexNumbers = true;
			o.BooleanConnectors = Connectors;
			o.Save();
			o.Dispose();
		}

		/// <summary>
		/// As IndexingJob.CreateSubIndex.
		/// </summary>
		internal static void CreateIndex(string path, int startDocId)
		{
			Directory.CreateDirectory(path);
			using (IndexJob job = new IndexJob())
			{
				job.IndexPath = path;
				job.StartingDocId = startDocId;
				job.ActionCreate = true;
				job.ActionAdd = true;
				Assert.True(job.Execute(), job.Errors.Message(0));
			}
		}

		/// <summary>
		/// As IndexingJob.ProcessNew: add in a thread, poll IsThreadDone.
		/// </summary>
		internal static void Add(string path, DataSource source)
		{
			using (IndexJob job = new IndexJob())
			{
				job.IndexPath = path;
				job.ActionAdd = true;
				job.ActionCreate = false;
				job.StoredFields.Add("subject");
				job.AutoCommitIntervalMB = 0;
				job.DataSourceToIndex = source;
				job.ExecuteInThread();
				IndexProgressInfo info = new IndexProgressInfo();
				while (!job.IsThreadDone(100, info))
				{
				}
				Assert.True(job.Errors.Count == 0, job.Errors.Message(0));
			}
		}

		internal static SearchJob Search(string request, string fileConditions, SearchFilter filter, params string[] indexes)
		{
			SearchJob job = new SearchJob();
			job.Request = request;
			job.FileConditions = fileConditions;
			StringCollection paths = new StringCollection();
			paths.AddRange(indexes);
			job.IndexesToSearch = paths;
			job.SearchFlags = SearchFlags.dtsSearchReturnUserFields;
			if (filter != null)
			{
				job.SetFilter(filter);
			}
			Assert.True(job.Execute(), job.Errors.Message(0));
			return job;
		}

		internal static string Ids(SearchResults results)
		{
			string[] ids = new string[results.Count];
			for (int i = 0; i < results.Count; i++)
			{
				Assert.True(results.GetNthDoc(i));
				ids[i] = results.CurrentItem.DocId.ToString();
			}
			return string.Join(",", ids);
		}
	}
}
