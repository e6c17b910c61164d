using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using LuceneDirectory = Lucene.Net.Store.Directory;

namespace dtSearch.Engine
{
	/// <summary>
	/// One writer on one index for the length of an IndexJob. DocIds are handed out from the
	/// "nextdocid" kept in the commit data, so they go on from where the last job stopped and
	/// survive a merge unchanged.
	/// </summary>
	internal sealed class IndexWriterSession : IDisposable
	{
		private readonly string path;
		private readonly LuceneDirectory directory;
		private readonly Analyzer analyzer;
		private IndexWriter writer;
		private readonly Dictionary<string, string> commitData;
		private int nextDocId;

		private IndexWriterSession(string path, LuceneDirectory directory, Analyzer analyzer, IndexWriter writer, IDictionary<string, string> data)
		{
			this.path = path;
			this.directory = directory;
			this.analyzer = analyzer;
			this.writer = writer;
			this.commitData = new Dictionary<string, string>(data);
		}

		/// <summary>
		/// Opens the index at path for writing. With create, any index there is replaced by an
		/// empty one whose first DocId is startingDocId (1 when not given); without it, a folder
		/// holding no index gets a new one that starts at 1.
		/// </summary>
		internal static IndexWriterSession Open(string path, bool create, int startingDocId, int maxMemMB)
		{
			System.IO.Directory.CreateDirectory(IndexStore.NormalizePath(path));
			LuceneDirectory dir = IndexStore.OpenDirectory(path);
			bool exists = DirectoryReader.IndexExists(dir);
			IDictionary<string, string> data = (create || !exists) ? new Dictionary<string, string>() : IndexStore.ReadCommitData(dir);

			Analyzer analyzer = IndexStore.CreateAnalyzer();
			IndexWriterConfig config = new IndexWriterConfig(IndexStore.Version, analyzer);
			config.OpenMode = (create || !exists) ? OpenMode.CREATE : OpenMode.APPEND;
			if (maxMemMB > 0)
			{
				config.RAMBufferSizeMB = maxMemMB;
			}
			IndexWriter writer;
			try
			{
				writer = new IndexWriter(dir, config);
			}
			catch
			{
				analyzer.Dispose();
				dir.Dispose();
				throw;
			}
			IndexWriterSession session = new IndexWriterSession(path, dir, analyzer, writer, data);
			if (create || !exists)
			{
				string now = IndexStore.FormatDate(DateTime.Now);
				session.commitData[IndexStore.CreatedKey] = now;
				session.commitData[IndexStore.UpdatedKey] = now;
				session.commitData[IndexStore.CompressedKey] = now;
				session.nextDocId = startingDocId > 0 ? startingDocId : 1;
			}
			else
			{
				int next = IndexStore.GetInt(data, IndexStore.NextDocIdKey, 0);
				if (next <= 0)
				{
					using (DirectoryReader reader = DirectoryReader.Open(dir))
					{
						next = IndexStore.MaxDocId(reader) + 1;
					}
				}
				session.nextDocId = next;
			}
			return session;
		}

		internal int NextDocId
		{
			get { return nextDocId; }
		}

		/// <summary>
		/// Indexes one document under the next DocId and returns that DocId. A document with the
		/// same DocName already in the index is replaced.
		/// </summary>
		internal int AddDocument(string docName, string displayName, DateTime modified, string text, IList<DocField> fields)
		{
			int docId = nextDocId;
			Document doc = new Document();
			doc.Add(new Int32Field(IndexStore.DocIdField, docId, Field.Store.YES));
			doc.Add(new NumericDocValuesField(IndexStore.DocIdField, docId));
			doc.Add(new StringField(IndexStore.DocNameField, docName ?? String.Empty, Field.Store.YES));
			doc.Add(new StoredField(IndexStore.DisplayNameField, displayName ?? String.Empty));
			doc.Add(new StoredField(IndexStore.ModifiedField, modified.Ticks));
			doc.Add(new StoredField(IndexStore.SizeField, text == null ? 0 : text.Length));
			if (!String.IsNullOrEmpty(text))
			{
				doc.Add(new TextField(IndexStore.TextField, text, Field.Store.NO));
			}
			int maxStored = Options.CurrentMaxStoredFieldSize;
			foreach (DocField field in fields)
			{
				doc.Add(new TextField(IndexStore.FieldPrefix + field.Name, field.Value, Field.Store.NO));
				string key = field.Value.ToLowerInvariant();
				if (key.Length > IndexStore.MaxKeyLength)
				{
					key = key.Substring(0, IndexStore.MaxKeyLength);
				}
				doc.Add(new StringField(IndexStore.KeyPrefix + field.Name, key, Field.Store.NO));
				string stored = field.Value;
				if (maxStored > 0 && stored.Length > maxStored)
				{
					stored = stored.Substring(0, maxStored);
				}
				doc.Add(new StoredField(IndexStore.UserPrefix + field.Name, stored));
				if (!field.Hidden)
				{
					doc.Add(new TextField(IndexStore.TextField, field.Value, Field.Store.NO));
				}
			}
			if (!String.IsNullOrEmpty(docName))
			{
				writer.UpdateDocument(new Term(IndexStore.DocNameField, docName), doc);
			}
			else
			{
				writer.AddDocument(doc);
			}
			nextDocId++;
			return docId;
		}

		/// <summary>
		/// Removes the documents whose DocName is one of the lines of the list file.
		/// </summary>
		internal int RemoveListed(string listFile)
		{
			int count = 0;
			foreach (string line in File.ReadAllLines(listFile))
			{
				string name = line.Trim();
				if (name.Length == 0)
				{
					continue;
				}
				writer.DeleteDocuments(new Term(IndexStore.DocNameField, name));
				count++;
			}
			return count;
		}

		/// <summary>
		/// Copies the documents of the other indexes into this one with their DocIds. Documents of
		/// this index inside a merged index's DocId range are dropped first, so running the same
		/// merge twice leaves no doubles.
		/// </summary>
		internal void Merge(IList<string> sources)
		{
			List<LuceneDirectory> dirs = new List<LuceneDirectory>();
			try
			{
				foreach (string source in sources)
				{
					if (IndexStore.SamePath(source, path))
					{
						continue;
					}
					LuceneDirectory dir = IndexStore.OpenDirectory(source);
					if (!DirectoryReader.IndexExists(dir))
					{
						dir.Dispose();
						throw new IOException("Not an index: " + source);
					}
					dirs.Add(dir);
					IDictionary<string, string> data = IndexStore.ReadCommitData(dir);
					using (DirectoryReader reader = DirectoryReader.Open(dir))
					{
						int min = Int32.MaxValue, max = 0;
						foreach (AtomicReaderContext leaf in reader.Leaves)
						{
							NumericDocValues ids = leaf.AtomicReader.GetNumericDocValues(IndexStore.DocIdField);
							if (ids == null)
							{
								continue;
							}
							for (int i = 0; i < leaf.AtomicReader.MaxDoc; i++)
							{
								int id = (int)ids.Get(i);
								min = Math.Min(min, id);
								max = Math.Max(max, id);
							}
						}
						if (max > 0)
						{
							writer.DeleteDocuments(NumericRangeQuery.NewInt32Range(IndexStore.DocIdField, min, max, true, true));
						}
						int next = Math.Max(IndexStore.GetInt(data, IndexStore.NextDocIdKey, 0), max + 1);
						if (next > nextDocId)
						{
							nextDocId = next;
						}
					}
				}
				if (dirs.Count > 0)
				{
					writer.AddIndexes(dirs.ToArray());
				}
				commitData[IndexStore.CompressedKey] = IndexStore.FormatDate(DateTime.Now);
			}
			finally
			{
				foreach (LuceneDirectory dir in dirs)
				{
					dir.Dispose();
				}
			}
		}

		internal void Commit()
		{
			commitData[IndexStore.NextDocIdKey] = nextDocId.ToString(CultureInfo.InvariantCulture);
			commitData[IndexStore.UpdatedKey] = IndexStore.FormatDate(DateTime.Now);
			writer.SetCommitData(new Dictionary<string, string>(commitData));
			writer.Commit();
		}

		/// <summary>
		/// Drops everything done since the last commit and closes the writer.
		/// </summary>
		internal void Rollback()
		{
			if (writer != null)
			{
				writer.Rollback();
				writer = null;
			}
		}

		public void Dispose()
		{
			if (writer != null)
			{
				// Whatever was not committed is dropped, as after an abort.
				writer.Rollback();
				writer = null;
			}
			analyzer.Dispose();
			directory.Dispose();
		}
	}
}
