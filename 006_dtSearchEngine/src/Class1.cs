using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace dtSearch.Engine
{
	/// <summary>
	/// The two limits are held in memory only; Save writes nothing, and the values are lost when
	/// the object is gone.
	/// </summary>
	public class Options
	{
		private int maxWordLength;
		private int maxStoredFieldSize;

		public Options()
		{
		}
		public int MaxWordLength		{ get{ return maxWordLength; } set { maxWordLength = value;} }
		public int MaxStoredFieldSize	{ get{ return maxStoredFieldSize; } set { maxStoredFieldSize = value;} }
		
		public void Save()
		{
			return;
		}
	};

	#region DisposableObject

	/// <summary>
	/// The public Dispose does not call Dispose(bool) or the DisposeManagedItems and
	/// DisposeUnmanagedItems hooks, so overriding them has no effect when a caller disposes.
	/// </summary>
	public class DisposableObject : IDisposable
	{	
		public DisposableObject () {} 
		public void Dispose () {} 
		protected virtual void Dispose ( bool inFinalizeLocks ) {} 
		protected virtual void DisposeManagedItems() {}
		protected virtual void DisposeUnmanagedItems() {}
	};

	#endregion

	#region NetJobBase

	public abstract class NetJobBase : DisposableObject
	{
		/// <summary>
		/// Always null, so code that inspects errors after a failed Execute must check for null
		/// first.
		/// </summary>
		public JobErrorInfo Errors
		{
			get
			{
				return null;
			}
		}
		public abstract bool Execute();
	};

	#endregion
	#region JobErrorInfo

	public class JobErrorInfo : DisposableObject
	{
		protected unsafe void* m_errorHandler	= null;
		
		#region constructors

		public JobErrorInfo() : base()
		{
		}

		#endregion
		#region properties

		/// <summary>
		/// Always 0, so a loop over the errors runs no iterations and Message, Code, Arg1 and Arg2
		/// are never reached.
		/// </summary>
		public int Count 
		{
			get
			{
				return 0;
			}
		}
		
		#endregion
		public unsafe void AppendError(int code, SByte* msg)
		{
		}
		public string Arg1( int iWhichError)
		{
			return "";
		}
		public string Arg2( int iWhichError)
		{
			return "";
		}
		public int Code( int iWhichError)
		{
			return 0;
		}
		public unsafe void Copy( void* pInfo)
		{
		}
		public void Copy( JobErrorInfo other)
		{
		}
		protected override void Dispose( bool inFinalizeLocks)
		{
		}
		protected override void DisposeUnmanagedItems()
		{
		}
		public string Message( int iWhichError)
		{
			return "";
		}
	};

	#endregion
	#region dtSearchJob

	public class IndexJob : NetJobBase
	{
		#region properties
		public string IndexPath
		{     
			set{  }
			get{ return ""; }
		}

		public bool ActionCreate
		{     
			set{}
			get{ return false; }
		}
		
		#endregion
		#region methods
		/// <summary>
		/// Always returns false and builds no index.
		/// </summary>
		public override bool Execute()
		{
			return false;
		}
		/// <summary>
		/// Always returns null, so callers must handle null before reading IndexInfo fields.
		/// </summary>
		public static IndexInfo GetIndexInfo(string indexdirectory)
		{
			return null;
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

	public class IndexCache : DisposableObject
	{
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
		}

		// properties -----------------------------------
		
		public Int32 AutoCloseTime
		{
			get{ return 0; }
			set{}
		}
		public Int32 AutoReopenTime
		{
			get{ return 0; }
			set{}
		}
		public Int32 InUseCount
		{
			get{ return 0; } 
		}
		public Int32 MaxCount
		{
			get{ return 0; } 
		}
		public Int32 OpenIndexCount
		{
			get{ return 0; } 
		}

		// disposable --------------------------------

		protected override void Dispose( [MarshalAs(UnmanagedType.U1)] bool a)
		{
		}
		protected override void DisposeUnmanagedItems()
		{
		}

		/// <summary>
		/// Always returns false, as no index is ever open; OpenIndexCount and GetOpenIndexes agree
		/// by reporting none.
		/// </summary>
		public bool CloseIndex( string idx)
		{
			return false;
		}
		public string GetOpenIndexes()
		{
			return "";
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

	public class SearchResults : DisposableObject
	{
		#region constructors

		public SearchResults() : base() {}
		
		#endregion
		#region properties
		
		/// <summary>
		/// Reports one document, yet GetNthDoc always returns false and CurrentItem is null. A
		/// caller looping to Count must check GetNthDoc's result before reading the item.
		/// </summary>
		public int Count
		{
			get
			{
				// Fixed at 1 whatever was added, intersected or unioned.
				return 1;
			}
		}
		public SearchResultsItem CurrentItem
		{
			get
			{
				return null;
			}
		}
		public string this[string name] 
		{		 
			get 
			{ 
				return "";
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
		/// Fixed at 1, while DocHits is null, so hit count and hit array do not agree.
		/// </summary>
		public int DocHitCount
		{	
			get
			{
				return 1;
			}
		}
		public int[] DocHits
		{	
			get
			{
				return null;
			}
		}
		public string DocName
		{	
			get
			{
				return "";
			}
		}
		public string Request
		{
			get
			{
				return "";
			}
		}
		public int TotalHitCount
		{
			get
			{
				return 1;
			}
		}
		#endregion
		public void AddDoc( string indexPath, int docId, int[] hits)
		{
		}
		private void deleteResults()
		{
		}
		protected override void Dispose( Boolean disposed)
		{
		}
		protected override void DisposeUnmanagedItems()
		{
		}
		public void Empty()
		{
		}
		public string GetHitByteOffsets()
		{
			return "";
		}
		/// <summary>
		/// Always returns false, whatever the index, so no document ever becomes current.
		/// </summary>
		public bool GetNthDoc( int iDoc)
		{
			return false;
		}
		public void IntersectionOf( SearchResults a, SearchResults b)
		{
		}
		public void MakePdfHighlightFile()
		{
		}
		public string MakePdfWebHighlightFile()
		{
			return "";
		}
		/// <summary>
		/// Returns an empty string, and SerializeFromXml ignores its input, so a round trip
		/// restores nothing.
		/// </summary>
		public string SerializeAsXml()
		{
			return "";
		}
		public void SerializeFromXml( string val)
		{
		}
		public void SetSortKey( string newKey)
		{
		}
		public void Sort( SortFlags flags, string fieldName)
		{
		}
		public void UnionWith( SearchResults other)
		{
		}
		public void UrlDecodeItem( string val)
		{
		}
		public string UrlEncodeItem()
		{
			return "";
		}
	};

	#endregion

	#region dtSearchJob

	public class SearchJob : NetJobBase 
	{
		#region constructors

		public SearchJob()
		{
		}
		
		#endregion
		#region properties
		
		public int AutoStopLimit
		{
			set{}
			get{ return 1; }
		}
		public string BooleanConditions
		{
			set{}
			get{ return ""; }
		}
		public string FieldWeights
		{
			set{}
			get{ return ""; }
		}
		public string FileConditions
		{
			set{}
			get{ return ""; }
		}
		public int FileCount
		{
			set{}
			get{ return 1; }
		}
		public int Fuzziness
		{
			set{}
			get{ return 1; }
		}
		public int HitCount
		{
			set{}
			get{ return 1; }
		}
		public int MaxFilesToRetrieve
		{
			set{}
			get{ return 1; }
		}
		public string Request
		{
			set{}
			get{ return ""; }
		}	
		/// <summary>
		/// Always returns null, even after Execute, so callers reading results must handle null.
		/// </summary>
		public SearchResults Results
		{
			set{}
			get{ return null; }
		}
		public SearchFlags SearchFlags
		{
			set{}
			get
			{ 
				// Always returns dtsSearchNatural; a value passed to the setter is discarded.
				return SearchFlags.dtsSearchNatural;
			}
		}
		public int TimeoutSeconds
		{
			set{}
			get{ return 1; }
		}
		public bool WantResultsAsFilter
		{
			set{}
			get{ return false; }
		}
		#endregion
		#region methods

		public void AbortThread()
		{
		}
		/// <summary>
		/// Always returns false and runs no search, so callers see every search as unsuccessful.
		/// </summary>
		public override bool Execute()
		{
			return false;
		}
		public void ExecuteInThread()
		{
		}
		/// <summary>
		/// Both thread checks always return false, and ExecuteInThread starts nothing. A caller
		/// that polls until done never finishes unless it also has a timeout.
		/// </summary>
		public bool IsThreadDone()
		{
			return false;
		}
		/// <summary>
		/// Returns false without waiting, so a loop expecting the call to block will spin.
		/// </summary>
		public bool IsThreadDoneWait( int millisecondsToWait)
		{
			return false;
		}
		public void SetIndexCache( IndexCache aCache)
		{
		}
	
		#endregion

		#region public fields
		/// <summary>
		/// These collections are not created by the constructor and stay null until the caller
		/// assigns them.
		/// </summary>
		public StringCollection				ExcludeFilters;
		public StringCollection				FoldersToSearch;
		public StringCollection				IncludeFilters;
		public StringCollection				IndexesToSearch;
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
		dtsSortCleanText = 2097152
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
		dtsSearchApplyLanguageAnalyzer = 2097152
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
