using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Lucene.Net.Index;
using LuceneDirectory = Lucene.Net.Store.Directory;

namespace dtSearch.Engine
{
	/// <summary>
	/// The engine's settings for this process. A new Options starts from the settings in force;
	/// Save puts its values in force for every job started afterwards (nothing is written to
	/// disk). MaxWordLength: longer words are not indexed or searched (0 for the analyzer's
	/// limit). MaxStoredFieldSize: stored field values are cut to this length (0 for no limit).
	/// BooleanConnectors renames the connectors of search requests, e.g. "{__and=and}".
	/// UnicodeFilterBlockSize, FieldFlags, TextFlags and IndexNumbers are kept but change nothing:
	/// numbers are always indexed.
	/// </summary>
	public class Options : DisposableObject
	{
		private static readonly object current = new object();
		private static int currentMaxWordLength;
		private static int currentMaxStoredFieldSize;
		private static int currentUnicodeFilterBlockSize;
		private static FieldFlags currentFieldFlags;
		private static TextFlags currentTextFlags;
		private static bool currentIndexNumbers = true;
		private static string currentBooleanConnectors = String.Empty;

		private int maxWordLength;
		private int maxStoredFieldSize;
		private int unicodeFilterBlockSize;
		private FieldFlags fieldFlags;
		private TextFlags textFlags;
		private bool indexNumbers;
		private string booleanConnectors;

		public Options()
		{
			lock (current)
			{
				maxWordLength = currentMaxWordLength;
				maxStoredFieldSize = currentMaxStoredFieldSize;
				unicodeFilterBlockSize = currentUnicodeFilterBlockSize;
				fieldFlags = currentFieldFlags;
				textFlags = currentTextFlags;
				indexNumbers = currentIndexNumbers;
				booleanConnectors = currentBooleanConnectors;
			}
		}
		public int MaxWordLength		{ get{ return maxWordLength; } set { maxWordLength = value;} }
		public int MaxStoredFieldSize	{ get{ return maxStoredFieldSize; } set { maxStoredFieldSize = value;} }
		public int UnicodeFilterBlockSize	{ get{ return unicodeFilterBlockSize; } set { unicodeFilterBlockSize = value;} }
		public FieldFlags FieldFlags	{ get{ return fieldFlags; } set { fieldFlags = value;} }
		public TextFlags TextFlags		{ get{ return textFlags; } set { textFlags = value;} }
		public bool IndexNumbers		{ get{ return indexNumbers; } set { indexNumbers = value;} }
		public string BooleanConnectors	{ get{ return booleanConnectors; } set { booleanConnectors = value ?? String.Empty;} }
		
		public void Save()
		{
			lock (current)
			{
				currentMaxWordLength = maxWordLength;
				currentMaxStoredFieldSize = maxStoredFieldSize;
				currentUnicodeFilterBlockSize = unicodeFilterBlockSize;
				currentFieldFlags = fieldFlags;
				currentTextFlags = textFlags;
				currentIndexNumbers = indexNumbers;
				currentBooleanConnectors = booleanConnectors ?? String.Empty;
			}
		}

		internal static int CurrentMaxWordLength
		{
			get { lock (current) { return currentMaxWordLength; } }
		}

		internal static int CurrentMaxStoredFieldSize
		{
			get { lock (current) { return currentMaxStoredFieldSize; } }
		}

		internal static string CurrentBooleanConnectors
		{
			get { lock (current) { return currentBooleanConnectors; } }
		}
	};

	#region DisposableObject

	/// <summary>
	/// The public Dispose calls Dispose(true), then the DisposeManagedItems and
	/// DisposeUnmanagedItems hooks, once; a second Dispose does nothing.
	/// </summary>
	public class DisposableObject : IDisposable
	{	
		private bool disposed;
		public DisposableObject () {} 
		public void Dispose ()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			Dispose(true);
			DisposeManagedItems();
			DisposeUnmanagedItems();
		} 
		protected virtual void Dispose ( bool inFinalizeLocks ) {} 
		protected virtual void DisposeManagedItems() {}
		protected virtual void DisposeUnmanagedItems() {}
	};

	#endregion

	#region NetJobBase

	public abstract class NetJobBase : DisposableObject
	{
		internal readonly JobErrorInfo ErrorList = new JobErrorInfo();

		/// <summary>
		/// The errors of the last Execute; never null, empty after a run without errors.
		/// </summary>
		public JobErrorInfo Errors
		{
			get
			{
				return ErrorList;
			}
		}
		public abstract bool Execute();
	};

	#endregion
	#region JobErrorInfo

	public class JobErrorInfo : DisposableObject
	{
		protected unsafe void* m_errorHandler	= null;

		private sealed class Entry
		{
			internal int Code;
			internal string Message;
			internal string Arg1;
			internal string Arg2;
		}

		private readonly List<Entry> entries = new List<Entry>();
		
		#region constructors

		public JobErrorInfo() : base()
		{
		}

		#endregion
		#region properties

		/// <summary>
		/// The number of errors. Message, Code, Arg1 and Arg2 of an error that does not exist give
		/// "" and 0.
		/// </summary>
		public int Count 
		{
			get
			{
				lock (entries)
				{
					return entries.Count;
				}
			}
		}
		
		#endregion
		public unsafe void AppendError(int code, SByte* msg)
		{
			Add(code, msg == null ? String.Empty : new string(msg));
		}
		public string Arg1( int iWhichError)
		{
			Entry e = Get(iWhichError);
			return e == null ? "" : e.Arg1;
		}
		public string Arg2( int iWhichError)
		{
			Entry e = Get(iWhichError);
			return e == null ? "" : e.Arg2;
		}
		public int Code( int iWhichError)
		{
			Entry e = Get(iWhichError);
			return e == null ? 0 : e.Code;
		}
		/// <summary>
		/// There is no native error handler behind this engine, so there is nothing to copy from.
		/// </summary>
		public unsafe void Copy( void* pInfo)
		{
		}
		public void Copy( JobErrorInfo other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				return;
			}
			List<Entry> copy;
			lock (other.entries)
			{
				copy = new List<Entry>(other.entries);
			}
			lock (entries)
			{
				entries.Clear();
				entries.AddRange(copy);
			}
		}
		internal void Add(int code, string message)
		{
			Add(code, message, "", "");
		}
		internal void Add(int code, string message, string arg1, string arg2)
		{
			Entry e = new Entry();
			e.Code = code;
			e.Message = message ?? "";
			e.Arg1 = arg1 ?? "";
			e.Arg2 = arg2 ?? "";
			lock (entries)
			{
				entries.Add(e);
			}
			EngineLog.Write("Error " + code + ": " + e.Message);
		}
		internal void Clear()
		{
			lock (entries)
			{
				entries.Clear();
			}
		}
		private Entry Get(int iWhichError)
		{
			lock (entries)
			{
				return iWhichError >= 0 && iWhichError < entries.Count ? entries[iWhichError] : null;
			}
		}
		protected override void Dispose( bool inFinalizeLocks)
		{
		}
		protected override void DisposeUnmanagedItems()
		{
		}
		public string Message( int iWhichError)
		{
			Entry e = Get(iWhichError);
			return e == null ? "" : e.Message;
		}
	};

	#endregion
	#region dtSearchJob

	/// <summary>
	/// Creates, fills, trims and merges one index (IndexPath). Actions run in the order create,
	/// remove listed, add, merge, and everything is committed at the end (or every
	/// AutoCommitIntervalMB of text). ActionCreate makes an empty index whose first DocId is
	/// StartingDocId; ActionAdd indexes DataSourceToIndex, giving DocIds on from the last one;
	/// ActionRemoveListed removes the documents named in the lines of ToRemoveListName;
	/// ActionMerge copies IndexesToMerge into IndexPath with their DocIds kept.
	/// </summary>
	public class IndexJob : NetJobBase
	{
		private string indexPath = "";
		private bool actionCreate;
		private bool actionAdd;
		private bool actionRemoveListed;
		private bool actionMerge;
		private string toRemoveListName;
		private int autoCommitIntervalMB;
		private DataSource dataSourceToIndex;
		private string tempFileDir;
		private int maxMemToUseMB;
		private int startingDocId;
		private StringCollection indexesToMerge = new StringCollection();
		private StringCollection storedFields = new StringCollection();

		private readonly IndexProgressInfo progress = new IndexProgressInfo();
		private Thread thread;
		private volatile bool abortRequested;

		#region properties
		public string IndexPath
		{     
			set{ indexPath = value ?? ""; }
			get{ return indexPath; }
		}

		public bool ActionCreate
		{     
			set{ actionCreate = value; }
			get{ return actionCreate; }
		}

		public bool ActionAdd
		{
			set{ actionAdd = value; }
			get{ return actionAdd; }
		}

		public bool ActionRemoveListed
		{
			set{ actionRemoveListed = value; }
			get{ return actionRemoveListed; }
		}

		public bool ActionMerge
		{
			set{ actionMerge = value; }
			get{ return actionMerge; }
		}

		/// <summary>
		/// A text file with one DocName a line, for ActionRemoveListed.
		/// </summary>
		public string ToRemoveListName
		{
			set{ toRemoveListName = value; }
			get{ return toRemoveListName; }
		}

		public StringCollection IndexesToMerge
		{
			set{ indexesToMerge = value ?? new StringCollection(); }
			get{ return indexesToMerge; }
		}

		/// <summary>
		/// Every field of DocFields is stored and returned in UserFields, so the names listed here
		/// add nothing.
		/// </summary>
		public StringCollection StoredFields
		{
			set{ storedFields = value ?? new StringCollection(); }
			get{ return storedFields; }
		}

		/// <summary>
		/// Commit after this many megabytes of text; 0 commits once, at the end.
		/// </summary>
		public int AutoCommitIntervalMB
		{
			set{ autoCommitIntervalMB = value; }
			get{ return autoCommitIntervalMB; }
		}

		public DataSource DataSourceToIndex
		{
			set{ dataSourceToIndex = value; }
			get{ return dataSourceToIndex; }
		}

		/// <summary>
		/// Kept for the caller; the engine needs no temporary files.
		/// </summary>
		public string TempFileDir
		{
			set{ tempFileDir = value; }
			get{ return tempFileDir; }
		}

		/// <summary>
		/// Memory for documents buffered before they are written out; 0 for the default.
		/// </summary>
		public int MaxMemToUseMB
		{
			set{ maxMemToUseMB = value; }
			get{ return maxMemToUseMB; }
		}

		/// <summary>
		/// The first DocId of an index made by ActionCreate; 0 means 1.
		/// </summary>
		public int StartingDocId
		{
			set{ startingDocId = value; }
			get{ return startingDocId; }
		}
		
		#endregion
		#region methods
		/// <summary>
		/// Runs the job; false when it failed, with the reasons in Errors. A document that cannot be
		/// indexed is reported to the data source (WasDocError) and does not fail the job.
		/// </summary>
		public override bool Execute()
		{
			ErrorList.Clear();
			lock (progress)
			{
				progress.DocsRead = 0;
				progress.DocsIndexed = 0;
				progress.DocsWithErrors = 0;
			}
			if (String.IsNullOrEmpty(indexPath))
			{
				ErrorList.Add(EngineErrors.BadArgument, "No index path");
				return false;
			}
			EngineLog.Write("IndexJob " + indexPath + (actionCreate ? " create" : "") + (actionRemoveListed ? " remove-listed" : "")
				+ (actionAdd ? " add" : "") + (actionMerge ? " merge" : ""));
			IndexWriterSession session = null;
			try
			{
				session = IndexWriterSession.Open(indexPath, actionCreate, startingDocId, maxMemToUseMB);
				if (actionRemoveListed)
				{
					if (String.IsNullOrEmpty(toRemoveListName) || !File.Exists(toRemoveListName))
					{
						ErrorList.Add(EngineErrors.BadArgument, "Remove list not found: " + toRemoveListName);
						return false;
					}
					session.RemoveListed(toRemoveListName);
				}
				if (actionAdd && dataSourceToIndex != null)
				{
					if (!AddDocuments(session))
					{
						return false;
					}
				}
				if (actionMerge)
				{
					List<string> sources = new List<string>();
					foreach (string path in indexesToMerge)
					{
						sources.Add(path);
					}
					session.Merge(sources);
				}
				if (abortRequested)
				{
					ErrorList.Add(EngineErrors.Aborted, "Index job aborted");
					return false;
				}
				session.Commit();
				return true;
			}
			catch (Exception e)
			{
				ErrorList.Add(EngineErrors.IndexFailed, "Index job failed on " + indexPath + ": " + e.Message);
				return false;
			}
			finally
			{
				if (session != null)
				{
					session.Dispose();
				}
			}
		}

		/// <summary>
		/// Reads the data source to its end, indexing each document.
		/// </summary>
		private bool AddDocuments(IndexWriterSession session)
		{
			DataSource source = dataSourceToIndex;
			source.DocId = session.NextDocId - 1;
			source.WasDocError = false;
			source.DocError = null;
			source.Rewind();
			long bytesSinceCommit = 0;
			while (!abortRequested && source.GetNextDoc())
			{
				lock (progress)
				{
					progress.DocsRead++;
				}
				if (abortRequested)
				{
					break;
				}
				try
				{
					string text = DocumentText(source);
					List<DocField> fields = DocField.Parse(source.DocFields);
					int docId = session.AddDocument(source.DocName, source.DocDisplayName, source.DocModifiedDate, text, fields);
					source.DocId = docId;
					source.WasDocError = false;
					source.DocError = null;
					lock (progress)
					{
						progress.DocsIndexed++;
					}
					bytesSinceCommit += (text == null ? 0 : text.Length * 2L) + (source.DocFields == null ? 0 : source.DocFields.Length * 2L);
					if (autoCommitIntervalMB > 0 && bytesSinceCommit >= autoCommitIntervalMB * 1024L * 1024L)
					{
						session.Commit();
						bytesSinceCommit = 0;
					}
				}
				catch (Exception e)
				{
					source.WasDocError = true;
					source.DocError = e.Message;
					lock (progress)
					{
						progress.DocsWithErrors++;
					}
					EngineLog.Write("Document " + source.DocName + " not indexed: " + e.Message);
				}
			}
			if (abortRequested)
			{
				ErrorList.Add(EngineErrors.Aborted, "Index job aborted");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The text of the current document, from DocText, DocBytes, DocStream or the file at
		/// DocName; a document with none of them is an error.
		/// </summary>
		private static string DocumentText(DataSource source)
		{
			TypeId detected;
			if (source.DocText != null)
			{
				return source.DocText;
			}
			if (source.DocBytes != null)
			{
				return TextExtractor.FromBytes(source.DocBytes, TextExtractor.HtmlMode.Detect, out detected);
			}
			if (source.DocStream != null)
			{
				using (MemoryStream buffer = new MemoryStream())
				{
					source.DocStream.CopyTo(buffer);
					return TextExtractor.FromBytes(buffer.ToArray(), TextExtractor.HtmlMode.Detect, out detected);
				}
			}
			if (source.DocIsFile && !String.IsNullOrEmpty(source.DocName))
			{
				return TextExtractor.FromFile(source.DocName, TextExtractor.HtmlMode.Detect, out detected);
			}
			throw new InvalidDataException("The document has no text");
		}

		/// <summary>
		/// Runs Execute on a thread of its own; IsThreadDone tells when it has finished.
		/// </summary>
		public void ExecuteInThread()
		{
			abortRequested = false;
			thread = new Thread(delegate() { Execute(); });
			thread.IsBackground = true;
			thread.Name = "IndexJob " + indexPath;
			thread.Start();
		}

		/// <summary>
		/// Waits up to waitMilliseconds for the job started by ExecuteInThread and fills info with
		/// its progress; true once the job has finished (or when none was started).
		/// </summary>
		public bool IsThreadDone(int waitMilliseconds, IndexProgressInfo info)
		{
			bool done = thread == null || thread.Join(Math.Max(0, waitMilliseconds));
			if (info != null)
			{
				lock (progress)
				{
					info.CopyFrom(progress);
				}
			}
			return done;
		}

		/// <summary>
		/// Stops the running job after the document in hand; nothing it did since its last commit
		/// is kept.
		/// </summary>
		public void AbortThreadImmediate()
		{
			abortRequested = true;
		}

		protected override void DisposeManagedItems()
		{
			// The writer lock is released only when the job's thread has ended.
			if (thread != null)
			{
				abortRequested = abortRequested || thread.IsAlive;
				thread.Join(TimeSpan.FromSeconds(30));
			}
		}

		/// <summary>
		/// Facts about an index. A folder holding no index gives a zero count and dates of
		/// DateTime.MinValue.
		/// </summary>
		public static IndexInfo GetIndexInfo(string indexdirectory)
		{
			IndexInfo info = new IndexInfo();
			info.CreatedDate = DateTime.MinValue;
			info.UpdatedDate = DateTime.MinValue;
			info.CompressedDate = DateTime.MinValue;
			if (String.IsNullOrEmpty(indexdirectory) || !System.IO.Directory.Exists(indexdirectory))
			{
				return info;
			}
			try
			{
				foreach (string file in System.IO.Directory.GetFiles(indexdirectory))
				{
					info.IndexSize += (ulong)new FileInfo(file).Length;
				}
				using (LuceneDirectory dir = IndexStore.OpenDirectory(indexdirectory))
				{
					if (!DirectoryReader.IndexExists(dir))
					{
						return info;
					}
					IDictionary<string, string> data = IndexStore.ReadCommitData(dir);
					info.CreatedDate = IndexStore.GetDate(data, IndexStore.CreatedKey);
					info.UpdatedDate = IndexStore.GetDate(data, IndexStore.UpdatedKey);
					info.CompressedDate = IndexStore.GetDate(data, IndexStore.CompressedKey);
					using (DirectoryReader reader = DirectoryReader.Open(dir))
					{
						info.DocCount = (uint)reader.NumDocs;
						info.ObsoleteCount = (uint)reader.NumDeletedDocs;
						info.Fragmentation = (uint)Math.Max(0, reader.Leaves.Count - 1);
						info.StructureVersion = 1;
						Terms terms = MultiFields.GetTerms(reader, IndexStore.TextField);
						if (terms != null)
						{
							TermsEnum e = terms.GetEnumerator();
							ulong words = 0;
							while (e.MoveNext())
							{
								words++;
							}
							info.WordCount = words;
						}
					}
				}
			}
			catch (Exception e)
			{
				EngineLog.Write("GetIndexInfo " + indexdirectory + " failed: " + e.Message);
			}
			return info;
		}

		#endregion
	};

	public class IndexInfo
	{
		public DateTime					CompressedDate;
		public DateTime					CreatedDate;
		public UInt32					DocCount;
		public IndexingFlags			Flags;
		public UInt32					Fragmentation;
		public UInt64					IndexSize;
		public UInt32					ObsoleteCount;
		public UInt32					PercentFull;
		public UInt32					StructureVersion;
		public DateTime					UpdatedDate;
		public UInt64					WordCount;
	};

	#endregion
	#region dtSearchIndexCache

	/// <summary>
	/// Keeps indexes open between searches (SearchJob.SetIndexCache). Up to the size given, the
	/// least recently used index is closed to make room. AutoCloseTime: an index unused for that
	/// many seconds is closed (0 or less: never). AutoReopenTime: an index is checked for changes
	/// when it was last checked at least that many seconds ago (0: on every search, -1: never; then
	/// CloseIndex makes the next search see changes).
	/// </summary>
	public class IndexCache : DisposableObject
	{
		private sealed class Entry
		{
			internal DirectoryReader Reader;
			internal DateTime LastUsed;
			internal DateTime LastChecked;
		}

		private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		private readonly Dictionary<IndexReader, int> inUse = new Dictionary<IndexReader, int>();
		private readonly int maxCount;
		private int autoCloseTime;
		private int autoReopenTime;

		// methods ------------

		public unsafe void *getImplementation()
		{
			return null;
		}
		protected void updateOptions()
		{
		}
		protected void updateStatus()
		{
		}

		// constructors ---------------
		
		public IndexCache(Int32 aSize)
		{
			maxCount = aSize > 0 ? aSize : 1;
		}

		// properties -----------------------------------
		
		public Int32 AutoCloseTime
		{
			get{ return autoCloseTime; }
			set{ autoCloseTime = value; }
		}
		public Int32 AutoReopenTime
		{
			get{ return autoReopenTime; }
			set{ autoReopenTime = value; }
		}
		/// <summary>
		/// The searches using an index of the cache right now.
		/// </summary>
		public Int32 InUseCount
		{
			get
			{
				lock (entries)
				{
					int count = 0;
					foreach (int n in inUse.Values)
					{
						count += n;
					}
					return count;
				}
			} 
		}
		public Int32 MaxCount
		{
			get{ return maxCount; } 
		}
		public Int32 OpenIndexCount
		{
			get
			{
				lock (entries)
				{
					return entries.Count;
				}
			} 
		}

		// disposable --------------------------------

		protected override void Dispose( [MarshalAs(UnmanagedType.U1)] bool a)
		{
		}
		/// <summary>
		/// Closes every index; searches still running keep theirs until they end.
		/// </summary>
		protected override void DisposeUnmanagedItems()
		{
			lock (entries)
			{
				foreach (Entry e in entries.Values)
				{
					e.Reader.DecRef();
				}
				entries.Clear();
			}
		}

		/// <summary>
		/// Closes an index if the cache holds it open; true when it did.
		/// </summary>
		public bool CloseIndex( string idx)
		{
			string key = Key(idx);
			lock (entries)
			{
				Entry e;
				if (!entries.TryGetValue(key, out e))
				{
					return false;
				}
				entries.Remove(key);
				e.Reader.DecRef();
				return true;
			}
		}
		/// <summary>
		/// The paths of the open indexes, one a line.
		/// </summary>
		public string GetOpenIndexes()
		{
			lock (entries)
			{
				List<string> paths = new List<string>(entries.Keys);
				return String.Join("\n", paths.ToArray());
			}
		}

		internal static string Key(string path)
		{
			return IndexStore.NormalizePath(path).ToLowerInvariant();
		}

		/// <summary>
		/// Opens an index for one search, outside any cache.
		/// </summary>
		internal static DirectoryReader OpenReader(string path)
		{
			if (!System.IO.Directory.Exists(path))
			{
				throw new DirectoryNotFoundException("No index at " + path);
			}
			LuceneDirectory dir = IndexStore.OpenDirectory(path);
			return DirectoryReader.Open(dir);
		}

		/// <summary>
		/// An open reader of the index for one search; give it back with Release.
		/// </summary>
		internal IndexReader Acquire(string path)
		{
			string key = Key(path);
			DateTime now = DateTime.UtcNow;
			lock (entries)
			{
				CloseIdle(now);
				Entry e;
				if (entries.TryGetValue(key, out e))
				{
					if (autoReopenTime >= 0 && (now - e.LastChecked).TotalSeconds >= autoReopenTime)
					{
						DirectoryReader newer = DirectoryReader.OpenIfChanged(e.Reader);
						if (newer != null)
						{
							e.Reader.DecRef();
							e.Reader = newer;
						}
						e.LastChecked = now;
					}
				}
				else
				{
					while (entries.Count >= maxCount)
					{
						CloseLeastRecentlyUsed();
					}
					e = new Entry();
					e.Reader = OpenReader(path);
					e.LastChecked = now;
					entries[key] = e;
				}
				e.LastUsed = now;
				e.Reader.IncRef();
				int n;
				inUse.TryGetValue(e.Reader, out n);
				inUse[e.Reader] = n + 1;
				return e.Reader;
			}
		}

		internal void Release(IndexReader reader)
		{
			lock (entries)
			{
				int n;
				if (inUse.TryGetValue(reader, out n))
				{
					if (n <= 1)
					{
						inUse.Remove(reader);
					}
					else
					{
						inUse[reader] = n - 1;
					}
				}
			}
			reader.DecRef();
		}

		private void CloseIdle(DateTime now)
		{
			if (autoCloseTime <= 0)
			{
				return;
			}
			List<string> idle = new List<string>();
			foreach (KeyValuePair<string, Entry> pair in entries)
			{
				if ((now - pair.Value.LastUsed).TotalSeconds >= autoCloseTime)
				{
					idle.Add(pair.Key);
				}
			}
			foreach (string key in idle)
			{
				entries[key].Reader.DecRef();
				entries.Remove(key);
			}
		}

		private void CloseLeastRecentlyUsed()
		{
			string oldest = null;
			DateTime when = DateTime.MaxValue;
			foreach (KeyValuePair<string, Entry> pair in entries)
			{
				if (pair.Value.LastUsed < when)
				{
					when = pair.Value.LastUsed;
					oldest = pair.Key;
				}
			}
			if (oldest != null)
			{
				entries[oldest].Reader.DecRef();
				entries.Remove(oldest);
			}
		}
	};

	#endregion

	/// <summary>
	/// Public fields with no defaults, so reference fields such as arrays, strings and UserFields
	/// are null until assigned.
	/// </summary>
	public class SearchResultsItem
	{
		public DateTime					CreatedDate;
		public string					DisplayName;
		public int						DocId;
		public string					Filename;
		public int						HitCount;
		public string[]					HitDetails;
		public int[]					Hits;
		public string[]					HitsByWord;
		public int						IndexedBy;
		public string					IndexRetrievedFrom;
		public string					Location;
		public DateTime					ModifiedDate;
		public int						PhraseCount;
		public int						Score;
		public int						ScorePercent;
		public string					ShortName;
		public int						Size;   
		public string					Synopsis;
		public string					Title;
		public TypeId					TypeId;
		public StringDictionary			UserFields;
		public bool						VetoThisItem;
		public int						WhichIndex;
		public int						WordCount;
	};

	#region dtSearchResults

	/// <summary>
	/// The documents a search found, best first until sorted. GetNthDoc makes one of them the
	/// CurrentItem, whose UserFields hold the stored fields of the document.
	/// </summary>
	public class SearchResults : DisposableObject
	{
		private readonly List<SearchResultsItem> items = new List<SearchResultsItem>();
		private readonly Dictionary<SearchResultsItem, string> sortKeys = new Dictionary<SearchResultsItem, string>();
		private int current = -1;
		private string request = "";

		#region constructors

		public SearchResults() : base() {}
		
		#endregion
		#region properties
		
		/// <summary>
		/// The number of documents.
		/// </summary>
		public int Count
		{
			get
			{
				return items.Count;
			}
		}
		/// <summary>
		/// The document chosen by the last successful GetNthDoc; null before any.
		/// </summary>
		public SearchResultsItem CurrentItem
		{
			get
			{
				return current >= 0 && current < items.Count ? items[current] : null;
			}
		}
		/// <summary>
		/// A stored field of the current document; "" when it has none.
		/// </summary>
		public string this[string name] 
		{		 
			get 
			{ 
				SearchResultsItem item = CurrentItem;
				if (item == null || item.UserFields == null)
				{
					return "";
				}
				return item.UserFields[name] ?? "";
			}
		}
		public string DocDetails
		{	
			get
			{
				return "";
			}
		}
		/// <summary>
		/// The hits of the current document; word positions are not kept, so DocHits is empty.
		/// </summary>
		public int DocHitCount
		{	
			get
			{
				SearchResultsItem item = CurrentItem;
				return item == null ? 0 : item.HitCount;
			}
		}
		public int[] DocHits
		{	
			get
			{
				return new int[0];
			}
		}
		public string DocName
		{	
			get
			{
				SearchResultsItem item = CurrentItem;
				return item == null ? "" : item.Filename;
			}
		}
		public string Request
		{
			get
			{
				return request;
			}
		}
		public int TotalHitCount
		{
			get
			{
				int count = 0;
				foreach (SearchResultsItem item in items)
				{
					count += item.HitCount;
				}
				return count;
			}
		}
		#endregion
		internal void SetRequest(string value)
		{
			request = value ?? "";
		}
		internal void Add(SearchResultsItem item)
		{
			items.Add(item);
		}
		/// <summary>
		/// Adds a document by its index and DocId, without its fields.
		/// </summary>
		public void AddDoc( string indexPath, int docId, int[] hits)
		{
			SearchResultsItem item = new SearchResultsItem();
			item.IndexRetrievedFrom = indexPath;
			item.Location = indexPath;
			item.DocId = docId;
			item.Hits = hits;
			item.HitCount = hits == null ? 0 : hits.Length;
			item.UserFields = new StringDictionary();
			items.Add(item);
		}
		private void deleteResults()
		{
			items.Clear();
			sortKeys.Clear();
			current = -1;
		}
		protected override void Dispose( Boolean disposed)
		{
		}
		protected override void DisposeUnmanagedItems()
		{
			deleteResults();
		}
		public void Empty()
		{
			deleteResults();
		}
		public string GetHitByteOffsets()
		{
			return "";
		}
		/// <summary>
		/// Makes the document at iDoc (from 0) the CurrentItem; false when there is none there.
		/// </summary>
		public bool GetNthDoc( int iDoc)
		{
			if (iDoc < 0 || iDoc >= items.Count)
			{
				return false;
			}
			current = iDoc;
			return true;
		}
		/// <summary>
		/// Keeps the documents found in both a and b.
		/// </summary>
		public void IntersectionOf( SearchResults a, SearchResults b)
		{
			List<SearchResultsItem> both = new List<SearchResultsItem>();
			if (a != null && b != null)
			{
				foreach (SearchResultsItem item in a.items)
				{
					if (b.IndexOf(item) >= 0)
					{
						both.Add(item);
					}
				}
			}
			deleteResults();
			items.AddRange(both);
		}
		/// <summary>
		/// No PDF is ever indexed, so there is nothing to highlight.
		/// </summary>
		public void MakePdfHighlightFile()
		{
		}
		public string MakePdfWebHighlightFile()
		{
			return "";
		}
		/// <summary>
		/// The documents as XML (index, DocId and stored fields of each); SerializeFromXml reads
		/// it back.
		/// </summary>
		public string SerializeAsXml()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement root = doc.CreateElement("results");
			root.SetAttribute("request", request);
			doc.AppendChild(root);
			foreach (SearchResultsItem item in items)
			{
				System.Xml.XmlElement e = doc.CreateElement("doc");
				e.SetAttribute("index", item.IndexRetrievedFrom ?? "");
				e.SetAttribute("docid", item.DocId.ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("which", item.WhichIndex.ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("name", item.Filename ?? "");
				if (item.UserFields != null)
				{
					foreach (string key in item.UserFields.Keys)
					{
						System.Xml.XmlElement f = doc.CreateElement("field");
						f.SetAttribute("name", key);
						f.InnerText = item.UserFields[key] ?? "";
						e.AppendChild(f);
					}
				}
				root.AppendChild(e);
			}
			return doc.OuterXml;
		}
		public void SerializeFromXml( string val)
		{
			deleteResults();
			if (String.IsNullOrEmpty(val))
			{
				return;
			}
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(val);
			request = doc.DocumentElement.GetAttribute("request");
			foreach (System.Xml.XmlElement e in doc.DocumentElement.SelectNodes("doc"))
			{
				SearchResultsItem item = new SearchResultsItem();
				item.IndexRetrievedFrom = e.GetAttribute("index");
				item.Location = item.IndexRetrievedFrom;
				item.DocId = Int32.Parse(e.GetAttribute("docid"), CultureInfo.InvariantCulture);
				item.WhichIndex = Int32.Parse(e.GetAttribute("which"), CultureInfo.InvariantCulture);
				item.Filename = e.GetAttribute("name");
				item.UserFields = new StringDictionary();
				foreach (System.Xml.XmlElement f in e.SelectNodes("field"))
				{
					item.UserFields[f.GetAttribute("name")] = f.InnerText;
				}
				items.Add(item);
			}
		}
		/// <summary>
		/// Gives the current document the key dtsSortBySortKey sorts by.
		/// </summary>
		public void SetSortKey( string newKey)
		{
			SearchResultsItem item = CurrentItem;
			if (item != null)
			{
				sortKeys[item] = newKey ?? "";
			}
		}
		/// <summary>
		/// Sorts the documents: by the stored field fieldName when one is given, else by what the
		/// flags name (relevance by default). Numbers with dtsSortFieldAsNumber, dtsSortNumeric or
		/// dtsSortFloatNumeric (a value that is no number sorts below all numbers). The order is
		/// descending; dtsSortAscending or dtsSortReverseOrder make it ascending (both together
		/// cancel out). Documents that compare equal keep their order.
		/// </summary>
		public void Sort( SortFlags flags, string fieldName)
		{
			bool numeric = (flags & (SortFlags.dtsSortFieldAsNumber | SortFlags.dtsSortNumeric | SortFlags.dtsSortFloatNumeric)) != 0;
			StringComparison textCompare = (flags & SortFlags.dtsSortCaseInsensitive) != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			bool ascending = ((flags & SortFlags.dtsSortAscending) != 0) != ((flags & SortFlags.dtsSortReverseOrder) != 0);
			Func<SearchResultsItem, object> key = KeyOf(flags, fieldName, numeric);
			List<KeyValuePair<int, SearchResultsItem>> order = new List<KeyValuePair<int, SearchResultsItem>>();
			for (int i = 0; i < items.Count; i++)
			{
				order.Add(new KeyValuePair<int, SearchResultsItem>(i, items[i]));
			}
			order.Sort(delegate(KeyValuePair<int, SearchResultsItem> a, KeyValuePair<int, SearchResultsItem> b)
			{
				int c = CompareKeys(key(a.Value), key(b.Value), textCompare);
				if (!ascending)
				{
					c = -c;
				}
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			items.Clear();
			foreach (KeyValuePair<int, SearchResultsItem> pair in order)
			{
				items.Add(pair.Value);
			}
			current = -1;
		}
		private Func<SearchResultsItem, object> KeyOf(SortFlags flags, string fieldName, bool numeric)
		{
			if (!String.IsNullOrEmpty(fieldName) || (flags & SortFlags.dtsSortByField) != 0)
			{
				return delegate(SearchResultsItem item)
				{
					string value = item.UserFields == null || fieldName == null ? null : item.UserFields[fieldName];
					if (!numeric)
					{
						return value ?? "";
					}
					double d;
					return value != null && Double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : Double.NegativeInfinity;
				};
			}
			if ((flags & SortFlags.dtsSortBySortKey) != 0)
			{
				return delegate(SearchResultsItem item) { string k; return sortKeys.TryGetValue(item, out k) ? k : ""; };
			}
			if ((flags & (SortFlags.dtsSortByName | SortFlags.dtsSortByFullName)) != 0)
			{
				return delegate(SearchResultsItem item) { return item.Filename ?? ""; };
			}
			if ((flags & SortFlags.dtsSortByTitle) != 0)
			{
				return delegate(SearchResultsItem item) { return item.Title ?? ""; };
			}
			if ((flags & SortFlags.dtsSortByLocation) != 0)
			{
				return delegate(SearchResultsItem item) { return item.Location ?? ""; };
			}
			if ((flags & (SortFlags.dtsSortByDate | SortFlags.dtsSortByTime)) != 0)
			{
				return delegate(SearchResultsItem item) { return item.ModifiedDate; };
			}
			if ((flags & SortFlags.dtsSortBySize) != 0)
			{
				return delegate(SearchResultsItem item) { return item.Size; };
			}
			if ((flags & (SortFlags.dtsSortByHits | SortFlags.dtsSortByHitCount)) != 0)
			{
				return delegate(SearchResultsItem item) { return item.HitCount; };
			}
			if ((flags & SortFlags.dtsSortByIndex) != 0)
			{
				return delegate(SearchResultsItem item) { return item.WhichIndex; };
			}
			return delegate(SearchResultsItem item) { return item.Score; };
		}
		private static int CompareKeys(object a, object b, StringComparison textCompare)
		{
			string sa = a as string;
			if (sa != null)
			{
				return String.Compare(sa, (string)b, textCompare);
			}
			return ((IComparable)a).CompareTo(b);
		}
		/// <summary>
		/// Adds the documents of other this one lacks.
		/// </summary>
		public void UnionWith( SearchResults other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				return;
			}
			foreach (SearchResultsItem item in other.items)
			{
				if (IndexOf(item) < 0)
				{
					items.Add(item);
				}
			}
		}
		/// <summary>
		/// Makes the document named by UrlEncodeItem's text the current one, adding it when missing.
		/// </summary>
		public void UrlDecodeItem( string val)
		{
			string index = "";
			string id = null;
			foreach (string part in (val ?? "").Split('&'))
			{
				int eq = part.IndexOf('=');
				if (eq < 0)
				{
					continue;
				}
				string value = Uri.UnescapeDataString(part.Substring(eq + 1));
				if (part.StartsWith("index=", StringComparison.Ordinal))
				{
					index = value;
				}
				else if (part.StartsWith("docid=", StringComparison.Ordinal))
				{
					id = value;
				}
			}
			int docId;
			if (!Int32.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out docId))
			{
				return;
			}
			SearchResultsItem probe = new SearchResultsItem();
			probe.IndexRetrievedFrom = index;
			probe.DocId = docId;
			int at = IndexOf(probe);
			if (at < 0)
			{
				AddDoc(probe.IndexRetrievedFrom, docId, null);
				at = items.Count - 1;
			}
			current = at;
		}
		public string UrlEncodeItem()
		{
			SearchResultsItem item = CurrentItem;
			if (item == null)
			{
				return "";
			}
			return "index=" + Uri.EscapeDataString(item.IndexRetrievedFrom ?? "") + "&docid=" + item.DocId.ToString(CultureInfo.InvariantCulture);
		}
		private int IndexOf(SearchResultsItem probe)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].DocId == probe.DocId && IndexStore.SamePath(items[i].IndexRetrievedFrom, probe.IndexRetrievedFrom))
				{
					return i;
				}
			}
			return -1;
		}
	};

	#endregion

	#region dtSearchJob

	/// <summary>
	/// A search over the indexes of IndexesToSearch. Request is the search request;
	/// FileConditions and BooleanConditions, when set, must hold as well (see QueryTranslator for
	/// the syntax). SetFilter limits the documents to those a SearchFilter selects. Results holds
	/// at most MaxFilesToRetrieve documents (0: all), best first; AutoStopLimit caps how many are
	/// found at all (0: no cap), and FileCount tells how many were.
	/// </summary>
	public class SearchJob : NetJobBase 
	{
		private int autoStopLimit;
		private string booleanConditions = "";
		private string fieldWeights = "";
		private string fileConditions = "";
		private int fileCount;
		private int fuzziness;
		private int hitCount;
		private int maxFilesToRetrieve;
		private string request = "";
		private SearchResults results;
		private SearchFlags searchFlags;
		private int timeoutSeconds;
		private bool wantResultsAsFilter;
		private SearchFilter filter;
		private IndexCache indexCache;
		private Thread thread;

		#region constructors

		public SearchJob()
		{
		}
		
		#endregion
		#region properties
		
		public int AutoStopLimit
		{
			set{ autoStopLimit = value; }
			get{ return autoStopLimit; }
		}
		public string BooleanConditions
		{
			set{ booleanConditions = value ?? ""; }
			get{ return booleanConditions; }
		}
		/// <summary>
		/// Kept, but every field weighs the same.
		/// </summary>
		public string FieldWeights
		{
			set{ fieldWeights = value ?? ""; }
			get{ return fieldWeights; }
		}
		public string FileConditions
		{
			set{ fileConditions = value ?? ""; }
			get{ return fileConditions; }
		}
		/// <summary>
		/// The number of documents the last Execute found.
		/// </summary>
		public int FileCount
		{
			set{ fileCount = value; }
			get{ return fileCount; }
		}
		/// <summary>
		/// Kept, but no search is fuzzy.
		/// </summary>
		public int Fuzziness
		{
			set{ fuzziness = value; }
			get{ return fuzziness; }
		}
		public int HitCount
		{
			set{ hitCount = value; }
			get{ return hitCount; }
		}
		public int MaxFilesToRetrieve
		{
			set{ maxFilesToRetrieve = value; }
			get{ return maxFilesToRetrieve; }
		}
		public string Request
		{
			set{ request = value ?? ""; }
			get{ return request; }
		}	
		/// <summary>
		/// The documents of the last successful Execute; null before it and after a failed one.
		/// </summary>
		public SearchResults Results
		{
			set{ results = value; }
			get{ return results; }
		}
		/// <summary>
		/// Kept for the caller. Stored fields always come back in UserFields, and * and ? always
		/// work as wildcards, whatever the flags.
		/// </summary>
		public SearchFlags SearchFlags
		{
			set{ searchFlags = value; }
			get{ return searchFlags; }
		}
		/// <summary>
		/// Kept; a search is not timed.
		/// </summary>
		public int TimeoutSeconds
		{
			set{ timeoutSeconds = value; }
			get{ return timeoutSeconds; }
		}
		public bool WantResultsAsFilter
		{
			set{ wantResultsAsFilter = value; }
			get{ return wantResultsAsFilter; }
		}
		#endregion
		#region methods

		/// <summary>
		/// A search runs to its end once started; this only waits for it.
		/// </summary>
		public void AbortThread()
		{
			if (thread != null)
			{
				thread.Join();
			}
		}
		/// <summary>
		/// Runs the search; false when the request cannot be read (dtsErrorSyntax), is too generic
		/// (137) or no index could be searched. A search that finds nothing succeeds with empty
		/// Results.
		/// </summary>
		public override bool Execute()
		{
			ErrorList.Clear();
			results = null;
			fileCount = 0;
			hitCount = 0;
			SearchExecution run = new SearchExecution(this, ErrorList);
			try
			{
				results = run.Run(IndexesToSearch, filter, indexCache);
			}
			catch (Exception e)
			{
				ErrorList.Add(EngineErrors.IndexFailed, "Search failed: " + e.Message);
				results = null;
			}
			if (results == null)
			{
				return false;
			}
			fileCount = run.FileCount;
			hitCount = run.HitCount;
			return true;
		}
		public void ExecuteInThread()
		{
			thread = new Thread(delegate() { Execute(); });
			thread.IsBackground = true;
			thread.Start();
		}
		/// <summary>
		/// True once the search started by ExecuteInThread has finished (or when none was started).
		/// </summary>
		public bool IsThreadDone()
		{
			return thread == null || !thread.IsAlive;
		}
		/// <summary>
		/// Waits up to millisecondsToWait for the search started by ExecuteInThread.
		/// </summary>
		public bool IsThreadDoneWait( int millisecondsToWait)
		{
			return thread == null || thread.Join(Math.Max(0, millisecondsToWait));
		}
		/// <summary>
		/// Searches through the cache's open indexes instead of opening them for this search.
		/// </summary>
		public void SetIndexCache( IndexCache aCache)
		{
			indexCache = aCache;
		}
		/// <summary>
		/// Limits the search to the documents the filter selects; null removes the limit.
		/// </summary>
		public void SetFilter( SearchFilter aFilter)
		{
			filter = aFilter;
		}
	
		#endregion

		#region public fields
		/// <summary>
		/// IndexesToSearch starts empty; the other collections stay null until the caller assigns
		/// them, and are not used.
		/// </summary>
		public StringCollection				ExcludeFilters;
		public StringCollection				FoldersToSearch;
		public StringCollection				IncludeFilters;
		public StringCollection				IndexesToSearch = new StringCollection();
		#endregion
	};

	#endregion

    #region Flags

	[Flags]
	public enum SortFlags : int
	{
		None = 0,
		/// <summary>
		/// dtsSortDescending shares the value 0 with None, so it cannot be tested as a bit: (flags
		/// &amp; dtsSortDescending) is always zero. Descending is simply the order when
		/// dtsSortAscending is not set.
		/// </summary>
		dtsSortDescending = 0,
		dtsSortAscending = 2,
		dtsSortByName = 4,
		dtsSortByDate = 8,
		dtsSortByHits = 16,
		dtsSortBySize = 32,
		dtsSortByType = 256,
		dtsSortByTime = 2048,
		dtsSortByTitle = 512,
		dtsSortByLocation = 1024,
		dtsSortByIndex = 128,
		dtsSortByField = 64,
		dtsSortBySortKey = 4096,
		dtsSortNumeric = 131072,
		dtsSortFloatNumeric = 1048576,
		dtsSortCaseInsensitive = 65536,
		dtsSortHtmlUseTitleAsName = 524288,
		dtsSortPdfUseTitleAsName = 262144,
		dtsSortByRelevanceScore = 8388608,
		dtsSortByHitCount = 4194304,
		dtsSortByFullName = 16777216,
		dtsSortCleanText = 2097152,
		/// <summary>
		/// The field sorts by its value as a number.
		/// </summary>
		dtsSortFieldAsNumber = 33554432,
		/// <summary>
		/// Turns the order round: ascending instead of the default descending.
		/// </summary>
		dtsSortReverseOrder = 67108864
	};

	/// <summary>
	/// Bit flags, one bit each, so they combine with |. The enum's initial value 0 has no name
	/// here.
	/// </summary>
	[Flags]
	public enum SearchFlags : int
	{
		dtsSearchFuzzy = 1,
		dtsSearchPhonic = 2,
		dtsSearchStemming = 4,
		dtsSearchNatural = 8,
		dtsSearchSynonyms = 16,
		dtsSearchUserSynonyms = 32,
		dtsSearchWordNetSynonyms = 64,
		dtsSearchWordNetRelated = 128,
		dtsSearchWantHitsByWord = 256,
		dtsSearchWantHitsArray = 2048,
		dtsSearchDelayDocInfo = 4096,
		dtsSearchExternalSynonyms = 8192,
		dtsSearchRegularExpression = 16384,
		dtsSearchWantHitDetails = 32768,
		dtsSearchAutoTermWeight = 65536,
		dtsSearchTypeAllWords = 131072,
		dtsSearchTypeAnyWords = 262144,
		dtsSearchPositionalScoring = 1048576,
		dtsSearchSelectMostRecent = 524288,
		dtsSearchApplyLanguageAnalyzer = 2097152,
		dtsSearchReturnUserFields = 4194304,
		dtsSearchWildAllLetters = 8388608
	};

	/// <summary>
	/// Plain codes, not flags, so they must not be combined. Each value is distinct; it_Gzip and
	/// it_GZIP differ only in case and have separate codes.
	/// </summary>
	public enum TypeId : int
	{
		it_None = 0,
		it_Ascii = 0xcb,
		it_XML = 0xea,
		it_RTF = 0xd4,
		it_SingleByteText = 0xf2,
		it_DatabaseRecord = 0xe8,
		it_PowerPoint12 = 0x10e,
		it_OutlookExpressMessageStore = 0x108,
		it_PDF = 0xe3,
		it_EncryptedHtml = 0xe7,
		it_NonTextData = 0xfc,
		it_TNEF = 0x10f,
		it_EML = 0xfd,
		it_UnformattedHTML = 0x100,
		it_SegmentedText = 0xe9,
		it_WordPerfectEmbedded = 0xeb,
		it_Properties = 0xe0,
		it_HTML = 0xe2,
		it_Unicode = 0xec,
		it_Utf8 = 0xee,
		it_EudoraMessage = 0xed,
		it_OutlookExpressMessage = 0xf0,
		it_MimeMessage = 0xf1,
		it_MBoxArchive = 0xf3,
		it_Utf8F = 0xff,
		it_Media = 0xfb,
		it_FilteredBinary = 0xcf,
		it_FilteredBinaryUnicode = 0xf4,
		it_FilteredBinaryUnicodeStream = 0xf9,
		it_WordPerfect42 = 0xda,
		it_WordPerfect5 = 0xdb,
		it_WordPerfect6 = 0xdc,
		it_WinWrite = 0xd7,
		it_Excel5 = 0xe1,
		it_Excel97 = 0xe5,
		it_Excel2 = 0x115,
		it_Excel3 = 0x116,
		it_Excel4 = 0x10b,
		it_Excel12 = 0x10d,
		it_XyWrite = 0xde,
		it_WordStar = 0xdd,
		it_ZIP = 0xdf,
		it_WS_2000 = 0xd5,
		it_WS_5 = 0xd6,
		it_Multimate = 0xd3,
		it_Ami = 0xc9,
		it_CompoundDoc = 0xcd,
		it_DBF = 0xce,
		it_HyperText = 0xd0,
		it_MS_Word = 0xd1,
		it_MS_Works = 0xd2,
		it_Ansi = 0xca,
		it_Binary = 0xcc,
		it_WordForWin = 0xd8,
		it_WordForWin6 = 0xd9,
		it_WordForWin97 = 0xe4,
		it_ZIP_zlib = 0xf5,
		it_TreepadHjtFile = 0xf7,
		it_DocFile = 0xfa,
		it_PfsProfessionalWrite = 0xf8,
		it_XPS = 0x110,
		it_WMF = 0x111,
		it_EMF = 0x112,
		it_Gzip = 0x10a,
		it_GZIP = 0x114,
		it_TAR = 0x113,
		it_Excel2003Xml = 0x102,
		it_Word2003Xml = 0x103,
		it_CSV = 0x105,
		it_Word12 = 0x10c,
		it_OpenOfficeDocument = 0x104,
		it_MicrosoftAccess = 0x106,
		it_XBase = 0x107,
		it_DjVu = 0xef,
		it_PowerPoint = 0xe6,
		it_MicrosoftWord = 0xfe,
		it_OutlookMsgFile = 0xf6,
		it_LastInternal = 0x3ea,
		it_IFilter = 0x109,
		it_DatabaseRecord2 = 0x101
	};

	#endregion
}
