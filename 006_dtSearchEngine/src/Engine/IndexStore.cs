using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Index;
using Lucene.Net.Util;
using LuceneDirectory = Lucene.Net.Store.Directory;
using FSDirectory = Lucene.Net.Store.FSDirectory;

namespace dtSearch.Engine
{
	/// <summary>
	/// What an index folder holds. An index is a Lucene index in its own folder; each document
	/// carries the fields below, and the commit's user data carries the next DocId and the dates
	/// GetIndexInfo reports.
	/// </summary>
	internal static class IndexStore
	{
		internal static readonly LuceneVersion Version = LuceneVersion.LUCENE_48;

		/// <summary>
		/// The DocId: indexed as a number (for range deletes), stored, and as doc values (read
		/// while collecting hits).
		/// </summary>
		internal const string DocIdField = "_docid";
		/// <summary>
		/// DocName, untokenised: ActionRemoveListed and re-adding a document find it by this.
		/// </summary>
		internal const string DocNameField = "_docname";
		internal const string DisplayNameField = "_display";
		internal const string ModifiedField = "_modified";
		internal const string SizeField = "_size";
		/// <summary>
		/// All the searchable text of a document: its body and its fields, except the "**" ones.
		/// </summary>
		internal const string TextField = "_text";
		/// <summary>
		/// Prefix of a field's words, for "field contains (...)".
		/// </summary>
		internal const string FieldPrefix = "f:";
		/// <summary>
		/// Prefix of a field's whole value, lower case, for xfilter word ranges.
		/// </summary>
		internal const string KeyPrefix = "k:";
		/// <summary>
		/// Prefix of a field's stored value, returned in UserFields.
		/// </summary>
		internal const string UserPrefix = "u:";

		internal const string NextDocIdKey = "nextdocid";
		internal const string CreatedKey = "created";
		internal const string UpdatedKey = "updated";
		internal const string CompressedKey = "compressed";

		/// <summary>
		/// Longest whole value kept for xfilter; Lucene refuses terms over 32766 bytes.
		/// </summary>
		internal const int MaxKeyLength = 4000;

		/// <summary>
		/// The form of a path used to match indexes, filters and cache entries: full, without a
		/// trailing separator; compared without regard to case, as the product did on Windows.
		/// </summary>
		internal static string NormalizePath(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return String.Empty;
			}
			string full = Path.GetFullPath(path);
			return full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		internal static bool SamePath(string a, string b)
		{
			return String.Equals(NormalizePath(a), NormalizePath(b), StringComparison.OrdinalIgnoreCase);
		}

		internal static LuceneDirectory OpenDirectory(string path)
		{
			return FSDirectory.Open(new DirectoryInfo(NormalizePath(path)));
		}

		/// <summary>
		/// The analyzer for every text field: words of letters and digits, lower case, no noise
		/// words, words longer than Options.MaxWordLength dropped.
		/// </summary>
		internal static Analyzer CreateAnalyzer()
		{
			StandardAnalyzer analyzer = new StandardAnalyzer(Version, CharArraySet.EMPTY_SET);
			int maxWord = Options.CurrentMaxWordLength;
			if (maxWord > 0)
			{
				analyzer.MaxTokenLength = maxWord;
			}
			return analyzer;
		}

		/// <summary>
		/// The user data of the index's last commit, or an empty dictionary when the folder holds no
		/// index.
		/// </summary>
		internal static IDictionary<string, string> ReadCommitData(LuceneDirectory dir)
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			if (!DirectoryReader.IndexExists(dir))
			{
				return data;
			}
			SegmentInfos infos = new SegmentInfos();
			infos.Read(dir);
			if (infos.UserData != null)
			{
				foreach (KeyValuePair<string, string> pair in infos.UserData)
				{
					data[pair.Key] = pair.Value;
				}
			}
			return data;
		}

		internal static int GetInt(IDictionary<string, string> data, string key, int fallback)
		{
			string value;
			int result;
			if (data.TryGetValue(key, out value) && Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return fallback;
		}

		internal static DateTime GetDate(IDictionary<string, string> data, string key)
		{
			string value;
			long ticks;
			if (data.TryGetValue(key, out value) && Int64.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
			{
				return new DateTime(ticks, DateTimeKind.Local);
			}
			return DateTime.MinValue;
		}

		internal static string FormatDate(DateTime date)
		{
			return date.Ticks.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The highest DocId held in the index, or 0 for an empty one.
		/// </summary>
		internal static int MaxDocId(IndexReader reader)
		{
			int max = 0;
			foreach (AtomicReaderContext leaf in reader.Leaves)
			{
				NumericDocValues ids = leaf.AtomicReader.GetNumericDocValues(DocIdField);
				if (ids == null)
				{
					continue;
				}
				IBits live = leaf.AtomicReader.LiveDocs;
				int count = leaf.AtomicReader.MaxDoc;
				for (int i = 0; i < count; i++)
				{
					if (live != null && !live.Get(i))
					{
						continue;
					}
					int id = (int)ids.Get(i);
					if (id > max)
					{
						max = id;
					}
				}
			}
			return max;
		}
	}
}
